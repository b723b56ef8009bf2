namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// The geometry a geometry editor collects from the model and maps into its family document;
    /// each editor has its own kind.
    /// </summary>
    public interface IMapGeometry
    {
    }
}
