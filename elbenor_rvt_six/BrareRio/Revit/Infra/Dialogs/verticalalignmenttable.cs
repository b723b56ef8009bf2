/*
 * Table row model for a vertical alignment, wrapping one ElevationViewPoint held in the base
 * class's m_raw. The constructor reflects over the row's public properties and registers
 * unit-aware validation rules and converters, keyed by property name, in the base class's
 * dictionaries. Station and CurveType are exposed in their model types. Height, Radius and the two
 * secant lengths are exposed as unit-formatted strings, turned into text and back through
 * getLength and setLength. PropertyContext gives each column's index and resource id, with only
 * Station marked sortable, and VerticalAlignmentTableControl is the generic table control typed to
 * these rows.
 */
using brarerio.model;
using bridge = brarerio.model.bridge;
using BrareRio.Revit;
using BrareRio.Revit.Infra;
using System.Reflection;
using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class VerticalAlignmentTableContent : TableDataBase<brarerio.model.bridge.ElevationViewPoint>
    {
        #region Constructor

        public VerticalAlignmentTableContent() : base()
        {
            // GetProperties returns every public property, including inherited ones. Names that
            // match no case below get no rule or converter.
            PropertyInfo[] properties = this.GetType().GetProperties();
            foreach (PropertyInfo propertyInfo in properties)
            {
                switch (propertyInfo.Name)
                {
                    case nameof(Station):
                        {
                            // Station is a double, so it needs a converter to be shown and edited
                            // in length units. The string-typed columns format themselves and only
                            // need validation.
                            m_validationRules[propertyInfo.Name] = new StationValidationRule(getUnits());
                            m_converters[propertyInfo.Name] = new ValuetoLengthConverter(getUnits());
                            break;
                        }
                    case nameof(Height):
                        {
                            m_validationRules[propertyInfo.Name] = new LengthFormatValidationRule(getUnits());
                            break;
                        }
                    case nameof(Radius):
                        {
                            // Radius gets its own rule, separate from the plain length format
                            // check used for the other length columns.
                            m_validationRules[propertyInfo.Name] = new VerticalRadiusValidationRule(getUnits());
                            break;
                        }
                    case nameof(SecantLengthLeft):
                        {
                            m_validationRules[propertyInfo.Name] = new LengthFormatValidationRule(getUnits());
                            break;
                        }
                    case nameof(SecantLengthRight):
                        {
                            m_validationRules[propertyInfo.Name] = new LengthFormatValidationRule(getUnits());
                            break;
                        }
                    case nameof(CurveType):
                        {
                            // Maps the curve type enum to display text for the grid.
                            m_converters[propertyInfo.Name] = new EnumToStringConverter<bridge.VerticalCurveType>();
                            break;
                        }
                }
            }
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Index 0 makes Station the first column and the only one marked sortable.
        /// </summary>
        [PropertyContext(Index = 0, Id = "SIX_VERTICAL_ALIGNMENT_STATION", Sortable = true)]
        public double Station
        {
            get => m_raw.station;
            set
            {
                m_raw.station = value;
                OnPropertyChanged(nameof(Station));
            }
        }

        [PropertyContext(Index = 1, Id = "SIX_VERTICAL_ALIGNMENT_HEIGHT")]
        public string Height
        {
            get => getLength(m_raw.height);
            set
            {
                // Height is not nullable in the model; the local starts at 0 and whatever
                // setLength leaves in it is stored.
                double height = 0;
                setLength(value, ref height);
                m_raw.height = height;
                OnPropertyChanged(nameof(Height));
            }
        }

        [PropertyContext(Index = 2, Id = "SIX_VERTICAL_ALIGNMENT_RADIUS")]
        public string Radius
        {
            get => getLength(m_raw.radius);
            set
            {
                // Radius is nullable, unlike height; the local starts null, and whatever the
                // nullable setLength overload leaves in it is written back.
                double? radius = null;
                setLength(value, ref radius);
                m_raw.radius = radius;
                OnPropertyChanged(nameof(Radius));
            }
        }

        [PropertyContext(Index = 3, Id = "SIX_VERTICAL_ALIGNMENT_LENGTH_LEFT")]
        public string SecantLengthLeft
        {
            get => getLength(m_raw.secant_length_to_left);
            set
            {
                // The local named radius holds the left secant length here; the right-hand setter
                // repeats the same pattern.
                double? radius = null;
                setLength(value, ref radius);
                m_raw.secant_length_to_left = radius;
                OnPropertyChanged(nameof(SecantLengthLeft));
            }
        }

        [PropertyContext(Index = 4, Id = "SIX_VERTICAL_ALIGNMENT_LENGTH_RIGHT")]
        public string SecantLengthRight
        {
            get => getLength(m_raw.secant_length_to_right);
            set
            {
                double? radius = null;
                setLength(value, ref radius);
                m_raw.secant_length_to_right = radius;
                OnPropertyChanged(nameof(SecantLengthRight));
            }
        }

        [PropertyContext(Index = 5, Id = "SIX_VERTICAL_ALIGNMENT_CURVE_TYPE")]
        public brarerio.model.bridge.VerticalCurveType CurveType
        {
            // The enum value is stored as is; its text form comes from the converter registered in
            // the constructor.
            get => m_raw.type;
            set
            {
                m_raw.type = value;
                OnPropertyChanged(nameof(CurveType));
            }
        }

        #endregion Properties
    }

    /// <summary>
    /// No members of its own; columns, validation and conversion all come from
    /// VerticalAlignmentTableContent through the generic base.
    /// </summary>
    public class VerticalAlignmentTableControl : GenericTableControl<VerticalAlignmentTableContent>
    {
        #region Constructor

        public VerticalAlignmentTableControl() { }

        #endregion Constructor
    }
}
