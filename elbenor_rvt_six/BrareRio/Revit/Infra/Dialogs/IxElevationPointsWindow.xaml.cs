/*
 * Builds a dialog for elevation points. It fills an ElevationPointsData from an optional family
 * symbol and an ElevationPointsCreatorData source, then calls Initialize, binds the wrapper as
 * DataContext and hands the same data to ElevationPointsCreator. getData returns that wrapper.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaktionslogik für IxElevationPointsWindow.xaml
    /// </summary>
    public partial class IxElevationPointsWindow : FamilyWindowBase
    {
        private Autodesk.Revit.UI.UIDocument m_UIDocument;
        private IxElevationPointsItem m_data;

        public IxElevationPointsWindow(Autodesk.Revit.UI.UIDocument uiDoc, ElevationPointsCreatorData source, FamilySymbol family = null) 
        {
            m_UIDocument = uiDoc;
            m_data = new IxElevationPointsItem();
            // The family list always holds exactly one entry, which is null when no family is
            // passed. The same symbol is then selected.
            m_data.IxElevationPoints.FamiliesSource = new ObservableCollection<FamilySymbol>() {family};
            m_data.IxElevationPoints.FamilyLabel = InfraResources.Instance.Provider.GetString("SIX_CROSSSECTION_PROFILE");
            m_data.IxElevationPoints.SelectedFamily = family;
            
            // With a null source, only the family fields are set. Otherwise the axis, additional
            // axis data, segment, coordinate system and the table and sketch flags are copied one
            // to one, and the stationing data is loaded from the same source.
            if (source != null) {
                m_data.IxElevationPoints.Axis = source.Axis;
                m_data.IxElevationPoints.AxisAdditionalData = source.Data;
                m_data.IxElevationPoints.Segment = source.Segment;
                m_data.IxElevationPoints.SelectedCoordinateSystem = source.CoordinateSystem;
                m_data.IxElevationPoints.ElevationsTable = source.CreateElevationsTable;
                m_data.IxElevationPoints.AxisElevation = source.IncludeAxisElevation;
                m_data.IxElevationPoints.LateralOffsetTable = source.CreateLateralOffsetTable;
                m_data.IxElevationPoints.SectionSketch = source.CreateSectionSketch;
                m_data.IxElevationPoints.StationingtData.load(source);
            }

            // Initialize runs only after all fields are filled, so the bound controls start from
            // these values.
            Initialize();
            this.DataContext = m_data;
            // ElevationPointsCreator gets the same instance that getData returns inside the
            // wrapper.
            ElevationPointsCreator.Data = m_data.IxElevationPoints;
        }

        protected override void DelegateInitializeComponent()
        {
            InitializeComponent();
        }

        public IxElevationPointsWindow.IxElevationPointsItem getData()
        {
            return m_data;
        }

        public class IxElevationPointsItem
        {
            /// <summary>
            /// Captures the complete factory data
            /// </summary>
            public ElevationPointsData IxElevationPoints { get; set; }

            public IxElevationPointsItem()
            {
                IxElevationPoints = new ElevationPointsData();
            }

            /// <summary>
            /// Shares the given data object instead of creating a new one.
            /// </summary>
            public IxElevationPointsItem(ElevationPointsData other)
            {
                IxElevationPoints = other;
            }
        }
    }
}
