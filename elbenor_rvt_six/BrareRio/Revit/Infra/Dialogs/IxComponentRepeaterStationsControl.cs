/*
 * Adapts the inherited stations control for component repeaters: it sets localized headers, hides
 * the extra creation, placement and append-station panels, and makes the placement list taller.
 * All work is done in the constructor, after the base constructor has built these elements.
 */
using System.Windows;

using Autodesk.Revit.DB;

using Bond;

using static BrareRio.Analysis.Import.Dialogs.AlignmentOptions;
using BrareRio.Revit.Dialogs;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class IxComponentRepeaterStationsControl : IxViewCreatorControl
    {
        /// <summary>
        /// Height in WPF layout units that is added to the placement list's MaxHeight.
        /// </summary>
        const double c_AppendStationPanelHeigth = 28;

        public IxComponentRepeaterStationsControl()
        {
            SectionGroup.Header = InfraResources.Instance.Provider.GetString("SIX_COMPONENT_REPEATER_STATIONING");

            // Collapsed, unlike Hidden, also frees the layout space these panels would take.
            CreationExtraOptions.Visibility = Visibility.Collapsed;
            PlacementOptions.Visibility = Visibility.Collapsed;
            AppendStationPanel.Visibility = Visibility.Collapsed;

            // The hidden append-station panel's height is given to the placement list, so the
            // dialog keeps its size.
            PlacementList.MaxHeight = PlacementList.MaxHeight + c_AppendStationPanelHeigth;

            PlacementsListHeader.Text = InfraResources.Instance.Provider.GetString("SIX_COMPONENT_REPEATER_PLACEMENTS_HEADER");
            InterpolationLayoutHeader.Text = InfraResources.Instance.Provider.GetString("SIX_COMPONENT_REPEATER_LAYOUT_HEADER");
        }
    }
}
