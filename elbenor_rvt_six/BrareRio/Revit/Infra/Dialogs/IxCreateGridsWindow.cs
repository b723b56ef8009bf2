/*
 * Reuses the view-creation window for grids: it loads the title and envelope label from resources,
 * hides the orientation options and adjusts the margin of the rotations checkbox.
 */
using Autodesk.Revit.UI;
using System.Windows;

namespace BrareRio.Revit.Infra.Dialogs {
  public class IxCreateGridsWindow : IxCreateViewsWindow {
    public IxCreateGridsWindow(UIDocument uiDoc, ShopDrawingCreatorData source = null) : base(uiDoc, source) {
      Title = InfraResources.Instance.Provider.GetString("SIX_GRIDS_WINDOW_TITLE");
      ViewCreator.ItemCreateEnvelope.Content = InfraResources.Instance.Provider.GetString("SIX_GRIDS_AXIS_GRID");
      ViewCreator.Data.OrientationVisibility = Visibility.Collapsed;
      ViewCreator.ApplyRotationsCheckBox.Margin = new Thickness(5, 5, 0, 0);
    }
  }
}
