// Stand-in for the Revit API: a reference point element.
namespace Autodesk.Revit.DB
{
    public class ReferencePoint : Element
    {
        public XYZ Position { get; set; }
    }
}
