/*
 * Builds the modal dialog that defines a beams system along an axis. The constructor fills one
 * BeamsSystemCreatorData from the axis, family symbols, related axes, spans, existing girders and
 * an optional existing definition, then builds a separate preview family document holding empty
 * DirectShape hosts for the preview layers. On OK, the shared offsets are copied onto every beam,
 * and the caller reads the result through getData.
 */
using System;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;
  
using brarerio.model.bridge;
using Document = Autodesk.Revit.DB.Document;
using System.Linq;
using UIDocument = Autodesk.Revit.UI.UIDocument;
using System.Windows.Media;
using static BrareRio.CollectionExtensions;
using BrareRio.Analysis;
using Autodesk.Revit.DB;
using System.Text;
using Autodesk.Revit.UI;
using Placement = brarerio.model.bridge.Placement;
  
namespace BrareRio.Revit.Infra.Dialogs
{
    public partial class IxBeamsSystemWindow : InfraWindowBase
    {
        UIDocument m_UIDocument;
        IxBeamsSystemItem m_data;
        /// <summary>
        /// Wrapper used as the window's DataContext, exposing the creator data as IxComponent.
        /// </summary>
        public class IxBeamsSystemItem
        {
            public BeamsSystemCreatorData IxComponent { get;set; }
            public IxBeamsSystemItem(Document doc)
            {
                IxComponent = new BeamsSystemCreatorData (doc);
            }

        }

        public IxBeamsSystemWindow(
          UIDocument uiDoc,
          Axis source,
          List<FamilySymbol> symbols,
          Boolean isDependent,
          List<ReferencedAxis> relatedAxisIds,
          List<SpanDefinition> spans,
          Dictionary<String, GirderSystemReferences> girders,
          BeamsSystemDefinition def = null)
        {
          m_UIDocument = uiDoc;
          m_data = new IxBeamsSystemItem(m_UIDocument.Document);

          m_data.IxComponent.FamiliesSource = new ObservableCollection<FamilySymbol>(symbols);
            m_data.IxComponent.FamilyLabel = InfraResources.Instance.Provider.GetString("SIX_BEAMS_SYSTEM_FAMILY");
            // An existing definition's symbol is preferred, falling back to the first symbol. If
            // symbols is empty, no family is selected.
            m_data.IxComponent.SelectedFamily = def != null ? InfraExtension.getFamilySymbol(def, symbols) ?? symbols.FirstOrDefault() : symbols.FirstOrDefault();
            m_data.IxComponent.IsDependentComponent = isDependent;
            m_data.IxComponent.Axis = source;
            m_data.IxComponent.SpansData.Axis = source;
            // Placements are ordered by station, so indices 0 and Count - 1 select the first and
            // last stations. With no placements, EndPlacementIndex becomes -1.
            m_data.IxComponent.Placements = new ObservableCollection<Placement>(source.placements.OrderBy(pl => pl.station));
            m_data.IxComponent.StartPlacementIndex = 0;
            m_data.IxComponent.EndPlacementIndex = source.placements.Count - 1;
            if (girders != null)
          {
                m_data.IxComponent.load(girders);
          }
          if (def != null)
          {
            m_data.IxComponent.load(def);
            m_data.IxComponent.Offsets = def.Offsets;
          }
          if (relatedAxisIds != null)
          {
                m_data.IxComponent.load(relatedAxisIds);
          }
          // Runs after the definition load and receives that definition's beams (null when there
          // is no definition), so the spans start from an existing layout when editing.
          m_data.IxComponent.SpansData.load(source, spans, def?.Beams);

            Initialize();
          // Builds the preview document before the child controls receive the data, so their
          // previews find ModelPreview already populated.
          initializeGirderVisualization();
          DataContext = m_data;
          SystemCreator.Data = m_data.IxComponent;
          // Whenever spans change, the girder preview is redrawn from the current beams collection
          // and the selected span.
          SystemCreator.GirderLayout.OnSpansChanged += () => SystemCreator.GirderLayout.ModelView.updateVisualization(m_data.IxComponent.SpansData.BeamsCollection, SystemCreator.GirderLayout.GetSelectedSpan());
        }
        /// <summary>
        /// Supplies the generated XAML InitializeComponent to the base window's hook.
        /// </summary>
        protected override void DelegateInitializeComponent()
        {
            InitializeComponent();
        }
      void initializeGirderVisualization()
      {
        if (m_data == null)
        {
          return;
        }
        // Each layer is a separate DirectShape in the same preview document: axis curve host,
        // arrow annotations, placement geometry and girders.
        var rvtDocument = createPreviewDocument();
        m_data.IxComponent.SpansData.ModelPreview.ActiveDocument = rvtDocument;
        m_data.IxComponent.SpansData.ModelPreview.Host = createVisualizationObject(rvtDocument);
        m_data.IxComponent.SpansData.ModelPreview.Annotations = createArrowsVisualizationObject(rvtDocument);
        m_data.IxComponent.SpansData.ModelPreview.AdditionalGeometry = createPlacementsVisualizationObject(rvtDocument);
        m_data.IxComponent.SpansData.ModelPreview.Girders = createVisualizationObject(rvtDocument, "SiX_Girder_System");


      }
      /// <summary>
      /// Creates an empty DirectShape in its own committed transaction, tagged with the application
      /// id and geometry stamp. Generic Model is used by default, and the name distinguishes the
      /// axis host from the girder host.
      /// </summary>
      static DirectShape createVisualizationObject(Document rvtDoc, string name = "SiX_Axis_Curve")
      {
        var category = BuiltInCategory.OST_GenericModel;
        var appId = StructuralHelper.s_AppID;
        var stamp = AxisFactory.GeoID;
        var directShape = default(DirectShape);
        using (var trans = new InfraImportTransaction(rvtDoc, "Create Geometry Host"))
        {
          trans.Start();
          directShape = DirectShape.CreateElement(rvtDoc, new ElementId(category));
          directShape.ApplicationId = appId;
          directShape.ApplicationDataId = stamp;
          directShape.SetName(name);
          trans.Commit();
        }
        return directShape;
      }
      /// <summary>
      /// Same as the generic-model host but in the Site category, named for the arrow annotations.
      /// </summary>
      static DirectShape createArrowsVisualizationObject(Document rvtDoc)
      {
        var category = BuiltInCategory.OST_Site;
        var appId = StructuralHelper.s_AppID;
        var stamp = AxisFactory.GeoID;
        var name = "SiX_Arrows";
        var directShape = default(DirectShape);
        using (var trans = new InfraImportTransaction(rvtDoc, "Create Annotations Host"))
        {
          trans.Start();
          directShape = DirectShape.CreateElement(rvtDoc, new ElementId(category));
          directShape.ApplicationId = appId;
          directShape.ApplicationDataId = stamp;
          directShape.SetName(name);
          trans.Commit();
        }
        return directShape;
      }
      /// <summary>
      /// Same pattern as the arrows host, in the Site category, named for the placement geometry.
      /// </summary>
      static DirectShape createPlacementsVisualizationObject(Document rvtDoc)
      {
        var category = BuiltInCategory.OST_Site;
        var appId = StructuralHelper.s_AppID;
        var stamp = AxisFactory.GeoID;
        var name = "SiX_Placements";
        var directShape = default(DirectShape);
        using (var trans = new InfraImportTransaction(rvtDoc, "Create Placements Host"))
        {
          trans.Start();
          directShape = DirectShape.CreateElement(rvtDoc, new ElementId(category));
          directShape.ApplicationId = appId;
          directShape.ApplicationDataId = stamp;
          directShape.SetName(name);
          trans.Commit();
        }
        return directShape;
      }
      private Document createPreviewDocument()
      {
        var rnd = new Random();
        // The suffix is padded to six digits, for example 4217 becomes "004217", giving names from
        // ..._000000 to ..._999999.
        string girderDocName = "BrareRio_Girder_System_Creator_" + rnd.Next(0, 1000000).ToString("D6");
        var userTplt = InfraExtension.getAxisTemplateName();
        // The preview is a new adaptive family document built from the axis template, kept apart
        // from the user's project document.
        var rvtDoc = m_UIDocument.Application.Application.createAdaptiveFamily(girderDocName, userTplt);

        return rvtDoc;
      }
      protected override void OnButtonOKClick(object sender, RoutedEventArgs e)
    {
      // Every beam in every span group gets the single Offsets value, so offsets edited in the
      // dialog apply uniformly before the result is accepted.
      m_data.IxComponent.SpansData.BeamsCollection.ForEach(it =>
      {
        it.Value.ForEach(bm =>
        {
          bm.Offset = m_data.IxComponent.Offsets;
        });
      });
      // Setting DialogResult to true closes a window shown with ShowDialog and reports acceptance.
      DialogResult = true;
    }
    /// <summary>
    /// Returns the same item the dialog edited; callers read IxComponent after the dialog closes.
    /// </summary>
    public IxBeamsSystemItem getData() => m_data;
  }
}
