namespace BrareRio.DB
{
    /// <summary>
    /// The coordinate system in which an axis's coordinates are given and shown. Dialogs cast a
    /// list index to it, so Project, Shared and Internal keep the values 0, 1 and 2; the other
    /// names are further names of these three values.
    /// </summary>
    public enum CoordinateSystemType
    {
        Project = 0,
        Shared = 1,
        Internal = 2,

        project = Project,
        PROJECT = Project,

        shared = Shared,
        SHARED = Shared,
        Survey = Shared,

        model = Internal,
        CURRENT = Internal,
        Document = Internal,
        CST_WORK = Internal,
        Global = Internal,
        GLOBAL_STATIONING = Internal,
        ESTACIONAMIENTO = Internal,
        Right = Internal,

        // The elevation points dialog lists these three in this order.
        LongitudinalLateralGlobalHeight = Project,
        CenterOffsetNonSegment = Shared,
        CenterOffsetSegment = Internal
    }
}
