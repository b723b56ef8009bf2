using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// A box as Revit gives it: Min and Max in the coordinates of its transform.
    /// </summary>
    public class BoundingBox
    {
        private readonly BoundingBoxXYZ m_box;

        public BoundingBox(BoundingBoxXYZ box)
        {
            m_box = box;
        }

        /// <summary>
        /// The eight corners, in model coordinates when transformed is true, else in the box's own.
        /// </summary>
        public List<XYZ> getCornerPoints(bool transformed)
        {
            var corners = new List<XYZ>();
            foreach (double x in new[] { m_box.Min.X, m_box.Max.X })
                foreach (double y in new[] { m_box.Min.Y, m_box.Max.Y })
                    foreach (double z in new[] { m_box.Min.Z, m_box.Max.Z })
                    {
                        var corner = new XYZ(x, y, z);
                        corners.Add(transformed ? m_box.Transform.OfPoint(corner) : corner);
                    }
            return corners;
        }
    }
}
