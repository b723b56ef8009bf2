/*
 * Turns a Revit material into one text line of the export format, picking the line by the
 * material's structural class. GetBrarerioDefinition checks Kwl, lets its first argument replace
 * Kwl, and passes that number on. getAquaMaterialDefinition then reads the properties through
 * MaterialHelper and dispatches to one formatter per class. Every numeric value goes through
 * ToAquaFormat, so all lines share the same rounding and culture.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BrareRio.Revit.Infra
{
    class ExportableMaterial : ICabdExportable
    {
        private readonly Autodesk.Revit.DB.Document m_revitDocument;
        private readonly Autodesk.Revit.DB.Material m_material;

        /// <summary>
        /// Access to the kwl of this object
        /// </summary>
        public int Kwl { get; set; } = -1;

        public ExportableMaterial(Autodesk.Revit.DB.Material mat)
        {
            m_revitDocument = mat.Document;
            m_material = mat;
        }

        public static string GetTestDefinition()
        {
            return "CONC 1 C 30";
        }

        public string GetBrarerioDefinition(params int[] parameters)
        {
            // Kwl must already be positive; only after this check does a first argument overwrite
            // it, and the new value stays on the object. For example, Kwl 2 with argument 7 writes
            // material number 7 and leaves Kwl at 7.
            if (Kwl <= 0)
                return string.Empty;

            if (parameters.Length >= 1) Kwl = parameters[0];

            string sst = getAquaMaterialDefinition(Kwl, m_material);
            return sst ?? string.Empty;
        }

        /// <summary>
        /// Returns null when the helper cannot read the material properties; GetBrarerioDefinition
        /// turns that null into an empty string.
        /// </summary>
        public string getAquaMaterialDefinition(int mno, Material material)
        {
            DBUtils.MaterialProperties matProp;
            bool success = BrareRio.DBUtils.MaterialHelper.getMaterialProperties(material, out matProp);
            if (!success) return null;

            string res = getAquaMaterialDefinition(mno, material, matProp);
            return res;
        }

        private string getAquaMaterialDefinition(int mno, Material material, DBUtils.MaterialProperties matProp)
        {
            string res = string.Empty;

            // Concrete and PreCast share the concrete line, and any class without its own case
            // falls to the general line built from elastic and thermal values.
            var cls = matProp.Class;
            switch (cls)
            {
                case StructuralMaterialType.Concrete:
                case StructuralMaterialType.PreCast:
                    res = getConcreteAquaMaterialDefinition(mno, matProp.ConcreteCompression);
                    break;
                case StructuralMaterialType.Steel:
                    string subClass = matProp.SubClass != null ? matProp.SubClass : string.Empty;
                    BrarerioSteelType steelType;
                    // A null SubClass becomes empty and so falls to the default. Only the exact
                    // strings ReinforcingSteel and PrestressingSteel select the reinforcement or
                    // prestressing type.
                    switch (subClass)
                    {
                        case "ReinforcingSteel":
                            steelType = BrarerioSteelType.Reinforcement;
                            break;
                        case "PrestressingSteel":
                            steelType = BrarerioSteelType.Prestressing;
                            break;
                        default:
                            steelType = BrarerioSteelType.Steel;
                            break;
                    }

                    res = getSteelAquaMaterialDefinition(mno, steelType, matProp.YieldStress, matProp.TensileStrength);
                    break;
                case StructuralMaterialType.Aluminum:
                    BrarerioAluminiumType aluminiumType = BrarerioAluminiumType.Aluminium;
                    res = getAluminiumAquaMaterialDefinition(mno, aluminiumType, matProp.YieldStress, matProp.TensileStrength);
                    break;
                case StructuralMaterialType.Wood:
                    BrarerioWoodType woodType = BrarerioWoodType.Solid;
                    // The second wood value passed on is the material density divided by 100.
                    res = getWoodAquaMaterialDefinition(mno, woodType, matProp.WoodBendingStrength, matProp.Density / 100.0);
                    break;
                default:
                    // include general properties
                    res = getGeneralAquaMaterialDefinition(mno, matProp);
                    break;
            }

            return res;
        }
        private string getConcreteAquaMaterialDefinition(int mno, double compression)
        {
            // For example, mno 3 with compression 30 gives CONC 3 C FCN 30.0000, with the
            // separator taken from CabdExportEngine.CulturalInfo.
            string sst = string.Format("CONC {0} C FCN {1}", mno, ToAquaFormat(compression)); 
            return sst;
        }

        private string getSteelAquaMaterialDefinition(int mno, BrarerioSteelType tp, double yieldStress, double tensileStrength)
        {
            // Steel maps to S, Reinforcement maps to B, and any other type, here Prestressing,
            // maps to Y.
            string matType = tp == BrarerioSteelType.Steel ? "S" : (tp == BrarerioSteelType.Reinforcement ? "B" : "Y");

            string sst = string.Format("STEE {0} {1} FY {2} FT {3}", mno, matType, 
                ToAquaFormat(yieldStress), ToAquaFormat(tensileStrength) );
            return sst;
        }

        private string getAluminiumAquaMaterialDefinition(int mno, BrarerioAluminiumType tp, double yieldStress, double tensileStrength)
        {
            // Aluminium is written with the STEE keyword and the AL code; the type argument does
            // not change the text.
            string sst = string.Format("STEE {0} AL FY {1} FT {2}", mno, 
                ToAquaFormat(yieldStress), ToAquaFormat(tensileStrength));
            return sst;
        }

        private string getWoodAquaMaterialDefinition(int mno, BrarerioWoodType tp, double bendingStrength, double weigth)
        {
            // The class code C 14 is fixed text; only the number, the bending strength and the
            // density value come from the material.
            string sst = string.Format("TIMB {0} C 14 FM {1} {2}", 
                mno, ToAquaFormat(bendingStrength), ToAquaFormat(weigth));
            return sst;

        }

        private string getGeneralAquaMaterialDefinition(int mno, BrareRio.DBUtils.MaterialProperties matProp)
        {
            // Only the X-direction values of the Young modulus, Poisson ratio, shear modulus and
            // thermal expansion are written, together with the density.
            string sst = string.Format(@"MAT {0} E {1} MUE {2} G {3} GAM {4} ALFA {5}", 
                mno, ToAquaFormat(matProp.YoungModulusX), ToAquaFormat(matProp.PoissonRatioX), ToAquaFormat(matProp.ShearModulusX),
                ToAquaFormat(matProp.Density), ToAquaFormat(matProp.ThermalExpansionCoefficientX) );
            return sst;
        }

        private string ToAquaFormat(double v)
        {
            // Rounds to four decimals and always prints four, so 12.345678 becomes 12.3457 and 5
            // becomes 5.0000, with the separator taken from CulturalInfo.
            return Math.Round(v, 4).ToString("F4", CabdExportEngine.CulturalInfo);
        }
    }
}
