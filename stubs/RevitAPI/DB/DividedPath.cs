// Stand-in for the Revit API: a path along the curves of its references divided by a layout rule;
// its geometry is the points of the division, each with a reference to the path.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class DividedPath : Element
    {
        private readonly List<Reference> m_references;

        private DividedPath(IEnumerable<Reference> references) { m_references = new List<Reference>(references); }

        public SpacingRuleLayout SpacingRuleLayout { get; set; } = SpacingRuleLayout.FixedNumber;

        public int FixedNumberOfPoints { get; set; } = 2;

        public double Distance { get; set; }

        public double MaximumDistance { get; set; }

        public SpacingRuleJustification SpacingRuleJustification { get; set; } = SpacingRuleJustification.Beginning;

        public double BeginningIndent { get; set; }

        public double EndIndent { get; set; }

        public bool DisplayNodes { get; set; } = true;

        public bool DisplayNodeNumbers { get; set; }

        public bool DisplayReferenceCurves { get; set; } = true;

        /// <summary>
        /// This stub accepts any list of references, with no check, unlike Revit, which throws for
        /// references that cannot make a divided path; references to no curve are dropped later,
        /// when the curves are gathered.
        /// </summary>
        public static DividedPath Create(Document document, IList<Reference> curveReferences) => document.add(new DividedPath(curveReferences));

        private List<Curve> curves() => m_references
            .Select(r => r.geometryObject as Curve ?? (Document.GetElement(r.ElementId) as CurveElement)?.GeometryCurve)
            .Where(c => c != null).ToList();

        private double length => curves().Sum(c => c.Length);

        public bool IsValidBeginningIndent(double indent) => indent >= 0 && indent + EndIndent < length;

        public bool IsValidEndIndent(double indent) => indent >= 0 && BeginningIndent + indent < length;

        /// <summary>The distances along the path of its points.</summary>
        private IEnumerable<double> stations()
        {
            double from = BeginningIndent, to = length - EndIndent, span = to - from;
            if (span <= 0)
                yield break;
            int parts;
            switch (SpacingRuleLayout)
            {
                case SpacingRuleLayout.FixedNumber:
                    if (FixedNumberOfPoints == 1)
                    {
                        yield return from + span / 2;
                        yield break;
                    }
                    parts = FixedNumberOfPoints - 1;
                    break;
                case SpacingRuleLayout.MaximumSpacing:
                    parts = Math.Max(1, (int)Math.Ceiling(span / MaximumDistance - 1e-9));
                    break;
                case SpacingRuleLayout.FixedDistance:
                    var count = (int)Math.Floor(span / Distance + 1e-9);
                    var start = SpacingRuleJustification == SpacingRuleJustification.End ? to - count * Distance
                        : SpacingRuleJustification == SpacingRuleJustification.Center ? from + (span - count * Distance) / 2 : from;
                    for (var i = 0; i <= count; ++i)
                        yield return start + i * Distance;
                    yield break;
                default:
                    yield break;
            }
            for (var i = 0; i <= parts; ++i)
                yield return from + span * i / parts;
        }

        /// <summary>The points of the division.</summary>
        public new GeometryElement get_Geometry(Options options)
        {
            var path = curves();
            var points = new List<GeometryObject>();
            var index = 0;
            foreach (var s in stations())
            {
                var rest = s;
                var curve = path.FirstOrDefault(c => (rest -= c.Length) <= 1e-9) ?? path.Last();
                var along = curve.Length + rest;
                var p = curve.Evaluate(curve.Length > 0 ? Math.Max(0, Math.Min(1, along / curve.Length)) : 0, true);
                points.Add(Point.create(p, new Reference(this, null, ++index)));
            }
            return new GeometryElement(points);
        }
    }
}
