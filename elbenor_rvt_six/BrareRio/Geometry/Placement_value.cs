namespace BrareRio.Geometry
{
    /// <summary>
    /// A placement record with the unique id of its placement.
    /// </summary>
    public class Placement_value
    {
        public Placement_value(string uid, SWIGTYPE_p_tagCDB_AXIS_PLC placement)
        {
            Uid = uid;
            Placement = placement;
        }

        internal string Uid { get; }
        internal SWIGTYPE_p_tagCDB_AXIS_PLC Placement { get; }
    }
}
