// Stand-in for the Revit API: the class of a structural asset.
namespace Autodesk.Revit.DB
{
    public enum StructuralAssetClass
    {
        Undefined,
        Basic,
        Generic,
        Metal,
        Concrete,
        Wood,
        Liquid,
        Gas,
        Plastic
    }
}
