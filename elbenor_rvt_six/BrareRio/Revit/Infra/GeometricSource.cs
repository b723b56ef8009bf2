/*
 * Geometry origin kinds; Undefined is zero and the others count up from one.
 */
namespace BrareRio.Revit.Infra
{
    public enum GeometricSource
    {
        Undefined = 0,
        AdaptiveComponent,
        FreeFormFamily,
        DirectShape,
        Form,
        FreeFormElement
    }
}
