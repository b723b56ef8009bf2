/*
 * Edits an axis definition in a WPF dialog and keeps a live Revit preview in step with it. The
 * constructor builds the model and optionally loads an existing axis into it. It then creates a
 * temporary family document with three DirectShape hosts for the preview, initializes the XAML and
 * binds the model to the AxisCreator control. Edits in the horizontal, vertical, placement,
 * variable and dependent-axis tables raise events that redraw the matching preview, and station
 * selection events redraw only the highlight for one station. Callers read the edited model back
 * through getData.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using BrareRio.Analysis;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using brarerio.model.bridge;
using System.Linq.Expressions;

namespace BrareRio.Revit.Infra.Dialogs {
    public partial class IxAxisWindow : InfraWindowBase {

        Autodesk.Revit.UI.UIDocument m_UIDocument;
        /// <summary>
        /// Model shared by the DataContext, the AxisCreator control and the preview; it is created
        /// before the XAML is initialized.
        /// </summary>
        IxAxisItem m_data;

        public IxAxisWindow(Autodesk.Revit.UI.UIDocument uiDoc, brarerio.model.bridge.Axis source = null, SupplementaryAxisDefinition data = null, AssociatedAxisDefinition assoc = null, List<DependentAxisDefinition> dependentAxes = null)
        {
            m_UIDocument = uiDoc;
            m_data = new IxAxisItem(m_UIDocument.Document);

            // Without a source the model keeps the defaults from its constructor, and data, assoc
            // and dependentAxes are ignored.
            if (source != null) {
                m_data.IxModel.load(source, data, assoc, dependentAxes);
            }

            // Runs before Initialize and before the DataContext is set, so the preview document
            // and hosts are attached to the model before the controls read it.
            initializeModelVisualization();

            Initialize();

            DataContext = m_data;
            AxisCreator.Data = m_data.IxModel;

            // Family documents get the horizontal alignment's coordinate system option disabled.
            if ( uiDoc.Document.IsFamilyDocument ) {
                AxisCreator.AlignmentDefinition.IxHorizontalAlignment.disableCoordinateSystem();
            }

            // first time : set up visualization
            AxisCreator.AlignmentDefinition.Data.Vertical.updateElevation(IxAlignmentData.getStartElevation(AxisCreator.AlignmentDefinition.Data.Horizontal.SelectedCoordinateSystem));
            AxisCreator.AlignmentDefinition.ModelView.updateVisualization(data: AxisCreator.AlignmentDefinition.Data);

            // Recomputes the vertical start elevation from the currently selected coordinate
            // system before redrawing, so the elevation follows a change of coordinate system.
            Action updateAlignment = () => {
                AxisCreator.AlignmentDefinition.Data.Vertical.updateElevation(IxAlignmentData.getStartElevation(AxisCreator.AlignmentDefinition.Data.Horizontal.SelectedCoordinateSystem));
                AxisCreator.AlignmentDefinition.ModelView.updateVisualization(data: AxisCreator.AlignmentDefinition.Data);
            };

            // Stations are recomputed first because the elevation update and the redraw in
            // updateAlignment work on them.
            Action updateHorizontal = () => {
                AxisCreator.AlignmentDefinition.Data.Horizontal.UpdateStations();
                updateAlignment();
            };

            // Redraws only the highlight for station index i, not the full geometry.
            Action<int> updateStation = (i) => {
                AxisCreator.AlignmentDefinition.ModelView.UpdateSelectedStationVisual (data: AxisCreator.AlignmentDefinition.Data, iStation: i);
            };

            Action<int> updateStationInVariable = (i) => {
                AxisCreator.VariablesDefinition.ModelView.UpdateSelectedStationVisual ( data: AxisCreator.VariablesDefinition.Data, iStation: i);
            };

            Action<int> updateStationInDependentAxis = (i) => {
                AxisCreator.DependentAxesDefinition.ModelView.UpdateSelectedStationVisual(data: AxisCreator.DependentAxesDefinition.Data, iStation: i);
            };

            Action updateVariables = () => {
                AxisCreator.VariablesDefinition.ModelView.updateVisualization(data: AxisCreator.VariablesDefinition.Data);
            };

            Action updateDependentAxes = () => {
                AxisCreator.DependentAxesDefinition.ModelView.updateVisualization(data: AxisCreator.DependentAxesDefinition.Data);
            };


            AxisCreator.AlignmentDefinition.IxHorizontalAlignment.paramTable.OnDataChanged += () => {
                updateHorizontal();
            };

            AxisCreator.AlignmentDefinition.IxVerticalAlignment.paramTable.OnDataChanged += () => {
                updateAlignment();
            };

            AxisCreator.AlignmentDefinition.IxPlacements.paramTable.OnDataChanged += () => {
                updateAlignment();
            };

            AxisCreator.AlignmentDefinition.IxPlacements.OnModeChanged += () => {
                updateAlignment();
            };


            // Changes to the horizontal alignment's properties also trigger a full alignment
            // refresh, separate from the table edit events above.
            m_data.IxModel.Alignment.Horizontal.PropertyChanged += (sender, args) => {
                updateAlignment();
            };
            

            AxisCreator.VariablesDefinition.IxVariables.OnDataChanged += () => {
                updateVariables();
            };

            // Edits in the U or V dependent table both redraw the whole dependent-axes preview.
            AxisCreator.DependentAxesDefinition.IxDependentAxes.IxVariablesDependentU.OnDataChanged += () => {
                updateDependentAxes();
            };

            AxisCreator.DependentAxesDefinition.IxDependentAxes.IxVariablesDependentV.OnDataChanged += () => {
                updateDependentAxes();
            };

            // Selecting a station in any of the three alignment tables highlights it in the same
            // alignment preview.
            AxisCreator.AlignmentDefinition.IxHorizontalAlignment.paramTable.OnStationSelectionChanged += (i) => {
                updateStation(i);
            };

            AxisCreator.AlignmentDefinition.IxVerticalAlignment.paramTable.OnStationSelectionChanged += (i) => {
                updateStation(i);
            };

            AxisCreator.AlignmentDefinition.IxPlacements.paramTable.OnStationSelectionChanged += (i) => {
                updateStation(i);
            };

            AxisCreator.VariablesDefinition.IxVariables.OnStationSelectionChanged += (i) => {
                updateStationInVariable(i);
            };

            AxisCreator.DependentAxesDefinition.IxDependentAxes.IxVariablesDependentU.OnStationSelectionChanged += (i) => {
                updateStationInDependentAxis(i);
            };

            AxisCreator.DependentAxesDefinition.IxDependentAxes.IxVariablesDependentV.OnStationSelectionChanged += (i) => {
                updateStationInDependentAxis(i);
            };

        }


        protected override void DelegateInitializeComponent()
        {
            this.InitializeComponent();
        }


        /// <summary>
        /// Returns the instance the dialog edits, not a copy.
        /// </summary>
        public IxAxisItem getData() {
            return m_data;
        }


        /// <summary>
        /// Creates one preview document with three hosts in it. Variables and DependentAxes are
        /// given the alignment's ModelPreview object itself, so all three views draw into that one
        /// document.
        /// </summary>
        private void initializeModelVisualization() {

            if ( m_data == null ) return;
            Document rvtDoc = createPreviewDocument();

            var host = createVisualizationObject(rvtDoc);

            m_data.IxModel.Alignment.ModelPreview.ActiveDocument = rvtDoc;
            m_data.IxModel.Alignment.ModelPreview.Host = host;
            m_data.IxModel.Alignment.ModelPreview.Annotations = createArrowsVisualizationObject(rvtDoc);
            m_data.IxModel.Alignment.ModelPreview.AdditionalGeometry = createPlacementsVisualizationObject(rvtDoc);


            m_data.IxModel.Variables.ModelPreview = m_data.IxModel.Alignment.ModelPreview;

            // same for more
            m_data.IxModel.DependentAxes.ModelPreview = m_data.IxModel.Alignment.ModelPreview;
        }

        /// <summary>
        /// Creates an empty Generic Model DirectShape inside its own committed transaction, tagged
        /// with the application ids and a fixed name; the transaction is disposed even if a step
        /// throws.
        /// </summary>
        static DirectShape createVisualizationObject(Document rvtDoc)
        {
            var appId = StructuralHelper.s_AppID;
            var appDataId = AxisFactory.GeoID;
            var name = "SiX_Axis_Curve";

            var catId = BuiltInCategory.OST_GenericModel;

            DirectShape host = null;
            using (var trans = new InfraImportTransaction(rvtDoc, "Create Geometry Host"))
            {
                trans.Start();

                host = DirectShape.CreateElement(rvtDoc, new ElementId(catId));
                host.ApplicationId = appId;
                host.ApplicationDataId = appDataId;
                host.SetName(name);

                trans.Commit();
            }
            return host;
        }

        /// <summary>
        /// Same as the curve host but in the Site category and with its own name; it is assigned to
        /// the preview as Annotations.
        /// </summary>
        static DirectShape createArrowsVisualizationObject(Document rvtDoc)
        {
            var appId = StructuralHelper.s_AppID;
            var appDataId = AxisFactory.GeoID;
            var name = "SiX_Arrows";

            var catId = BuiltInCategory.OST_Site;

            DirectShape host = null;
            using (var trans = new InfraImportTransaction(rvtDoc, "Create Annotations Host"))
            {
                trans.Start();

                host = DirectShape.CreateElement(rvtDoc, new ElementId(catId));
                host.ApplicationId = appId;
                host.ApplicationDataId = appDataId;
                host.SetName(name);

                trans.Commit();
            }
            return host;
        }

        /// <summary>
        /// Same pattern as the annotations host, with its own name; it is assigned to the preview
        /// as AdditionalGeometry.
        /// </summary>
        static DirectShape createPlacementsVisualizationObject(Document rvtDoc)
        {
            var appId = StructuralHelper.s_AppID;
            var appDataId = AxisFactory.GeoID;
            var name = "SiX_Placements";

            var catId = BuiltInCategory.OST_Site;

            DirectShape host = null;
            using (var trans = new InfraImportTransaction(rvtDoc, "Create Placements Host"))
            {
                trans.Start();

                host = DirectShape.CreateElement(rvtDoc, new ElementId(catId));
                host.ApplicationId = appId;
                host.ApplicationDataId = appDataId;
                host.SetName(name);

                trans.Commit();
            }
            return host;
        }

        private Document createPreviewDocument()
        {
            Random random = new Random();
            // The "D6" format zero-pads the random suffix to six digits, so 42 becomes
            // "..._000042".
            var name = "BrareRio_Axis_Geometry_Viewer_" + random.Next(0, 1000000).ToString("D6");

            return InfraExtension.createAdaptiveFamily(m_UIDocument.Application.Application, name, InfraExtension.getAxisTemplateName());
        }

        /// <summary>
        /// Thin holder that is used as the dialog's DataContext and returned by getData.
        /// </summary>
        public class IxAxisItem {
            public AxisCreatorData IxModel { get; set; }



            public IxAxisItem(Document rvtDoc = null) {
                IxModel = new AxisCreatorData(rvtDoc);
            }

            /// <summary>
            /// Wraps an existing model by reference, without copying it.
            /// </summary>
            public IxAxisItem(AxisCreatorData other) {
                IxModel = other;
            }
        }
    }
}
