// Stand-in for the Revit API: the end tangents given to a Hermite spline.
namespace Autodesk.Revit.DB
{
    public class HermiteSplineTangents
    {
        public XYZ StartTangent { get; set; }
        public XYZ EndTangent { get; set; }
    }
}
