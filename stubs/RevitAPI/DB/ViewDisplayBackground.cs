// Stand-in for the Revit API: the background of a 3D view: plain white.
namespace Autodesk.Revit.DB
{
    public class ViewDisplayBackground
    {
        internal ViewDisplayBackground() { }

        public BackgroundStyle Type { get; } = BackgroundStyle.None;

        public Color GroundColor { get; } = new Color(255, 255, 255);
    }
}
