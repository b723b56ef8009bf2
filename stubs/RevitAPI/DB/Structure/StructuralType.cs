// Stand-in for the Revit API: the structural use of a family instance.
namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        NonStructural = 0,
        Beam = 1,
        Column = 3,
        Footing = 4,
        UnknownFraming = 5
    }
}
