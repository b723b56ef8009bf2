// Stand-in for the Revit API: the element factory of a family document: reference points, curves
// through them, radial dimensions and loft forms (which hold their profiles; their solid is not
// computed here).
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Creation
{
    public class FamilyItemFactory : ItemFactoryBase
    {
        internal FamilyItemFactory(Autodesk.Revit.DB.Document document) : base(document) { }

        public ReferencePoint NewReferencePoint(XYZ worldPosition) => m_document.add(new ReferencePoint { Position = worldPosition });

        public ReferencePoint NewReferencePoint(Transform coordinateSystem)
        {
            var point = m_document.add(new ReferencePoint());
            point.SetCoordinateSystem(coordinateSystem);
            return point;
        }

        public ReferencePoint NewReferencePoint(PointElementReference pointElementReference)
        {
            var point = m_document.add(new ReferencePoint());
            point.SetPointElementReference(pointElementReference);
            return point;
        }

        /// <summary>A line through two points, a spline through more.</summary>
        public CurveByPoints NewCurveByPoints(ReferencePointArray points)
        {
            var positions = new System.Collections.Generic.List<XYZ>();
            foreach (var p in points)
                positions.Add(p.Position);
            var curve = m_document.add(new CurveByPoints(points));
            curve.GeometryCurve = positions.Count == 2 ? (Curve)Line.CreateBound(positions[0], positions[1]) : HermiteSpline.Create(positions, false);
            return curve;
        }

        public Dimension NewRadialDimension(View view, Reference arcRef, XYZ pt)
        {
            var references = new ReferenceArray();
            references.Append(arcRef);
            var arc = arcRef.geometryObject as Arc ?? (m_document.GetElement(arcRef.ElementId) as CurveElement)?.GeometryCurve as Arc;
            return m_document.add(new Dimension(m_document, view, Line.CreateUnbound(pt, view?.RightDirection ?? XYZ.BasisX), references, DimensionShape.Radial)
            {
                Value = arc?.Radius
            });
        }

        public Form NewLoftForm(bool isSolid, ReferenceArrayArray profiles) => m_document.add(new Form(profiles) { IsSolid = isSolid });
    }
}
