/*
 * Span kinds; Girder is an alias of GirderSystem, and both are zero.
 */
namespace BrareRio.Revit.Infra
{
    public enum SpanType
    {
        GirderSystem, 
        BeamsSystem,
        Girder = GirderSystem
    }
}
