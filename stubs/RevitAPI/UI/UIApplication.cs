// Stand-in for the Revit API: the running host's UI, with its active document.
namespace Autodesk.Revit.UI
{
    public class UIApplication
    {
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application) { Application = application; }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }

        /// <summary>The document the user works in, kept by the application: every UIApplication of it sees
        /// the same. Another document made active shows its active view.</summary>
        public UIDocument ActiveUIDocument
        {
            get => Application.m_activeUIDocument;
            set
            {
                var previous = Application.m_activeUIDocument?.ActiveView;
                Application.m_activeUIDocument = value;
                Application.activateView(previous, value?.ActiveView);
            }
        }

        /// <summary>The document of the file becomes the active one.</summary>
        public UIDocument OpenAndActivateDocument(string fileName) => ActiveUIDocument = new UIDocument(Application.OpenDocumentFile(fileName));

        /// <summary>Never raised: the host shows no dialog boxes here.</summary>
        public event System.EventHandler<Events.DialogBoxShowingEventArgs> DialogBoxShowing;
    }
}
