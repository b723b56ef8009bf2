/*
 * Provides base classes for dialog data objects that wrap a raw model object of type TRaw and turn
 * its doubles into unit-formatted strings and back, using the Units of the active Revit document.
 * It also provides WPF validation rules for length entries. Both data bases read Units from
 * Application.Instance.RevitDocument when constructed, and getUnits fetches them again whenever
 * the field is null. The nullable accessors show null as "-" and read "-" back as null, so an
 * empty cell round-trips. The horizontal rules first run the plain length check, which stores the
 * parsed number in m_value, then find the selected PlanView curve through the enclosing
 * HorizontalAlignmentControl and bound the entry against it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Runtime.Versioning;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using System.Windows.Controls;
using System.Windows.Data;
using BrareRio.Revit;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Marked serializable, but the units and the event's delegate field are excluded, so a
    /// deserialized instance has no units and no subscribers until they are set again.
    /// </summary>
    [Serializable]
    public abstract class AxisComponentData<TContent,TRaw>: INotifyPropertyChanged where TContent : class, INotifyPropertyChanged, new() where TRaw : class, new()
  {
    /// <summary>
    /// May be null after deserialization; read it through getUnits, which fetches it again when it
    /// is missing.
    /// </summary>
    [NonSerialized]
    protected Units m_units;

        public static readonly string Sof_Key = "BRARERIO_AXIS_COMPONENT_DATA";

        protected TRaw m_raw;

        /// <summary>
        /// Needs an open Revit document through Application.Instance; starts with an empty
        /// parameter table and a default-constructed TRaw.
        /// </summary>
        internal AxisComponentData()
        {
            m_units = Application.Instance.RevitDocument.GetUnits();
            Parameters = new SimpleTableData<TContent>();
            m_raw = new TRaw();
        }

        public SimpleTableData<TContent> Parameters
        {
            get;
            set;
        }

        /// <summary>
        /// Formats a length held in internal units with the document's length settings; setLength
        /// does the reverse.
        /// </summary>
        protected string getLength(double value)
        {
            return UnitFormatHelper.Format(getUnits(), UnitType.UT_Length, value, true, true);
        }

        /// <summary>
        /// target is passed as an out argument, so the parse call always assigns it, and the bool
        /// it returns is discarded.
        /// </summary>
        protected void setLength(string value, ref double target)
        {
            UnitFormatHelper.TryParse(getUnits(), UnitType.UT_Length, value, out target);
        }

        protected Units getUnits()
        {
            if (m_units == null)
            {
                m_units = Application.Instance.RevitDocument.GetUnits();
            }
            return m_units;
        }
        /// <summary>
        /// Subclasses build and return the TRaw that matches their current state.
        /// </summary>
        public abstract TRaw RawData();

        /// <summary>
        /// The field: target applies NonSerialized to the event's delegate field, which keeps
        /// handlers such as UI bindings out of the serialized state.
        /// </summary>
        [field: NonSerialized]
        private event PropertyChangedEventHandler m_propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                this.m_propertyChanged += value;
            }
            remove
            {
                this.m_propertyChanged -= value;
            }
        }
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a setter can call
        /// OnPropertyChanged() with no argument; nothing is raised while no handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (this.m_propertyChanged != null)
                this.m_propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// This type wraps the raw type for BrareRio.
    /// </summary>
    /// <typeparam name="TRaw">The raw data from brarerio SDK.</typeparam>
    public abstract class TableDataBase<TRaw>
      : ContentBase
      where TRaw : class, new()
    {
        public static readonly string Sof_Key = "BRARERIO_TABLE_DATA_BASE";

        //===================================================
        protected Units m_units;

        /// <summary>
        /// Starts as a default TRaw, so RawData returns a non-null object unless SetRaw was given
        /// null.
        /// </summary>
        protected TRaw m_raw = new TRaw();

        internal TableDataBase()
        {
            m_units = Application.Instance.RevitDocument.GetUnits();
        }

        public virtual TRaw RawData()
        {
            return m_raw;
        }

        public virtual void SetRaw(TRaw source)
        {
            // Stores the caller's reference itself, so later edits through this wrapper change the
            // object the caller passed in.
            m_raw = source;
        }

        protected string getAngle(Double value)
        {
            return UnitFormatHelper.Format(getUnits(), UnitType.UT_Angle, value, true, true);
        }

        protected void setAngle(string value, ref Double target)
        {
            // As with setLength(string, ref double), target is an out argument and is overwritten
            // whether or not parsing succeeds.
            UnitFormatHelper.TryParse(getUnits(), UnitType.UT_Angle, value, out target);
        }

        /// <summary> formats with suffix </summary>
        protected string getLength(double value)
        {
            return UnitFormatHelper.Format(getUnits(), UnitType.UT_Length, value, true, true);
        }

        protected virtual void setLength(string value, ref double target)
        {
            UnitFormatHelper.TryParse(getUnits(), UnitType.UT_Length, value, out target);
        }

        /// <summary> formats with suffix </summary>
        protected string getLength(double? value)
        {
            if (value == null)
            {
                return "-";
            }
            else
            {
                return UnitFormatHelper.Format(getUnits(), UnitType.UT_Length, value.Value, true, true);
            }
        }

        /// <summary>
        /// null, "-" and "" all clear the target, which matches the "-" that getLength(double?)
        /// shows for null; text that fails to parse also gives null instead of keeping the old
        /// value.
        /// </summary>
        protected virtual void setLength(string value, ref double? target)
        {
            if (value == null || value == "-" || value == "")
            {
                target = null;
                return;
            }
            double internalValue = 0.0;

            bool result = UnitFormatHelper.TryParse(getUnits(), UnitType.UT_Length, value, out internalValue);
            if (result == true)
                target = internalValue;
            else
                target = null;
        }

        protected string getAngle(double? value)
        {
            if (value == null)
            {
                return "-";
            }
            else
            {
                return UnitFormatHelper.Format(getUnits(), UnitType.UT_Angle, value.Value, true, true);
            }
        }

        /// <summary>
        /// Same handling as the nullable length setter: an empty string or "-" clears the value,
        /// and so does a failed parse in angle units.
        /// </summary>
        protected void setAngle(string value, ref double? target)
        {
            if (value == null || value == "-" || value == "")
            {
                target = null;
                return;
            }
            double tempValue = 0.0;
            bool result = UnitFormatHelper.TryParse(getUnits(), UnitType.UT_Angle, value, out tempValue);
            if (result == true)
                target = tempValue;
            else
                target = null;
        }

        /// <summary>
        /// Same empty, dash and failed-parse handling as the nullable length setter, parsed with
        /// the document's slope format.
        /// </summary>
        protected virtual void setSlope(string value, ref double? target)
        {
            if (value == null || value == "-" || value == "")
            {
                target = null;
                return;
            }
            double internalValue = 0.0;

            bool result = UnitFormatHelper.TryParse(getUnits(), UnitType.UT_Slope, value, out internalValue);
            if (result == true)
                target = internalValue;
            else
                target = null;
        }

        protected string getSlope(double? value)
        {
            if (value == null)
            {
                return "-";
            }
            else
            {
                return UnitFormatHelper.Format(getUnits(), UnitType.UT_Slope, value.Value, true, true);
            }
        }

        /// <summary> formats with suffix </summary>
        protected string getValue(double value, UnitType unit = UnitType.UT_Length)
        {
            // unit defaults to length, so getValue(x) gives the same text as getLength(x); pass
            // another UnitType for other quantities.
            return UnitFormatHelper.Format(getUnits(), unit, value, true, true);
        }

        /// <summary>
        /// As with setLength, target is an out argument and is overwritten whatever the parse
        /// outcome.
        /// </summary>
        protected virtual void setValue(string value, ref double target, UnitType unit = UnitType.UT_Length)
        {
            UnitFormatHelper.TryParse(getUnits(), unit, value, out target);
        }

        protected Units getUnits()
        {
            if (m_units == null)
            {
                m_units = Application.Instance.RevitDocument.GetUnits();
            }
            return m_units;
        }

    }

    /// <summary>
    /// Base for WPF validation rules that parse text with a fixed Units object passed in at
    /// construction; unlike the data classes, it does not look the units up from the document.
    /// </summary>
    public abstract class UnitFormatValidationRule
        : ValidationRule
    {
        protected Units m_units;

        public UnitFormatValidationRule(Units units)
        {
            m_units = units;
        }

        /// <summary>
        /// Re-declared abstract so that every concrete rule must supply its own two-argument check.
        /// </summary>
        public override abstract ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo);
    }


    public class LengthFormatValidationRule
        : UnitFormatValidationRule
    {
        /// <summary>
        /// Written by every parse in Validate; the horizontal rules read it right after calling the
        /// two-argument Validate, so that call must come first.
        /// </summary>
        protected double m_value;

        /// <summary>
        /// Shared factor: the curve rule allows a length of at most c_pi_red times the radius, and
        /// the radius rule requires a radius of at least length divided by c_pi_red.
        /// </summary>
        protected const double c_pi_red = 3.0999;

        public LengthFormatValidationRule(Units units)
            : base(units)
        {
        }

        public override ValidationResult Validate(object value,
            System.Globalization.CultureInfo cultureInfo)
        {
            // Input that is not a string, including null, is reported as invalid.
            bool doValidate = false;
            string stringValue = value as string;
            if (stringValue != null)
            {
                doValidate = (UnitFormatHelper.TryParse(m_units, UnitType.UT_Length, stringValue, out m_value));
            }

            return new ValidationResult(doValidate, InfraResources.Instance.Provider.GetString("SIX_ERROR_NO_VALID_LENGTH"));
        }
    }

    public class HorizontalCurveValidationRule: LengthFormatValidationRule
    {
        public HorizontalCurveValidationRule(Units units)
            : base(units)
        {
        }

        /// <summary>
        /// The three-argument overload receives the binding, which lets the rule reach the edited
        /// element. Missing context accepts the input, so only the plain length check applies.
        /// Missing context means: no BindingExpression, no enclosing HorizontalAlignmentControl, no
        /// data, no valid selected row, or a curve that is not of kind CURVE or has no start
        /// radius.
        /// </summary>
        public override ValidationResult Validate(object value,
            System.Globalization.CultureInfo cultureInfo,
            System.Windows.Data.BindingExpressionBase owner)
        {
            //-------------------------
            if (owner == null || !(owner is BindingExpression))
            {
                return new ValidationResult(true, "");//---------- RETURN ------------
            }
            //-------------------------
            ValidationResult result = Validate(value, cultureInfo);

            // The base check rejects text that cannot be parsed and leaves the parsed length in
            // m_value for the bound check below.
            if (result.IsValid == false)
            {
                return result;//---------- RETURN ------------
            }

            //-------------------------
            System.Windows.DependencyObject target = ((owner as BindingExpression) as BindingExpression).Target;


            // Finds the HorizontalAlignmentControl that contains the edited element, to reach both
            // its alignment data and its table selection.
            HorizontalAlignmentControl impl = InfraExtension.findParent<HorizontalAlignmentControl>(target);

            //-------------------------
            if (impl == null)
            {
                return new ValidationResult(true, "");//---------- RETURN ------------
            }

            HorizontalAlignmentData data = impl.Data;

                //-------------------------
            if (data == null)
            {
                return new ValidationResult(true, "");//---------- RETURN ------------
            }

            //-------------------------
            brarerio.model.bridge.PlanView raw = data.RawData();

            // The selected row index of the parameter table is used directly as an index into
            // raw.curves.
            int index = impl.paramTable.TableContent.SelectedIndex;

            //-------------------------
            if (index < 0 || index >= raw.curves.Count)
            {
                return new ValidationResult(true, "");//---------- RETURN ------------
            }

            brarerio.model.bridge.PlanViewCurve curve = raw.curves[index];

            //-------------------------
            // line/clothoid curve, has no start radius
            if((curve.kind != brarerio.model.bridge.PlanViewCurveKind.CURVE)
                ||
                (curve.start_radius.HasValue == false))
            {
                return new ValidationResult(true, "");//---------- RETURN ------------
            }

            // Abs makes a negative start radius give the same bound as its magnitude. Example:
            // start_radius -10 gives 3.0999 × 10 = 30.999, so a length of 35 fails and a length of
            // 30 passes.
            double maxRadiusLength = c_pi_red * System.Math.Abs(curve.start_radius.Value);

            bool curveLengthOk = BrareRio.Utils.Math.isLessOrEqual(m_value, maxRadiusLength);

            // The bound is formatted in the document's length units, so the message shows the
            // limit in the same units the user types.
            string maxRadiusLengthUnitString = UnitFormatHelper.Format(m_units, UnitType.UT_Length, maxRadiusLength, true, true);

            return new ValidationResult(curveLengthOk, InfraResources.Instance.Provider.GetString("SIX_ERROR_NO_VALID_LENGTH") + ". Max. = " + maxRadiusLengthUnitString);
        }

    }

    public class HorizontalRadiusValidationRule: LengthFormatValidationRule
    {
        public HorizontalRadiusValidationRule(Units units)
            : base(units)
        {
        }

        /// <summary>
        /// Same context lookup and early acceptance as HorizontalCurveValidationRule, but here the
        /// typed value is a radius, checked against the existing length of the selected curve.
        /// </summary>
        public override ValidationResult Validate(object value,
            System.Globalization.CultureInfo cultureInfo,
            System.Windows.Data.BindingExpressionBase owner)
        {
            //-------------------------
            if (owner == null || !(owner is BindingExpression))
            {
                return new ValidationResult(true, "");//---------- RETURN ------------
            }
            //-------------------------
            ValidationResult result = Validate(value, cultureInfo);

            if (result.IsValid == false)
            {
                return result;//---------- RETURN ------------
            }

            //-------------------------
            System.Windows.DependencyObject target = ((owner as BindingExpression) as BindingExpression).Target;


            HorizontalAlignmentControl impl = InfraExtension.findParent<HorizontalAlignmentControl>(target);

            //-------------------------
            if (impl == null)
            {
                return new ValidationResult(true, "");//---------- RETURN ------------
            }

            HorizontalAlignmentData data = impl.Data;

                //-------------------------
            if (data == null)
            {
                return new ValidationResult(true, "");//---------- RETURN ------------
            }

            //-------------------------
            brarerio.model.bridge.PlanView raw = data.RawData();

            int index = impl.paramTable.TableContent.SelectedIndex;

            //-------------------------
            if (index < 0 || index >= raw.curves.Count)
            {
                return new ValidationResult(true, "");//---------- RETURN ------------
            }

            brarerio.model.bridge.PlanViewCurve curve = raw.curves[index];

            //-------------------------
            // line/clothoid curve, has no start radius
            if((curve.kind != brarerio.model.bridge.PlanViewCurveKind.CURVE)
                ||
                (curve.start_radius.HasValue == false))
            {
                return new ValidationResult(true, "");//---------- RETURN ------------
            }

            // Example: a curve.length of 31 gives 31 / 3.0999 ≈ 10.0003. An entry of -12 passes
            // because its absolute value is compared, while 9 fails. A length of 0 gives a minimum
            // of 0, so any radius passes.
            double minRadius =   curve.length / c_pi_red;

           bool curveRadiusOk = BrareRio.Utils.Math.isGreaterOrEqual(System.Math.Abs(m_value), minRadius);

           string minRadiusUnitString = UnitFormatHelper.Format(m_units, UnitType.UT_Length, minRadius, true, true);

            return new ValidationResult(curveRadiusOk, InfraResources.Instance.Provider.GetString("SIX_ERROR_NO_VALID_INPUT") + ". Min. Rad. = " + minRadiusUnitString);
        }

    }
}
