namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// The kinds of reinforcement of a beam's cross section.
    /// </summary>
    public enum BarType
    {
        Longitudinal = 0,
        Shear = 1
    }
}
