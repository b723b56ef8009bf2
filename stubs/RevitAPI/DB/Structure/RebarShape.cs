// Stand-in for the Revit API: a rebar shape: its style and its segments, each a line or an arc.
// A shape matches curves that follow its segments one by one.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public class RebarShape : ElementType
    {
        private List<Type> m_segments = new List<Type>();
        private RebarShapeDefinition m_definition;

        public RebarStyle RebarStyle { get; private set; }

        public RebarShapeDefinition GetRebarShapeDefinition() => m_definition;

        /// <summary>The stand-in's shapes are planar: none has a multiplanar definition.</summary>
        public RebarShapeMultiplanarDefinition GetMultiplanarDefinition() => null;

        internal bool matches(IList<Curve> curves) =>
            curves.Count == m_segments.Count && curves.Select(segment).SequenceEqual(m_segments);

        private static Type segment(Curve curve) => curve is Arc ? typeof(Arc) : typeof(Line);

        internal static RebarShape findMatching(Document doc, RebarStyle style, IList<Curve> curves) =>
            doc.elements.OfType<RebarShape>().FirstOrDefault(shape => shape.RebarStyle == style && shape.matches(curves));

        /// <summary>A new shape of the document whose segments are those of the curves, as the host
        /// makes when no shape matches.</summary>
        internal static RebarShape createMatching(Document doc, RebarStyle style, IList<Curve> curves)
        {
            var shape = doc.add(new RebarShape());
            shape.RebarStyle = style;
            shape.m_segments = curves.Select(segment).ToList();
            shape.m_definition = curves.Count == 1 && curves[0] is Arc ? new RebarShapeDefinitionByArc(RebarShapeDefinitionByArcType.Arc) : new RebarShapeDefinition();
            shape.Name = $"Shape {shape.Id.IntegerValue}";
            return shape;
        }
    }
}
