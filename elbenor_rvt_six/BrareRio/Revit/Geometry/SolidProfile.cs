using Autodesk.Revit.DB;

namespace BrareRio.Revit.Geometry
{
    /// <summary>
    /// A cross-section of a solid: its boundary and its frame (origin on the guiding curve, Z along
    /// the section normal).
    /// </summary>
    public class SolidProfile
    {
        public PolyCurve Boundary { get; set; }

        public Transform XForm { get; set; }
    }
}
