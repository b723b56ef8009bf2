/*
 * Reuses the rail axis dialog with its own localized title, and hides the line fitting and
 * dependent-axis controls.
 */
namespace BrareRio.Revit.Infra.Dialogs
{
    public class AxisBetweenPlacementsWindow: RailAxisWindow
    {
        public AxisBetweenPlacementsWindow(RailAxisData source): base(source)
        {
            Title = InfraResources.Instance.Provider.GetString("SIX_AXIS_BETWEEN_PLACEMENTS_TITLE");
            // Collapsed takes these controls out of the layout instead of leaving blank space.
            Data.CanFitLine = System.Windows.Visibility.Collapsed;
            Data.CanCreateDependentAxes = System.Windows.Visibility.Collapsed;
        }
    }
}
