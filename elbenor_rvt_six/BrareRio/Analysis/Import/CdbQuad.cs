namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// A quad (plate) element of the analysis model.
    /// </summary>
    public class CdbQuad
    {
        public int Nr { get; set; }

        public double Area { get; set; }

        /// <summary>
        /// A property of the quad: 0 when the system was read without quad properties.
        /// </summary>
        public double Thickness { get; set; }
    }
}
