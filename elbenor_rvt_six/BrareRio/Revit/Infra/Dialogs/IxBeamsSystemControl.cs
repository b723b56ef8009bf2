/*
 * Hosts the two-tab beams-system editor: the family tab and the spans (girder layout) tab share
 * one BeamsSystemCreatorData, and assigning Data pushes it to the control and both children.
 * Switching tabs releases the hidden tab's preview and redraws the shown one, so one preview is
 * live at a time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using brarerio.model.bridge;
using Document = Autodesk.Revit.DB.Document;
using UIDocument = Autodesk.Revit.UI.UIDocument;
using System.Runtime.CompilerServices;
using static BrareRio.CollectionExtensions;
using Autodesk.Revit.UI.Events;
using FamilySymbol = Autodesk.Revit.DB.FamilySymbol;

namespace BrareRio.Revit.Infra.Dialogs
{
  public partial class IxBeamsSystemControl : UserControl
  {
    BeamsSystemCreatorData m_data;

    public BeamsSystemCreatorData Data
    {
      get { return m_data; }
      // Expects a non-null value, since its SpansData is read. The girder layout child gets only
      // the spans part, while the family child gets the whole object.
      set
      {
        m_data = value;
        DataContext = m_data;

        BeamsFamily.Data = m_data;
        GirderLayout.Data = m_data.SpansData;
      }
    }
    public IxBeamsSystemControl()
    {
      InitializeComponent();
      // Placeholder data with no document, so bindings have a source until Data is assigned.
      m_data = new BeamsSystemCreatorData(null);
      DataContext = m_data;
    }
    void OnTabChanged(Object sender, SelectionChangedEventArgs e)
    {
      if(e.AddedItems.Count == 0)
      {
        return;
      }
      // Only the first newly selected item counts, and anything that is not a TabItem is ignored.
      var tabItem = e.AddedItems[0] as TabItem;
      if (tabItem == null)
        return;
      var listControls = new List<IPreviewControl>();
      var previewControl = default(IPreviewControl);
      // Each case lists the other tab's preview for release and picks this tab's preview for
      // refresh. An unknown tab name leaves previewControl null, so the method returns before
      // releasing anything.
      switch (tabItem.Name)
      {
        case "BeamsFamilyItem":
          listControls.Add(GirderLayout.ModelView);
          previewControl = BeamsFamily.Family;
          break;
        case "SpansItem":
          listControls.Add(BeamsFamily.Family);
          previewControl = GirderLayout.ModelView;
        break;
        default:
        break;
      }
      if (previewControl == null)
        return;
      // Each released preview is disposed, and a null release result is skipped.
      listControls.ForEach(it => it.releaseCurrentPreview()?.Dispose());
      previewControl?.updateModelPreview(null);
      previewControl.updateVisualization();
    }
  }
}
