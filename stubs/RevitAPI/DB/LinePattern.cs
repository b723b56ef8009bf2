// Stand-in for the Revit API: a named line pattern; only the host makes patterns.
namespace Autodesk.Revit.DB
{
    public class LinePattern
    {
        internal LinePattern(string name) { Name = name; }

        public string Name { get; }
    }
}
