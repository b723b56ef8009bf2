// Stand-in for the Revit API: what the host hands a command when it runs.
namespace Autodesk.Revit.UI
{
    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }

        public UIApplication Application { get; }

        /// <summary>The values a command keeps in the host's journal for a replay.</summary>
        public System.Collections.Generic.IDictionary<string, string> JournalData { get; set; } = new System.Collections.Generic.Dictionary<string, string>();
    }
}
