/*
 * Converts points and vectors between Revit XYZ and the add-in's two point types, and transforms
 * model points with a Revit Transform.
 */
using System;
using TolUtilities = BrareRio.Utils.Math;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra
{
    public static class PointConverter
    {
        /// <summary>
        /// Unlike the overloads below, this is not an extension method, so it must be called as
        /// PointConverter.ToXYZ(pt).
        /// </summary>
        public static XYZ ToXYZ(brarerio.model.geometry.Point3d pt) => new XYZ(pt.x, pt.y, pt.z);
        public static XYZ ToXYZ(this BrareRio.Geometry.Point3d pt) => new XYZ(pt.x(), pt.y(), pt.z());
        public static XYZ ToXYZ(this BrareRio.Geometry.Vector3d pt) => new XYZ(pt.x(), pt.y(), pt.z());
        public static BrareRio.Geometry.Point3d ToPoint(this XYZ pt) => new BrareRio.Geometry.Point3d(pt.X, pt.Y, pt.Z);
        public static BrareRio.Geometry.Vector3d ToVector(this XYZ pt) => new BrareRio.Geometry.Vector3d(pt.X, pt.Y, pt.Z);
        public static brarerio.model.geometry.Point3d ToModelPoint(XYZ pt) => new brarerio.model.geometry.Point3d() { x = pt.X, y = pt.Y, z = pt.Z };
        /// <summary>
        /// Round-trips through XYZ so that Transform.OfPoint applies both rotation and translation.
        /// The result is a new model point and pt is left unchanged.
        /// </summary>
        public static brarerio.model.geometry.Point3d apply(brarerio.model.geometry.Point3d pt, Transform xform)
        {
            return ToModelPoint(xform.OfPoint(ToXYZ(pt)));
        }
    }
}
