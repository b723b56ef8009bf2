// Stand-in for the Revit API: the kind of a structural material.
namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralMaterialType
    {
        Undefined,
        Steel,
        Concrete,
        PreCast,
        Wood,
        Other,
        Aluminum,
        Generic
    }
}
