/*
 * A list of vertical profile points, with List's members and nothing added.
 */
using System.Collections.Generic;

namespace BrareRio.Geometry
{
    public class VtbRecord_Vector : List<VtbRecord>
    {
    }
}
