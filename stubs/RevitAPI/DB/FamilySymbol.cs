// Stand-in for the Revit API: the type of a family instance, holding the geometry it is given.
namespace Autodesk.Revit.DB
{
    public class FamilySymbol : Element
    {
    }
}
