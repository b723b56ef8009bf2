/*
 * Defines the row, variable and grid types used to edit an axis variable's progression points in a
 * WPF DataGrid inside Revit. Each AxisVariableTableContent row wraps one raw progression point,
 * and its properties write straight into that record and raise change notifications. Its
 * constructor registers validation rules and converters by property name. AxisVariableData holds
 * the variable's name, formula, unit and visualize flag, and rebuilds the raw point list from its
 * table rows on RawData. The grid control passes itself to the Value column's converter and can
 * re-notify Value on every row.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Windows.Data;
using Converters = BrareRio.Revit.Infra.Dialogs;


// ----------------------------------------------------------------------------
namespace BrareRio.Revit.Infra.Dialogs
{
    public class AxisVariableTableContent : TableDataBase<brarerio.model.bridge.VariableProgression>
    {
        public AxisVariableTableContent()
        {
            // Rules and converters are matched to properties by their name strings, so renaming a
            // property without changing its case here drops its rule or converter. Station and
            // Value get both, Slope gets only a rule, and Transition gets only a converter.
            foreach (var property in GetType().GetProperties())
            {
                switch (property.Name)
                {
                    case "Station":
                        m_validationRules.Add(property.Name,
                            new StationValidationRule(getUnits()));
                        m_converters[property.Name] = new Converters.ValuetoLengthConverter(getUnits());

                        break;
                    case "Value":
                        m_validationRules.Add(property.Name,
                            new VariableValidationRule(getUnits()));

                        m_converters[property.Name] = new Converters.VariableToUnitFormatConverter(getUnits());

                        break;
                    case "Slope":
                        m_validationRules.Add(property.Name,
                            new NUllableNonZeroValidationRule(getUnits(), UnitType.UT_Slope));
                        break;
                    case "Transition":
                        m_converters[property.Name] = new Converters.EnumToStringConverter<brarerio.model.bridge.Progression>();
                        break;
                }
            }
        }

        [BrareRio.Revit.PropertyContext(Index = 0, Id = "SIX_AXIS_VARIABLE_STATION", Sortable = true)]
        public double Station
        {
            get
            {
                return m_raw.station;
            }
            set
            {
                m_raw.station = value;

                OnPropertyChanged("Station");
            }
        }

        [BrareRio.Revit.PropertyContext(Index = 1, Id = "SIX_AXIS_VARIABLE_VALUE")]
        public double Value
        {
            get
            {
                return m_raw.value;
            }
            set
            {
                m_raw.value = value;
                OnPropertyChanged("Value");
            }
        }

        [BrareRio.Revit.PropertyContext(Index = 2, Id = "SIX_AXIS_VARIABLE_TRANSITION")]
        public brarerio.model.bridge.Progression Transition
        {
            get
            {
                return m_raw.progression;
            }
            set
            {
                m_raw.progression = value;
                OnPropertyChanged("Transition");
            }
        }

        [BrareRio.Revit.PropertyContext(Index = 3, Id = "SIX_AXIS_VARIABLE_SLOPE")]
        public string Slope
        {
            get
            {
                // The getter formats the nullable inclination through getSlope, and the grid shows
                // and edits that string.
                return getSlope(m_raw.inclination);
            }
            set
            {
                // Result starts as null, so if setSlope does not assign it, the inclination is
                // stored as null.
                double? result = null;
                setSlope(value, ref result);
                m_raw.inclination = result;
                OnPropertyChanged("Slope");
            }
        }

        /// <summary>
        /// Raises a Value change without altering the data, so bound cells read the value again and
        /// run it through their converter. UpdateVariableValues calls this for every row.
        /// </summary>
        public void UpdateValue() => OnPropertyChanged("Value");
    }

    // ------------------------------------------------------------------------
    public class AxisVariableData : AxisComponentData<AxisVariableTableContent, brarerio.model.bridge.Variable>
    {
        public static readonly string Sof_Key = "BRARERIO_AXIS_VARIABLE_DATA";
        Nullable<bool> m_visualize;
        internal AxisVariableData()
        {
            // A new variable defaults to the length format unit.
            m_raw.unit = (int)FORMAT_OPTIONS.FOT_LENGTH;
            // Null leaves the visualize choice unset, which is distinct from an explicit true or
            // false.
            m_visualize = null;
        }
        public string Id
        {
            get { return m_raw.name; }
            set
            {
                m_raw.name = value;
                OnPropertyChanged("Id");
            }
        }

        public override brarerio.model.bridge.Variable RawData()
        {
            // The list is cleared first so that repeated calls do not duplicate points. Points are
            // then added in the current row order of the table.
            m_raw.points.Clear();
            Parameters.Content.ForEach(it =>
            {
                m_raw.points.Add(it.RawData());
            });

            return m_raw;
        }
        public override string ToString()
        {
            return Id;
        }

        public string Equation
        {
            get
            {
                return m_raw.formula;
            }
            set
            {
                m_raw.formula = value;
            }
        }

        public int Units
        {
            get { return m_raw.unit; }
            set { m_raw.unit = value; }
        }

        public bool IsEquation()
        {
            return IsEquation(this);
        }

        public Nullable<bool> Visualize
        {
            get
            {
                return m_visualize;
            }

            set
            {
                m_visualize = value;
            }
        }

        /// <summary>
        /// Returns true when the variable is an equation.
        /// </summary>
        /// <param name="data">AxisVariableData object</param>
        public static bool IsEquation(AxisVariableData data)
        {
            // Any non-empty formula marks the variable as an equation. A null or empty formula
            // means it is defined only by its table points.
            return false == string.IsNullOrEmpty(data.Equation);
        }


    }

    // ------------------------------------------------------------------------
    public class AxisVariableableControl
        : GenericTableControl<AxisVariableTableContent>
    {
        protected override void OnAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            base.OnAutoGeneratingColumn(sender, e);
            switch (e.PropertyName)
            {
                case "Value":
                    var column = e.Column as DataGridTextColumn;
                    if (column != null)
                    {
                        // The converter parameter is set only when the Value column already has a
                        // converter, which gives that converter access to this control.
                        var binding = (System.Windows.Data.Binding)column.Binding;
                        if (binding != null && binding.Converter != null)
                            binding.ConverterParameter = this;
                    }
                    break;

                default:
                    break;
            }
        }
        public void UpdateVariableValues()
        {
            // Refreshes the displayed Value of every row, for example after something the Value
            // converter depends on has changed.
            Data.Content.ForEach(c => c.UpdateValue());
        }
    }
}
