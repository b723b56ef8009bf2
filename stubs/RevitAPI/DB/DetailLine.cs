// Stand-in for the Revit API: a straight curve drawn in one view.
namespace Autodesk.Revit.DB
{
    public class DetailLine : DetailCurve
    {
        internal DetailLine() { }
    }
}
