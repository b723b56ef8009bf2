// Stand-in for the Revit API: a type of text notes.
namespace Autodesk.Revit.DB
{
    public class TextNoteType : ElementType
    {
    }
}
