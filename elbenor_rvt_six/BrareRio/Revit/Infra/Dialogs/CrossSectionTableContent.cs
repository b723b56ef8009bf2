/*
 * Row model for a cross-section parameter table. Each CrossSectionTableContent wraps a
 * SectionParameter held in m_raw and exposes its name, variation type, value, variable and
 * referenced axis as bindable properties. PropertyContext gives each property its column index and
 * header key. The constructor registers a validation rule and a converter for VariationType and a
 * converter for AxisId, keyed by property name. Value is formatted and parsed by the base getValue
 * and setValue using the UnitType field. ReferencedAxisId pairs an axis reference with a display
 * name and compares by Id alone.
 */
using Autodesk.Revit.DB;
using brarerio.model.bridge;
using BrareRio.Revit.Infra.Dialogs;
using System;
using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class CrossSectionTableContent : TableDataBase<SectionParameter>
    {
        public CrossSectionTableContent() : base()
        {
            // Only VariationType and AxisId get entries; the nameof keys keep the dictionaries in
            // step with the property names.
            var properties = typeof(CrossSectionTableContent).GetProperties();
            foreach (var property in properties)
            {
                switch (property.Name)
                {
                    case nameof(VariationType):
                        m_validationRules[property.Name] = new VariationTypeRule();
                        m_converters[property.Name] = new EnumToStringConverter<ParameterVariation>();
                        break;
                    case nameof(AxisId):
                        m_converters[property.Name] = new ReferencedAxisIdToStringConverter();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Must be set before Value is read or written, since it selects the unit used to format
        /// and parse.
        /// </summary>
        public UnitType UnitType;
        /// <summary>
        /// A single reused instance: the AxisId getter overwrites its Id from m_raw.axis_id on each
        /// read and keeps the DisplayName last assigned.
        /// </summary>
        private ReferencedAxisId m_ReferencedAxisId = new ReferencedAxisId();
        #region properties

        [PropertyContext(Index = 0, IsEnabled = false, Id = "SIX_CROSSSECTION_PARAMETER_NAME")]
        public string Parameter
        {
            get { return m_raw.name; }
            set
            {
                m_raw.name = value;
                OnPropertyChanged(nameof(Parameter));
            }
        }

        [PropertyContext(Index = 1, Id = "SIX_CROSSSECTION_PARAMETER_VARIATION_TYPE")]
        public ParameterVariation VariationType
        {
            get { return m_raw.type; }
            set
            {
                m_raw.type = value;
                OnPropertyChanged(nameof(VariationType));
            }
        }

        [PropertyContext(Index = 2, Id = "SIX_CROSSSECTION_PARAMETER_VALUE")]
        public string Value
        {
            get { return getValue(m_raw.value, UnitType); }
            set
            {
                // m_raw.value receives whatever setValue leaves in val, starting from 0.0.
                var val = 0.0;
                setValue(value, ref val, UnitType);
                m_raw.value = val;
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Stores a number already in internal units without parsing, still notifying Value.
        /// </summary>
        public void SetValue(double val)
        {
            m_raw.value = val;
            OnPropertyChanged(nameof(Value));
        }

        [PropertyContext(Index = 3, Id = "SIX_CROSSSECTION_PARAMETER_VARIABLE")]
        public Variable Variable
        {
            get { return m_raw.variable; }
            set
            {
                m_raw.variable = value;
                OnPropertyChanged(nameof(Variable));
            }
        }

        [PropertyContext(Index = 4, Id = "SIX_CROSSSECTION_PARAMETER_AXIS_ID")]
        public ReferencedAxisId AxisId
        {
            get
            {
                if (m_raw != null)
                {
                    m_ReferencedAxisId.Id = m_raw.axis_id;
                }
                return m_ReferencedAxisId;
            }
            set
            {
                m_raw.axis_id = value.Id;
                m_ReferencedAxisId = value;
                OnPropertyChanged(nameof(AxisId));
            }
        }
        #endregion
    }

    /// <summary>
    /// Reference to an axis together with the name displayed for it
    /// </summary>
    public class ReferencedAxisId
    {
        /// <summary>
        /// Reference of the axis
        /// </summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// Name of the axis displayed in user interface
        /// </summary>
        public string DisplayName { get; set; } = string.Empty;

        /// <summary>
        /// Equality uses Id only, so {Id "A", DisplayName "x"} equals {Id "A", DisplayName "y"};
        /// GetHashCode hashes Id to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ReferencedAxisId axisId))
            {
                return false;
            }

            return axisId.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
