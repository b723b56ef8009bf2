// Stand-in for the Revit API: a view as a window of the user interface; nothing is drawn, it
// records its zoom.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public class UIView
    {
        internal UIView(ElementId viewId) { ViewId = viewId; }

        public ElementId ViewId { get; }

        internal double zoom { get; private set; } = 1;

        internal bool isClosed { get; private set; }

        public void ZoomToFit() => zoom = 1;

        public void Zoom(double zoomFactor) => zoom *= zoomFactor;

        public void Close() => isClosed = true;
    }
}
