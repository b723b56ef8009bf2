// Stand-in for the Revit API: a named fill pattern; only the host makes patterns.
namespace Autodesk.Revit.DB
{
    public class FillPattern
    {
        internal FillPattern(string name, bool isSolidFill)
        {
            Name = name;
            IsSolidFill = isSolidFill;
        }

        public string Name { get; }

        public bool IsSolidFill { get; }
    }
}
