/*
 * Provides serializable wrappers for Revit points and transforms. SerializableXYZ derives from XYZ
 * and writes and reads its three coordinates under the names X, Y and Z through ISerializable.
 * SerializableTransform stores the origin and three basis vectors as SerializableXYZ and rebuilds
 * a Revit Transform from them on request.
 */
using System;

using Autodesk.Revit.DB;

namespace BrareRio.Revit.Geometry
{
  [Serializable()]
  public class SerializableXYZ : XYZ, System.Runtime.Serialization.ISerializable
  {
    public SerializableXYZ(double x, double y, double z) : base(x, y, z) { }
    public SerializableXYZ(XYZ pt) : base(pt.X, pt.Y, pt.Z) { }
    public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
      info.AddValue("X", X);
      info.AddValue("Y", Y);
      info.AddValue("Z", Z);
    }
    /// <summary>
    /// This deserialization constructor pairs with GetObjectData; renaming a key in one without the
    /// other stops stored data from being read.
    /// </summary>
    protected SerializableXYZ(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
      : base(info.GetDouble("X"), info.GetDouble("Y"), info.GetDouble("Z")) { }
  }

  [Serializable()]
  public class SerializableTransform
  {
    SerializableXYZ m_origin;
    SerializableXYZ m_baseX;
    SerializableXYZ m_baseY;
    SerializableXYZ m_baseZ;

    public SerializableTransform(XYZ origin, XYZ baseX, XYZ baseY, XYZ baseZ)
    {
      m_origin = new SerializableXYZ(origin);
      m_baseX = new SerializableXYZ(baseX);
      m_baseY = new SerializableXYZ(baseY);
      m_baseZ = new SerializableXYZ(baseZ);
    }
    public SerializableTransform(Transform xForm)
    {
      m_origin = new SerializableXYZ(xForm.Origin);
      m_baseX = new SerializableXYZ(xForm.BasisX);
      m_baseY = new SerializableXYZ(xForm.BasisY);
      m_baseZ = new SerializableXYZ(xForm.BasisZ);
    }

    public Transform asRevitTransform()
    {
      // Starts from the identity and then overwrites the origin and all three bases, so no
      // identity value remains in the result.
      var xForm = Transform.Identity;
      xForm.Origin = new XYZ(m_origin.X, m_origin.Y, m_origin.Z);
      xForm.BasisX = new XYZ(m_baseX.X, m_baseX.Y, m_baseX.Z);
      xForm.BasisY = new XYZ(m_baseY.X, m_baseY.Y, m_baseY.Z);
      xForm.BasisZ = new XYZ(m_baseZ.X, m_baseZ.Y, m_baseZ.Z);
      return xForm;
    }
  }
}
