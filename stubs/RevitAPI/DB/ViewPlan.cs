// Stand-in for the Revit API: a plan view.
namespace Autodesk.Revit.DB
{
    public class ViewPlan : View
    {
        public ViewPlan() : base(ViewType.FloorPlan) { }
    }
}
