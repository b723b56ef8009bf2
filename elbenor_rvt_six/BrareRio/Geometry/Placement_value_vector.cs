/*
 * A growable list of placement records with every List operation inherited unchanged.
 */
using System.Collections.Generic;

namespace BrareRio.Geometry
{
    public class Placement_value_vector : List<Placement_value>
    {
    }
}
