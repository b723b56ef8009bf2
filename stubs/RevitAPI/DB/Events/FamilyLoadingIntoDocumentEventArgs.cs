// Stand-in for the Revit API: the arguments of the event raised before a family is loaded into a document.
namespace Autodesk.Revit.DB.Events
{
    public class FamilyLoadingIntoDocumentEventArgs : RevitAPIPreDocEventArgs
    {
        public FamilyLoadingIntoDocumentEventArgs(Document document, string familyName) : base(document) { FamilyName = familyName; }

        public string FamilyName { get; }
    }
}
