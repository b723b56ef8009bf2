// Stand-in for the Revit API: the arguments of the event raised before a document is saved under a new name.
namespace Autodesk.Revit.DB.Events
{
    public class DocumentSavingAsEventArgs : RevitAPIPreDocEventArgs
    {
        public DocumentSavingAsEventArgs(Document document) : base(document) { }
    }
}
