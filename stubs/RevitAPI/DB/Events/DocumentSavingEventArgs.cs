// Stand-in for the Revit API: the arguments of the event raised before a document is saved.
namespace Autodesk.Revit.DB.Events
{
    public class DocumentSavingEventArgs : RevitAPIPreDocEventArgs
    {
        public DocumentSavingEventArgs(Document document) : base(document) { }
    }
}
