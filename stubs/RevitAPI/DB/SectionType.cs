// Stand-in for the Revit API: a section of a table.
namespace Autodesk.Revit.DB
{
    public enum SectionType
    {
        None = -1,
        Header,
        Body,
        Summary,
        Footer
    }
}
