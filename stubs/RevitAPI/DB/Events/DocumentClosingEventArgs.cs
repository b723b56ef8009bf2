// Stand-in for the Revit API: the arguments of the event raised before a document is closed.
namespace Autodesk.Revit.DB.Events
{
    public class DocumentClosingEventArgs : RevitAPIPreDocEventArgs
    {
        public DocumentClosingEventArgs(Document document) : base(document) { DocumentId = document.id; }

        public int DocumentId { get; }
    }
}
