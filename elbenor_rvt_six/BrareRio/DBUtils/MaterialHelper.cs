using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// The material of an element and the structural properties of a material.
    /// </summary>
    public static class MaterialHelper
    {
        /// <summary>
        /// Revit keeps stresses in kg/(ft·s²): 1 N/mm² is 304800 of them.
        /// </summary>
        private const double c_stressPerMegapascal = 1.0e6 * Utils.Units.FT_2_M_FAC;

        /// <summary>
        /// Revit keeps densities in kg/ft³: 1 kg/ft³ is 35.3147 kg/m³.
        /// </summary>
        private const double c_densityPerInternal = 1.0 / (Utils.Units.FT_2_M_FAC * Utils.Units.FT_2_M_FAC * Utils.Units.FT_2_M_FAC);

        /// <summary>
        /// The structural material of the element, else its material, each looked up on the element
        /// and then on its type; InvalidElementId when there is none.
        /// </summary>
        public static ElementId getElementMaterial(Element element)
        {
            var sources = new[] { element, element.Document?.GetElement(element.GetTypeId()) };
            foreach (var source in sources)
            {
                foreach (var parameterId in new[] { BuiltInParameter.STRUCTURAL_MATERIAL_PARAM, BuiltInParameter.MATERIAL_ID_PARAM })
                {
                    var id = source?.get_Parameter(parameterId)?.AsElementId();
                    if (id != null && id != ElementId.InvalidElementId)
                        return id;
                }
            }
            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// Reads the structural asset of the material; false, with no properties, when the material
        /// has none.
        /// </summary>
        public static bool getMaterialProperties(Material material, out MaterialProperties properties)
        {
            properties = null;
            var assetElement = material?.Document?.GetElement(material.StructuralAssetId) as PropertySetElement;
            var asset = assetElement?.GetStructuralAsset();
            if (asset == null)
                return false;

            properties = new MaterialProperties
            {
                Class = getStructuralMaterialType(asset),
                SubClass = asset.SubClass,
                ConcreteCompression = asset.ConcreteCompression / c_stressPerMegapascal,
                YieldStress = asset.MinimumYieldStress / c_stressPerMegapascal,
                TensileStrength = asset.MinimumTensileStrength / c_stressPerMegapascal,
                WoodBendingStrength = asset.WoodBendingStrength / c_stressPerMegapascal,
                Density = asset.Density * c_densityPerInternal,
                YoungModulusX = asset.YoungModulus.X / c_stressPerMegapascal,
                PoissonRatioX = asset.PoissonRatio.X,
                ShearModulusX = asset.ShearModulus.X / c_stressPerMegapascal,
                ThermalExpansionCoefficientX = asset.ThermalExpansionCoefficient.X
            };
            return true;
        }

        /// <summary>
        /// A metal is steel unless its subclass names aluminum.
        /// </summary>
        private static StructuralMaterialType getStructuralMaterialType(StructuralAsset asset)
        {
            switch (asset.StructuralAssetClass)
            {
                case StructuralAssetClass.Concrete:
                    return StructuralMaterialType.Concrete;
                case StructuralAssetClass.Metal:
                    return string.Equals(asset.SubClass, "Aluminum", StringComparison.OrdinalIgnoreCase)
                        ? StructuralMaterialType.Aluminum
                        : StructuralMaterialType.Steel;
                case StructuralAssetClass.Wood:
                    return StructuralMaterialType.Wood;
                case StructuralAssetClass.Generic:
                    return StructuralMaterialType.Generic;
                case StructuralAssetClass.Undefined:
                    return StructuralMaterialType.Undefined;
                default:
                    return StructuralMaterialType.Other;
            }
        }
    }
}
