// Stand-in for the Revit API: how a document is saved under a new name.
namespace Autodesk.Revit.DB
{
    public class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }

        public int MaximumBackups { get; set; }
    }
}
