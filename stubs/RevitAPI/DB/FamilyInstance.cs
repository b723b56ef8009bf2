// Stand-in for the Revit API: a placed family instance.
using System.Collections.Generic;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    public class FamilyInstance : Element
    {
        internal Transform m_transform = Transform.Identity;
        internal List<ElementId> m_placementPointIds = new List<ElementId>();

        public FamilySymbol Symbol { get; set; }

        public Transform GetTotalTransform() => m_transform;
    }
}
