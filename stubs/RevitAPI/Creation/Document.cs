// Stand-in for the Revit API: the element factory of a project document.
namespace Autodesk.Revit.Creation
{
    public class Document : ItemFactoryBase
    {
        internal Document(Autodesk.Revit.DB.Document document) : base(document) { }
    }
}
