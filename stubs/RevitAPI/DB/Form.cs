// Stand-in for the Revit API: a form of a family lofted through profiles of references; it holds
// them, its solid is not computed here.
namespace Autodesk.Revit.DB
{
    public class Form : GenericForm
    {
        internal Form(ReferenceArrayArray profiles) { Profiles = profiles; }

        internal ReferenceArrayArray Profiles { get; }
    }
}
