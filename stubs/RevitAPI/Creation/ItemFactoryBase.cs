// Stand-in for the Revit API: what both element factories of a document create: the element is
// stored in the document with what it was given.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Creation
{
    public class ItemFactoryBase
    {
        internal readonly Autodesk.Revit.DB.Document m_document;

        internal ItemFactoryBase(Autodesk.Revit.DB.Document document) { m_document = document; }

        public Dimension NewDimension(View view, Line line, ReferenceArray references) =>
            m_document.add(new Dimension(m_document, view, line, references, DimensionShape.Linear));

        /// <summary>An alignment: a dimension of no length between the two references.</summary>
        public Dimension NewAlignment(View view, Reference reference1, Reference reference2)
        {
            // Revit throws when the two references are not geometrically aligned; here any two
            // references make an alignment.
            var references = new ReferenceArray();
            references.Append(reference1);
            references.Append(reference2);
            var p = reference1.point(m_document) ?? XYZ.Zero;
            return m_document.add(new Dimension(m_document, view, Line.CreateUnbound(p, view?.RightDirection ?? XYZ.BasisX), references, DimensionShape.Linear) { Value = 0 });
        }

        public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
        {
            var curve = m_document.add(geometryCurve is Line ? new DetailLine() : new DetailCurve());
            curve.OwnerViewId = view.Id;
            curve.GeometryCurve = geometryCurve;
            return curve;
        }

        public DetailCurveArray NewDetailCurveArray(View view, CurveArray curves)
        {
            var created = new DetailCurveArray();
            foreach (var curve in curves)
                created.Append(NewDetailCurve(view, curve));
            return created;
        }

        public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane)
        {
            // Revit throws when the curve does not lie in the sketch plane; this method stores the
            // curve and the plane as given, without that check.
            var curve = m_document.add(geometryCurve is Line ? new ModelLine() : new ModelCurve());
            curve.GeometryCurve = geometryCurve;
            curve.SketchPlane = sketchPlane;
            return curve;
        }

        public ReferencePlane NewReferencePlane(XYZ bubbleEnd, XYZ freeEnd, XYZ cutVec, View pView) =>
            m_document.add(new ReferencePlane(bubbleEnd, freeEnd, cutVec));

        /// <summary>A view-based instance of the symbol at the point.</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, View specView) =>
            place(symbol, specView, i => new LocationPoint(i, location));

        /// <summary>An instance of the symbol at the point, of the structural type.</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Autodesk.Revit.DB.Structure.StructuralType structuralType)
        {
            var instance = place(symbol, null, i => new LocationPoint(i, location));
            instance.StructuralType = structuralType;
            return instance;
        }

        /// <summary>A view-based instance of the symbol along the line.</summary>
        public FamilyInstance NewFamilyInstance(Line line, FamilySymbol symbol, View specView) =>
            place(symbol, specView, i => new LocationCurve(i, line));

        private FamilyInstance place(FamilySymbol symbol, View view, System.Func<Element, Location> location)
        {
            var instance = symbol.withInstanceParameters(new FamilyInstance { Symbol = symbol, m_typeId = symbol.Id, m_categoryId = symbol.m_categoryId, Name = symbol.Name, OwnerViewId = view?.Id ?? ElementId.InvalidElementId });
            instance.Location = location(instance);
            if (instance.Location is LocationPoint lp)
                instance.m_transform = Transform.CreateTranslation(lp.Point);
            return m_document.add(instance);
        }

        /// <summary>A structural instance of the symbol along the curve, on the level.</summary>
        public FamilyInstance NewFamilyInstance(Curve curve, FamilySymbol symbol, Level level, Autodesk.Revit.DB.Structure.StructuralType structuralType)
        {
            var instance = place(symbol, null, i => new LocationCurve(i, curve));
            instance.LevelId = level?.Id ?? ElementId.InvalidElementId;
            instance.StructuralType = structuralType;
            return instance;
        }
    }
}
