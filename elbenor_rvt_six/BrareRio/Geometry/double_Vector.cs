/*
 * A list of double values, with List's members and nothing added.
 */
using System.Collections.Generic;

namespace BrareRio.Geometry
{
    public class double_Vector : List<double>
    {
    }
}
