// Stand-in for the Revit API: a structural truss of a truss type along a curve; it records which of
// its chords are detached.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Structure
{
    public class Truss : Element
    {
        private readonly HashSet<TrussChordLocation> m_detachedChords = new HashSet<TrussChordLocation>();

        private Truss() { }

        /// <summary>The truss along the curve, on the sketch plane, in the truss category.</summary>
        public static Truss Create(Document document, ElementId trussTypeId, ElementId sketchPlaneId, Curve curve)
        {
            var truss = new Truss { m_typeId = trussTypeId, m_categoryId = new ElementId(BuiltInCategory.OST_StructuralTruss) };
            truss.Location = new LocationCurve(truss, curve);
            return document.add(truss);
        }

        public TrussType TrussType
        {
            get => Document?.GetElement(m_typeId) as TrussType;
            set => m_typeId = value.Id;
        }

        public void DetachChord(TrussChordLocation location) => m_detachedChords.Add(location);
    }
}
