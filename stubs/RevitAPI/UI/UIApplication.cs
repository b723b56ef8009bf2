// Stand-in for the Revit API: the running host's UI, with its active document.
namespace Autodesk.Revit.UI
{
    public class UIApplication
    {
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application) { Application = application; }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }

        /// <summary>The application's active document: one host shows one at a time, whichever
        /// UIApplication of it asks.</summary>
        public UIDocument ActiveUIDocument
        {
            get => s_active.GetValue(Application, a => new UIDocument[1])[0];
            set => s_active.GetValue(Application, a => new UIDocument[1])[0] = value;
        }

        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Autodesk.Revit.ApplicationServices.Application, UIDocument[]> s_active =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Autodesk.Revit.ApplicationServices.Application, UIDocument[]>();

        /// <summary>The document of the file becomes the active one.</summary>
        public UIDocument OpenAndActivateDocument(string fileName) => ActiveUIDocument = new UIDocument(Application.OpenDocumentFile(fileName));

        /// <summary>Never raised: the host shows no dialog boxes here.</summary>
        public event System.EventHandler<Events.DialogBoxShowingEventArgs> DialogBoxShowing;
    }
}
