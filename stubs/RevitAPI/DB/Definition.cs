// Stand-in for the Revit API: the name and kind of a parameter.
namespace Autodesk.Revit.DB
{
    public abstract class Definition
    {
        internal Definition(string name) { Name = name; }

        public string Name { get; }

        public UnitType UnitType { get; internal set; } = UnitType.UT_Undefined;

        /// <summary>The id of the parameter: its built-in value, or the parameter element's id.</summary>
        internal ElementId Id { get; set; } = ElementId.InvalidElementId;
    }
}
