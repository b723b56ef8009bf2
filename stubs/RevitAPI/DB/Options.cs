// Stand-in for the Revit API: the options for reading an element's geometry.
namespace Autodesk.Revit.DB
{
    public class Options
    {
        public View View { get; set; }
        public bool ComputeReferences { get; set; }
        public ViewDetailLevel DetailLevel { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
    }
}
