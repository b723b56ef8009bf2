// Stand-in for the Revit API: a fabric sheet in a host: its wires, its place and, when bent, its
// bend profile.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public class FabricSheet : Element
    {
        internal List<Curve> m_majorWires = new List<Curve>();
        internal List<Curve> m_minorWires = new List<Curve>();
        internal CurveLoop m_bendProfile;

        public ElementId HostId { get; internal set; } = ElementId.InvalidElementId;

        public ElementId FabricAreaOwnerId { get; internal set; } = ElementId.InvalidElementId;

        public bool IsBent => m_bendProfile != null;

        public BentFabricBendDirection BentFabricBendDirection { get; internal set; }

        public XYZ BendFinalLoopOrientationVector { get; internal set; } = XYZ.BasisX;

        public IList<Curve> GetWireCenterlines() => m_majorWires.Concat(m_minorWires).ToList();

        public IList<Curve> GetWireCenterlines(WireDistributionDirection direction) =>
            (direction == WireDistributionDirection.Major ? m_majorWires : m_minorWires).ToList();

        internal Transform m_location = Transform.Identity;

        public Transform GetSheetLocation() => m_location;

        public CurveLoop GetBendProfile() => m_bendProfile;

        /// <summary>The stand-in keeps no fillets: the bend profile itself.</summary>
        public CurveLoop GetBendProfileWithFillets() => m_bendProfile;

        public ReinforcementRoundingManager GetReinforcementRoundingManager() => new FabricRoundingManager();
    }
}
