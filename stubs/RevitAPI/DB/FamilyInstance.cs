// Stand-in for the Revit API: a placed family instance, with its location and transform and the
// instance parameters of its family; an adaptive instance has a reference point for each placement
// point.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class FamilyInstance : Element
    {
        internal Transform m_transform = Transform.Identity;
        internal List<ElementId> m_placementPointIds = new List<ElementId>();

        public FamilySymbol Symbol { get; set; }

        /// <summary>What the instance is in the structure; non-structural unless placed as structural.</summary>
        public Structure.StructuralType StructuralType { get; internal set; }

        public Transform GetTotalTransform() => m_transform;

        public Transform GetTransform() => m_transform;

        /// <summary>The facing is not kept here (nothing reads it): it can always be turned.</summary>
        public bool flipFacing() => true;

        /// <summary>Nested instances are not made here: none.</summary>
        public ICollection<ElementId> GetSubComponentIds() => new List<ElementId>();

        /// <summary>Null: the references named in the family document are not carried to instances here.</summary>
        public Reference GetReferenceByName(string name) => null;

        public IList<FamilyPointPlacementReference> GetFamilyPointPlacementReferences() =>
            m_placementPointIds.Select(Document.GetElement).OfType<ReferencePoint>().Select(p => new FamilyPointPlacementReference(p)).ToList();

        internal override void transformBy(Transform transform)
        {
            base.transformBy(transform);
            m_transform = transform.Multiply(m_transform);
        }
    }
}
