// Stand-in for the Revit API: a type of a family document with its parameter values.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class FamilyType
    {
        internal readonly Dictionary<FamilyParameter, object> m_values = new Dictionary<FamilyParameter, object>();

        internal FamilyType(string name) { Name = name; }

        public string Name { get; internal set; }

        public bool HasValue(FamilyParameter familyParameter) => m_values.ContainsKey(familyParameter);

        /// <summary>Null when the type has no value of the parameter.</summary>
        public double? AsDouble(FamilyParameter familyParameter) => m_values.TryGetValue(familyParameter, out var v) && v is double d ? d : (double?)null;

        public int? AsInteger(FamilyParameter familyParameter) => m_values.TryGetValue(familyParameter, out var v) && v is int i ? i : (int?)null;

        public string AsString(FamilyParameter familyParameter) => m_values.TryGetValue(familyParameter, out var v) ? v as string : null;

        public ElementId AsElementId(FamilyParameter familyParameter) => m_values.TryGetValue(familyParameter, out var v) ? v as ElementId : null;
    }
}
