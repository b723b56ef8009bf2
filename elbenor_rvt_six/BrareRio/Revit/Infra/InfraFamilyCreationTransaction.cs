using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// The transaction in which the add-in changes a family document it has opened for editing.
    /// </summary>
    public class InfraFamilyCreationTransaction : Transaction
    {
        public InfraFamilyCreationTransaction(Document document, string name) : base(document, name)
        {
        }
    }
}
