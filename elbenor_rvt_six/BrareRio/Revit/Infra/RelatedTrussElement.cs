using Autodesk.Revit.DB.Structure;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// A truss of the model with the definition stored on it.
    /// </summary>
    public class RelatedTrussElement
    {
        public TrussElementDefinition Definition { get; set; }

        public Truss Element { get; set; }
    }
}
