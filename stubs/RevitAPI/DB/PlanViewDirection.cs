// Stand-in for the Revit API: the direction a plan view looks.
namespace Autodesk.Revit.DB
{
    public enum PlanViewDirection
    {
        Down,
        Up
    }
}
