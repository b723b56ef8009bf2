// Stand-in for the Revit API: a topography surface through points.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Architecture
{
    public class TopographySurface : Element
    {
        private readonly List<XYZ> m_points;

        private TopographySurface(IEnumerable<XYZ> points) { m_points = new List<XYZ>(points); }

        public IList<XYZ> GetPoints() => new List<XYZ>(m_points);

        /// <summary>A surface through the points, of the triangles given; its geometry is their mesh.</summary>
        public static TopographySurface Create(Document document, IList<XYZ> points, IList<PolymeshFacet> facets)
        {
            var surface = document.add(new TopographySurface(points));
            surface.setShape(new GeometryObject[] { new Mesh(new List<XYZ>(points), facets.Select(f => new MeshTriangle(f.m_v1, f.m_v2, f.m_v3)).ToList()) });
            return surface;
        }
    }
}
