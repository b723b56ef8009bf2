// Stand-in for the Revit API: a grid line along a line or an arc.
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Grid : Element
    {
        private Grid() { }

        public Curve Curve { get; private set; }

        /// <summary>The box around the grid's curve, reaching up and down to the document's levels
        /// (a grid spans the levels).</summary>
        public Outline GetExtents()
        {
            var pts = Curve.Tessellate();
            var outline = new Outline(pts[0], pts[0]);
            foreach (var p in pts)
                outline.AddPoint(p);
            foreach (var level in Document.elements.OfType<Level>())
                outline.AddPoint(new XYZ(pts[0].X, pts[0].Y, level.Elevation));
            return outline;
        }

        public static Grid Create(Document document, Line line) => create(document, line);

        public static Grid Create(Document document, Arc arc) => create(document, arc);

        internal static Grid create(Document document, Curve curve) => document.add(new Grid { Curve = curve });
    }
}
