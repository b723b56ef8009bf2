using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// The transaction in which the add-in writes its data into a document.
    /// </summary>
    public class InfraImportTransaction : Transaction
    {
        public InfraImportTransaction(Document document, string name) : base(document, name)
        {
        }
    }
}
