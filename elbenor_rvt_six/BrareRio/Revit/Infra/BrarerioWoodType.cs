namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// The kinds of timber of the analysis: solid wood.
    /// </summary>
    public enum BrarerioWoodType
    {
        Solid
    }
}
