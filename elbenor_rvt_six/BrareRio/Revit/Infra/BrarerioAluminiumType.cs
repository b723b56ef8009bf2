namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// The kinds of aluminium of the analysis.
    /// </summary>
    public enum BrarerioAluminiumType
    {
        Aluminium
    }
}
