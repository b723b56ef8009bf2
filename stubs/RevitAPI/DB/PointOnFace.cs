// Stand-in for the Revit API: a point placed on a face at face parameters.
namespace Autodesk.Revit.DB
{
    public class PointOnFace : PointElementReference
    {
        private readonly Reference m_faceReference;

        internal PointOnFace(Reference faceReference, UV uv)
        {
            m_faceReference = faceReference;
            UV = uv;
        }

        public UV UV { get; set; }

        internal override XYZ position(Document document) => (m_faceReference?.geometryObject as Face)?.Evaluate(UV);
    }
}
