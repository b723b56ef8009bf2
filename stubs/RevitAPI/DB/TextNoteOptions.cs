// Stand-in for the Revit API: how a text note is made: its type and alignment.
namespace Autodesk.Revit.DB
{
    public class TextNoteOptions
    {
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        public HorizontalTextAlignment HorizontalAlignment { get; set; }

        public VerticalTextAlignment VerticalAlignment { get; set; }
    }
}
