namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Asks for the precision of the axis approximation: the interpolation tolerance and the
    /// interpolation distance.
    /// </summary>
    public partial class PrecisionSettingsWindow : InfraWindowBase
    {
        protected readonly AxisApproximationData m_data;

        /// <summary>
        /// Without data (none stored yet) the window starts from the default precision.
        /// </summary>
        public PrecisionSettingsWindow(AxisApproximationData data)
        {
            m_data = data ?? new AxisApproximationData();
            Initialize();
            DataContext = m_data;
            ToleranceControl.Data = m_data.InterpolationTolerance;
            DistanceControl.Data = m_data.InterpolationDistance;
        }

        protected override void DelegateInitializeComponent()
        {
            InitializeComponent();
        }

        public AxisApproximationData getData()
        {
            return m_data;
        }
    }
}
