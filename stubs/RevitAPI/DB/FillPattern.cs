// Stand-in for the Revit API: a named fill pattern.
namespace Autodesk.Revit.DB
{
    public class FillPattern
    {
        public FillPattern(string name, FillPatternTarget target, FillPatternHostOrientation hostOrientation)
        {
            Name = name;
            Target = target;
            HostOrientation = hostOrientation;
        }

        public string Name { get; set; }

        public FillPatternTarget Target { get; set; }

        public FillPatternHostOrientation HostOrientation { get; set; }
    }
}
