// Stand-in for the Revit API: the id of an element, of a built-in category or of a built-in parameter.
using System;

namespace Autodesk.Revit.DB
{
    public class ElementId : IComparable<ElementId>
    {
        public ElementId(int id) { IntegerValue = id; }

        public ElementId(BuiltInCategory category) : this((int)category) { }

        public ElementId(BuiltInParameter parameter) : this((int)parameter) { }

        public int IntegerValue { get; }

        public static ElementId InvalidElementId => new ElementId(-1);

        public int CompareTo(ElementId other) => IntegerValue.CompareTo(other.IntegerValue);

        public override bool Equals(object obj) => obj is ElementId other && other.IntegerValue == IntegerValue;

        public override int GetHashCode() => IntegerValue;

        public override string ToString() => IntegerValue.ToString();

        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }
}
