// Stand-in for the Revit API: the types and parameters of a family document. Values are set on
// the current type.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Keeps the types and parameters of a family document in two lists. Setting a value writes it
    /// into the current type and pushes it to every element parameter associated with that family
    /// parameter.
    /// </summary>
    public class FamilyManager
    {
        private readonly List<FamilyType> m_types = new List<FamilyType>();
        private readonly List<FamilyParameter> m_parameters = new List<FamilyParameter>();

        internal FamilyManager() { }

        /// <summary>Null while the family has no type.</summary>
        public FamilyType CurrentType { get; set; }

        public FamilyTypeSet Types => new FamilyTypeSet(m_types);

        public FamilyParameterSet Parameters => new FamilyParameterSet(m_parameters);

        public IList<FamilyParameter> GetParameters() => new List<FamilyParameter>(m_parameters);

        /// <summary>The new type becomes the current one, with the values of the type current before.</summary>
        public FamilyType NewType(string typeName)
        {
            if (m_types.Any(t => t.Name == typeName))
                throw new ArgumentException("The family has a type of this name already.", nameof(typeName));
            var type = new FamilyType(typeName);
            if (CurrentType != null)
                foreach (var value in CurrentType.m_values)
                    type.m_values[value.Key] = value.Value;
            m_types.Add(type);
            return CurrentType = type;
        }

        /// <summary>
        /// The parameter group argument is dropped here, while Revit uses it to place the parameter
        /// in the properties.
        /// </summary>
        public FamilyParameter AddParameter(string parameterName, BuiltInParameterGroup parameterGroup, ParameterType parameterType, bool isInstance)
        {
            if (m_parameters.Any(p => p.Definition.Name == parameterName))
                throw new ArgumentException("The family has a parameter of this name already.", nameof(parameterName));
            var parameter = new FamilyParameter(new InternalDefinition(parameterName, BuiltInParameter.INVALID) { UnitType = unitTypeOf(parameterType) },
                storageTypeOf(parameterType), isInstance);
            return add(parameter);
        }

        /// <summary>The built-in parameter of the family; it is added when first asked for.</summary>
        public FamilyParameter get_Parameter(BuiltInParameter parameterId) =>
            m_parameters.FirstOrDefault(p => (p.Definition as InternalDefinition)?.BuiltInParameter == parameterId)
            ?? add(new FamilyParameter(new InternalDefinition(parameterId.ToString(), parameterId), StorageType.None, false));

        private FamilyParameter add(FamilyParameter parameter)
        {
            m_parameters.Add(parameter);
            return parameter;
        }

        /// <summary>Null when the family has no parameter of this name.</summary>
        public FamilyParameter get_Parameter(string parameterName) => m_parameters.FirstOrDefault(p => p.Definition.Name == parameterName);

        /// <summary>The element's parameter follows the family parameter: it takes its current value.</summary>
        public void AssociateElementParameterToFamilyParameter(Parameter elementParameter, FamilyParameter familyParameter)
        {
            familyParameter.m_associatedParameters.Add(elementParameter);
            if (CurrentType != null && CurrentType.m_values.TryGetValue(familyParameter, out var value))
                elementParameter.setValue(value);
        }

        public void Set(FamilyParameter familyParameter, double value) => set(familyParameter, value);

        public void Set(FamilyParameter familyParameter, int value) => set(familyParameter, value);

        public void Set(FamilyParameter familyParameter, string value) => set(familyParameter, value);

        public void Set(FamilyParameter familyParameter, ElementId value) => set(familyParameter, value);

        /// <summary>
        /// The value is stored whatever the parameter's storage type, while Revit's Set rejects a
        /// value of the wrong storage type.
        /// </summary>
        private void set(FamilyParameter familyParameter, object value)
        {
            if (CurrentType == null)
                throw new InvalidOperationException("The family has no current type.");
            CurrentType.m_values[familyParameter] = value;
            foreach (var parameter in familyParameter.m_associatedParameters)
                parameter.setValue(value);
        }

        private static UnitType unitTypeOf(ParameterType parameterType) =>
            parameterType == ParameterType.Length ? UnitType.UT_Length : parameterType == ParameterType.Angle ? UnitType.UT_Angle
            : parameterType == ParameterType.Number ? UnitType.UT_Number : UnitType.UT_Undefined;

        private static StorageType storageTypeOf(ParameterType parameterType)
        {
            switch (parameterType)
            {
                case ParameterType.Text: return StorageType.String;
                case ParameterType.Integer:
                case ParameterType.YesNo: return StorageType.Integer;
                case ParameterType.Material: return StorageType.ElementId;
                default: return StorageType.Double;
            }
        }
    }
}
