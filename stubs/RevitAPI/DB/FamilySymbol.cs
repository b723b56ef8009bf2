// Stand-in for the Revit API: a type of a family.
namespace Autodesk.Revit.DB
{
    public class FamilySymbol : ElementType
    {
        internal FamilySymbol(Family family) { Family = family; }

        public Family Family { get; }

        public bool IsActive { get; private set; }

        public void Activate() => IsActive = true;
    }
}
