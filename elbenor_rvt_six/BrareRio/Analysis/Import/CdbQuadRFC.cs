namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// The required reinforcement of one quad element for a design case, as the analysis database
    /// keeps it.
    /// </summary>
    public class CdbQuadRFC : QuadRFC
    {
        /// <summary>
        /// The quad's number.
        /// </summary>
        public int Nr { get; set; }
    }
}
