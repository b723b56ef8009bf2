/*
 * Holds the state of a dialog that ties a constrained axis to a host axis at a chosen placement on
 * each, and lets the user pick those placements in the Revit view. ConstrainedAxisData keeps both
 * axes, their placement lists, the chosen placements, an align flag and three rotation angles,
 * which it also exposes as unit-formatted strings for binding. Its load method copies another
 * instance in, and ToDefinition turns the result into a ConstrainedAxisDefinition.
 * ConstrainedAxisControl makes a ConstrainedAxisData its DataContext and resolves each axis's
 * Revit element and curve lazily. On a button click it hides its window while a placement is
 * picked, then matches the pick against the data's lists. The two converters build the source and
 * target labels.
 */
using Autodesk.Revit.DB;
using BrareRio.Geometry;
using brarerio.model.bridge;
using BrareRio.Revit;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Infra.Dialogs;
using System;
using Type = System.Type;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class ConstrainedAxisData : DataNotifyPropertyBase
    {
        /// <summary>
        /// Public field backing AlignPlacements; writing it directly raises no PropertyChanged.
        /// </summary>
        public bool m_AlignPlacements = false;

        /// <summary>
        /// Angles are kept as the numbers UnitFormatHelper parses for UT_Angle. The ...Value
        /// properties read and write them without notification, and the string properties format
        /// and parse them.
        /// </summary>
        private double m_RotationX = 0.0;
        private double m_RotationY = 0.0;
        private double m_RotationZ = 0.0;

        private Placement m_ConstrinedPlacement = null;
        private Placement m_HostPlacement = null;

        /// <summary>
        /// Filled by getUnits on first use from the active Revit document, and marked NonSerialized
        /// so it is left out of serialized data.
        /// </summary>
        [NonSerialized()]
        private Units m_units = null;

        /// <summary>
        /// Bound placement lists; load may replace them with another instance's collections.
        /// </summary>
        private ObservableCollection<Placement> m_placements = new ObservableCollection<Placement>();
        private ObservableCollection<Placement> m_hostPlacements = new ObservableCollection<Placement>();

        public brarerio.model.bridge.Axis Axis { get; set; }
        public brarerio.model.bridge.Axis HostAxis { get; set; }

        #region construction
        internal ConstrainedAxisData()
        {
            m_placements = new ObservableCollection<Placement>();
            m_hostPlacements = new ObservableCollection<Placement>();
            // Both axes start with uid set to AxisModeler.InvalidId, so Axis and HostAxis are
            // non-null right after construction.
            Axis = new brarerio.model.bridge.Axis() { uid = AxisModeler.InvalidId };
            HostAxis = new brarerio.model.bridge.Axis() { uid = AxisModeler.InvalidId };
            m_RotationX = 0.0;
            m_RotationY = 0.0;
            m_RotationZ = 0.0;
            m_AlignPlacements = false;
        }
        #endregion

        #region properties
        /// <summary>
        /// Display name decoded from the axis id by InfraExtension.decodeAxisId.
        /// </summary>
        public string AxisName { get { return InfraExtension.decodeAxisId(Axis.id); } }
        public string HostAxisName { get { return InfraExtension.decodeAxisId(HostAxis.id); } }

        public bool AlignPlacements
        {
            get { return m_AlignPlacements; }
            set
            {
                m_AlignPlacements = value;
                OnPropertyChanged("AlignPlacements");
            }
        }

        /// <summary>
        /// The setter raises no change notification, so a bound RotationX text is not refreshed by
        /// it.
        /// </summary>
        public double RotationXValue
        {
            get { return m_RotationX; }
            set { m_RotationX = value; }
        }

        /// <summary>
        /// Reading formats through getUnits(), so the first read touches the active Revit document.
        /// If the text does not parse as an angle in the document units, the setter returns without
        /// changing the stored angle or raising PropertyChanged.
        /// </summary>
        public string RotationX
        {
            get { return UnitFormatHelper.Format(getUnits(), UnitType.UT_Angle, m_RotationX, true, true); }
            set
            {
                if (!UnitFormatHelper.TryParse(getUnits(),
                    UnitType.UT_Angle,
                    value,
                    out double rotationX))
                { return; }
                m_RotationX = rotationX;
                OnPropertyChanged("RotationX");
            }
        }

        public double RotationYValue
        {
            get { return m_RotationY; }
            set { m_RotationY = value; }
        }

        /// <summary>
        /// Same formatting and parse-or-ignore rule as RotationX, for the Y angle.
        /// </summary>
        public string RotationY
        {
            get { return UnitFormatHelper.Format(getUnits(),
                    UnitType.UT_Angle,
                    m_RotationY,
                    true,
                    true); }
            set
            {
                if (!UnitFormatHelper.TryParse(getUnits(),
                    UnitType.UT_Angle,
                    value,
                    out double rotationY))
                { return; }
                m_RotationY = rotationY;
                OnPropertyChanged("RotationY");
            }
        }

        public double RotationZValue
        {
            get { return m_RotationZ; }
            set { m_RotationZ = value; }
        }

        /// <summary>
        /// Same formatting and parse-or-ignore rule as RotationX, for the Z angle.
        /// </summary>
        public string RotationZ
        {
            get { return UnitFormatHelper.Format(getUnits(),
                    UnitType.UT_Angle,
                    m_RotationZ,
                    true,
                    true); }
            set
            {
                if (!UnitFormatHelper.TryParse(getUnits(),
                    UnitType.UT_Angle,
                    value,
                    out double rotationZ))
                { return; }
                m_RotationZ = rotationZ;
                OnPropertyChanged("RotationZ");
            }
        }

        /// <summary>
        /// Placement of the constrained axis.
        /// </summary>
        public Placement ConstrainedPlacement
        {
            get { return m_ConstrinedPlacement; }
            set
            {
                m_ConstrinedPlacement = value;
                OnPropertyChanged("ConstrainedPlacement");
            }
        }

        /// <summary>
        /// Placement of the host axis.
        /// </summary>
        public Placement HostPlacement
        {
            get
            {
                return m_HostPlacement;
            }
            set
            {
                m_HostPlacement = value;
                OnPropertyChanged("HostPlacement");
            }
        }

        /// <summary>
        /// Placements of the constrained axis.
        /// This list contains all the available placements of the constrained axis.
        /// </summary>
        public ObservableCollection<Placement> Placements
        {
            get { return m_placements; }
            set
            {
                m_placements = value;
                OnPropertyChanged("Placements");
            }
        }

        /// <summary>
        /// Placements of the host axis.
        /// This list contains all the available
        /// placements of the host axis.
        /// </summary>
        public ObservableCollection<Placement> HostPlacements
        {
            get { return m_hostPlacements; }
            set
            {
                m_hostPlacements = value;
                OnPropertyChanged("HostPlacements");
            }
        }
        #endregion

        /// <summary>
        /// Copies another instance into this one. A placement list is taken over by reference when
        /// the other's list has entries; otherwise it is rebuilt from the other's axis placements
        /// sorted by station. The chosen placements fall back to the first list entry, so First
        /// throws when both the list and the axis have no placements.
        /// </summary>
        public void load(ConstrainedAxisData other)
        {
            // clear the collections
            Placements.Clear();
            
            // load the placements lists
            if (other.Placements != null && other.Placements.Any())
            {
                // Replaces the collection reference and raises "Placements", so bindings switch to
                // the other instance's collection, and the two instances then share it.
                Placements = other.Placements;
            }
            else
            {
                // Example: placements at stations 120, 0 and 45 are added as 0, 45, 120, so the
                // fallback First() below picks the one at station 0.
                foreach (var item in other.Axis.placements.OrderBy(pl => pl.station))
                {
                    Placements.Add(item);
                }
            }

            HostPlacements.Clear();

            if (other.HostPlacements != null && other.HostPlacements.Any())
            {
                HostPlacements = other.HostPlacements;
            }
            else
            {
                foreach (var item in other.HostAxis.placements.OrderBy(pl => pl.station))
                {
                    HostPlacements.Add(item);
                }
            }

            // Runs after both lists are filled, so the fallback First() sees the loaded lists.
            ConstrainedPlacement = other.ConstrainedPlacement ?? Placements.First();
            HostPlacement = other.HostPlacement ?? HostPlacements.First();
            Axis = other.Axis;
            HostAxis = other.HostAxis;
            AlignPlacements = other.AlignPlacements;
            // Rotations are written to the fields, so no RotationX/Y/Z notification is raised
            // here; AlignPlacements goes through its property and does notify.
            m_RotationX = other.RotationXValue;
            m_RotationY = other.RotationYValue;
            m_RotationZ = other.RotationZValue;
        }

        /// <summary>
        /// Reads the station of both chosen placements, so ConstrainedPlacement and HostPlacement
        /// must be set; rotations are passed as stored numbers, not formatted text.
        /// </summary>
        public ConstrainedAxisDefinition ToDefinition()
        {
            return new ConstrainedAxisDefinition()
            {
                Id = InfraExtension.decodeAxisId(Axis.id),
                AxisId = Axis.uid,
                HostAxis = HostAxis.uid,
                ConstrainedPlacement = new PlacementId(ConstrainedPlacement),
                ConstrainedStation = ConstrainedPlacement.station,
                HostPlacement = new PlacementId(HostPlacement),
                HostStation = HostPlacement.station,
                Align = AlignPlacements,
                RotationX = RotationXValue,
                RotationY = RotationYValue,
                RotationZ = RotationZValue,
            };
        }

        /// <summary>
        /// Fetches the document units once and reuses them for every later format or parse.
        /// </summary>
        private Units getUnits()
        {
            if (m_units is null)
            {
                m_units = Application.Instance.RevitDocument.GetUnits();
            }
            return m_units;
        }
    }

    /// <summary>
    /// Interaction logic for ConstrainedAxisControl.xaml
    /// </summary>
    public partial class ConstrainedAxisControl : UserControl
    {
        private ConstrainedAxisData m_data = null;

        public ConstrainedAxisData Data
        {
            get { return m_data; }
            set 
            {
                m_data = value;
                // Setting Data also sets the DataContext, so the XAML bindings follow the new
                // instance.
                this.DataContext = m_data;
            }
        }

        /// <summary>
        /// Null means not resolved yet; each is filled by the matching property below on first
        /// read.
        /// </summary>
        private ElementId m_axisId = null;
        private Curve3d m_axisGeometry = null;
        private ElementId m_hostAxisId = null;
        private Curve3d m_hostAxisGeometry = null;

        public ConstrainedAxisControl()
        {
            // Data is set before InitializeComponent, so the controls it builds start bound to an
            // empty ConstrainedAxisData.
            Data = new ConstrainedAxisData();
            InitializeComponent();
        }

        /// <summary>
        /// Resolves the Revit element of the constrained axis from its uid via
        /// AxisModeler.getRelatedAxis once. When no related axis is found the cache holds
        /// InvalidElementId, which is non-null, so the lookup is not repeated.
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
                    m_axisId = AxisModeler.getRelatedAxis(Data.Axis.uid, Application.Instance.RevitDocument)?.Item1.Id
                        ?? ElementId.InvalidElementId;
                }
                return m_axisId;
            }
        }
        /// <summary>
        /// Builds the curve from the model geometry with InfraCurveFactory.computeSofGeoCurve on
        /// first read; a null result leaves the cache empty, so it is computed again on the next
        /// read.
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
        /// Same lookup and caching as AxisId, for the host axis.
        /// </summary>
        private ElementId HostAxisId
        {
            get
            {
                if (m_data == null || m_data.HostAxis == null)
                {
                    return ElementId.InvalidElementId;
                }

                if (m_hostAxisId == null)
                {
                    m_hostAxisId = AxisModeler.getRelatedAxis(Data.HostAxis.uid, Application.Instance.RevitDocument)?.Item1.Id
                        ?? ElementId.InvalidElementId;
                }
                return m_hostAxisId;
            }
        }
        /// <summary>
        /// Same lazy curve build as AxisGeometry, for the host axis.
        /// </summary>
        private Curve3d HostAxisGeometry
        {
            get
            {
                if (m_data == null || m_data.HostAxis == null)
                {
                    return null;
                }
                if (m_hostAxisGeometry == null)
                {
                    m_hostAxisGeometry = InfraCurveFactory.computeSofGeoCurve(m_data.HostAxis.geometry);
                }
                return m_hostAxisGeometry;
            }
        }

        /// <summary>
        /// Returns null when there is no Data. Otherwise it hides the window holding this control
        /// and asks InfraExtension.SelectPlacement for a pick on the given axis in the Revit UI
        /// document, using the localized prompt.
        /// </summary>
        private Placement SelectPlacement(brarerio.model.bridge.Axis axis, ElementId axisId, Curve3d geo)
        {
            if(Data == null)
            {
                return null;
            }

            //hide the dialog before chosing the placement
            Window window = Window.GetWindow(this);
            window.Hide();
            //select the placement
            Placement placement = InfraExtension.SelectPlacement(Application.Instance.RevitUIDocument,
                axisId,
                axis,
                geo,
                InfraResources.Instance.Provider.GetString("SIX_COMPONENT_SELECT_PLACEMENT"));

            return placement;
        }

        private void OnSelectConstrainedPlacementClick(object sender, RoutedEventArgs e)
        {
            var pl = SelectPlacement(Data.Axis, AxisId, AxisGeometry);
            if(pl == null)
            {
                return;
            }

            // The pick is matched by id against Placements so the selection is one of the objects
            // in the bound list; a pick missing from the list leaves the selection unchanged.
            var newpl = m_data.Placements.FirstOrDefault(p => p.HasEqualId(pl));
            if(newpl == null)
            {
                return;
            }

            m_data.ConstrainedPlacement = newpl;
            
        }

        private void OnSelectHostPlacementClick(object sender, RoutedEventArgs e)
        {
            var pl = SelectPlacement(Data.HostAxis, HostAxisId, HostAxisGeometry);
            if (pl == null)
            {
                return;
            }

            // Same id match as for the constrained axis, against HostPlacements.
            var newpl = m_data.HostPlacements.FirstOrDefault(p => p.HasEqualId(pl));
            if (newpl == null)
            {
                return;
            }

            m_data.HostPlacement = newpl;
        }
    }

    /// <summary>
    /// Convert gives "&lt;label&gt; (s) :" for a non-empty string value, otherwise "&lt;label&gt;
    /// :". Example: "A1" gives "&lt;label&gt; (A1) :". ConvertBack returns the value unchanged.
    /// </summary>
    public class ConstrainedPlacementSourceToStringConverter : IValueConverter
    {
        private const string c_labelSource = "SIX_CONSTRAINED_AXIS_PLACEMENT_SOURCE";
        /// <summary>
        /// Overridden by the target converter to swap in its own resource key.
        /// </summary>
        protected virtual string getLabelKey()
        {
            return c_labelSource;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string s && !string.IsNullOrEmpty(s)) 
            { 
                return InfraResources.Instance.Provider.GetString(getLabelKey()) + " (" + s + ") :"; 
            }
            return InfraResources.Instance.Provider.GetString(getLabelKey()) + " :";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }

    /// <summary>
    /// Same label format as the source converter, with the target resource key.
    /// </summary>
    public class ConstrainedPlacementTargetToStringConverter : ConstrainedPlacementSourceToStringConverter
    {
        private const string c_labelTarget = "SIX_CONSTRAINED_AXIS_PLACEMENT_TARGET";
        protected override string getLabelKey()
        {
            return c_labelTarget;
        }
    }
}
