/*
 * Kinds of associated item, with None as the zero default.
 */
namespace BrareRio.Revit.Infra
{
    public enum AssociatedItemType
    {
        None = 0,
        CrossBeam = 1,
        TrussElement = 2
    }
}
