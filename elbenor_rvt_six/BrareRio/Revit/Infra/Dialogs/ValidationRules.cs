using System;
using System.Globalization;
using System.Windows.Controls ;
using Autodesk.Revit.DB ;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Accepts any text that parses as a length in the model's units; unlike the nullable rules, null
  /// or non-string input is rejected.
  /// </summary>
  public class StationValidationRule : UnitFormatValidationRule
  {
    public StationValidationRule(Units units)
      : base(units)
    {
    }

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      bool valid = false;
      string stringValue = value as string;
      if (stringValue != null)
      {
        double parsedValue = 0.0;
        valid = UnitFormatHelper.TryParse(m_units, UnitType.UT_Length, stringValue, out parsedValue);
      }


      // The result always carries the message; WPF only shows it when the result is invalid.
      return new ValidationResult(valid, InfraResources.Instance.Provider.GetString("SIX_ERROR_NO_VALID_LENGTH"));
    }
  }


  /// <summary>
  /// Overrides the ValidationRule class and WPF validation rules 
  /// for checking if the entered value is a valid numeric value
  /// in the given unit type
  /// </summary>
  public class NumericValidationRule : UnitFormatValidationRule
  {
    private UnitType m_unitType;
    protected double m_value;

    /// <summary>
    /// The unit type given here decides which parse is applied, so one rule class serves lengths,
    /// angles and plain numbers.
    /// </summary>
    public NumericValidationRule(Units units, UnitType unitType)
      : base(units)
    {
      m_unitType = unitType;
      m_value = 0.0;
    }

    /// <summary>
    /// The parsed value is discarded; only parseability is checked, so null or non-string input
    /// fails.
    /// </summary>
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      bool valid = false;
      string stringValue = value as string;
      if (stringValue != null)
      {
        double parsedValue = 0.0;
        valid = UnitFormatHelper.TryParse(m_units, m_unitType, stringValue, out parsedValue);
      }

      return new ValidationResult(valid, InfraResources.Instance.Provider.GetString("SIX_ERROR_NO_VALID_INPUT"));
    }
  }

  /// <summary>
  /// Overrides the ValidationRule class and WPF validation rules 
  /// for checking if the entered value is a valid numeric value
  /// in the given unit type; an empty value or "-" stands for none
  /// </summary>
  public class NUllableNumericValidationRule : UnitFormatValidationRule
  {
    protected UnitType m_unitType;
    protected double m_value;
    protected bool m_isNone;

    public NUllableNumericValidationRule(Units units, UnitType unitType)
      : base(units)
    {
      m_unitType = unitType;
      m_value = 0.0;
      m_isNone = false;
    }

    /// <summary>
    /// Null, empty or "-" count as none and pass. Any other text must parse in the configured unit
    /// type.
    /// </summary>
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      bool valid = false;
      string stringValue = value as string;
      // A non-string value also lands here through the null check from "as", so it is treated as
      // none rather than rejected.
      if (stringValue == null || String.IsNullOrEmpty(stringValue) || stringValue == "-")
      {
        valid = true;
        m_isNone = true;
        m_value = 0.0;
      }
      else
      {
        // m_isNone and m_value are kept as state so derived rules can inspect the outcome right
        // after calling base.Validate.
        m_isNone = false;
        // On failure TryParse still writes m_value, so derived rules must check IsValid before
        // reading it.
        valid = UnitFormatHelper.TryParse(m_units, m_unitType, stringValue, out m_value);
      }

      return new ValidationResult(valid, InfraResources.Instance.Provider.GetString("SIX_ERROR_NO_VALID_INPUT"));
    }
  }

  /// <summary>
  /// Validates optional numeric values that must not be zero.
  /// </summary>
  public class NUllableNonZeroValidationRule : NUllableNumericValidationRule
  {
    public NUllableNonZeroValidationRule(Units units, UnitType unitType)
      : base(units, unitType)
    {
    }

    /// <summary>
    /// None stays allowed; a parsed value must differ from zero by more than 0.0001 in either
    /// direction.
    /// </summary>
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      ValidationResult baseVal = base.Validate(value, cultureInfo);

      // Must run after base.Validate, because m_isNone and m_value are only set there.
      if (!baseVal.IsValid || m_isNone) // it is none --> hands off.
        return baseVal;

      // and now really check for non zero ;-)
      return new ValidationResult(BrareRio.Utils.Math.isGreater(Math.Abs(m_value), 0.0001), InfraResources.Instance.Provider.GetString("SIX_ERROR_NO_VALID_INPUT"));
    }
  }

  /// <summary>
  /// Validates optional Lengths
  /// </summary>
  public class RadiusFormatValidationRule : NUllableNumericValidationRule
  {
    public RadiusFormatValidationRule(Units units)
      : base(units, UnitType.UT_Length)
    {
    }

    /// <summary>
    /// Validity equals the base result; zero is accepted here on purpose.
    /// </summary>
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      ValidationResult baseVal = base.Validate(value, cultureInfo);

      if (!baseVal.IsValid || m_isNone) // it is none --> hands off.
        return baseVal;

      // we wont do more validation as it is allwowed to be 0 because multiple instances
      // of this will be mapped to a element radius of a non-nullable type (double)
      return new ValidationResult(true, InfraResources.Instance.Provider.GetString("SIX_ERROR_NO_VALID_INPUT"));
    }
  }

  /// <summary>
  /// Validates optional Angles
  /// </summary>
  public class AngleFormatValidationRule : NUllableNumericValidationRule
  {
    public AngleFormatValidationRule(Units units)
      : base(units, UnitType.UT_Angle)
    {
    }

    /// <summary>
    /// Validity equals the base result; only parseability as an angle matters.
    /// </summary>
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      ValidationResult baseVal = base.Validate(value, cultureInfo);

      if (!baseVal.IsValid || m_isNone) // it is none --> hands off.
        return baseVal;

      // we wont do more validation as it is allwowed to be 0
      return new ValidationResult(true, InfraResources.Instance.Provider.GetString("SIX_ERROR_NO_VALID_ANGLE"));
    }
  }

  /// <summary>
  /// Validates optional Lengths depending on CurveKind
  /// </summary>
  public class PlanViewRadiusValidationRule : RadiusFormatValidationRule
  {
    // because of reuse in the user control we need a host
    private HorizontalAlignmentTableContent m_host;
    private string m_targetName;

    public PlanViewRadiusValidationRule(HorizontalAlignmentTableContent host, string property, Units units)
      : base(units)
    {
      m_host = host;
      m_targetName = property;
    }

    /// <summary>
    /// The outcome depends on the host's current curve type, so one rule instance can give
    /// different results for the same text.
    /// </summary>
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      // we directly do the switch on the curve type not necessary to check for none;
      switch (m_host.CurveType)
      {
        // Circular curves accept any input, even text that does not parse.
        case brarerio.model.bridge.PlanViewCurveKind.Circular:
          {
            return new ValidationResult(true, InfraResources.Instance.Provider.GetString("SIX_ERROR_NO_VALID_VALUE"));
          }
        case brarerio.model.bridge.PlanViewCurveKind.Clothoid:
          {
            // Clothoids reject every value for the end radius, including none.
            if (m_targetName == "EndRadius") return new ValidationResult(false, InfraResources.Instance.Provider.GetString("SIX_ERROR_NO_VALID_VALUE"));
            return base.Validate(value, cultureInfo);
          }
        // Other curve kinds fall back to the optional length check.
        default:
          return base.Validate(value, cultureInfo);
      }
    }
  }

  /// <summary>
  /// Accepts only ParameterVariation values; the owner overload adds a table-dependent check.
  /// </summary>
  public class VariationTypeRule : ValidationRule
  {
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      if (!(value is brarerio.model.bridge.ParameterVariation))
        return new ValidationResult(false, InfraResources.Instance.Provider.GetString("SIX_ERROR_INVALID_VARIATION_TYPE"));
      else
        return new ValidationResult(true, "");
    }

    /// <summary>
    /// Rejects a fixed variation when the owning cross section table belongs to a dependent component.
    /// </summary>
    /// <param name="value">The variation type</param>
    /// <param name="cultureInfo">The culture</param>
    /// <param name="owner">The binding expression of the edited cell</param>
    /// <returns>The validation result</returns>
    public override ValidationResult Validate(object value, CultureInfo cultureInfo, System.Windows.Data.BindingExpressionBase owner)
    {
      // Without a binding expression there is no target to locate the table, so the value passes
      // unchecked.
      if (owner == null || owner as System.Windows.Data.BindingExpression == null)
        return new ValidationResult(true, "");

      var baseVal = Validate(value, cultureInfo);
      if (!baseVal.IsValid)
        return baseVal;

      var target = (owner as System.Windows.Data.BindingExpression).Target;
      // Walks up from the edited cell to its table control; if no table or data is found the value
      // is accepted.
      var control = target.findParent<CrossSectionTableControl>();

      if (control == null)
        return new ValidationResult(true, "");

      SimpleTableData<CrossSectionTableContent> dat = control.Data;

      if (dat == null)
        return new ValidationResult(true, "");

      // Safe cast because the first Validate call has already ensured the type.
      var item = (brarerio.model.bridge.ParameterVariation)value;

      if (control.IsDependentComponent && item == brarerio.model.bridge.ParameterVariation.Fixed)
        return new ValidationResult(false, InfraResources.Instance.Provider.GetString("SIX_ERROR_INVALID_VARIATION_TYPE"));

      return new ValidationResult(true, "");
    }
  }

}
