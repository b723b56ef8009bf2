namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// The precision settings of one element: they also ask whether the element overrides the
    /// project's precision.
    /// </summary>
    public class PrecisionOverridesWindow : PrecisionSettingsWindow
    {
        public PrecisionOverridesWindow(AxisApproximationData data) : base(data)
        {
            m_data.PrecisionOverridesVisibility = System.Windows.Visibility.Visible;
        }
    }
}
