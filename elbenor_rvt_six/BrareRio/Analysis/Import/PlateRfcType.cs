namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// The four reinforcement layers of a plate: upper (o) and lower (u), main and transverse (q)
    /// direction.
    /// </summary>
    public enum PlateRfcType
    {
        aso = 0,
        asoq = 1,
        asu = 2,
        asuq = 3
    }
}
