// Stand-in for the Revit API: how elements are copied: the handler asked when a copied type's name
// is taken in the target.
namespace Autodesk.Revit.DB
{
    public class CopyPasteOptions
    {
        internal IDuplicateTypeNamesHandler m_handler;

        public void SetDuplicateTypeNamesHandler(IDuplicateTypeNamesHandler handler) => m_handler = handler;
    }
}
