/*
 * Four int-backed alignment positions, numbered 0 to 3 in declaration order.
 */
namespace BrareRio.Revit.Infra
{
    public enum AlignmentPosition : int
    {
        Project, 
        Shared,
        Internal,
        AlignmentLocation,
    }
}
