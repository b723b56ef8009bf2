using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BrareRio.Geometry
{
    /// <summary>
    /// A curve that can be written to the analysis database as an axis, with its type, name,
    /// placements and variables.
    /// </summary>
    public abstract class IFCurve3d : Curve3d
    {
        private int m_type;
        private string m_id = string.Empty;
        private List<Placement_value> m_placements = new List<Placement_value>();
        private List<SWIGTYPE_p_tagCDB_AXIS_PRP> m_variables = new List<SWIGTYPE_p_tagCDB_AXIS_PRP>();

        public static SWIGTYPE_p_tagCDB_AXIS_PLC createPlacement(float station, int type, float layoutDirection, float rotX, float rotY, float rotZ, string id)
        {
            return new SWIGTYPE_p_tagCDB_AXIS_PLC()
            {
                Station = station, Type = type, LayoutDirection = layoutDirection,
                RotationX = rotX, RotationY = rotY, RotationZ = rotZ, Id = id ?? string.Empty
            };
        }

        public static SWIGTYPE_p_tagCDB_AXIS_PRP createVariableProgresion(float station, int progression, int unit, float value, float inclination, string name)
        {
            return new SWIGTYPE_p_tagCDB_AXIS_PRP()
            {
                Station = station, Progression = progression, Unit = unit, Value = value, Inclination = inclination, Name = name ?? string.Empty
            };
        }

        /// <summary>
        /// The axis type, its name and the local z direction of its frames.
        /// </summary>
        public void setProperties(int type, string id, Vector3d localZ)
        {
            m_type = type;
            m_id = id ?? string.Empty;
            setLocalZ(localZ);
        }

        public void setPlacements(Placement_value_vector placements)
        {
            m_placements = placements.ToList();
        }

        public void setVariables(Variable_Vector variables)
        {
            m_variables = variables.ToList();
        }

        /// <summary>
        /// Writes the axis as one record under the key (kwh, kwl) of the open database with the
        /// given index. The record holds, little-endian: the type (int), the name, the local z
        /// (3 floats), the domain (2 floats), the polygon of the curve (count, then station, x,
        /// y, z as floats per point), the placements (count, then uid, name, station, type,
        /// layout direction and 3 rotations each) and the variable points (count, then name,
        /// station, progression, unit, value and inclination each). Strings are a length (int)
        /// and UTF-8 bytes. Returns the database's error code, 0 when written.
        /// </summary>
        public unsafe int writeCdb(int index, int kwh, int kwl)
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms, Encoding.UTF8))
            {
                Action<string> str = s =>
                {
                    var b = Encoding.UTF8.GetBytes(s ?? string.Empty);
                    w.Write(b.Length);
                    w.Write(b);
                };
                var dom = domain();
                var z = getLocalZ();
                w.Write(m_type);
                str(m_id);
                w.Write((float)z.x()); w.Write((float)z.y()); w.Write((float)z.z());
                w.Write((float)dom.start()); w.Write((float)dom.end());
                var stations = getPolygonStations(dom.start(), dom.end(), 1e-3);
                w.Write(stations.Count);
                foreach (var s in stations)
                {
                    var pt = new Point3d();
                    evalRaw(s, pt, new Vector3d());
                    w.Write((float)s); w.Write((float)pt.x()); w.Write((float)pt.y()); w.Write((float)pt.z());
                }
                w.Write(m_placements.Count);
                foreach (var it in m_placements)
                {
                    var p = it.Placement;
                    str(it.Uid);
                    str(p.Id);
                    w.Write(p.Station); w.Write(p.Type); w.Write(p.LayoutDirection);
                    w.Write(p.RotationX); w.Write(p.RotationY); w.Write(p.RotationZ);
                }
                w.Write(m_variables.Count);
                foreach (var v in m_variables)
                {
                    str(v.Name);
                    w.Write(v.Station); w.Write(v.Progression); w.Write(v.Unit); w.Write(v.Value); w.Write(v.Inclination);
                }
            }
            var bytes = ms.ToArray();
            fixed (byte* data = bytes)
            {
                return Module1.sof_cdb_write(index, kwh, kwl, data, (ulong)bytes.Length, 0);
            }
        }
    }
}
