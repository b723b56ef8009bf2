// Stand-in for the Revit API: the running host's UI, with its active document.
namespace Autodesk.Revit.UI
{
    public class UIApplication
    {
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application) { Application = application; }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }

        /// <summary>The host's active document: a UI application made later for the same application has it too.</summary>
        public UIDocument ActiveUIDocument
        {
            get => m_activeUIDocument ?? Application?.activeUIDocument as UIDocument;
            set { m_activeUIDocument = value; if (Application != null) Application.activeUIDocument = value; }
        }

        private UIDocument m_activeUIDocument;

        /// <summary>The document of the file becomes the active one.</summary>
        public UIDocument OpenAndActivateDocument(string fileName) => ActiveUIDocument = new UIDocument(Application.OpenDocumentFile(fileName));

        /// <summary>Never raised: the host shows no dialog boxes here.</summary>
        public event System.EventHandler<Events.DialogBoxShowingEventArgs> DialogBoxShowing;
    }
}
