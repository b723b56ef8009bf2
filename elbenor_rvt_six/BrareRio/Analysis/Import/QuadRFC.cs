namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// A value for each reinforcement layer of a plate, such as its required reinforcement.
    /// </summary>
    public class QuadRFC
    {
        private readonly double[] m_as = new double[4];

        public double this[PlateRfcType type]
        {
            get { return m_as[(int)type]; }
            set { m_as[(int)type] = value; }
        }
    }
}
