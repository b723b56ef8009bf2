// Stand-in for the Revit API: a type of filled regions: its patterns and their colours.
namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Patterns default to no pattern and colours to black, and a duplicate takes all four
    /// settings.
    /// </summary>
    public class FilledRegionType : ElementType
    {
        public ElementId ForegroundPatternId { get; set; } = ElementId.InvalidElementId;

        public ElementId BackgroundPatternId { get; set; } = ElementId.InvalidElementId;

        public Color ForegroundPatternColor { get; set; } = new Color(0, 0, 0);

        public Color BackgroundPatternColor { get; set; } = new Color(0, 0, 0);

        internal override void copyTypeData(ElementType copy)
        {
            var type = (FilledRegionType)copy;
            type.ForegroundPatternId = ForegroundPatternId;
            type.BackgroundPatternId = BackgroundPatternId;
            type.ForegroundPatternColor = ForegroundPatternColor;
            type.BackgroundPatternColor = BackgroundPatternColor;
        }
    }
}
