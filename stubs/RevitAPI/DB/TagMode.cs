// Stand-in for the Revit API: what a tag is added by.
namespace Autodesk.Revit.DB
{
    public enum TagMode
    {
        TM_ADDBY_CATEGORY,
        TM_ADDBY_MULTICATEGORY,
        TM_ADDBY_MATERIAL
    }
}
