// Stand-in for the Revit API: the element holding a line pattern.
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class LinePatternElement : Element
    {
        private LinePattern m_pattern;

        private LinePatternElement() { }

        public LinePattern GetLinePattern() => m_pattern;

        /// <summary>Null when the id names no line pattern of the document.</summary>
        public static LinePattern GetLinePattern(Document document, ElementId id) => (document.GetElement(id) as LinePatternElement)?.m_pattern;

        public static LinePatternElement Create(Document document, LinePattern linePattern) =>
            document.add(new LinePatternElement { m_pattern = linePattern, Name = linePattern.Name });

        /// <summary>Null when the document has no line pattern of this name.</summary>
        public static LinePatternElement GetLinePatternElementByName(Document document, string name) =>
            document.elements.OfType<LinePatternElement>().FirstOrDefault(e => e.Name == name);
    }
}
