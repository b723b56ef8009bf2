using Autodesk.Revit.DB.Structure;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// The structural properties of a material in the units of the analysis: stresses and moduli in
    /// N/mm², density in kg/m³, the thermal expansion coefficient per degree. The X values are the
    /// ones along the material's first direction.
    /// </summary>
    public class MaterialProperties
    {
        public StructuralMaterialType Class { get; set; }

        public string SubClass { get; set; }

        public double ConcreteCompression { get; set; }

        public double YieldStress { get; set; }

        public double TensileStrength { get; set; }

        public double WoodBendingStrength { get; set; }

        public double Density { get; set; }

        public double YoungModulusX { get; set; }

        public double PoissonRatioX { get; set; }

        public double ShearModulusX { get; set; }

        public double ThermalExpansionCoefficientX { get; set; }
    }
}
