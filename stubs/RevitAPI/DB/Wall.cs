// Stand-in for the Revit API: a wall, with the direction its exterior faces.
namespace Autodesk.Revit.DB
{
    public class Wall : Element
    {
        internal Wall() { }

        public XYZ Orientation { get; internal set; } = XYZ.BasisY;
    }
}
