/*
 * A WPF control, bound to a ComponentCreatorData object, that lets the user choose the start and
 * end placements on an axis by picking in the Revit view. Setting Data rebinds the DataContext and
 * passes the same object to the Fammily child control. Both click handlers go through
 * SelectPlacement, which hides the host window, clears the family preview, runs the Revit
 * placement pick against the axis, and rebuilds the preview in a finally block. The picked
 * placement is then matched by id within Data.Placements, and its list index is stored as the
 * start or end index. Axis geometry and the axis element id are looked up on first use and cached.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using BrareRio.Geometry;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using brarerio.model.bridge;

using BrareRio.Revit.ExtensionMethods;
using static BrareRio.Analysis.Import.Dialogs.AlignmentOptions;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaction logic for IxComponentControl.xaml
    /// </summary>
    public partial class IxComponentControl : UserControl
    {
        private ComponentCreatorData m_data;
        private Curve3d m_axisGeometry;
        private ElementId m_axisId;

        public ComponentCreatorData Data
        {
            get => m_data;
            set
            {
                m_data = value;
                DataContext = m_data;
                Fammily.Data = m_data;
            }
        }

        /// <summary>
        /// Returns null when there is no data or axis; otherwise the curve is built from the axis
        /// geometry on the first read and reused afterwards.
        /// </summary>
        private Curve3d AxisGeometry
        {
            get
            {
                if (m_data == null || m_data.Axis == null)
                {
                    return null;
                }
                if (m_axisGeometry == null)
                {
                    m_axisGeometry = InfraCurveFactory.computeSofGeoCurve(m_data.Axis.geometry);
                }
                return m_axisGeometry;
            }
        }

        /// <summary>
        /// Returns InvalidElementId when there is no data or axis, or when getRelatedAxis finds
        /// nothing. Because InvalidElementId is not null, a not-found result is cached too, so the
        /// lookup runs at most once.
        /// </summary>
        private ElementId AxisId
        {
            get
            {
                if (m_data == null || m_data.Axis == null)
                {
                    return ElementId.InvalidElementId;
                }
                if (m_axisId == null)
                {
                    m_axisId = AxisModeler.getRelatedAxis(Data.Axis.uid, BrareRio.Application.Instance.RevitDocument)?.Item1.Id ?? ElementId.InvalidElementId;
                }
                return m_axisId;
            }
        }

        /// <summary>
        /// Hides the placement settings panel and shows the start and end labels and panels;
        /// virtual so derived controls can choose another layout.
        /// </summary>
        protected virtual void InitVisibility()
        {
            PlacementsSettings.Visibility = Visibility.Collapsed;
            PlacementLabelStart.Visibility = Visibility.Visible;
            PlacementLabelEnd.Visibility = Visibility.Visible;
            PlacementPanelStart.Visibility = Visibility.Visible;
            PlacementPanelEnd.Visibility = Visibility.Visible;
        }

        public IxComponentControl()
        {
            InitializeComponent();
            // Built with a null argument so the bindings have a non-null context before Data is
            // assigned.
            m_data = new ComponentCreatorData(null);
            DataContext = m_data;
            InitVisibility();
        }

        public IxComponentControl(ComponentCreatorData dat)
        {
            InitializeComponent();
            m_data = dat;
            DataContext = m_data;
            InitVisibility();
        }

        void OnSelectStartPlacementClick(object sender, RoutedEventArgs e)
        {
            var pl = SelectPlacement();
            if (pl == null)
            {
                return;
            }
            // The pick returns a placement object that is matched by id rather than by reference;
            // if no entry in Placements matches, the start index stays unchanged.
            var placement = m_data.Placements.FirstOrDefault(p => p.HasEqualId(pl));
            if (placement == null)
            {
                return;
            }
            m_data.StartPlacementIndex = m_data.Placements.IndexOf(placement);
        }

        void OnSelectEndPlacementClick(object sender, RoutedEventArgs e)
        {
            var pl = SelectPlacement();
            if (pl == null)
            {
                return;
            }
            // Same id match as the start handler, but the result sets EndPlacementIndex.
            var placement = m_data.Placements.FirstOrDefault(p => p.HasEqualId(pl));
            if (placement == null)
            {
                return;
            }
            m_data.EndPlacementIndex = m_data.Placements.IndexOf(placement);
        }

        private Placement SelectPlacement()
        {
            if (Data == null)
            {
                return null;
            }
            // The window is hidden so the user can pick inside the Revit view.
            var window = Window.GetWindow(this);
            window.Hide();
            Fammily.clearCurrentPreview();
            Placement result = null;
            try
            {
                result = InfraExtension.SelectPlacement(BrareRio.Application.Instance.RevitUIDocument, AxisId, Data.Axis, AxisGeometry, InfraResources.Instance.Provider.GetString("SIX_COMPONENT_SELECT_PLACEMENT"));
            }
            finally
            {
                // Runs even when the selection call throws, so the family preview is always
                // rebuilt.
                Fammily.updateModelPreview(null);
                Fammily.updateVisualization();
            }
            return result;
        }
    }
}
