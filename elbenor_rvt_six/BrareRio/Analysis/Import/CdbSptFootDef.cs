namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// The plan dimensions of a footing under a structural point.
    /// </summary>
    public class CdbSptFootDef
    {
        public double Bx { get; set; }

        public double By { get; set; }
    }
}
