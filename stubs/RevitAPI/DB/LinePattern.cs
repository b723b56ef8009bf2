// Stand-in for the Revit API: a named line pattern.
namespace Autodesk.Revit.DB
{
    public class LinePattern
    {
        public LinePattern(string name) { Name = name; }

        public string Name { get; set; }
    }
}
