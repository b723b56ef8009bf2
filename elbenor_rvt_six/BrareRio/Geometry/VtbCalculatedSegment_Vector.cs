using System.Collections.Generic;

namespace BrareRio.Geometry
{
    /// <summary>
    /// The pieces of a vertical profile in station order, with the profile points they were
    /// calculated from.
    /// </summary>
    public class VtbCalculatedSegment_Vector : List<VtbCalculatedSegment>
    {
        internal List<VtbRecord> Records { get; set; } = new List<VtbRecord>();
    }
}
