using System;
using System.Collections.Generic;
using System.Linq;
using SC = BrareRio.Utils.Math;

namespace BrareRio.Revit.Geometry
{
  using Autodesk.Revit.DB;

  /// <summary>
  /// Planar triangle holding three corners, their global node indices, one scalar value per corner
  /// and the indices of the three edge neighbours. Signed area sign gives orientation; many queries
  /// return neutral results when not valid.
  /// </summary>
  public class TriangleMesh
  {
    private bool m_isValid;
    private double m_area;

    private List<UV> m_vertex;
    private List<int> m_vertexIdx;

    private List<Curve> m_lines;

    private List<double> m_values;

    private static readonly double m_tol = 0.0001;
    
    private UV m_cOg;
    private XformUV m_xForm;
    private XformUV m_ixForm;

    /// <summary>
    /// Neighbour slot k belongs to the edge that starts at vertex k; -1 means no neighbour on that
    /// edge.
    /// </summary>
    private List<int> m_adjacentTr; //triangle idx of the ngbhs. First element belongs to the edge (0,1), second one for
    //the edge (1,2) and third one for the edge (2,0)

    private bool m_hasAdjacents;

    public TriangleMesh()
    {
      m_isValid = false;
      m_vertex = new List<UV>() { null, null, null };
      // Default values are 1, not 0, so an empty triangle integrates as a unit field once its
      // vertices are set.
      m_values = new List<double> { 1, 1, 1 };
      m_vertexIdx = new List<int> { -1, -1, -1 };
      m_adjacentTr = new List<int> { -1, -1, -1 };
      m_cOg = null;
      m_xForm = null;
      m_ixForm = null;
      m_hasAdjacents = false;
    }

    public TriangleMesh(TriangleMesh other)
    {
      // The getters return copies, so this triangle never shares its lists with the source.
      m_vertex = other.getVertex();
      m_values = other.getValues();
      m_vertexIdx = other.getVertexIdx();
      m_adjacentTr = other.getAdjacent();

      m_hasAdjacents = other.hasAdjacents();
      // Revalidates and recomputes area, centre and transforms from the copied vertices instead of
      // copying them.
      initTriangle();
    }

    public TriangleMesh(UV pt_1, UV pt_2, UV pt_3,
                        int verIdx_1, int verIdx_2, int verIdx_3, double val1 = 0.0, double val2 = 0.0, double val3 = 0.0)
    {
      m_isValid = true;
      m_hasAdjacents = false;

      m_vertex = new List<UV>() { pt_1, pt_2, pt_3 };
      m_vertexIdx = new List<int>() { verIdx_1, verIdx_2, verIdx_3 };
      m_adjacentTr = new List<int>() { -1, -1, -1 };
      m_values = new List<double>() { val1, val2, val3 };

      initProperties();
    }

    /// <summary>
    /// Built on first use and cleared by initTriangle, so later vertex changes through setVertexAt or
    /// replaceAt are reflected only after initTriangle.
    /// </summary>
    private List<Curve> Lines
    {
      get
      {
        if (m_lines == null)
        {
          m_lines = new List<Curve>();
          m_lines.Add(Line.CreateBound(new XYZ(m_vertex[0].U, m_vertex[0].V, 0.0), new XYZ(m_vertex[1].U, m_vertex[1].V, 0.0)));
          m_lines.Add(Line.CreateBound(new XYZ(m_vertex[1].U, m_vertex[1].V, 0.0), new XYZ(m_vertex[2].U, m_vertex[2].V, 0.0)));
          m_lines.Add(Line.CreateBound(new XYZ(m_vertex[2].U, m_vertex[2].V, 0.0), new XYZ(m_vertex[0].U, m_vertex[0].V, 0.0)));
        }
        return m_lines;
      }
    }

    private void initProperties()
    {
      m_area = area();
      // For a degenerate triangle the polygon centroid formula would divide by the zero area, so
      // the barycentric mean of the corners is used instead.
      m_cOg = SC.isEqual(m_area, 0, m_tol) ? CenterOfGravity() : GeomFunc.calculateCenterOfGravityOf2DPolygon(m_vertex);
      // Pure translation to the centre of gravity; local coordinates are computed relative to the
      // centre to keep the numbers small.
      m_xForm = new XformUV(UV.BasisU, UV.BasisV, m_cOg);
      m_ixForm = m_xForm.inverse();
    }

    public bool hasAdjacents()
    {
      return m_hasAdjacents;
    }

    public void setAdjacent(int tr_1, int tr_2, int tr_3)
    {

      // Repeated non-negative neighbours are only logged; the values are stored regardless. Two -1
      // entries are allowed since they mean open edges.
      if (tr_1 == tr_2 && tr_1 >= 0 && tr_2 >= 0 || tr_1 == tr_3 && tr_1 >= 0 && tr_3 >= 0 || tr_3 == tr_2 && tr_3 >= 0 && tr_2 >= 0)
      {
        Application.Instance.logCritical("SurfaceMesh: Adjacent Elements are repeated.");
      }

      if (m_adjacentTr == null)
      {
        m_adjacentTr = new List<int>() { tr_1, tr_2, tr_3 };
      }
      else
      {
          m_adjacentTr[0] = tr_1;
          m_adjacentTr[1] = tr_2;
          m_adjacentTr[2] = tr_3;
      }

      m_hasAdjacents = true;
    }

    /// <summary>
    /// loc must be 0, 1 or 2 and follows the edge order of the neighbour list.
    /// </summary>
    public void setAdjacent(int tr_1, int loc)
    {
      if (m_adjacentTr == null)
      {
        m_adjacentTr = new List<int>() { -1, -1, -1 };
      }
      m_adjacentTr[loc] = tr_1;

      m_hasAdjacents = true;
    }

    /// <summary>
    /// when provided with three points, this function will generate a TriangleMesh object with the given values.
    /// </summary>
    /// <param name="vert">UV representing the three vertex of the Element</param>
    public TriangleMesh(List<UV> vert, List<int> verIdx, List<double> values)
    {
      if (vert.Count < 3 || values.Count < 3 || verIdx.Count < 3)
      {
        m_isValid = false;
        return;
      }
        
      triangleMesh_constructor(vert, verIdx, values[0], values[1], values[2]);
    }

    /// <summary>
    /// when provided with the three vertices of a Triangle, this function will generate a TriangleMesh object. The values will all be
    /// set to zero
    /// </summary>
    /// <param name="vert">UV representing the three vertex of the Element</param>
    public TriangleMesh(List<UV> vert, List<int> verIdx)
    {
      if (vert.Count < 3 || verIdx.Count < 3)
      {
        m_isValid = false;
        return;
      }

      triangleMesh_constructor(vert, verIdx, 0, 0, 0);
    }

    /// <summary>
    /// Takes ownership of the given point and index lists without copying, so later changes by the
    /// caller alter this triangle.
    /// </summary>
    public void triangleMesh_constructor(List<UV> pts, List<int> verIdx, double val1, double val2, double val3)
    {
      m_isValid = true;
      m_hasAdjacents = false;
      m_vertex = pts;
      m_vertexIdx = verIdx;
      m_values = new List<double>() { val1, val2, val3 };

      m_adjacentTr = new List<int>() { -1, -1, -1 };

      initProperties();
    }

    public bool IsValid { get { return m_isValid; } }

    public double Area { get { return Math.Abs(m_area); } }

    /// <summary>
    /// Clockwise when the signed area is negative; after checkOrientation this is false.
    /// </summary>
    public bool IsClockwise { get { return Math.Sign(m_area) < 0.0; } }

    public UV CenterOfGravity()
    {
      return toGlobalCoordinates(1.0 / 3.0, 1.0 / 3.0, 1.0 / 3.0);
    }

    public List<int> getVertexIdx()
    {
      return new List<int>(m_vertexIdx);
    }

    public void replaceAdjacent(int old, int nAdj)
    {
      // Replaces only the first match; a neighbour listed twice keeps its second entry.
      int idx = m_adjacentTr.FindIndex(val => val == old);
      if (idx >= 0)
      {
        m_adjacentTr[idx] = nAdj;
      }
    }

    public List<int> getAdjacent()
    {
      return new List<int>(m_adjacentTr);
    }

    /// <summary>
    /// only if on a single edge, returns the index of the singular adjacent Triangle.
    /// </summary>
    public int getAdjacent(int pa, int pb)
    {
      if (m_vertexIdx[0] == pa)
      {
        if (m_vertexIdx[1] == pb)
        {
          return m_adjacentTr[0];
        }
        else if (m_vertexIdx[2] == pb)
        {
          return m_adjacentTr[2];
        }
      }
      else if (m_vertexIdx[1] == pa)
      {
        if (m_vertexIdx[0] == pb)
        {
          return m_adjacentTr[0];
        }
        else if (m_vertexIdx[2] == pb)
        {
          return m_adjacentTr[1];
        }
      }
      else if (m_vertexIdx[2] == pa)
      {
        if (m_vertexIdx[0] == pb)
        {
          return m_adjacentTr[2];
        }
        else if (m_vertexIdx[1] == pb)
        {
          return m_adjacentTr[1];
        }
      }

      return -1;
    }

    /// <summary>
    /// When needing to collect all adjacent when at least two vertices are given, this function returns
    /// a list with all surrounding TETs. The position one one element in the result is as follows:
    /// 1. front the edge optained between the two vertices. 
    /// </summary>
    public List<int> getAdjacentBy(int pa, int pb)
    {
      if (m_vertexIdx[0] == pa)
      {
        if (m_vertexIdx[1] == pb)
        {
          return new List<int> { m_adjacentTr[0], m_adjacentTr[1], m_adjacentTr[2] };
        }
        else if (m_vertexIdx[2] == pb)
        {
          return new List<int> { m_adjacentTr[2], m_adjacentTr[0], m_adjacentTr[1] };
        }
      }
      else if (m_vertexIdx[1] == pa)
      {
        if (m_vertexIdx[0] == pb)
        {
          return new List<int> { m_adjacentTr[0], m_adjacentTr[1], m_adjacentTr[2] };
        }
        else if (m_vertexIdx[2] == pb)
        {
          return new List<int> { m_adjacentTr[1], m_adjacentTr[2], m_adjacentTr[0] };
        }
      }
      else if (m_vertexIdx[2] == pa)
      {
        if (m_vertexIdx[0] == pb)
        {
          return new List<int> { m_adjacentTr[2], m_adjacentTr[0], m_adjacentTr[1] };
        }
        else if (m_vertexIdx[1] == pb)
        {
          return new List<int> { m_adjacentTr[1], m_adjacentTr[2], m_adjacentTr[0] };
        }
      }

      return new List<int> { -1, -1, -1 };
    }

    public List<double> getValues()
    {
      return new List<double>(m_values);
    }

    public int getVertexIdx(int id)
    {
      return m_vertexIdx[id];
    }

    public List<UV> getVertex()
    {
      return new List<UV>(m_vertex);
    }

    public UV getVertex(int id)
    {
      return m_vertex[id];
    }

    public bool hasEdge(int pa, int pb)
    {
      // Only checks that both nodes are corners; any two distinct corners form an edge of a
      // triangle. For pa == pb it is true if that node is a corner.
      if (m_vertexIdx.Contains(pa) && m_vertexIdx.Contains(pb))
      {
        return true;
      }

      return false;
    }

    public bool hasNode(int idx)
    {
      return m_vertexIdx.Contains(idx);
    }

    public bool hasNode(IEnumerable<int> idx)
    {
      // Union drops duplicates, so a shorter union means at least one shared node. Duplicates
      // inside idx also shorten it and give true.
      var l = m_vertexIdx.Union(idx);

      return !(l.Count() == idx.Count() + m_vertexIdx.Count);
    }

    public List<Curve> getLines()
    {
      return Lines;
    }

    /// <summary>
    /// Returns the global index of the corner opposite edge (pa,pb), or -1 when the edge is not
    /// found.
    /// </summary>
    public int getFrontEdgeIdx(int pa, int pb)
    {
      if (m_vertexIdx[0] == pa)
      {
        if (m_vertexIdx[1] == pb)
        {
          return m_vertexIdx[2];
        }
        else if (m_vertexIdx[2] == pb)
        {
          return m_vertexIdx[1];
        }
      }
      else if (m_vertexIdx[1] == pa)
      {
        if (m_vertexIdx[0] == pb)
        {
          return m_vertexIdx[2];
        }
        else if (m_vertexIdx[2] == pb)
        {
          return m_vertexIdx[0];
        }
      }
      else if (m_vertexIdx[2] == pa)
      {
        if (m_vertexIdx[0] == pb)
        {
          return m_vertexIdx[1];
        }
        else if (m_vertexIdx[1] == pb)
        {
          return m_vertexIdx[0];
        }
      }
      return -1;
    }

    /// <summary>
    /// Area, centre, transforms and cached lines are not recomputed; call initTriangle afterwards.
    /// </summary>
    public bool setVertexAt(int idx, UV pt, int pt_idx, double val = 1.0)
    {
      if (idx >= 3 || idx < 0)
      {
        return false;
      }
      
      m_vertex[idx] = pt;
      m_vertexIdx[idx] = pt_idx;
      m_values[idx] = val;

      return true;
    }
    
    public bool replaceAt(int idx, UV pt, int pt_idx, double val = 1.0)
    {
      if (idx >= 3 || idx < 0)
      {
        return false;
      }
      
      // The new vertex takes position idx, so the other corners and the neighbour slots keep their
      // places.
      m_vertex.RemoveAt(idx);
      m_vertexIdx.RemoveAt(idx);
      m_values.RemoveAt(idx);

      m_vertex.Insert(idx, pt);
      m_vertexIdx.Insert(idx, pt_idx);
      m_values.Insert(idx, val);

      return true;
    }

    public int indexOf(int id)
    {
      return m_vertexIdx.IndexOf(id);
    }

    public void setValues(List<double> values)
    {
      // The list is stored without copying; a count that differs from three marks the triangle
      // invalid for good.
      m_values = values;
      m_isValid = m_isValid && (m_values.Count == m_vertex.Count);
    }

    public void setValues(double value)
    {
      // Every entry is replaced by value; the count stays three.
      m_values = m_values.Select(val => val = value).ToList();
    }

    public void initTriangle()
    {
      // A default-constructed triangle has null corners until all three are set.
      if (m_vertex.Contains(null))
      {
        m_isValid = false;
        return;
      }
      
      m_isValid = true;
      m_lines = null;
      
      initProperties();
    }

    /// <summary>
    /// calculates the signed area of this triangle
    /// </summary>
    /// <returns>area of the Given Triangle.</returns>
    private double area()
    {
      // Shoelace formula: positive for counter-clockwise corners. Example (0,0),(1,0),(0,1) gives
      // 0.5.
      return 0.5 * (m_vertex[1].U * m_vertex[2].V - m_vertex[2].U * m_vertex[1].V
                  + m_vertex[2].U * m_vertex[0].V - m_vertex[0].U * m_vertex[2].V
                  + m_vertex[0].U * m_vertex[1].V - m_vertex[1].U * m_vertex[0].V);
    }
    
    /// <summary>
    /// Checks if the Triangle is oriented in floating direction. If the Triangle is clockwise oriented
    /// this method will swap all its entries to a floating order and set the orientation to counter clockwise
    /// </summary>
    public void checkOrientation()
    {
      // Swapping corners 1 and 2 reverses the winding. Neighbours swap only when set; slots 0 and 2
      // are exchanged since edges 0-1 and 2-0 trade places.
      if (SC.isLess(m_area, 0))
      {
        m_vertex.Swap(1, 2);
        m_vertexIdx.Swap(1, 2);
        m_values.Swap(1, 2);
        if (m_hasAdjacents)
        {
          m_adjacentTr.Swap(0, 2);
        }
        
        m_area = -m_area;
      }
    }

    public bool isInTriangle(UV pt)
    {
      if (!m_isValid)
      {
        return false;
      }

      var l = toLocalCoordinates(pt);

      // Each barycentric coordinate may exceed [0,1] by m_tol, so points just outside an edge
      // still count as inside.
      return isLocalCoordinateValid(l[0]) && isLocalCoordinateValid(l[1]) && isLocalCoordinateValid(l[2]) &&
             SC.isAlmostEqualTo(l.Sum(), 1.0, m_tol);
    }

    private bool isLocalCoordinateValid(double coor)
    {
      return SC.isLessOrEqual(coor, 1.0 + m_tol) && SC.isGreaterOrEqual(coor, -m_tol);
    }

    public bool isInTriangleBbox(UV pt)
    {
      if (!m_isValid)
      {
        return false;
      }

      // Box is widened by m_tol on every side, matching the tolerance of isInTriangle.
      var minU = m_vertex.Min(x => x.U) - m_tol;
      var minV = m_vertex.Min(x => x.V) - m_tol;
      var maxU = m_vertex.Max(x => x.U) + m_tol;
      var maxV = m_vertex.Max(x => x.V) + m_tol;

      return SC.isLessOrEqual(pt.U, maxU) && SC.isGreaterOrEqual(pt.U, minU) && SC.isLessOrEqual(pt.V, maxV) &&
             SC.isGreaterOrEqual(pt.V, minV);
    }

    /// <summary>
    /// returns the minimum distance between the given edge idx0->idx1 and point pt
    /// </summary>
    private double distanceToEdge(int i0, int i1, UV pt)
    {
      var v0 = m_vertex[i0];
      var v1 = m_vertex[i1];
      var va = v1 - v0;
      var t = va.GetLength();
      var ab = Interval.create(0, t);
      // Zero length edge (repeated corners) would make the normalisation fail.
      var u = va.Normalize();
      var pv0 = pt - v0;
      var projection = v0 + (pv0.DotProduct(u) * u);
      var projLength = pv0.DotProduct(u);
      // Projection within the segment gives the perpendicular distance; otherwise the distance to
      // the nearer end point.
      if (ab.contains(projLength))
      {
        return pt.DistanceTo(projection);
      }

      if (SC.isLess(projLength, 0))
      {
        return pt.DistanceTo(v0);
      }

      return pt.DistanceTo(v1);
    }

    /// <summary>
    /// check if the given UV lies on a triangle border.
    /// </summary>
    /// <param name="pt">point to check for an edge</param>
    /// <param name="ida">the idx of the first point belonging to the edge</param>
    /// <param name="idb">the idx of the second point belonging to the edge</param>
    /// <param name="idr">the idx of the residing vertex</param>
    /// <param name="adj">the indices of the edge-wise adjacent Triangles in the tuple</param>
    /// <returns>true if successful. False otherwise.</returns>
    public bool liesOnEdge(UV pt, out int ida, out int idb, out int idr, out List<int> adj)
    {
      ida = -1;
      idb = -1;
      idr = -1;
      adj = new List<int> { -1, -1, -1 };

      if (!m_isValid)
      {
        return false;
      }

      for (var i = 0; i < 3; i++)
      {
        // Edges checked in order (0,1), (1,2), (2,0); the first edge within m_tol wins, so a point
        // on a corner reports the earlier edge.
        var j = i == 2 ? 0 : i + 1;
        var dist = distanceToEdge(i, j, pt);

        if (SC.isEqual(dist, 0.0, m_tol))
        {
          if (i == 0)
          {
            ida = m_vertexIdx[0];
            idb = m_vertexIdx[1];
            idr = m_vertexIdx[2];

            // adj is rotated so adj[0] is the neighbour across the found edge, matching
            // getAdjacentBy.
            adj[0] = m_adjacentTr[0];
            adj[1] = m_adjacentTr[1];
            adj[2] = m_adjacentTr[2];
          }
          else if (i == 1)
          {
            ida = m_vertexIdx[1];
            idb = m_vertexIdx[2];
            idr = m_vertexIdx[0];

            adj[0] = m_adjacentTr[1];
            adj[1] = m_adjacentTr[2];
            adj[2] = m_adjacentTr[0];
          }
          else
          {
            ida = m_vertexIdx[2];
            idb = m_vertexIdx[0];
            idr = m_vertexIdx[1];

            adj[0] = m_adjacentTr[2];
            adj[1] = m_adjacentTr[0];
            adj[2] = m_adjacentTr[1];
          }
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// interpolates a scalar field value at the given UV with the values stored with this Triangle.
    /// </summary>
    /// <param name="pt">UV Location at which to interpolate a value</param>
    /// <returns>Scalar Value at the given Location.</returns>
    public double getValueAt(UV pt)
    {
      if (!m_isValid)
      {
        return 0.0;
      }

      // Exact corner hits return the stored value directly and avoid rounding.
      var idx = m_vertex.FindIndex(x => x.IsAlmostEqualTo(pt, m_tol));

      if (idx >= 0)
      {
        return m_values[idx];
      }

      var a = new List<int> { 0, 0, 0 };
      var vert_1 = new List<UV> { m_vertex[1], m_vertex[2], pt };
      // Each sub-triangle is opposite corner k, so its area over the full area is the weight of
      // value k. Unsigned areas give wrong weights for points outside the triangle.
      var tr_1 = new TriangleMesh(vert_1, a);

      var vert_2 = new List<UV> { m_vertex[2], m_vertex[0], pt };
      var tr_2 = new TriangleMesh(vert_2, a);

      var vert_3 = new List<UV> { m_vertex[0], m_vertex[1], pt };
      var tr_3 = new TriangleMesh(vert_3, a);

      var v = (tr_1.Area * m_values[0] + tr_2.Area * m_values[1] + tr_3.Area * m_values[2]) / Area;

      return v;
    }

    public double interpolateAt(UV pt)
    {
      return interpolateAt(pt, m_values[0], m_values[1], m_values[2]);
    }

    public double interpolateAt(UV pt, double a, double b, double c)
    {
      if (!m_isValid)
        return 0.0;

      int idx = m_vertex.FindIndex(x => x.IsAlmostEqualTo(pt, m_tol));

      // the point has been found on one of the Triangle vertices. We therefore know the value at this location:
      if (idx >= 0)
      {
        return new[] { a, b, c }[idx];
      }

      var loc = toLocalCoordinates(pt);

      // a, b and c replace the stored values in the sum and at a corner hit.
      return a * loc[0] + b * loc[1] + c * loc[2];
    }

    public double evaluate(double[] locCoor)
    {
      return m_values[0] * locCoor[0] + m_values[1] * locCoor[1] + m_values[2] * locCoor[2];
    }

    public double evaluate(double s1, double s2, double s3)
    {
      return m_values[0] * s1 + m_values[1] * s2 + m_values[2] * s3;
    }

    public UV toGlobalCoordinates(double s1, double s2, double s3)
    {
      var s = new List<double> { s1, s2, s3 };
      var u = m_vertex.Zip(s, (x, s_value) => x.U * s_value).Sum();
      var v = m_vertex.Zip(s, (x, s_value) => x.V * s_value).Sum();

      return new UV(u, v);
    }

    /// <summary>
    /// Calculates the local coordinates of a given UV-Point for this Triangle. This method does not check
    /// if the given Point actually lies within or on the Triangle.
    /// </summary>
    /// <param name="pt">UV that lies in the same coordinate system of the triangle</param>
    public double[] toLocalCoordinates(UV pt)
    {
      var loc = new double[3];
      var centerOfGravity = m_cOg ?? GeomFunc.calculateCenterOfGravityOf2DPolygon(m_vertex);

      var xForm = m_xForm != null ? m_xForm : new XformUV(UV.BasisU, UV.BasisV, centerOfGravity);
      var ixForm = m_ixForm != null ? m_ixForm : xForm.inverse();

      // Corners are moved into the frame centred at the centre of gravity; there the corners'
      // barycentric coordinates sum to 1 at the origin, giving the 1/3 term below.
      var l = new List<UV>(3);
      l.Add(ixForm.apply(m_vertex[0]));
      l.Add(ixForm.apply(m_vertex[1]));
      l.Add(ixForm.apply(m_vertex[2]));

      if (SC.isLess(m_area, 0))
      {
        // Reorders a clockwise triangle so the formula, which uses the unsigned area, gets
        // counter-clockwise corners; loc[1] and loc[2] are swapped back below. A zero area
        // gives infinite or undefined results.
        l.Swap(1, 2);
      }

      var pLoc = ixForm.apply(pt);

      // Example: corners (0,0),(1,0),(0,1), pt at a corner gives that coordinate 1 and the others
      // 0.
      var v = 3 / (2 * Area);
      loc[0] = (1 + ((l[1].V - l[2].V) * pLoc.U + (l[2].U - l[1].U) * pLoc.V) * v) / 3;
      loc[1] = (1 + ((l[2].V - l[0].V) * pLoc.U + (l[0].U - l[2].U) * pLoc.V) * v) / 3;
      loc[2] = (1 + ((l[0].V - l[1].V) * pLoc.U + (l[1].U - l[0].U) * pLoc.V) * v) / 3;

      if (SC.isLess(m_area, 0))
      {
        var tmp = loc[1];
        loc[1] = loc[2];
        loc[2] = tmp;
      }

      return loc;
    }

    /// <summary>
    /// Exact for a linear field: mean of the corner values times the area. Example: values 1,2,3 on
    /// area 0.5 give 1.
    /// </summary>
    public double surfaceIntegral()
    {
      if (!m_isValid)
        return 0.0;

      var alpha = 1.0 / 3.0;

      // Sum_{i=1}^{n} \alpha_i * x_i = 1/3(x_1 + x_2 + x_3)
      double avgValue = evaluate(alpha, alpha, alpha) * Area;

      return avgValue;
    }
  }
}
