// Stand-in for the Revit API: a form of a family lofted through profiles of references; it holds
// them, its solid is not computed here.
namespace Autodesk.Revit.DB
{
    public class Form : GenericForm
    {
        internal Form(ReferenceArrayArray profiles) { Profiles = profiles; }

        internal ReferenceArrayArray Profiles { get; }

        public int ProfileCount => Profiles.Size;

        /// <summary>The references of the profile's curves; a profile here is one curve loop.</summary>
        public ReferenceArray get_CurveLoopReferencesOnProfile(int profile, int curveLoop) => Profiles.get_Item(profile);
    }
}
