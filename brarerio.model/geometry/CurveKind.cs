namespace brarerio.model.geometry
{
    public enum CurveKind
    {
        Line = 0,
        Arc = 1,
        Nurbs = 2,
        PolyCurve = 3
    }
}
