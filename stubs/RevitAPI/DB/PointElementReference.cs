// Stand-in for the Revit API: what a reference point is placed on.
namespace Autodesk.Revit.DB
{
    public abstract class PointElementReference
    {
        /// <summary>Where the point stands on what it references; null when the host cannot be read.</summary>
        internal abstract XYZ position(Document document);
    }
}
