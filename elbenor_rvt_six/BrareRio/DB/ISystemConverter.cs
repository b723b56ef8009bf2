namespace BrareRio.DB
{
    /// <summary>
    /// Converts between the coordinate system of the analysis model and the one of the Revit
    /// document it is taken into.
    /// </summary>
    public interface ISystemConverter
    {
    }
}
