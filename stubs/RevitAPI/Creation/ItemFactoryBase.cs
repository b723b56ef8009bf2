// Stand-in for the Revit API: what both element factories of a document create.
namespace Autodesk.Revit.Creation
{
    public class ItemFactoryBase
    {
        internal readonly Autodesk.Revit.DB.Document m_document;

        internal ItemFactoryBase(Autodesk.Revit.DB.Document document) { m_document = document; }
    }
}
