using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Analysis;
using BrareRio.DBUtils;
using BrareRio.Revit;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Geometry;
using Tp = System.Tuple<string, string>;

namespace BrareRio.Revit.Infra
{
  /// <summary>
  /// Parapet along a guide curve: at each section a three-point profile (P0 on the curve, P1 and P2
  /// at the far ends of the two deck edges meeting there) is placed, joined by reference curves and
  /// lofted into one solid.
  /// </summary>
  public class Parapet : AdaptiveComponentOnCurve<Parapet.ParapetLocation>
  {
    public class ParapetLocation : AdaptiveComponentLocation
    {
      // layout
      public XYZ P0
      {
        get { return Pt; }
        set { Pt = value; }
      }

      /// <summary>
      /// Maps placement point index to profile point; any index beyond 2 gives null, so profiles
      /// with more than three placement points get no position for the extra ones.
      /// </summary>
      public XYZ this[int index]
      {
        get
        {
          switch (index)
          {
            case 0:
              return P0;
            case 1:
              return P1;
            case 2:
              return P2;
            default:
              return null;
          }
        }
      }

      public XYZ P1;
      public XYZ P2;
    }

    private double? m_offset;
    private Material m_material;

    /// <summary>
    ///   Constructor.
    /// </summary>
    /// <param name="curve">The curve on which the adaptive component will be placed.</param>
    /// <param name="profilePath">The family and the symbol representing the profile.</param>
    /// <param name="sections">The sections of the model.</param>
    /// <param name="offset">Offset from the baseline of the parapet to the baseline of the Deck.</param>
    /// <param name="mat">The material for the Parapet.</param>
    public Parapet(IGeoCurve curve, Tp profilePath, List<AxisSection> sections, double? offset = null, Material mat = null) 
      : base(curve, profilePath, sections)
    {
      m_offset = offset;
      m_material = mat;
    }

    /// <summary>
    ///   Iterates on the intersection of the curve and sections and defines the locations of the main profile.
    /// </summary>
    /// <param name="sections">The sections of the model.</param>
    /// <returns>The geometrical locations where the main profile will be placed.</returns>
    protected override List<ParapetLocation> defineLocation(List<AxisSection> sections)
    {
      List<ParapetLocation> ret = new List<ParapetLocation>();

      foreach (var it in sections)
      {
        // Sections where the curve does not meet two boundary edges at one point are skipped, so
        // the list may be shorter than the list of sections.
        var val = defineParapetLocation(it);
        if (val != null)
          ret.Add(val);
      }

      return ret;
    }

    /// <summary>
    ///   Return a list of points in which the families will be placed.
    /// </summary>
    /// <param name="cs">Section where to compute the location</param>
    /// <returns>Locations where the families will be placed</returns>
    private ParapetLocation defineParapetLocation(AxisSection cs)
    {
      ParapetLocation loc = null;

      // two intersections
      var intxs = cs.Boundary.Curves
        .Select(it => new { cv = it, loc = m_curve.intersect(it) })
        .Where(it => it.loc.Any()).ToList();

      // A parapet point needs the guide curve to hit two boundary edges; only the first two
      // intersecting edges are used.
      if (intxs.Count < 2) return loc;

      var a = new { cv = intxs[0].cv, loc = intxs[0].loc.First() };
      var b = new { cv = intxs[1].cv, loc = intxs[1].loc.First() };

      // Both intersections must fall at the same parameter on the guide curve, i.e. a corner of
      // the outline shared by the two edges; otherwise this section gives no location.
      if (!BrareRio.Utils.Math.isEqual(a.loc.Item1, b.loc.Item1, c_tol)) return loc;

      // only if A/B locations are located
      var resA = a.cv.Project(a.loc.Item2);
      if (resA == null) return loc;

      var resB = b.cv.Project(b.loc.Item2);
      if (resB == null) return loc;

      // Edge tangents are brought into section-local coordinates so they can be compared with the
      // local Y axis below.
      XYZ tnA = cs.Xform.Inverse.OfVector(a.cv.ComputeDerivatives(resA.Parameter, false).BasisX);
      tnA = tnA.Normalize();
      XYZ tnB = cs.Xform.Inverse.OfVector(b.cv.ComputeDerivatives(resB.Parameter, false).BasisX);
      tnB = tnB.Normalize();

      // Finds which end of each edge lies at the intersection; the opposite end is then used as
      // the far point of that edge.
      int ia = a.cv.GetEndPoint(0).IsEqual(a.loc.Item2, c_tol) ? 0 : 1;
      int ib = b.cv.GetEndPoint(0).IsEqual(b.loc.Item2, c_tol) ? 0 : 1;

      // determine position of locstation

      XYZ Ploc = a.loc.Item2;

      // projected points at baseline
      XYZ P1prj;
      XYZ P2prj;

      // Decides which edge supplies P1: an edge whose local tangent runs along +Y wins; if neither
      // does, the longer edge wins.
      if (tnA.hasSameOrientation(tnB) == false && tnA.hasSameOrientation(XYZ.BasisY))
      {
        P1prj = a.cv.GetEndPoint(ia == 0 ? 1 : 0);
        P2prj = b.cv.GetEndPoint(ib == 0 ? 1 : 0);
      }
      else if (tnA.hasSameOrientation(tnB) == false && tnB.hasSameOrientation(XYZ.BasisY))
      {
        P1prj = b.cv.GetEndPoint(ib == 0 ? 1 : 0);
        P2prj = a.cv.GetEndPoint(ia == 0 ? 1 : 0);
      }
      else if (a.cv.ApproximateLength > b.cv.ApproximateLength)
      {
        P1prj = a.cv.GetEndPoint(ia == 0 ? 1 : 0);
        P2prj = b.cv.GetEndPoint(ib == 0 ? 1 : 0);
      }
      else
      {
        P1prj = b.cv.GetEndPoint(ib == 0 ? 1 : 0);
        P2prj = a.cv.GetEndPoint(ia == 0 ? 1 : 0);
      }

      // With an offset, P1 is moved along the same edge direction to the given distance from P0,
      // e.g. offset 0.5 puts P1 0.5 units from P0 toward the original end.
      if (m_offset.HasValue)
        P1prj = (P1prj - Ploc).Normalize() * m_offset.Value + Ploc;

      XYZ v1 = (P1prj - Ploc).Normalize();
      XYZ v2 = (P2prj - Ploc).Normalize();

      Transform tmpTransf = new Transform(cs.Xform);

      Transform refTransf = Transform.Identity;
      // Flips local axes so P1 lies along -Y and P2 along -Z of the section frame; X is rebuilt as
      // Y x Z to keep the frame right-handed after a flip.
      if (v1.hasSameSense(-tmpTransf.BasisY) == false) refTransf.BasisY = -refTransf.BasisY;
      if (v2.hasSameSense(-tmpTransf.BasisZ) == false) refTransf.BasisZ = -refTransf.BasisZ;
      refTransf.BasisX = refTransf.BasisY.CrossProduct(refTransf.BasisZ);

      tmpTransf = tmpTransf.Multiply(refTransf);

      // Parapet Local position and (P0', P1', P2')
      loc = new ParapetLocation()
      {
        Parameter = a.loc.Item1,
        P0 = Ploc,
        P1 = P1prj,
        P2 = P2prj,
        Xform = tmpTransf
      };

      return loc;
    }

    /// <summary>
    ///   Place the adaptive component in a template family document
    /// </summary>
    /// <param name="fDoc">A document referring to a family</param>
    /// <param name="symbol">FamilySymbol representing the main profile</param>
    /// <param name="locations">Information on the location of the main profiles along the master curve</param>
    /// <returns>The created family instances from the adaptive components</returns>
    protected override List<FamilyInstance> placeAdaptiveComponent(Document fDoc, FamilySymbol symbol, List<ParapetLocation> locations, FamilySymbol secondary = null)
    {
      var instances = new List<Tuple<FamilyInstance, List<ReferencePoint>>>();

      foreach (var it in locations)
      {
        var adaptiveProfile = placeAdaptiveProfile(fDoc, symbol, it);
        if (adaptiveProfile != null) instances.Add(adaptiveProfile);
      }

      // Null tells createFamily to roll back when no profile could be placed.
      if (!instances.Any()) return null;

      // Create a reference curve family using the reference points
      for (int i = 0; i < m_nPoints; i++)
      {
        ReferencePointArray rpa = new ReferencePointArray();
        instances.ForEach(it => rpa.Append(it.Item2[i]));

        CurveByPoints refCurve = fDoc.FamilyCreate.NewCurveByPoints(rpa);

        // visibility off
        Parameter param = refCurve.get_Parameter(BuiltInParameter.CURVE_ELEM_IS_REFERENCE);
        if (param != null && param.IsReadOnly == false)
          param.Set(0);
      }

      return instances.Select(it => it.Item1).ToList();
    }

    /// <summary>
    ///   Places one adaptive profile at a parapet location and constrains its placement points.
    /// </summary>
    /// <param name="fDoc">Destination family document</param>
    /// <param name="symbol">Adaptive family</param>
    /// <param name="loc">Instance of parapet location</param>
    /// <returns>A family instance</returns>
    private Tuple<FamilyInstance, List<ReferencePoint>> placeAdaptiveProfile(Document fDoc, FamilySymbol symbol, ParapetLocation loc)
    {
      var adaptiveInstance = AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(fDoc, symbol);
      if (adaptiveInstance == null) return null;

      // visibility off
      Parameter param = adaptiveInstance.get_Parameter(BuiltInParameter.CURVE_ELEM_IS_REFERENCE);
      if (param != null && param.IsReadOnly == false)
        param.Set(0);

      IList<ElementId> placementPointIds = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(adaptiveInstance);
      // Instances with fewer placement points than the profile family declares are deleted so
      // every entry in the list has m_nPoints host points.
      if (placementPointIds == null || placementPointIds.Count < m_nPoints)
      {
        fDoc.Delete(adaptiveInstance.Id);
        return null;
      }

      List<ReferencePoint> pts = new List<ReferencePoint>();
      for (int i = 0; i < m_nPoints; i++)
      {
        // Get the reference point with a given
        // index from the placement points list
        ElementId pointElementId = placementPointIds[i];

        // Get the reference point element
        ReferencePoint refPoint = fDoc.getElement<ReferencePoint>(pointElementId);
        if (refPoint != null)
        {
          // Adjust the placement point to be at the point location
          // Use the location's coordinate system

          Transform tf = new Transform(loc.Xform);
          tf.Origin = loc[i];
          // The placement point is moved and oriented in the section frame, then tied to a new
          // host point so it follows that point.
          refPoint.Position = loc[i];
          refPoint.SetCoordinateSystem(tf);

          // Now add a reference point to the
          // host to constrain the adaptive point
          // to that point based on the YZ plane
          ReferencePoint hostRefPoint = fDoc.FamilyCreate.NewReferencePoint(loc[i]);
          hostRefPoint.ShowNormalReferencePlaneOnly = false;
          hostRefPoint.CoordinatePlaneVisibility = CoordinatePlaneVisibility.Start;
          hostRefPoint.SetCoordinateSystem(tf);

          // Make sure that it is an adaptive point
          AdaptiveComponentFamilyUtils.MakeAdaptivePoint(fDoc, hostRefPoint.Id, AdaptivePointType.PlacementPoint);

          // set its relationship to the adaptive point by creating a
          // constraint (Parameterize Geometry) -  a point-to-point
          // reference using the YZ plane of the host reference point
          if (hostRefPoint != null)
          {
            PointRelativeToPoint relPoint = fDoc.Application.Create.NewPointRelativeToPoint(hostRefPoint.GetCoordinatePlaneReferenceYZ());
            refPoint.SetPointElementReference(relPoint);
            // pts holds host points, not the instance's own points; these are what the reference
            // curves connect.
            pts.Add(hostRefPoint);
          }
        }
      }

      return Tuple.Create(adaptiveInstance, pts);
    }

    /// <summary>
    ///   Creates a Parapet element with a Loft/Sweep with a profile taken from a list of instances of the adaptive component
    /// </summary>
    /// <param name="fDoc">Document where to place the parapet</param>
    /// <param name="instances">A list of instances of the adaptive component</param>
    /// <param name="isSolid">Boolean indicating if the resulting Form is Solid or not Solid</param>
    /// <param name="bySegments">A boolean indicating if the form is generated by 'segments' or by 'loft'</param>
    /// <returns>A boolean indicating success or failure</returns>
    protected override Boolean createGeometry(Document fDoc, List<FamilyInstance> instances, Boolean isSolid, Boolean bySegments = false)
    {
      Form fr = null;
      try
      {
        // Exceptions are logged and turned into a false result so the caller can roll back.
        fr = createGeometryByLoft(fDoc, instances, isSolid, bySegments);
      }
      catch (Exception e)
      {
        BrareRio.Application.Instance.logError(
          $"Cannot create Parapet form in family. {e.Message}\n{e.StackTrace.ToString()}");
      }

      return fr != null;
    }

    private Form createGeometryByLoft(Document fDoc, List<FamilyInstance> instances, Boolean isSolid, Boolean bySegments = false)
    {
      // Get or make material inside family
      ElementId matId = m_material != null
        ? StructuralHelper.getOrCreateMaterialInFamilyDocument(m_material, fDoc, false)
        : null;

      // create the profile(s): a ReferenceArray per section
      ReferenceArrayArray refArrays = new ReferenceArrayArray();
      foreach (var it in instances)
      {
        //we need the instance closed profile and a reference to it
        //for profile is neccesary to create a reference for each component
        ReferenceArray refArray = new ReferenceArray();
        // Each profile is referenced as a whole instance, so one section equals one
        // single-reference array.
        refArray.Append(new Reference(it));
        refArrays.Append(refArray);
      }

      if (refArrays.Size <= 0) return null;

      // local function to set material id
      Action<Form> setMaterial = delegate (Form fr) {
        if (matId == null) return;

        var param = fr.get_Parameter(BuiltInParameter.MATERIAL_ID_PARAM);
        if (param != null && param.IsReadOnly == false) param.Set(matId);
      };

      // add Parapet to family. Based on loft given the paths.
      if (bySegments)
      {
        var forms = createGeometryBySegments(fDoc, instances, isSolid);
        if (forms != null && forms.Any())
          forms.ForEach(it => setMaterial(it));

        // Only the first segment is returned, but all segments have already been created and given
        // the material.
        if (forms == null || forms.Any() == false) return null;

        return forms.First();
      }

      // loft/sweep by instances
      var form = fDoc.FamilyCreate.NewLoftForm(isSolid, refArrays);
      if (form != null) setMaterial(form);

      return form;
    }

    private List<Form> createGeometryBySegments(Document fDoc, List<FamilyInstance> instances, Boolean isSolid)
    {
      // consider a set by two consecutive instances and loft them as many times as num_instances-1
      List<Form> ret =
        instances
        .Incremental((it0, it1) => new List<FamilyInstance> { it0, it1 })
        .Select(it => createGeometryByLoft(fDoc, it, isSolid))
        .Where(it => it != null)
        .ToList();

      return ret;
    }
  }
}
