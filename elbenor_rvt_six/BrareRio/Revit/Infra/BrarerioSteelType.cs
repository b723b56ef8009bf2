namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// The kinds of steel of the analysis: structural steel, reinforcing steel and prestressing steel.
    /// </summary>
    public enum BrarerioSteelType
    {
        Steel,
        Reinforcement,
        Prestressing
    }
}
