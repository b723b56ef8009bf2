/*
 * Family component parts; Unassigned comes first and so is the zero default.
 */
namespace BrareRio.Revit.Infra
{
    public enum FamilyComponentPart
    {
        Unassigned,
        GirderReference,
        GirderSystem,
        HiddenLines
    }
}
