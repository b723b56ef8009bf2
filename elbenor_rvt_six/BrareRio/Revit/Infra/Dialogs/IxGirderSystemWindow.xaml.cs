/*
 * A dialog that gathers the settings for a girder system. From the family symbols, the source axis
 * and an optional existing definition, it fills a GirderSystemCreatorData wrapped in
 * IxGirderSystemItem. It creates a temporary adaptive family document holding four DirectShape
 * hosts for the 3D preview, then hands the data to the SystemCreator control. On OK it rebuilds
 * the girder references and closes with a true result. Callers then read the result through
 * getData.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.Analysis.Import;
using static BrareRio.Analysis.Import.Dialogs.AlignmentOptions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using brarerio.model.bridge;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaction logic for IxGirderSystemWindow.xaml
    /// </summary>
    public partial class IxGirderSystemWindow : InfraWindowBase
    {
        /// <summary>
        /// Wrapper that the window exposes as its DataContext and returns from getData.
        /// </summary>
        public class IxGirderSystemItem
        {
            public GirderSystemCreatorData IxComponent { get; set; }

            public IxGirderSystemItem(Document doc)
            {
                IxComponent = new GirderSystemCreatorData(doc);
            }
        }

        private UIDocument m_UIDocument;
        private IxGirderSystemItem m_data;

        /// <summary>
        /// def, when given, restores an existing system. relatedAxisIds loads the referenced axes;
        /// isDependent marks the component as dependent.
        /// </summary>
        public IxGirderSystemWindow(UIDocument uiDoc, Axis source, List<FamilySymbol> symbols, bool isDependent = false, GirderSystemDefinition def = null, List<ReferencedAxis> relatedAxisIds = null)
        {
            m_UIDocument = uiDoc;
            m_data = new IxGirderSystemItem(m_UIDocument.Document);
            m_data.IxComponent.FamiliesSource = new ObservableCollection<FamilySymbol>(symbols);
            m_data.IxComponent.FamilyLabel = InfraResources.Instance.Provider.GetString("SIX_GIRDER_SYSTEM_REFERENCE");
            // Uses the first symbol unless def names a symbol found in the list. An empty list
            // gives null.
            m_data.IxComponent.SelectedFamily = def == null ?
                symbols.FirstOrDefault() :
                (InfraExtension.getFamilySymbol(def, symbols) ?? symbols.FirstOrDefault());
            m_data.IxComponent.IsDependentComponent = isDependent;

            // setup data for creation of the girder system
            if( source != null )
            {
                m_data.IxComponent.Axis = source;
                m_data.IxComponent.SpansData.Axis = source;

                // filling the girder placements...
                m_data.IxComponent.Placements = new ObservableCollection<brarerio.model.bridge.Placement>( source.placements.OrderBy(pl => pl.station) );
                m_data.IxComponent.StartPlacementIndex = 0;
                m_data.IxComponent.EndPlacementIndex = source.placements.Count - 1;
            }

            // prefer to use the placements (if defined given) over using the default_orientation (as default)
            if(def != null)
            {
                // An existing definition wins over the axis defaults. Spans, offsets, mode and
                // name all come from it.
                m_data.IxComponent.load(def);
                m_data.IxComponent.SpansData.load(def.Locations, def.Spans);
                m_data.IxComponent.SpansData.SystemId = def.Id;
                m_data.IxComponent.Offsets = def.Offsets;
                m_data.IxComponent.ParameterizationMode = def.ParameterizationMode;
                m_data.IxComponent.Name = def.Name;
            }
            else if (source != null && source.placements.Any() && source.placements.First().default_orientation != null)
            {
                // Only the first placement in the axis's own order, not the sorted one, decides
                // whether sections are orthogonal.
                m_data.IxComponent.OrthogonalSections = source.placements.First().default_orientation == brarerio.model.bridge.PlacementOrientation.ORHOGONAL_TO_AXIS;
                ObservableCollection<PlacementItem> placementIds = new ObservableCollection<PlacementItem>();
                m_data.IxComponent.SpansData.PlacementIds = placementIds;
                // Every placement of the axis starts out marked for export.
                foreach (PlacementItem pid in IxSubstructureWindow.toPlacementItem(InfraExtension.getAxisName(source), source.placements.OrderBy(pl => pl.station), null))
                {
                    pid.Export = true;
                    placementIds.Add(pid);
                }
            }

            if (relatedAxisIds != null)
                m_data.IxComponent.load(relatedAxisIds);


            Initialize();
            // The preview document and hosts are built before Data is handed to the control below.
            initializeGirderVisualization();

            DataContext = m_data;
            SystemCreator.Data = m_data.IxComponent; // setting the data for proper sync

            // Each span change redraws the layout's model view with the current spans.
            SystemCreator.GirderLayout.OnSpansChanged += () =>
            {
                // update the 3d model view ... 
                SystemCreator.GirderLayout.ModelView.updateVisualization(m_data.IxComponent.SpansData.Spans);
            }; 
        }

        /// <summary>
        /// Hook through which the base window runs the XAML initialization.
        /// </summary>
        protected override void DelegateInitializeComponent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The four hosts take the axis curve, arrow annotations, placement markers and girders.
        /// All of them live in one temporary document, so the dialog's previews never touch the
        /// user's model.
        /// </summary>
        private void initializeGirderVisualization()
        {
            if (m_data == null)
                return;

            // create a temp. document
            var modeldoc = createPreviewDocument();

            // redirect references...
            m_data.IxComponent.SpansData.ModelPreview.ActiveDocument = modeldoc;
            m_data.IxComponent.SpansData.ModelPreview.Host = createVisualizationObject(modeldoc);
            m_data.IxComponent.SpansData.ModelPreview.Annotations = createArrowsVisualizationObject(modeldoc);
            m_data.IxComponent.SpansData.ModelPreview.AdditionalGeometry = createPlacementsVisualizationObject(modeldoc);
            m_data.IxComponent.SpansData.ModelPreview.Girders = createVisualizationObject(modeldoc, "SiX_Girder_System");
        }

        /// <summary>
        /// Each call commits its own transaction. The shape is tagged with the application and
        /// geometry ids, and the name defaults to the axis curve host.
        /// </summary>
        private static DirectShape createVisualizationObject(Document rvtDoc, string name = "SiX_Axis_Curve")
        {
            string AppId = StructuralHelper.s_AppID;
            string GeoId = AxisFactory.GeoID;
            BuiltInCategory bic = BuiltInCategory.OST_GenericModel;
            DirectShape ds = null;
            using (InfraImportTransaction tx = new InfraImportTransaction(rvtDoc, "Create Geometry Host"))
            {
                tx.Start();
                ds = DirectShape.CreateElement(rvtDoc, new ElementId(bic));
                ds.ApplicationId = AppId;
                ds.ApplicationDataId = GeoId;
                ds.SetName(name);
                tx.Commit();
            }

            return ds;
        }

        /// <summary>
        /// Same as createVisualizationObject, but in the Site category and named for arrows.
        /// </summary>
        private static DirectShape createArrowsVisualizationObject(Document rvtDoc)
        {
            string AppId = StructuralHelper.s_AppID;
            string GeoId = AxisFactory.GeoID;
            string name = "SiX_Arrows";
            BuiltInCategory bic = BuiltInCategory.OST_Site;
            DirectShape ds = null;
            using (InfraImportTransaction tx = new InfraImportTransaction(rvtDoc, "Create Annotations Host"))
            {
                tx.Start();
                ds = DirectShape.CreateElement(rvtDoc, new ElementId(bic));
                ds.ApplicationId = AppId;
                ds.ApplicationDataId = GeoId;
                ds.SetName(name);
                tx.Commit();
            }

            return ds;
        }

        /// <summary>
        /// Same pattern again, Site category, named for placements.
        /// </summary>
        private static DirectShape createPlacementsVisualizationObject(Document rvtDoc)
        {
            string AppId = StructuralHelper.s_AppID;
            string GeoId = AxisFactory.GeoID;
            string name = "SiX_Placements";
            BuiltInCategory bic = BuiltInCategory.OST_Site;
            DirectShape ds = null;
            using (InfraImportTransaction tx = new InfraImportTransaction(rvtDoc, "Create Placements Host"))
            {
                tx.Start();
                ds = DirectShape.CreateElement(rvtDoc, new ElementId(bic));
                ds.ApplicationId = AppId;
                ds.ApplicationDataId = GeoId;
                ds.SetName(name);
                tx.Commit();
            }

            return ds;
        }

        private Document createPreviewDocument()
        {
            var ran = new Random();
            // D6 pads the random number to six digits, so 42 gives the suffix "000042".
            string newTitle = "BrareRio_Girder_System_Creator_" + ran.Next(0, 1000000).ToString("D6");
            return InfraExtension.createAdaptiveFamily(m_UIDocument.Application.Application,
                newTitle, InfraExtension.getAxisTemplateName());
        }

        protected override void OnButtonOKClick(object sender, RoutedEventArgs e)
        {
            // References are rebuilt from the final control state before closing, so getData
            // returns them as well.
            this.SystemCreator.DefineGirderReferences();
            DialogResult = true;
        }

        public IxGirderSystemItem getData()
        {
            return m_data;
        }
    }
}
