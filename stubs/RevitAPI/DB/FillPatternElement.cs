// Stand-in for the Revit API: the element holding a fill pattern.
namespace Autodesk.Revit.DB
{
    public class FillPatternElement : Element
    {
        private FillPattern m_pattern;

        private FillPatternElement() { }

        public FillPattern GetFillPattern() => m_pattern;

        public static FillPatternElement Create(Document document, FillPattern fillPattern) =>
            document.add(new FillPatternElement { m_pattern = fillPattern, Name = fillPattern.Name });
    }
}
