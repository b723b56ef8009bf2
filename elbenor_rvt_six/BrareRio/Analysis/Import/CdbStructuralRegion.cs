namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// A structural area of the analysis model, made of the quads numbered FirstQuad to LastQuad and
    /// linked to the Revit element with the unique id Guid.
    /// </summary>
    public class CdbStructuralRegion
    {
        public int Id { get; set; }

        public string Guid { get; set; }

        public int FirstQuad { get; set; }

        public int LastQuad { get; set; }
    }
}
