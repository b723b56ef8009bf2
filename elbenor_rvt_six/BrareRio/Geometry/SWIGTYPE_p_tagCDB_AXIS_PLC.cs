namespace BrareRio.Geometry
{
    /// <summary>
    /// A placement of an axis as written to the analysis database: its station, type, layout
    /// direction, the rotations about the local axes and its name.
    /// </summary>
    public class SWIGTYPE_p_tagCDB_AXIS_PLC
    {
        internal float Station;
        internal int Type;
        internal float LayoutDirection;
        internal float RotationX;
        internal float RotationY;
        internal float RotationZ;
        internal string Id;
    }
}
