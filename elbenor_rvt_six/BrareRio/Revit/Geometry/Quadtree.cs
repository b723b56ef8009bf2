using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

namespace BrareRio.Revit.Geometry
{
  using BrareRio.DBUtils;

  /// <summary>
  /// Region quadtree over plan boxes; each item sits in the smallest node that fully contains its
  /// box.
  /// </summary>
  public class Quadtree<Qdtype>
  {
    double m_minNodeArea;
    BoundingBox2d m_boundary;
    List<Quadtree<Qdtype>> m_nodes;
    List<SofPair<BoundingBox2d, Qdtype>> m_items;

    public Quadtree(BoundingBox2d bound, double minArea = 0.001) // 0.001 feet^2
    {
      m_boundary = bound;
      m_items = new List<SofPair<BoundingBox2d, Qdtype>>();
      m_nodes = new List<Quadtree<Qdtype>>(4);
      m_minNodeArea = minArea;
    }

    public bool HasNodes { get { return m_nodes.Count > 0; } }
    public bool HasItems { get { return m_items.Count > 0; } }
    public int Count
    {
      get
      {
        int count = 0;
        foreach (var node in m_nodes)
        {
          count += node.Count;
        }
        count += m_items.Count;
        return count;
      }
    }

    public void drawQuadtree(Document revitDoc, Transform xForm, List<TriangleMesh> triangles = null)
    {
      if (HasNodes)
      {
        foreach (var node in m_nodes)
        {
          node.drawQuadtree(revitDoc, xForm, triangles);
        }
      }
      else
      {
        // Converts point coordinates from metres to feet before drawing, since 1 ft is 0.3048 m.
        double finiteDifferenceScaleCoefficient = 1 / Utils.Units.FT_2_M_FAC;
        var boundCen = m_boundary.center();
        var boundHw = m_boundary.halfwidth();
        var uv0 = boundCen + boundHw;
        var uv1 = boundCen + new UV(-boundHw.U, boundHw.V);
        var uv2 = boundCen - boundHw;
        var uv3 = boundCen + new UV(boundHw.U, -boundHw.V);
        var pts = new List<XYZ>() {
          xForm.OfPoint(new XYZ(uv0.U, uv0.V, 0)) * finiteDifferenceScaleCoefficient,
          xForm.OfPoint(new XYZ(uv1.U, uv1.V, 0)) * finiteDifferenceScaleCoefficient,
          xForm.OfPoint(new XYZ(uv2.U, uv2.V, 0)) * finiteDifferenceScaleCoefficient,
          xForm.OfPoint(new XYZ(uv3.U, uv3.V, 0)) * finiteDifferenceScaleCoefficient
        };
        var curves = DBUtils.CurveGeometryHelper.toCurveSet(pts, true);
        curves.drawCurves(revitDoc);
      }
    }

    // *** PRIVATE ***
    private bool contains(BoundingBox2d other) { return m_boundary.contains(other, 0.000001); }
    private bool intersects(BoundingBox2d other) { return m_boundary.intersects(other, 0.000001); }

    // all values found inside and any nodes inside
    private List<Qdtype> AllNodesItems
    {
      get
      {
        var items = new List<Qdtype>();
        foreach (var node in m_nodes)
        {
          items.AddRange(node.AllNodesItems);
        }
        items.AddRange(m_items.Select(it => it.Second));
        return items;
      }
    }

    // *** PUBLIC ***
    /**
     * Find the QuadTree that contains the supplied boundigng box
     *   and add the value
     * - only inserts an value once
     * - returns false if the point is not contained here
     */
    public bool insert(BoundingBox2d bound, Qdtype item)
    {
      // Returns false so a parent can try its next child; the item is stored here only when no
      // child contains it.
      if (!m_boundary.contains(bound, 0.000001)) { return false; }

      if (!HasNodes) { createNodes(); }
      foreach (var n in m_nodes)
      {
        //if inserted returns true
        if (n.insert(bound, item)) { return true; }
      }

      //otherwise add to the items
      m_items.Add(new SofPair<BoundingBox2d, Qdtype>(bound, item));
      return true;
    }

    /**
     * Remove the supplied item from the Quadtree
     */
    public void remove(Qdtype item)
    {
      // A node with neither children nor items returns early, as there is nothing to remove
      // here.
      if (!HasNodes && !HasItems) { return; }
      foreach (var node in m_nodes)
      {
        node.remove(item);
      }
      var foundPair = m_items.FindAll(it => it.Second.Equals(item));
      foreach (var pair in foundPair)
      {
        m_items.Remove(pair);
      }
    }

    /**
     * Create child nodes for this node (called internally only)
     */
    private void createNodes()
    {
      // Nodes at or below the minimum area stay leaves, so insertion ends once the area limit is
      // reached.
      if (m_boundary.Height * m_boundary.Width <= m_minNodeArea) { return; }
      var bcent = m_boundary.center();
      var rsize = m_boundary.halfwidth();
      // Each child spans from the centre to one corner, e.g. a 4x2 box gives four 2x1 quadrants.
      var bound0 = new BoundingBox2d(bcent, bcent + rsize);
      m_nodes.Add(new Quadtree<Qdtype>(bound0, m_minNodeArea));

      var bound1 = new BoundingBox2d(bcent, bcent + new UV(-rsize.U, rsize.V));
      m_nodes.Add(new Quadtree<Qdtype>(bound1, m_minNodeArea));

      var bound2 = new BoundingBox2d(bcent, bcent + new UV(rsize.U, -rsize.V));
      m_nodes.Add(new Quadtree<Qdtype>(bound2, m_minNodeArea));

      var bound3 = new BoundingBox2d(bcent, bcent - rsize);
      m_nodes.Add(new Quadtree<Qdtype>(bound3, m_minNodeArea));
    }

    /**
     * Return objects that are within boundary of the supplied bbox
     */
    public List<Qdtype> findInRange(BoundingBox2d bbox)
    {
      // find the values that intersect the supplied box
      var found = new List<Qdtype>();
      foreach (var pair in m_items)
      {
        // Items stored at this level straddle child borders, so they are checked directly before
        // the children.
        if (bbox.intersects(pair.First, 0.000001))
        { found.Add(pair.Second); }
      }
      //if there aren't any points we end
      if (!HasNodes) { return found; }

      // otherwise look for nodes that are not inside and relevant
      foreach (var node in m_nodes)
      {
        //if it has no children we don't consider it
        if (!node.HasItems && !node.HasNodes) { continue; }

        // box lies inside the node
        if (node.contains(bbox))
        {
          found.AddRange(node.findInRange(bbox));
          // Once one child contains the whole query box, no other child can hold matches, so the
          // search stops.
          break;
        }
        // entirely inside
        else if (bbox.contains(node.m_boundary, 0.000001))
        {
          // A child fully inside the query box gives all of its items without testing each one.
          found.AddRange(node.AllNodesItems);
        }
        // some intersection
        else if (node.m_boundary.intersects(bbox, 0.000001))
        { found.AddRange(node.findInRange(bbox)); }
      }
      return found;
    }

    /**
     * Return objects that are within boundary of the supplied uv position.
     */
    public List<Qdtype> findAdjacents(UV pt, double tol = 0.000001)
    {
      // find if the actual quad node contains it
      var found = new List<Qdtype>();
      foreach (var pair in m_items)
      {
        if (pair.First.contains(pt, tol))
        {found.Add(pair.Second);}
      }
      //if there aren't any points we end
      if (!HasNodes) { return found; }

      // otherwise look for nodes that are not inside and relevant
      foreach (var node in m_nodes)
      {
        //if it has no children we don't consider it
        if (!node.HasItems && !node.HasNodes) { continue; }
        // some intersection
        if (node.m_boundary.contains(pt, tol) || node.m_boundary.intersects(pt, tol))
        {
          found.AddRange(node.findAdjacents(pt, tol));
          // Every matching child is searched, so a point on a shared border finds items of each
          // side.
        }
      }
      return found;
    }

    /**
    * Return objects that are within boundary of the supplied uv position.
    */
    public List<Qdtype> findFarElements(UV pt)
    {
      // A search tolerance of half a unit widens the test, so items near the point count as well
      // as those touching it.
      double surfaceVicinityDist = 1.0/2.0;
      return findAdjacents(pt, surfaceVicinityDist);
    }

    /**
    * Return the quad tree node containing a specified box
    * But the boundiong box must not itersect any end node
    */
    public Quadtree<Qdtype> findParentNode(BoundingBox2d bbox)
    {
      if (!m_boundary.contains(bbox, 0.000001))
        return null;
      foreach (var node in m_nodes)
      {
        if (node.contains(bbox))
          return node.findParentNode(bbox);
      }
      // No child contains the whole box, so this node is the smallest one that does.
      return this;
    }
  }
}
