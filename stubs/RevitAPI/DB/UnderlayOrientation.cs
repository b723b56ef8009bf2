// Stand-in for the Revit API: which way a plan view's underlay looks.
namespace Autodesk.Revit.DB
{
    public enum UnderlayOrientation
    {
        LookingDown,
        LookingUp
    }
}
