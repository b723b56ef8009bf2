/*
 * Backs the horizontal alignment dialog, where a table of plan curves, their origin and direction,
 * and the start station are edited through WPF bindings. HorizontalAlignmentTableContent wraps one
 * plan curve per row and converts lengths between display text and stored values.
 * HorizontalAlignmentData holds the rows plus the PlanView origin, direction and stationing, and
 * its RawData rebuilds the PlanView from the rows. Origin and direction are stored in model
 * coordinates and shown in the selected coordinate system, converted both ways through the project
 * or shared transformation. Changing the start station recomputes each row's Station, which the
 * table control keeps out of its own update.
 */
using Autodesk.Revit.DB;

using brarerio.model.bridge;

using BrareRio.DBUtils;
using BrareRio.DB;
using BrareRio.Utils;

using System;
using Type = System.Type;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class HorizontalAlignmentTableContent : TableDataBase<PlanViewCurve>
    {
        private double m_station;

        /// <summary>
        /// Registers per-column rules by matching this type's public property names. Length and
        /// StartRadius get validation rules built with the current units, and CurveType gets a
        /// converter that shows its enum as text. Other properties get neither.
        /// </summary>
        public HorizontalAlignmentTableContent()
        {
            var properties = typeof(HorizontalAlignmentTableContent).GetProperties();
            foreach(var prop in properties)
            {
                switch(prop.Name)
                {
                    case ("Length"):
                        m_validationRules.Add(prop.Name, new HorizontalCurveValidationRule(getUnits()));
                        break;
                    case ("StartRadius"):
                        m_validationRules.Add(prop.Name, new HorizontalRadiusValidationRule(getUnits()));
                        break;
                    case ("CurveType"):
                        m_converters[prop.Name] = new EnumToStringConverter<PlanViewCurveKind>();
                        break;
                    default:
                        break;
                }
            }
        }

        [PropertyContext(Index = 0, Id = "SIX_HORIZONTAL_ALIGNMENT_CURVE_TYPE")]
        public PlanViewCurveKind CurveType
        {
            get { return m_raw.kind; }
            set { m_raw.kind = value; OnPropertyChanged("CurveType"); }
        }

        [PropertyContext(Index = 1, Id = "SIX_HORIZONTAL_ALIGNMENT_LENGTH")]
        public string Length
        {
            get { return getLength(m_raw.length); }
            set
            {
                double length = 0.0;
                setLength(value, ref length);
                m_raw.length = length;
                OnPropertyChanged("Length");
            }
        }

        [PropertyContext(Index = 2, Id = "SIX_HORIZONTAL_ALIGNMENT_START_RADIUS")]
        public string StartRadius
        {
            get { return getLength(m_raw.start_radius); }
            set {
                // The start radius is stored only when the curve kind is not the enum's zero
                // value. For that kind, any text clears the radius to null.
                double? radius = null;
                if (m_raw.kind != 0)
                {
                    setLength(value, ref radius);
                }
                m_raw.start_radius = radius;
                OnPropertyChanged("StartRadius");
            }
        }

        [PropertyContext(Index = 3, Id = "SIX_HORIZONTAL_ALIGNMENT_END_RADIUS")]
        public string EndRadius
        {
            get { return getLength(m_raw.end_radius); }
            set {
                // The end radius is stored only for kinds other than the zero value and
                // transition_end. For those two kinds it is cleared to null, whatever was typed.
                double? radius = null;
                if (m_raw.kind != 0 && m_raw.kind != PlanViewCurveKind.transition_end)
                {
                    setLength(value, ref radius);
                }
                m_raw.end_radius = radius;
                OnPropertyChanged("EndRadius");
            }
        }

        /// <summary>
        /// Read-only column, filled by HorizontalAlignmentData.UpdateStations through
        /// SetStationValue. The value lives in m_station, not in the raw curve.
        /// </summary>
        [PropertyContext(Index = 4, Id = "SIX_HORIZONTAL_ALIGNMENT_STATION", IsEnabled = false)]
        public string Station
        {
            get { return getLength(m_station); }
            set
            {
                setLength(value, ref m_station);
                OnPropertyChanged("Station");
            }
        }

        /// <summary>
        /// Sets the station without any text parsing and raises Station so the cell refreshes.
        /// </summary>
        public void SetStationValue(double station)
        {
            m_station = station;
            OnPropertyChanged("Station");
        }

        public double GetStationValue()
        {
            return m_station;
        }
    }

    public class HorizontalAlignmentTableControl : GenericTableControl<HorizontalAlignmentTableContent>
    {
        /// <summary>
        /// Station changes come from UpdateStations rewriting computed values, so they are not
        /// passed to the base update. Every other property change is passed on, and so is a null
        /// argument.
        /// </summary>
        protected override void Update(PropertyChangedEventArgs args = null)
        {
            if (args != null && args.PropertyName == "Station")
                return;

            base.Update(args);
        }
    }

    /// <summary>
    /// Holds the table rows and the PlanView header: origin point, direction, start station,
    /// coordinate system and stationing label. The string properties present values in display
    /// units and in the selected coordinate system, while the ...Value properties read and write
    /// the raw numbers directly.
    /// </summary>
    [Serializable]
    public class HorizontalAlignmentData
        : AxisComponentData<HorizontalAlignmentTableContent, PlanView>
    {
        private string m_axisId;
        private int m_stationingBeginning;
        private int m_selectedCoordinateSystemIndex;

        public static readonly string Sof_Key = "BRARERIO_HORIZONTAL_ALIGNMENT_DATA";

        /// <summary>
        /// A new alignment has a direction along the model X axis, with a length of one metre
        /// converted to feet, and shows coordinates in the project system.
        /// </summary>
        internal HorizontalAlignmentData()
        {
            m_raw.origin.direction.x = BrareRio.Utils.Units.m2ft(1.0);
            SelectedCoordinateSystem = CoordinateSystemType.project;
        }

        public override PlanView RawData()
        {
            // The curve list is rebuilt from the table rows on every call. Row order therefore
            // becomes curve order, and rows removed from the table disappear from the PlanView.
            m_raw.curves.Clear();
            Parameters.Content.ForEach(it => m_raw.curves.Add(it.RawData()));
            return m_raw;
        }

        public void SetRaw(PlanView raw)
        {
            m_raw = raw;
        }

        public string AxisId
        {
            get { return m_axisId; }
            set { m_axisId = value; OnPropertyChanged("AxisId"); }
        }

        public int StationingBeginningValue
        {
            get { return m_stationingBeginning; }
            set { m_stationingBeginning = value; }
        }

        /// <summary>
        /// Shown with at least two digits. 5 becomes "05", and 0 becomes "00" because zero is given
        /// length 1. 123 gives Floor(2.09 + 1) = 3 digits and stays "123".
        /// </summary>
        public string StationingBeginning
        {
            get
            {
                var len = m_stationingBeginning == 0 ? 1 : (int)System.Math.Floor(System.Math.Log10(m_stationingBeginning) + 1);
                if (len < 2)
                {
                    return string.Format("0{0}", m_stationingBeginning);
                }
                else
                {
                    return m_stationingBeginning.ToString();
                }
            }
            set
            {
                // Text that is not an integer, or is a negative integer, is stored as 0. For
                // example, "-3" and "abc" both give 0.
                if (!int.TryParse(value, out int stationing) || stationing < 0)
                {
                    m_stationingBeginning = 0;
                }
                else
                {
                    m_stationingBeginning = stationing;
                }
                OnPropertyChanged("StationingBeginning");
            }
        }

        public double StationAtStartValue
        {
            get { return m_raw.station; }
        }

        public string StationAtStart
        {
            get { return getLength(m_raw.station); }
            set
            {
                double station = 0.0;
                setLength(value, ref station);
                // Stations are recalculated only when the new start differs from the old one by
                // more than the 0.0001 tolerance, so re-entering the same value leaves the rows
                // untouched.
                var notEqual = !BrareRio.Utils.Math.isEqual(m_raw.station, station, 0.0001);
                m_raw.station = station;
                OnPropertyChanged("StationAtStart");
                if (notEqual)
                    UpdateStations();
            }
        }

        /// <summary>
        /// Raw setters write model coordinates directly and raise the change for the matching text
        /// property. UpdateOrigin relies on this to refresh the displayed values.
        /// </summary>
        public double OriginValueX
        {
            get { return m_raw.origin.point.x; }
            set
            {
                m_raw.origin.point.x = value;
                OnPropertyChanged("OriginX");
            }
        }

        /// <summary>
        /// Shows X in the selected coordinate system. Setting it pairs the new X with the currently
        /// displayed Y and converts both back to model coordinates. Both raw components are then
        /// written, because a rotated transformation mixes them.
        /// </summary>
        public string OriginX
        {
            get { return getLength(CurrentOrigin().X); }
            set
            {
                double x = 0.0;
                setLength(value, ref x);
                var origin = FromCurrentCoordinates(x, CurrentOrigin().Y);
                m_raw.origin.point.x = origin.X;
                m_raw.origin.point.y = origin.Y;
                OnPropertyChanged("OriginX");
            }
        }

        public double OriginValueY
        {
            get { return m_raw.origin.point.y; }
            set
            {
                m_raw.origin.point.y = value;
                OnPropertyChanged("OriginY");
            }
        }

        public string OriginY
        {
            get { return getLength(CurrentOrigin().Y); }
            set
            {
                double y = 0.0;
                setLength(value, ref y);
                var origin = FromCurrentCoordinates(CurrentOrigin().X, y);
                m_raw.origin.point.x = origin.X;
                m_raw.origin.point.y = origin.Y;
                OnPropertyChanged("OriginY");
            }
        }

        public double DirectionValueX
        {
            get { return m_raw.origin.direction.x; }
            set
            {
                m_raw.origin.direction.x = value;
                OnPropertyChanged("DirectionX");
            }
        }

        /// <summary>
        /// Works like OriginX, but for the direction vector: the new X is paired with the currently
        /// displayed Y before converting back.
        /// </summary>
        public string DirectionX
        {
            get { return getLength(CurrentDirection().X); }
            set
            {
                double x = 0.0;
                setLength(value, ref x);
                var direction = FromCurrentDirection(x, CurrentDirection().Y);
                m_raw.origin.direction.x = direction.X;
                m_raw.origin.direction.y = direction.Y;
                OnPropertyChanged("DirectionX");
            }
        }

        public double DirectionValueY
        {
            get { return m_raw.origin.direction.y; }
            set
            {
                m_raw.origin.direction.y = value;
                OnPropertyChanged("DirectionY");
            }
        }

        public string DirectionY
        {
            get { return getLength(CurrentDirection().Y); }
            set
            {
                double y = 0.0;
                setLength(value, ref y);
                var direction = FromCurrentDirection(CurrentDirection().X, y);
                m_raw.origin.direction.x = direction.X;
                m_raw.origin.direction.y = direction.Y;
                OnPropertyChanged("DirectionY");
            }
        }

        /// <summary>
        /// Choices for the coordinate system box, in the order project, shared, model.
        /// </summary>
        public ObservableCollection<CoordinateSystemType> CoordinateSystemSource { get; set; } = new ObservableCollection<CoordinateSystemType>() { CoordinateSystemType.project, CoordinateSystemType.shared, CoordinateSystemType.model };

        public int SelectedCoordinateSystemIndex
        {
            get { return m_selectedCoordinateSystemIndex; }
            set
            {
                m_selectedCoordinateSystemIndex = value;
                OnPropertyChanged("SelectedCoordinateSystemIndex");
            }
        }

        /// <summary>
        /// Shares m_selectedCoordinateSystemIndex with SelectedCoordinateSystemIndex and reads the
        /// index as the enum's integer value. Each setter raises only its own property name.
        /// </summary>
        public CoordinateSystemType SelectedCoordinateSystem
        {
            get { return (CoordinateSystemType)m_selectedCoordinateSystemIndex; }
            set
            {
                m_selectedCoordinateSystemIndex = (int)value;
                OnPropertyChanged("SelectedCoordinateSystem");
            }
        }

        public void UpdateStations()
        {
            // Computes stations from the freshly rebuilt PlanView and drops the first value, so
            // table row i receives the value at position i + 1.
            var stations = InfraCurveFactory.getStastions(RawData()).Skip(1).ToList();
            // Pads stations with 0.0 while the table has more rows than stations. The loop below
            // runs over the table rows, so extra stations are ignored.
            while(stations.Count < Parameters.Content.Count)
            {
                stations.Add(0.0);
            }
            for (int i = 0; i < Parameters.Content.Count; i++)
            {
                // Only rows whose station differs by more than the tolerance are updated, which
                // avoids needless Station notifications.
                if (!BrareRio.Utils.Math.isEqual(stations[i], Parameters.Content[i].GetStationValue(), 0.0001))
                {
                    Parameters.Content[i].SetStationValue(stations[i]);
                }
            }
        }

        /// <summary>
        /// Reassigning each raw value to itself raises OriginX, OriginY, DirectionX and DirectionY.
        /// Bound fields then re-read them after the coordinate system selection changes, while the
        /// stored numbers stay the same.
        /// </summary>
        public void UpdateOrigin()
        {
            OriginValueX = OriginValueX;
            OriginValueY = OriginValueY;
            DirectionValueX = DirectionValueX;
            DirectionValueY = DirectionValueY;
        }

        private XYZ CurrentOrigin()
        {
            return ToCurrentCoordinates(m_raw.origin.point.x, m_raw.origin.point.y);
        }

        /// <summary>
        /// Model coordinates, and any family document, return the values unchanged. Otherwise the
        /// project or shared transformation is fetched and its origin is divided by
        /// Units.FT_2_M_FAC. It is then applied as a point, so both translation and rotation take
        /// effect.
        /// </summary>
        private XYZ ToCurrentCoordinates(double x, double y)
        {
            if (SelectedCoordinateSystem == CoordinateSystemType.model || Application.Instance.RevitDocument.IsFamilyDocument)
                return new XYZ(x, y, 0.0);

            var trans = SelectedCoordinateSystem == CoordinateSystemType.project
                ? DocumentHelper.getProjectCoordinatesTransformation(Application.Instance.RevitDocument)
                : DocumentHelper.getSharedCoordinatesTransformation(Application.Instance.RevitDocument);
            trans.Origin = trans.Origin / Utils.Units.FT_2_M_FAC;
            var startPoint = new XYZ(x, y, 0.0);
            var currentStart = trans.OfPoint(startPoint);

            return currentStart;
        }

        /// <summary>
        /// Inverse of ToCurrentCoordinates with the same transformation: turns displayed values
        /// back into model coordinates, so a round trip returns the original point.
        /// </summary>
        private XYZ FromCurrentCoordinates(double x, double y)
        {
            if (SelectedCoordinateSystem == CoordinateSystemType.model || Application.Instance.RevitDocument.IsFamilyDocument)
                return new XYZ(x, y, 0.0);

            var trans = SelectedCoordinateSystem == CoordinateSystemType.project
                ? DocumentHelper.getProjectCoordinatesTransformation(Application.Instance.RevitDocument)
                : DocumentHelper.getSharedCoordinatesTransformation(Application.Instance.RevitDocument);
            trans.Origin = trans.Origin / Utils.Units.FT_2_M_FAC;
            var startPoint = new XYZ(x, y, 0.0);
            var newStart = trans.Inverse.OfPoint(startPoint);

            return newStart;
        }

        private XYZ CurrentDirection()
        {
            return ToCurrentDirection(m_raw.origin.direction.x, m_raw.origin.direction.y);
        }

        /// <summary>
        /// Uses the inverse transformation's OfVector, which applies rotation but not translation.
        /// Only the direction's orientation therefore changes between systems.
        /// </summary>
        private XYZ FromCurrentDirection(double x, double y)
        {
            if (SelectedCoordinateSystem == CoordinateSystemType.model || Application.Instance.RevitDocument.IsFamilyDocument)
                return new XYZ(x, y, 0.0);

            var trans = SelectedCoordinateSystem == CoordinateSystemType.project
                ? DocumentHelper.getProjectCoordinatesTransformation(Application.Instance.RevitDocument)
                : DocumentHelper.getSharedCoordinatesTransformation(Application.Instance.RevitDocument);
            trans.Origin = trans.Origin / Utils.Units.FT_2_M_FAC;
            var direction = new XYZ(x, y, 0.0);
            var newStart = trans.Inverse.OfVector(direction);

            return newStart;
        }

        /// <summary>
        /// Forward counterpart of FromCurrentDirection. The scaled origin has no effect here
        /// because OfVector ignores translation.
        /// </summary>
        private XYZ ToCurrentDirection(double x, double y)
        {
            if (SelectedCoordinateSystem == CoordinateSystemType.model || Application.Instance.RevitDocument.IsFamilyDocument)
                return new XYZ(x, y, 0.0);

            var trans = SelectedCoordinateSystem == CoordinateSystemType.project
                ? DocumentHelper.getProjectCoordinatesTransformation(Application.Instance.RevitDocument)
                : DocumentHelper.getSharedCoordinatesTransformation(Application.Instance.RevitDocument);
            trans.Origin = trans.Origin / Utils.Units.FT_2_M_FAC;
            var direction = new XYZ(x, y, 0.0);
            var newStart = trans.OfVector(direction);

            return newStart;
        }
    }

    /// <summary>
    /// Interaktionslogik für HorizontalAlignmentControl.xaml
    /// </summary>
    public partial class HorizontalAlignmentControl : UserControl
    {
        private HorizontalAlignmentData m_data;

        /// <summary>
        /// Replacing the data rebinds the whole view and points the table at the new rows.
        /// </summary>
        public HorizontalAlignmentData Data
        {
            get { return m_data; }
            set
            {
                m_data = value;
                DataContext = m_data;

                paramTable.Data = m_data.Parameters;
            }
        }

        /// <summary>
        /// Starts with an empty HorizontalAlignmentData bound as the data context.
        /// </summary>
        public HorizontalAlignmentControl()
        {
            InitializeComponent();
            m_data = new HorizontalAlignmentData();
            DataContext = m_data;
        }

        public HorizontalAlignmentControl(HorizontalAlignmentData dat)
        {
            InitializeComponent();
            m_data = dat;
            DataContext = m_data;
        }

        /// <summary>
        /// When the coordinate system selection changes, the displayed origin and direction are
        /// refreshed in the new system.
        /// </summary>
        private void onSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_data.UpdateOrigin();
        }

        /// <summary>
        /// Locks the coordinate system choice so it can no longer be switched.
        /// </summary>
        public void disableCoordinateSystem()
        {
            CoordinateSystemBox.IsEnabled = false;
        }
    }

    public class CoordinateSystemToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that is not a CoordinateSystemType, null included, is shown as empty text.
            if (value == null
            || !(value is CoordinateSystemType))
            {
                return string.Empty;
            }

            var enumValue = (CoordinateSystemType)value;

            return CoordinateSystemToString(enumValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the value unchanged; no text-to-enum conversion is done.
            return value;
        }

        /// <summary>
        /// Looks up a resource keyed by the enum name, such as SIX_COORDINATE_SYSTEM_project, with
        /// the enum name as the fallback text.
        /// </summary>
        public static string CoordinateSystemToString(CoordinateSystemType item)
        {
            return InfraResources.Instance.Provider.GetString(
                string.Format("SIX_COORDINATE_SYSTEM_{0}", item), item.ToString());
        }
    }

    public class AxisIdValidationRule : System.Windows.Controls.ValidationRule
    {
        /// <summary>
        /// An axis Id is valid when it has at most four characters, each taking one byte in UTF-8,
        /// and all of them are letters or digits. "A1" passes and "AB_C" fails on the underscore.
        /// "Ä" fails because it takes two bytes. An empty string passes and null fails.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            bool isValid = false;

            string val = value as string;
            if (val != null && val.Length <= 4 && System.Text.Encoding.UTF8.GetByteCount(val) == val.Length)
            {
                isValid = !val.Any(c => !char.IsLetterOrDigit(c));
            }

            return new ValidationResult(isValid, Infra.InfraResources.Instance.Provider.GetString("SIX_ERROR_INVALID_AXIS_ID"));
        }
    }

    public class StationingValidationRule : System.Windows.Controls.ValidationRule
    {
        /// <summary>
        /// Accepts only text that parses as a non-negative integer. "12" passes, while "-1", "1.5"
        /// and null fail.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            bool isValid = false;

            string val = value as string;
            if (int.TryParse(val, out int stationing))
            {
                isValid = stationing >= 0;
            }

            return new ValidationResult(isValid, Infra.InfraResources.Instance.Provider.GetString("SIX_ERROR_INVALID_STATIONING_BEGINNING"));
        }
    }

    public class AlignmentComponentAvailabilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not an alignment control yields an empty string rather than a bool.
            if (value == null
            || !(value is IxAlignmentControl))
            {
                return string.Empty;
            }

            var control = (IxAlignmentControl)value;

            return getAvailability(control.Data);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        /// <summary>
        /// A component is available only when the axis is not geometry-based, judged from the
        /// horizontal PlanView and the polycurve.
        /// </summary>
        protected virtual bool getAvailability(IxAlignmentData data)
        {
            return !InfraCurveFactory.isGeometryBased(data.Horizontal.RawData(), data.Geometry);
        }
    }

    public class AlignmentOriginAvailabilityConverter : AlignmentComponentAvailabilityConverter
    {
        private const AxisCategory c_valid = AxisCategory.Main;

        /// <summary>
        /// Also requires the category's flags to lie within Main. For example, Main passes and
        /// Constrained fails.
        /// </summary>
        protected override bool getAvailability(IxAlignmentData data)
        {
            return base.getAvailability(data) && c_valid.HasFlag(data.Category);
        }
    }

    public class AlignmentDirectionAvailabilityConverter : AlignmentComponentAvailabilityConverter
    {
        private const AxisCategory c_valid = AxisCategory.Main | AxisCategory.Constrained;

        protected override bool getAvailability(IxAlignmentData data)
        {
            // Also requires the category to lie within Main or Constrained and the Constrained
            // property to be false. An axis marked Constrained therefore gets no direction
            // editing.
            return base.getAvailability(data) && c_valid.HasFlag(data.Category) && !data.Constrained;
        }
    }

    public class AlignmentComponentVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null
            || !(value is IxAlignmentControl))
            {
                return string.Empty;
            }

            var control = (IxAlignmentControl)value;

            return getAvailability(control.Data);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        /// <summary>
        /// The reverse of the availability rule: the component is collapsed when the axis is not
        /// geometry-based and visible when it is.
        /// </summary>
        private System.Windows.Visibility getAvailability(IxAlignmentData data)
        {
            if(!InfraCurveFactory.isGeometryBased(data.Horizontal.RawData(), data.Geometry))
            {
                return System.Windows.Visibility.Collapsed;
            }

            return System.Windows.Visibility.Visible;
        }
    }
}
