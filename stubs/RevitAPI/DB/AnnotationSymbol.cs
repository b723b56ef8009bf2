// Stand-in for the Revit API: an instance of an annotation family, placed in a view.
namespace Autodesk.Revit.DB
{
    public class AnnotationSymbol : FamilyInstance
    {
        internal AnnotationSymbol() { }
    }
}
