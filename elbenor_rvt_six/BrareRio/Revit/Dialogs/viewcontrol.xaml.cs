/*
 * Renders Revit elements as a WPF 3D preview. drawGeometry drives the flow: getTriangles collects
 * solids per element, triangulates every face into Triangle objects and records their combined
 * extent in bbox. drawTriangles then rebuilds the mesh geometry with each vertex shifted by the
 * point from calculateBboxCG. setCameraPosition finally aims the camera and lights from that same
 * bbox. The mesh and bbox fields carry state between these steps, so bbox has to be filled before
 * drawing or positioning the camera.
 */
using System.Collections.Generic;
using System.Linq;
using BrareRio.DBUtils;
using BrareRio.Revit.Geometry;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace BrareRio.Revit.Dialogs
{
    using Autodesk.Revit.DB;

    public class Triangle
    {
        public XYZ Pt1 { get; set; }
        public XYZ Pt2 { get; set; }
        public XYZ Pt3 { get; set; }

        public Triangle()
        {

        }
        public Triangle(XYZ pt1, XYZ pt2, XYZ pt3)
        {
            Pt1 = pt1;
            Pt2 = pt2;
            Pt3 = pt3;
        }

        /// <summary>
        /// The direction follows the winding order: Pt1 (0,0,0), Pt2 (1,0,0), Pt3 (0,1,0) give
        /// (1,0,0) x (0,1,0) = (0,0,1), and swapping Pt2 and Pt3 flips it to (0,0,-1).
        /// </summary>
        public XYZ normal()
        {
            return ((Pt2 - Pt1).CrossProduct(Pt3 - Pt1)).Normalize();
        }
    }

    /// <summary>
    /// Interaction logic for ViewControl.xaml
    /// </summary>
    public partial class ViewControl
    {
        private List<Triangle> mesh;
        private BoundingBoxXYZ bbox;

        public ViewControl()
        {
            mesh = new List<Triangle>();
            bbox = new BoundingBoxXYZ();
            InitializeComponent();
        }

        public void drawGeometry(IEnumerable<Element> elements)
        {
            // getTriangles has to run first, because it sets bbox, which both drawTriangles and
            // the camera setup read.
            mesh = getTriangles(elements.ToList());
            drawTriangles();
            setCameraPosition(elements);
        }

        private void setCameraPosition(IEnumerable<Element> elements)
        {
            setCameraPosition_iso();
        }

        private void setCameraPosition_iso()
        {
            XYZ diag = bbox.Max - bbox.Min;
            XYZ center = bbox.calculateBboxCG();
            XYZ corner = bbox.Max - center;

            // The view width is 10 percent larger than the box diagonal, e.g. a 10 x 10 x 0 box
            // gives about 14.14 * 1.1 = 15.56.
            double distance = diag.GetLength() * 1.1;
            corner = new XYZ(corner.X, corner.Y, corner.Z / 10.0);
            corner = new XYZ(-1, -1, -1);
            XYZ dir = corner.Normalize();

            // The camera sits at -dir * 100 and looks along dir, so its line of sight passes
            // through the origin, where drawTriangle has moved the bbox point; for dir =
            // (-1,-1,-1)/sqrt(3) it sits at about (57.7, 57.7, 57.7).
            camera.Position = new Point3D(-dir.X * 100, -dir.Y * 100, -dir.Z * 100);
            camera.LookDirection = new Vector3D(dir.X, dir.Y, dir.Z);

            pointLight1.Position = new Point3D(bbox.Max.X * 100, bbox.Max.Y * 100, bbox.Max.Z * 100);
            pointLight2.Position = new Point3D(bbox.Max.X * 100, bbox.Min.Y * 100, -bbox.Max.Z * 100);

            // XZ-Plane
            XYZ nxy = new XYZ(dir.X, dir.Y, dir.Z);
            // The double cross product gives a vector perpendicular to dir that leans toward +Z;
            // for dir = (-1,-1,-1)/sqrt(3) it is (-1/3, -1/3, 2/3), so the model's Z axis points
            // up on screen.
            XYZ nz = dir.CrossProduct(XYZ.BasisZ).CrossProduct(nxy);
            camera.UpDirection = new Vector3D(nz.X, nz.Y, nz.Z);

            camera.Width = distance;
        }

        private List<Triangle> getTriangles(List<Element> elements)
        {
            List<Triangle> triangles = new List<Triangle>();

            Outline outline = null;

            // identify polygons
            foreach (Element elem in elements)
            {
                SolidCollector collector = new SolidCollector();
                // Each element gets its own collector, which is asked to return geometry in
                // instance coordinates rather than symbol coordinates.
                collector.setConvertFromSymbolToInstanceCoordinates(true);

                var geomObjects = collector.collectGeometryObjects(elem.get_Geometry(new Options()));
                // When an element yields no geometry, only a FamilyInstance gets a second try
                // through its symbol's geometry; any other element is skipped entirely.
                if (geomObjects.Count == 0)
                {

                    Application.Instance.logWarning($"cannot get geometry of element {elem.Id.IntegerValue}");

                    // some families do not contain geometry information in its element. we have to go throug its instances
                    FamilyInstance instance = elem as FamilyInstance;
                    if (instance != null)
                    {
                        geomObjects = collector.collectGeometryObjects(instance.Symbol.get_Geometry(new Options()));
                    }
                    else
                    {
                        continue;
                    }

                }
                // occasionally, there appear multiple solids per element
                foreach (Solid solid in geomObjects)
                {
                    var obb = solid.GetBoundingBox();

                    var aabb = new BrareRio.DBUtils.BoundingBox(obb);
                    var points = aabb.getCornerPoints(true);
                    // Seeding the outline with the first corner point means later AddPoint calls
                    // only ever widen it, never reset it.
                    if (outline == null)
                    {
                        outline = new Outline(points[0], points[0]);
                    }

                    foreach (XYZ pt in points)
                    {
                        outline.AddPoint(pt);
                    }

                    foreach (Face face in solid.Faces)
                    {
                        var mesh = face.Triangulate();

                        // Each mesh triangle becomes a separate Triangle, so vertices shared
                        // between triangles are copied, not shared.
                        for (int idx = 0; idx < mesh.NumTriangles; idx++)
                        {
                            var meshTriangle = mesh.get_Triangle(idx);
                            Triangle triangle = new Triangle(meshTriangle.get_Vertex(0), meshTriangle.get_Vertex(1), meshTriangle.get_Vertex(2));

                            triangles.Add(triangle);
                        }
                    }
                }

            }
            // If no element produced a solid, the outline stays null and bbox keeps its earlier
            // bounds.
            if (outline != null)
            {
                bbox.set_Bounds(0, outline.MinimumPoint);
                bbox.set_Bounds(1, outline.MaximumPoint);
            }
            return triangles;
        }
        private void drawTriangles()
        {
            // Both collections are cleared first, so a repeated drawGeometry call replaces the
            // earlier mesh instead of adding to it.
            geometry.TriangleIndices.Clear();
            geometry.Positions.Clear();

            foreach (Triangle tri in mesh)
            {
                drawTriangle(tri);
            }
        }
        private void drawTriangle(Triangle triangle)
        {
            // Positions added before this call decide the indices, e.g. the third triangle gets
            // offset 6 and indices 6, 7, 8.
            int offset = geometry.Positions.Count;

            XYZ pt = bbox.calculateBboxCG();
            geometry.Positions.Add(toPoint3D(triangle.Pt1 - pt));
            geometry.Positions.Add(toPoint3D(triangle.Pt2 - pt));
            geometry.Positions.Add(toPoint3D(triangle.Pt3 - pt));

            geometry.TriangleIndices.Add(offset);
            geometry.TriangleIndices.Add(offset + 1);
            geometry.TriangleIndices.Add(offset + 2);

        }

        private Point3D toPoint3D(XYZ pt)
        {
            return new Point3D(pt.X, pt.Y, pt.Z);
        }
    }
}
