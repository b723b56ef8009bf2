// Stand-in for the Revit API: the parameter overrides of a rebar container, each with its value
// and whether it stays modifiable.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Structure
{
    public class RebarContainerParameterManager
    {
        private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
        private readonly HashSet<int> m_readonly = new HashSet<int>();

        public bool IsParameterOverridden(ElementId paramId) => m_values.ContainsKey(paramId.IntegerValue);

        public void AddOverride(ElementId paramId, string value) => m_values[paramId.IntegerValue] = value;

        public void AddOverride(ElementId paramId, double value) => m_values[paramId.IntegerValue] = value;

        public void AddOverride(ElementId paramId, int value) => m_values[paramId.IntegerValue] = value;

        public void AddOverride(ElementId paramId, ElementId value) => m_values[paramId.IntegerValue] = value;

        /// <summary>
        /// This stub also adds an override that is not yet there, unlike Revit, which throws for a
        /// parameter that is not overridden.
        /// </summary>
        public void SetOverride(ElementId paramId, string value) => AddOverride(paramId, value);

        public void SetOverride(ElementId paramId, double value) => AddOverride(paramId, value);

        public void SetOverride(ElementId paramId, int value) => AddOverride(paramId, value);

        public void SetOverride(ElementId paramId, ElementId value) => AddOverride(paramId, value);

        public bool IsOverriddenParameterModifiable(ElementId paramId) => !m_readonly.Contains(paramId.IntegerValue);

        public void SetOverriddenParameterReadonly(ElementId paramId) => m_readonly.Add(paramId.IntegerValue);

        public void SetOverriddenParameterModifiable(ElementId paramId) => m_readonly.Remove(paramId.IntegerValue);
    }
}
