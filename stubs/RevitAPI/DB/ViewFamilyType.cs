// Stand-in for the Revit API: a type of views of one view family.
namespace Autodesk.Revit.DB
{
    public class ViewFamilyType : ElementType
    {
        internal ViewFamilyType(ViewFamily viewFamily) { ViewFamily = viewFamily; }

        public ViewFamily ViewFamily { get; }
    }
}
