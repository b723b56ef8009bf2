// Stand-in for the Revit API: the structural properties of a material.
namespace Autodesk.Revit.DB
{
    public class StructuralAsset
    {
        public StructuralAsset(string name, StructuralAssetClass assetClass)
        {
            Name = name;
            StructuralAssetClass = assetClass;
        }

        public string Name { get; set; }

        public StructuralAssetClass StructuralAssetClass { get; }

        public string SubClass { get; set; } = "";

        public double ConcreteCompression { get; set; }

        public double MinimumYieldStress { get; set; }

        public double MinimumTensileStrength { get; set; }

        public double WoodBendingStrength { get; set; }

        public double Density { get; set; }

        public XYZ YoungModulus { get; set; } = XYZ.Zero;

        public XYZ PoissonRatio { get; set; } = XYZ.Zero;

        public XYZ ShearModulus { get; set; } = XYZ.Zero;

        public XYZ ThermalExpansionCoefficient { get; set; } = XYZ.Zero;
    }
}
