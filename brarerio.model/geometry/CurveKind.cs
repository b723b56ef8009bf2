namespace brarerio.model.geometry
{
    public enum CurveKind
    {
        Line = 0,
        // Other names the add-in uses for a value stand after it; the first name of a value is its own.
        LINE = Line,
        Line_3d = Line,
        CK_Line = Line,
        Arc = 1,
        ARC = Arc,
        Arc_3d = Arc,
        CK_Arc = Arc,
        Nurbs = 2,
        NURBS = Nurbs,
        Nurb_3d = Nurbs,
        CK_NURBS = Nurbs,
        PolyCurve = 3
    }
}
