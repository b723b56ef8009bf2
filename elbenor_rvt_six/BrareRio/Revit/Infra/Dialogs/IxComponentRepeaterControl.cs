/*
 * Repeater version of the component control. It binds a new ComponentRepeaterData, shows the
 * repeater settings panel in place of the start and end placement pickers, and lets callers hand
 * that panel a data object.
 */
using System.Windows;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class IxComponentRepeaterControl : IxComponentControl
    {
        public IxComponentRepeaterControl() : base(new ComponentRepeaterData())
        {
            PlacementsSettings.Content = new IxComponentRepeaterSettings();
        }

        protected override void InitVisibility()
        {
            PlacementsSettings.Visibility = Visibility.Visible;
            PlacementLabelStart.Visibility = Visibility.Collapsed;
            PlacementLabelEnd.Visibility = Visibility.Collapsed;
            PlacementPanelStart.Visibility = Visibility.Collapsed;
            PlacementPanelEnd.Visibility = Visibility.Collapsed;
        }

        public void SetPlacementsSettingsData(ComponentRepeaterData data)
        {
            // Does nothing when the panel is empty. Otherwise the content must be an
            // IxComponentRepeaterSettings, or the cast throws.
            if (PlacementsSettings.Content == null)
            {
                return;
            }

            ((IxComponentRepeaterSettings)PlacementsSettings.Content).Data = data;
        }
    }
}
