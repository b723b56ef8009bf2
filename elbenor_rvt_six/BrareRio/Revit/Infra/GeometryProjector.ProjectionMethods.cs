/*
 * Projects an element's solids onto a host solid and turns the result into cut curves and hidden
 * curves. In solid mode, each solid is intersected with m_hostSolid through a chain of fallbacks.
 * The kept solids, or edge lists built straight from a fallback, are fed edge by edge into
 * computeProjectedGeometry, which sorts results into cut, far-clip and face-variance groups.
 * Far-clip curves lying on cut curves are dropped, and face-variance faces are outlined by
 * triangulating their projected vertices. The surface path projects every cleaned face instead.
 * Shared state is m_xForms, built lazily, m_intrvl, copied under a lock, and the
 * m_isUsingApproximation flag.
 */
using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using BrareRio.Geometry;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra;
using BrareRio.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Math = BrareRio.Utils.Math;
using sgeo = BrareRio.Geometry;
using Units = BrareRio.Utils.Units;

namespace BrareRio.Revit.Infra
{
  /// <summary>
  /// Proejecting elements of Revit Model onto a host
  /// </summary>
  public partial class GeometryProjector : TaskReporter
  {
    #region Projection
    /// <summary>
    /// Boolean operation between geometry (boolean subtraction)
    /// </summary>
    /// <param name="geo">Element geometry</param>
    /// <returns>Geometry list of cut curves and hidden curves</returns>
    private Tuple<List<List<Autodesk.Revit.DB.Curve>>, List<Autodesk.Revit.DB.Curve>> computeProjectedGeometrySolidSubstraction(ElementGeometry geo)
    {
      var solids = geo.Solids;
      // Host face transforms are built once, only in solid-subtraction mode, and reused by later
      // calls.
      if (m_mode == ProjectionMethod.SolidSubstraction && m_xForms == null)
        m_xForms = defineFaceXformation(m_hostFaces);

      // Holds solids whose edges are exploded after the loop; a section-offset element that misses
      // the clip box keeps its whole solid here.
      var sectionSolids = new List<Autodesk.Revit.DB.Solid>();
      // Edge lists built directly by the moved-host fallback go here with Edg null, because their
      // curves do not come from a kept solid.
      var sectionCurves = new List<List<ExtendedEdge>>();

      // Worker for one solid; when parallel is true, the shared lists are written under a lock.
      Action<Autodesk.Revit.DB.Solid, double, bool> getGeometry = (sd, volume, parallel) =>
      {
        if (Abort) return;

        bool isSectionOffset = false;

        // A solid whose box misses the clip box is never intersected; it is kept whole only for a
        // selected section-offset element, otherwise it is dropped.
        if (BoundingBox != null && !BoundingBox.intersects(sd.GetBoundingBox()))
        {
          if (HasSelection && SectionOffsetElements.Contains(geo.Id))
            if (parallel)
              lock (sectionSolids)
                sectionSolids.Add(sd);
            else
              sectionSolids.Add(sd);
          return;
        }
        Autodesk.Revit.DB.Solid result = null;
        try
        {
          // Primary path: the element solid intersected with the host solid.
          result = Autodesk.Revit.DB.BooleanOperationsUtils.ExecuteBooleanOperation(sd, m_hostSolid, Autodesk.Revit.DB.BooleanOperationsType.Intersect);
        }
        catch (Exception e1)
        {
          Application.Instance.logWarning($"GeometryProjector: Cannot execute boolean operation. {e1.Message}");
          // Each catch below tries a coarser strategy, so a result may come from any of four
          // fallbacks.
          Autodesk.Revit.DB.Solid moved = null;
          try
          {
            if (!Abort)
            {
              // First fallback shifts the element solid 0.001 m, converted by Units.m2ft, along
              // the horizontal normal of m_curve: the curve tangent crossed with Z, taken at the
              // parameter nearest the box min corner, or at parameter 0 if projection fails.
              var moveOut = Units.m2ft(0.001);
              var bb = sd.GetBoundingBox();
              if (!m_curve.project(bb.min(), out var param))
                param = 0;
              var trans = m_curve.computeDerivatives(param).BasisX.CrossProduct(XYZ.BasisZ).Normalize();
              var xform = Autodesk.Revit.DB.Transform.CreateTranslation(trans * moveOut);
              moved = Autodesk.Revit.DB.SolidUtils.CreateTransformed(sd, xform);
              result = Autodesk.Revit.DB.BooleanOperationsUtils.ExecuteBooleanOperation(moved, m_hostSolid, Autodesk.Revit.DB.BooleanOperationsType.Intersect);
              Application.Instance.logWarning("GeometryProjector: geometry was projected with inaccuracies.");
            }
          }
          catch (Exception e2)
          {
            Application.Instance.logWarning($"GeometryProjector: Cannot execute boolean operation. {e2.Message}");

            // Move the host slightly and keep the edges not shared with the moved host
            try
            {
              if (!Abort)
              {
                var moveOut = Units.m2ft(0.001);
                var bb = sd.GetBoundingBox();
                if (!m_curve.project(bb.min(), out var param))
                  param = 0;
                var trans = m_curve.computeDerivatives(param).BasisX.CrossProduct(XYZ.BasisZ).Normalize();
                var xform = Autodesk.Revit.DB.Transform.CreateTranslation(trans * moveOut);
                // Second fallback moves the host instead, intersects it with the element, and
                // keeps only result edges that match no edge of the moved host, so what remains
                // comes from the element.
                moved = Autodesk.Revit.DB.SolidUtils.CreateTransformed(m_hostSolid, xform);
                result = Autodesk.Revit.DB.BooleanOperationsUtils.ExecuteBooleanOperation(moved, sd, Autodesk.Revit.DB.BooleanOperationsType.Intersect);
                var cmp = new CurveComparer(c_tol, true, c_curveComparerPoints);
                var eCurves = new List<Autodesk.Revit.DB.Curve>();
                foreach (Autodesk.Revit.DB.Edge ed in moved.Edges)
                  eCurves.Add(ed.AsCurve());

                var cEdges = new List<ExtendedEdge>();
                foreach (Autodesk.Revit.DB.Edge ed in result.Edges)
                {
                  var crv = ed.AsCurve();
                  if (!eCurves.Contains(crv, cmp))
                    cEdges.Add(new ExtendedEdge { Curve = crv, Edg = null });
                }
                if (cEdges.Any())
                {
                  if (parallel)
                    lock (sectionCurves)
                      sectionCurves.Add(cEdges);
                  else
                    sectionCurves.Add(cEdges);
                }
                // The edges are already stored, so the solid itself goes on only when
                // ConsiderSectionOffset is set, and then it is forced into sectionSolids.
                result = ConsiderSectionOffset ? sd : null;
                isSectionOffset = ConsiderSectionOffset;
                Application.Instance.logWarning("GeometryProjector: geometry was projected with inaccuracies.");
              }
            }
            catch (Exception e3)
            {
              Application.Instance.logWarning($"GeometryProjector: Cannot execute boolean operation. {e3.Message}");
              try
              {
                // Third fallback intersects with the approximation solid (Item2) and flags its
                // use; without it, the throw jumps straight into the last fallback.
                if (m_approximationGeometry != null)
                {
                  result = Autodesk.Revit.DB.BooleanOperationsUtils.ExecuteBooleanOperation(sd, m_approximationGeometry.Item2, Autodesk.Revit.DB.BooleanOperationsType.Intersect);
                  m_isUsingApproximation = true;
                }
                else
                  throw new Exception("Approximation geometry was not computed.");

                Application.Instance.logWarning("GeometryProjector: geometry was projected with inaccuracies.");
              }
              catch (Exception e4)
              {
                // Topography elements are silently skipped once every boolean fallback has failed.
                if (m_topography.Contains(geo.Id))
                  return;
                try
                {
                  Application.Instance.logWarning($"GeometryProjector: Cannot execute boolean operation. {e4.Message}");
                  // Last fallback intersects each cleaned face with the host's first face; the
                  // curves only test contact and are not kept as output.
                  var faces = new List<Autodesk.Revit.DB.Face>();
                  foreach (Autodesk.Revit.DB.Face f in sd.Faces)
                    faces.Add(f);
                  faces = cleanFaces(faces);
                  var hostFace = m_hostSolid.Faces[0];
                  var curves = new List<Autodesk.Revit.DB.Curve>();
                  foreach (var f in faces)
                  {
                    if (Abort) break;
                    // A rough 3D box of the face for the clip test.
                    var fuv = faceBox(f);

                    if (BoundingBox == null || BoundingBox.intersects(fuv))
                    {
                      var res = hostFace.Intersect(f, out var curve);
                      if (res == FaceIntersectionFaceResult.Intersecting)
                        curves.Add(curve);
                    }
                  }
                  // If any face touched the host and section offset is on, the whole solid is kept
                  // as a section-offset result.
                  if (curves.Any() && ConsiderSectionOffset)
                  {
                    result = sd;
                    isSectionOffset = true;
                  }
                }
                catch (Exception e5)
                {
                  Application.Instance.logWarning($"GeometryProjector: Cannot execute boolean operation. {e5.Message}");
                  result = null;
                }
              }
            }
          }
        }

        if (result == null) return;
        // The result is kept if forced, if its volume differs from the source volume beyond c_tol
        // (the host cut it), or if the element is a selected section offset; e.g. a solid of
        // volume 2.0 lying fully inside the host intersects to 2.0 and is dropped.
        if (isSectionOffset || !result.Volume.isEqual(volume, c_tol) || (HasSelection && SectionOffsetElements.Contains(geo.Id)))
        {
          if (parallel)
            lock (sectionSolids)
              sectionSolids.Add(result);
          else
            sectionSolids.Add(result);
        }
      };

      // Runs in parallel only when enabled, for more than c_objects4ParallelComputation solids and
      // non-topography elements, using up to one worker per processor and a token cancelled after
      // c_taskTimeOut seconds.
      if (Parallel && solids.Count > c_objects4ParallelComputation && !m_topography.Contains(geo.Id))
      {
        var po = new ParallelOptions();
        po.MaxDegreeOfParallelism = Environment.ProcessorCount;
        var cts = new CancellationTokenSource(TimeSpan.FromSeconds(c_taskTimeOut));
        po.CancellationToken = cts.Token;
        System.Threading.Tasks.Parallel.ForEach(solids, po, sd =>
        {
          getGeometry(sd.Solid, sd.Volume, true);
        });
      }
      else
        foreach (var sd in solids)
          getGeometry(sd.Solid, sd.Volume, false);

      // Null means nothing was found; on abort, an empty tuple is returned instead.
      if (!sectionSolids.Any() && !sectionCurves.Any()) return null;
      var cutCurves = new List<List<Autodesk.Revit.DB.Curve>>();
      var hiddenCurves = new List<Autodesk.Revit.DB.Curve>();
      if (Abort) return new Tuple<List<List<Autodesk.Revit.DB.Curve>>, List<Autodesk.Revit.DB.Curve>>(cutCurves, hiddenCurves);
      // Each kept solid becomes one edge list that carries its Revit edges.
      foreach (var sol in sectionSolids)
      {
        List<ExtendedEdge> edges = new List<ExtendedEdge>();
        foreach (Autodesk.Revit.DB.Edge ed in sol.Edges)
          edges.Add(new ExtendedEdge { Curve = ed.AsCurve(), Edg = ed });
        sectionCurves.Add(edges);
      }
      if (Abort) return new Tuple<List<List<Autodesk.Revit.DB.Curve>>, List<Autodesk.Revit.DB.Curve>>(cutCurves, hiddenCurves);
      foreach (var edges in sectionCurves)
      {
        if (Abort) break;
        var cutList = new List<Autodesk.Revit.DB.Curve>();
        var distantClips = new List<Autodesk.Revit.DB.Curve>();
        var crossCurvedFaces = new List<Autodesk.Revit.DB.Face>();
        foreach (var edge in edges)
        {
          // The projection returns geometry keyed by ProjectionType: cut and far-clip entries are
          // curves, face-variance entries are faces.
          var proj = computeProjectedGeometry(geo.Id, edge);
          if (proj != null)
          {
            if (proj.TryGetValue(ProjectionType.Cut, out var method) && method.Any())
              cutList.AddRange(method.Cast<Autodesk.Revit.DB.Curve>());
            if (proj.TryGetValue(ProjectionType.FarClip, out var method2) && method2.Any())
              distantClips.AddRange(method2.Cast<Autodesk.Revit.DB.Curve>());
            if (proj.TryGetValue(ProjectionType.FaceVariance, out var vars) && vars.Any())
              crossCurvedFaces.AddRange(vars.Cast<Autodesk.Revit.DB.Face>());
          }
        }

        // Far-clip curves whose midpoint lies on a cut curve of the same group are removed; the
        // rest become hidden curves.
        var hiddens = filterProjectionCurves(cutList, distantClips);
        if (hiddens.Any())
          hiddenCurves.AddRange(hiddens);

        if (crossCurvedFaces.Any())
        {
          // Faces are deduplicated by hash code before each is outlined.
          crossCurvedFaces = crossCurvedFaces.DistinctBy(it => it.GetHashCode()).ToList();
          foreach (var fc in crossCurvedFaces)
          {
            var curves = computeProjectedFaceVariance(fc);
            if (curves != null && curves.Any())
              hiddenCurves.AddRange(curves);
          }
        }

        // Each group that yields cut curves adds one inner list, so cutCurves holds at most one
        // list per edge group.
        if (cutList.Any())
          cutCurves.Add(cutList);
      }

      // The pairwise curve comparison runs only when the count exceeds
      // c_MaxDuplicatedHiddenCurves.
      if (hiddenCurves.Count > c_MaxDuplicatedHiddenCurves)
        hiddenCurves = hiddenCurves.Distinct(new CurveComparer(c_tol, true, c_curveComparerPoints)).ToList();

      return new Tuple<List<List<Autodesk.Revit.DB.Curve>>, List<Autodesk.Revit.DB.Curve>>(cutCurves, hiddenCurves);
    }
    #endregion

    #region Projection FaceVairance
    /// <summary>
    /// Outlines a face's projection: returns null outside curve-based mode, when no vertex
    /// projects, when triangulation fails or on an exception.
    /// </summary>
    private List<Autodesk.Revit.DB.Curve> computeProjectedFaceVariance(Autodesk.Revit.DB.Face fc)
    {
      if (m_mode != ProjectionMethod.CurveBasedSolidIntersection) return null;

      Application.Instance.logWarning("GeometryProjector: computing Projected Face Variance...");

      BrareRio.Geometry.Interval intrvl;
      // The interval is copied, under a lock in parallel mode, so every vertex projection uses one
      // snapshot of m_intrvl.
      if (Parallel)
        lock (m_intrvl)
          intrvl = new BrareRio.Geometry.Interval(m_intrvl.minVal(), m_intrvl.maxVal());
      else
        intrvl = new BrareRio.Geometry.Interval(m_intrvl.minVal(), m_intrvl.maxVal());

      // Each mesh vertex is projected within the interval, and vertices that do not project are
      // discarded.
      var mesh = fc.Triangulate(c_lod);
      var vertices = mesh.Vertices.Select(pt => computeProjectedGeometry(pt, intrvl)).Where(it => it != null).ToList();
      if (!vertices.Any()) return null;
      List<Autodesk.Revit.DB.Curve> curves = null;

      try
      {
        var cmp = new PointXYZComparer(GeomFunc.ShortCurveTolerance * 0.5 + c_tol);
        // Points closer than half the short-curve tolerance plus c_tol collapse; sorting first
        // makes Distinct keep the lowest-X, lowest-Y point of a cluster.
        var pointsReal = vertices.OrderBy(pt => pt.X).ThenBy(pt => pt.Y).Distinct(cmp).ToList();

        // Z is dropped, so the mesh is built in the plane of the projected X and Y.
        var pointsUV = pointsReal.Select(pt => new Autodesk.Revit.DB.UV(pt.X, pt.Y)).ToList();
        var surf = new SurfaceMesh(pointsUV, new Dictionary<int, List<double>>(), Autodesk.Revit.DB.Transform.Identity);
        if (!surf.triangulate()) return null;
        // The alpha shape trims the triangulation to a non-convex outline before the boundary
        // curves are taken.
        surf.matchNonConvexShape(c_alphaShape);
        curves = surf.computeConvexHull();
      }
      catch (Exception ex)
      {
        Application.Instance.logError($"GeometryProjector: Cannot create SurfaceMesh.\n{ex.Message}\n{ex.StackTrace}");
        return null;
      }

      return curves;
    }

    /// <summary>
    /// Merges line sets larger than c_MaxDuplicatedHiddenCurves into fewer lines; any other input
    /// is returned unchanged.
    /// </summary>
    private List<Autodesk.Revit.DB.Curve> reduceCurveSet(List<Autodesk.Revit.DB.Curve> curves, int maxIter = 10)
    {
      List<Autodesk.Revit.DB.Curve> strictCurves = null;
      if (curves.Count > c_MaxDuplicatedHiddenCurves)
      {
        if (curves.All(cv => cv is Autodesk.Revit.DB.Line))
        {
          var loops = curves.defineCurveLoops(c_tol, maxIter);
          // Rebuilding goes ahead only if the loops account for every input curve.
          if (loops != null && loops.Sum(lp => lp.Count) == curves.Count)
          {
            var strict = new List<Autodesk.Revit.DB.Curve>();
            foreach (var cvs in loops)
            {
              // A loop that cannot be made contiguous is kept as is.
              var cvs2 = cvs.makeContiguous(c_tol);
              if (cvs2 == null)
              {
                strict.AddRange(cvs);
                continue;
              }
              // Loop vertices are each start point plus the last end point; removing collinear
              // points merges e.g. segments A-B, B-C, C-D on one line into A-D.
              var points = cvs2.Select(cv => (cv as Autodesk.Revit.DB.Line).GetEndPoint(0)).ToList();
              points.Add(cvs2.Last().GetEndPoint(1));
              var cbp = ShapeByParts.create(points.removeCollinerarPoints(1e-8));
              if (cbp != null)
                strict.AddRange(cbp.approximateLines());
            }

            // The rebuilt set replaces the input only if its total length matches within a
            // tolerance of 10; otherwise the original curves are returned.
            if (Math.isEqual(strict.Sum(cv => cv.Length), curves.Sum(cv => cv.Length), 10))
              strictCurves = strict;
          }
        }
      }
      return strictCurves ?? curves;
    }

    /// <summary>
    /// Filter hidden curves that overlay cut curves
    /// </summary>
    /// <param name="cutCurves">Cut curves</param>
    /// <param name="projectionCurves">Projection curves</param>
    /// <returns>Projection curves</returns>
    private List<Autodesk.Revit.DB.Curve> filterProjectionCurves(List<Autodesk.Revit.DB.Curve> cutCurves, List<Autodesk.Revit.DB.Curve> projectionCurves)
    {
      // With no cut curves, the same projection list is returned, not a copy; otherwise curves
      // whose normalized midpoint lies within c_face_distance_tol of any cut curve are removed.
      if (!cutCurves.Any()) return projectionCurves;

      //filter by distance
      var finalProj = projectionCurves.Where(cv => !cutCurves.Any(ct => ct.Distance(cv.Evaluate(0.5, true)).isEqual(0, c_face_distance_tol))).ToList();

      return finalProj;
    }
    #endregion

    #region Projection Surface
    /// <summary>
    /// Main method - use face intersections to compute projected shape
    /// </summary>
    /// <param name="geo">Element geometry</param>
    /// <returns>Computed geometry with cut curves and hidden curves</returns>
    private Tuple<List<List<Autodesk.Revit.DB.Curve>>, List<Autodesk.Revit.DB.Curve>> computeProjectedGeometryBySurfaceIntersection(ElementGeometry geo)
    {
      // Unlike the solid path, the transforms are built here whatever the mode.
      if (m_xForms == null)
        m_xForms = defineFaceXformation(m_hostFaces);

      var faces = new List<Autodesk.Revit.DB.Face>();
      // Faces from all solids are flattened into one list; the hidden-curve list of the result is
      // always empty on this path.
      foreach (var faceArray in geo.Solids.Select(sd => sd.Solid.Faces))
        foreach (var face in faceArray)
          faces.Add(face as Autodesk.Revit.DB.Face);

      if (!faces.Any()) return null;

      return new Tuple<List<List<Autodesk.Revit.DB.Curve>>, List<Autodesk.Revit.DB.Curve>>(computeProjectedGeometryBySurfaceIntersection(faces), new List<Autodesk.Revit.DB.Curve>());
    }

    /// <summary>
    /// Main method to compute projected element geometry
    /// </summary>
    /// <param name="faces">Faces of elements</param>
    /// <returns>List of cut curves</returns>
    private List<List<Autodesk.Revit.DB.Curve>> computeProjectedGeometryBySurfaceIntersection(IEnumerable<Autodesk.Revit.DB.Face> faces)
    {
      // Faces are cleaned first; each remaining face gives one curve list, empty results are
      // skipped, and an abort returns what was computed so far.
      var dfaces = cleanFaces(faces);
      var result = new List<List<Autodesk.Revit.DB.Curve>>();
      foreach (var f in dfaces)
      {
        if (Abort) break;
        var curves = computeProjectedGeometry(f);
        if (curves == null || !curves.Any()) continue;
        result.Add(curves);
      }
      return result;
    }

    /// <summary>
    /// Rebuild faces if build using Rhino mesh
    /// </summary>
    /// <param name="faces">Faces</param>
    /// <returns>Faces</returns>
    private List<Autodesk.Revit.DB.Face> rebuildFaces(IEnumerable<Autodesk.Revit.DB.Face> faces)
    {
      // Each face is rebuilt from its outer curves on its own surface, and the original is kept
      // when rebuilding fails, so the count and order of faces are preserved.
      var rebuilt = new List<Autodesk.Revit.DB.Face>();
      foreach (var f in faces)
      {
        var face = new Sof_Face<Autodesk.Revit.DB.Face>(f);

        var newFace = GeomFunc.createFaceUsingBRep(face.OuterCurves, f.GetSurface());
        if (newFace != null)
          rebuilt.Add(newFace);
        else
          rebuilt.Add(f);
      }
      return rebuilt;
    }
    #endregion
  }
}
