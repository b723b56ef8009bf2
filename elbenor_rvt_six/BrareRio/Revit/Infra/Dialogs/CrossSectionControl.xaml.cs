using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaction logic for CrossSectionControl.xaml: the parameter table of a cross section family
  /// and a preview of the family. The family document is opened for the preview and closed with
  /// the window.
  /// </summary>
  public partial class CrossSectionControl : UserControl, IPreviewControl
  {
    private ComponentCreatorData m_data;
    private PreviewControl m_preview;
    private Document m_familyDocument;
    private ElementId m_familySymbolId;

    /// <summary>
    /// The table gets the rows of the data, with the variables of its axis to choose from.
    /// </summary>
    public ComponentCreatorData Data
    {
      get { return m_data; }
      set
      {
        m_data = value;
        DataContext = m_data;
        if (m_data == null)
          return;
        // The variables must be set before the rows, since the columns are made from them.
        paramTable.AxisVariables = m_data.Axis?.variables;
        paramTable.IsDependentComponent = m_data.IsDependentComponent;
        paramTable.Data = m_data.ComponentData;
      }
    }

    public CrossSectionControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Shows the given preview, or a new one of the selected family when null.
    /// </summary>
    public void updateModelPreview(PreviewControl preview)
    {
      clearCurrentPreview();
      m_preview = preview ?? createPreview();
      if (m_preview != null)
        PreviewGrid.Children.Add(m_preview);
    }

    /// <summary>
    /// Redraws what the preview shows besides the family; the family itself needs no redraw.
    /// </summary>
    public virtual void updateVisualization()
    {
    }

    /// <summary>
    /// Hands over the current preview and removes it from this control.
    /// </summary>
    public PreviewControl releaseCurrentPreview()
    {
      var preview = m_preview;
      m_preview = null;
      PreviewGrid.Children.Clear();
      return preview;
    }

    /// <summary>
    /// Removes the current preview and disposes it.
    /// </summary>
    public void clearCurrentPreview()
    {
      releaseCurrentPreview()?.Dispose();
    }

    /// <summary>
    /// Prepares the view of the family document for the preview; runs inside a transaction.
    /// </summary>
    protected virtual void setupPreview(View view)
    {
      view.SetCategoryHidden(new ElementId(BuiltInCategory.OST_Levels), true);
      view.SetCategoryHidden(new ElementId(BuiltInCategory.OST_CLines), true);
    }

    /// <summary>
    /// The curves of the selected family with its parameters set for the given station, passed
    /// through transform; null without a family.
    /// </summary>
    public List<T> GetFamilyGeometryAtStation<T>(double station, Func<List<AssociatedCurve>, List<T>> transform)
    {
      if (m_data?.SelectedFamily == null)
        return null;
      var parameters = m_data.ComponentData.Content.Select(it => it.RawData()).ToList();
      return GirderSystem.GetFamilyGeometryAtStation(m_data.SelectedFamily, station, parameters, new ParameterEvaluator(m_data.Axis), transform);
    }

    private PreviewControl createPreview()
    {
      var fDoc = getFamilyDocument();
      if (fDoc == null)
        return null;
      var view = fDoc.ActiveView as View3D ?? BrareRio.Utils.ViewHelper.getFirstView<View3D>(fDoc);
      if (view == null)
        return null;
      using (var transaction = new InfraFamilyCreationTransaction(fDoc, "setupPreview"))
      {
        transaction.Start();
        setupPreview(view);
        transaction.Commit();
      }
      return new PreviewControl(fDoc, view.Id);
    }

    /// <summary>
    /// The family document of the selected symbol; the one open is kept while the symbol stays.
    /// </summary>
    private Document getFamilyDocument()
    {
      var fam = m_data?.SelectedFamily;
      if (fam == null)
        return null;
      if (m_familyDocument != null && m_familyDocument.IsValidObject && fam.Id == m_familySymbolId)
        return m_familyDocument;
      closeFamilyDocument();
      try
      {
        using (new InfraApplicationFailureProcessor(fam.Document.Application))
        {
          m_familyDocument = new FamilyDocumentManager().editFamily(fam.Document, fam.Family);
        }
        m_familySymbolId = fam.Id;
      }
      catch (Exception ex)
      {
        BrareRio.Application.Instance.logError(string.Format("CrossSectionControl: cannot edit family. {0}", ex.Message));
      }
      return m_familyDocument;
    }

    private void closeFamilyDocument()
    {
      try
      {
        m_familyDocument?.Close(false);
      }
      catch (Exception ex)
      {
        BrareRio.Application.Instance.logError(string.Format("CrossSectionControl: cannot close family document. {0}", ex.Message));
      }
      m_familyDocument = null;
      m_familySymbolId = null;
    }

    private void onCrossSectionControlLoaded(object sender, RoutedEventArgs e)
    {
      var parentWindow = Window.GetWindow(this);
      if (parentWindow != null)
        parentWindow.Closed += (s, a) => { clearCurrentPreview(); closeFamilyDocument(); };
    }
  }
}
