/*
 * A list of SWIGTYPE_p_tagCDB_AXIS_PRP items, with List's members and nothing added.
 */
using System.Collections.Generic;

namespace BrareRio.Geometry
{
    public class Variable_Vector : List<SWIGTYPE_p_tagCDB_AXIS_PRP>
    {
    }
}
