namespace BrareRio.Revit.Alignment.GeometryModels
{
    /// <summary>
    /// A named variable of an alignment: the cross-section tables show a variable by its name.
    /// </summary>
    public interface IVariable
    {
        string name { get; }
    }
}
