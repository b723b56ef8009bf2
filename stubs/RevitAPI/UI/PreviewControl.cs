// Stand-in for the Revit API: a control that shows a view of a document; nothing is drawn here.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public class PreviewControl : System.Windows.Controls.UserControl, IDisposable
    {
        public PreviewControl(Document document, ElementId viewId)
        {
            ViewId = viewId;
            UIView = new UIView(viewId);
        }

        public ElementId ViewId { get; }

        public UIView UIView { get; }

        public void Dispose() { }
    }
}
