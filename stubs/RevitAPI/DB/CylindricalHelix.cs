// Stand-in for the Revit API: a helix curve, known here by its type only.
namespace Autodesk.Revit.DB
{
    public abstract class CylindricalHelix : Curve
    {
        private CylindricalHelix() : base(0, 1) { }
    }
}
