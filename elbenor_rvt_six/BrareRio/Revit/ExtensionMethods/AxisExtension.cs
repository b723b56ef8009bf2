using System;
using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.ExtensionMethods
{
    public static class AxisExtension
    {
        /// <summary>
        /// Applies the 2D transformation to the axis itself; callers that keep the original
        /// transform a clone
        /// </summary>
        /// <param name="axis">axis to transform</param>
        /// <param name="xForm">transformation</param>
        /// <returns>the transformed axis, null if error or not compatible transformation</returns>
        public static brarerio.model.bridge.Axis Xform(this brarerio.model.bridge.Axis axis, Transform xForm)
        {
            if (axis == null || xForm == null)
            {
                return null;
            }
            // An identity transform returns the axis at once, unchanged.
            if (xForm.IsIdentity){ return axis; }
            //// if visual transform, the point of the axis in XY will have the same Z value, but the intended
            //// transformed Z value is zero (not transformable), so normalize all the points to Z=0
            var planeOrigin = new XYZ(axis.geometry.plan_view.origin.point.x, axis.geometry.plan_view.origin.point.y, 0);
            var planeDirection = new XYZ(axis.geometry.plan_view.origin.direction.x, axis.geometry.plan_view.origin.direction.y, 0);
            // A zero direction cannot be normalized into a unit vector here.
            planeDirection = planeDirection.Normalize();
            var transformedOrigin = xForm.OfPoint(planeOrigin);
            var transformedDirection = xForm.OfVector(planeDirection);
            // Results are projected onto the plane Z=0 through the world origin, so plan-view data
            // stays 2D.
            var plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
            var orthoOrigin = DBUtils.GeometryHelper.orthoProjectIntoPlane(plane, transformedOrigin);
            if (orthoOrigin == null) return null; //no transformable solution

            var tmpOrthoDirection = DBUtils.GeometryHelper.orthoProjectIntoPlane(plane, transformedDirection);
            var orthoDirection = tmpOrthoDirection;
            // A transformed direction that projects to nothing, e.g. one rotated onto Z, falls
            // back to the unprojected vector.
            if (orthoDirection == null || orthoDirection.IsZeroLength())
            {
                orthoDirection = transformedDirection;
            }
            orthoDirection = orthoDirection.Normalize();

            axis.geometry.plan_view.origin.point.x = orthoOrigin.X;
            axis.geometry.plan_view.origin.point.y = orthoOrigin.Y;
            axis.geometry.plan_view.origin.direction.x = orthoDirection.X;
            axis.geometry.plan_view.origin.direction.y = orthoDirection.Y;
            // if no geometrybased -> there is no more needed geometry information
            if (!Revit.Infra.InfraCurveFactory.isGeometryBased(axis.geometry))
            {
                return axis;
            }
            // Always true at this point, since an identity transform has already returned.
            if (!xForm.IsIdentity)
            {
                axis.geometry.curve = axis.geometry.curve.XForm(xForm);
            }
            return axis;
        }
    }
}
