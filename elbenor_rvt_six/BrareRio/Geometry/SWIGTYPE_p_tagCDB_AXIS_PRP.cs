namespace BrareRio.Geometry
{
    /// <summary>
    /// One point of an axis variable as written to the analysis database: station, progression
    /// kind, unit, value, inclination and the variable's name.
    /// </summary>
    public class SWIGTYPE_p_tagCDB_AXIS_PRP
    {
        internal float Station;
        internal int Progression;
        internal int Unit;
        internal float Value;
        internal float Inclination;
        internal string Name;
    }
}
