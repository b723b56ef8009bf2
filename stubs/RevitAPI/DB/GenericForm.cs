// Stand-in for the Revit API: a form of a family, solid or void.
namespace Autodesk.Revit.DB
{
    public abstract class GenericForm : CombinableElement
    {
        public bool IsSolid { get; internal set; } = true;
    }
}
