// Stand-in for the Revit API: a document as the user interface sees it, with its selection and
// active view.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection(document);
        }

        public Document Document { get; }

        public Selection.Selection Selection { get; }

        public UIApplication Application => new UIApplication(Document.Application) { ActiveUIDocument = this };

        /// <summary>A view made active in the active document is the host's active view.</summary>
        public View ActiveView
        {
            get => Document.ActiveView;
            set
            {
                var previous = Document.ActiveView;
                Document.ActiveView = value;
                if (Document.Application.m_activeUIDocument?.Document == Document)
                    Document.Application.activateView(previous, value);
            }
        }

        public View ActiveGraphicalView => Document.ActiveView;

        /// <summary>Nothing is drawn here.</summary>
        public void RefreshActiveView() { }

        /// <summary>The window of the active view; none without one.</summary>
        public System.Collections.Generic.IList<UIView> GetOpenUIViews() =>
            ActiveView == null ? new System.Collections.Generic.List<UIView>() : new System.Collections.Generic.List<UIView> { new UIView(ActiveView.Id) };
    }
}
