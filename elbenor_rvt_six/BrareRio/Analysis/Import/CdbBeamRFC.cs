namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// The required reinforcement of one layer of a beam element's cross section for a design case.
    /// </summary>
    public class CdbBeamRFC
    {
        /// <summary>
        /// The beam element's number.
        /// </summary>
        public int Nr { get; set; }

        public BarType Type { get; set; }

        /// <summary>
        /// The number of the reinforcement layer in the cross section.
        /// </summary>
        public int Layer { get; set; }

        public double As { get; set; }
    }
}
