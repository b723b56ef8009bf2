// Stand-in for the Revit API: the running host's UI, with its active document.
namespace Autodesk.Revit.UI
{
    public class UIApplication
    {
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application) { Application = application; }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }

        public UIDocument ActiveUIDocument { get; set; }

        /// <summary>The document of the file becomes the active one.</summary>
        public UIDocument OpenAndActivateDocument(string fileName) => ActiveUIDocument = new UIDocument(Application.OpenDocumentFile(fileName));

        /// <summary>Never raised: the host shows no dialog boxes here.</summary>
        public event System.EventHandler<Events.DialogBoxShowingEventArgs> DialogBoxShowing;
    }
}
