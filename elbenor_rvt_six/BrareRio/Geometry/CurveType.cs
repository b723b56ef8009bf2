namespace BrareRio.Geometry
{
    /// <summary>
    /// The kind of the control data handed to NurbsCurve3d.create: NURBS_RATIONAL_H holds weighted
    /// points as x w, y w, z w, w.
    /// </summary>
    public enum CurveType
    {
        NURBS_RATIONAL_H = 1
    }
}
