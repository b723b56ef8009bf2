/*
 * Represents a cross-section placed on a line as a local coordinate frame, with its origin, plane
 * normal, station value and an optional deformation. Both static factories build the frame, reject
 * it with a logged warning and a null result when its determinant is near zero, and otherwise fill
 * the protected fields directly. clone and transform each return a new instance rather than
 * changing the current one.
 */
using Autodesk.Revit.DB;

using BrareRio.Revit.Infra;

using System;

namespace BrareRio.Analysis
{
  public class SectionLocation
  {
    #region Properties
    /// <summary>
    /// The base class reports every instance as valid; subclasses can override this.
    /// </summary>
    public virtual bool IsValid { get => true; }
    public int ReferencePointId { get; set; }

    public bool IsOrthogonalToAxis { get; set; }

    public XYZ Origin { get => m_nPt; }

    public XYZ Normal { get => m_normal; }

    public Transform Xform { get => m_xForm; }

    /// <summary>
    /// Both deformation getters return null when no DeformationMatrix was supplied at creation.
    /// </summary>
    public Transform Deformation { get => m_dxForm?.Shear; }

    public Transform DeformedOrientation { get => m_dxForm?.DeformedSystem; }

    public double Station { get => m_s; }
    #endregion

    #region Protected data members
    /// <summary>
    /// The section point, is equal to the translation part of the transformation.
    /// </summary>
    protected XYZ m_nPt;

    /// <summary>
    /// Transformation that maps the local section point onto the associated point on the abstract line.
    /// </summary>
    protected Transform m_xForm;

    /// <summary>
    /// Normal of the section plane. I.e. the vector which is collinear with the plane normal.
    /// </summary>
    protected XYZ m_normal;

    /// <summary>
    /// (Length) Tolerance for comparing double (coordinates).
    /// </summary>
    protected const double c_tol = 0.0001;

    /// <summary>
    /// Station value passed to the factories, defaulting to 0.0.
    /// </summary>
    protected double m_s;
    protected DeformationMatrix m_dxForm;

    #endregion
    #region Protected constructor

    protected SectionLocation()
    {

    }

    #endregion

    #region Static constructor

    /// <summary>
    /// The frame is copied from sys, and the normal comes from BasisX here, whereas the other
    /// overload takes it from BasisZ.
    /// </summary>
    public static SectionLocation CreateSection(Transform sys, bool vertical = false, double station = 0.0, DeformationMatrix dxForm = null)
    {
      var trf = new Transform(sys);
      // A near-zero determinant (tolerance 1e-8) means the basis vectors are coplanar, for example
      // BasisX parallel to BasisZ, so no frame can be formed.
      if (Utils.Math.isEqual(trf.Determinant, 0.0, 1.0e-8))
      {
        Application.Instance.logWarning("Cannot define Cross Section coordinate system");
        return null;
      }
      SectionLocation crossSection = new SectionLocation()
      {
        m_nPt = sys.Origin,
        m_xForm = trf,
        m_normal = trf.BasisX.Normalize(),
        IsOrthogonalToAxis = !vertical, m_s = station, m_dxForm = dxForm
      };
      return crossSection;
    }

    public static SectionLocation CreateSection(XYZ origin, XYZ zDir, XYZ xDir, bool vertical = false, double station = 0.0, DeformationMatrix dxForm = null)
    {
      var xForm = Transform.Identity;
      xForm.Origin = origin;
      xForm.BasisX = xDir;
      xForm.BasisZ = zDir;
      // BasisY is derived as Z × X, so zDir (0,0,1) with xDir (1,0,0) gives (0,1,0), a
      // right-handed frame.
      xForm.BasisY = (xForm.BasisZ.CrossProduct(xForm.BasisX)).Normalize();
      if (Utils.Math.isEqual(xForm.Determinant, 0.0, 1.0e-8))
      {
        Application.Instance.logWarning("Cannot define Cross Section coordinate system");
        return null;
      }
      var n = xForm.BasisZ.Normalize();
      SectionLocation crossSection = new SectionLocation()
      {
        m_nPt = origin,
        m_xForm = xForm,
        m_normal = n,
        IsOrthogonalToAxis = !vertical, m_s = station, m_dxForm = dxForm
      };
      return crossSection;
    }
    #endregion

    #region Public methods
    public virtual SectionLocation clone()
    {
      SectionLocation ret = new SectionLocation();
      ret.m_nPt = new XYZ(m_nPt.X, m_nPt.Y, m_nPt.Z);
      ret.m_xForm = new Transform(m_xForm);
      ret.m_normal = new XYZ(m_normal.X, m_normal.Y, m_normal.Z);
      ret.m_s = m_s;
      return ret;
    }

    /// <summary>
    /// Transforms the cross section with given transformation.
    /// </summary>
    /// <param name="xForm"></param>
    /// <returns></returns>
    public virtual SectionLocation transform(Transform xForm)
    {
      SectionLocation ret = new SectionLocation();
      // OfPoint applies the translation to the origin, while OfVector moves the normal by rotation
      // only; Multiply composes xForm after the existing frame.
      ret.m_nPt = xForm.OfPoint(m_nPt);
      ret.m_xForm = xForm.Multiply(m_xForm);
      ret.m_normal = xForm.OfVector(m_normal);
      ret.m_s = m_s;
      return ret;
    }

    #endregion
    protected enum PlaneCode
    {
      XY = 0,
      XZ = 1,
      YZ = 2
    }
  }
  
}
