// Stand-in for the Revit API: the type of a truss, a symbol of a structural truss family.
namespace Autodesk.Revit.DB.Structure
{
    public class TrussType : FamilySymbol
    {
        internal TrussType(Family family) : base(family) { }
    }
}
