// Stand-in for the Revit API: the element factory of a project document.
namespace Autodesk.Revit.Creation
{
    public class Document : ItemFactoryBase
    {
        internal Document(Autodesk.Revit.DB.Document document) : base(document) { }

        /// <summary>A floor of the outline; its slab is not computed.</summary>
        public Autodesk.Revit.DB.Floor NewFloor(Autodesk.Revit.DB.CurveArray profile, bool structural) => m_document.add(new Autodesk.Revit.DB.Floor());
    }
}
