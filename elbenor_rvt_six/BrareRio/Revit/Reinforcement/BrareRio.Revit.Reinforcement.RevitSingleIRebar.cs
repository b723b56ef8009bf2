/*
 * Creates a single free-form Rebar in a host from a list of curves, with optional start and end
 * hooks. If creation fails it falls back to straight-line approximations, and then to model
 * curves. Construction fetches or creates a named container type and decides from the curves
 * whether the bar is three-dimensional. That flag and IncludeFillets choose how
 * adjustContainerCurves splits curves into container items, optionally inserting bend fillets.
 * createIRebarInHost is the entry point: it may swap the stored host, creates the rebar inside a
 * subtransaction and wraps the result in an IRebarElement.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DBUtils;
using BrareRio.Revit.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Revit.Reinforcement
{
  using DB = Autodesk.Revit.DB.Line;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using BrareRio.DBUtils;
  using BrareRio.Revit.Geometry;

  public class RevitSingleIRebar : RevitRebar
  {
    ElementId m_rebarContainerType = null;
    private const string c_containerTypeName = "BrareRio_FreeForm_Rebar";
    private const int c_maxSeg = 10;

    public bool Is3d
    {
      get;
      private set;
    }
    public bool IncludeFillets { get; set; }


    public RevitSingleIRebar(Document/*!*/ revitDoc, Element/*!*/ host, RebarBarType/*!*/ rbType, IList<Curve>/*!*/ curves, DB/*!*/ path, XYZ/*!*/ normal, double diameter, int nBars, double spacing, RebarStyle style, bool includeFilletArcs = false)
      : base(revitDoc, host, null, rbType, curves, path, normal, diameter, nBars, RebarLayoutRule.Single, spacing, style)
    {
      m_rebarContainerType = RebarContainerType.GetOrCreateRebarContainerType(m_revitDocument, c_containerTypeName);
      // Is3d is true only with two or more curves that are not coplanar; a single curve always
      // counts as planar.
      Is3d = m_curvesArray.Count > 1 && !GeomFunc.areCurvesCoplanar(m_curvesArray);
      IncludeFillets = includeFilletArcs;
    }


    public RevitSingleIRebar(Document/*!*/ revitDoc, Element/*!*/ host, RebarBarType/*!*/ rbType, IList<Curve>/*!*/ curves, double diameter, int nBars, double spacing, RebarStyle style, bool includeFilletArcs = false)
      : base(revitDoc, host, null, rbType, curves, DB.CreateBound(XYZ.Zero, XYZ.BasisZ), XYZ.Zero, diameter, nBars, RebarLayoutRule.Single, spacing, style)
    {
      m_rebarContainerType = RebarContainerType.GetOrCreateRebarContainerType(m_revitDocument, c_containerTypeName);
      Is3d = m_curvesArray.Count > 1 && !GeomFunc.areCurvesCoplanar(m_curvesArray);
      IncludeFillets = includeFilletArcs;
    }

    override public Rebar createRebarInHost(Element host = null, Transform xForm = null)
    {
      IRebarElement irb = createIRebarInHost(host, xForm);
      return null;
    }

    public const string c_DS_appId = "sof_rvt_rcd";
    private const string c_DS_objId = "sof_revit_rebar_";
    private const string c_DS_name = "3d Rebar";
    override public IRebarElement createIRebarInHost(Element host = null, Transform xForm = null)
    {
      // A non-null host replaces the stored host for this call and every later one.
      if (host != null) {
        m_hostElement = host;
      }
      IRebarElement irb = createIRebarElement(xForm);
      if (null == irb) {
        Application.Instance.logError("Error creating Rebar on Element: " + m_hostElement.Id.ToString());
        return null;
      }

      return irb;
    }


    private IRebarElement createIRebarElement(Transform xForm)
    {
      // Transformed copies are built only when xForm is given; otherwise the stored list itself is
      // passed on.
      IList<Curve> curves = (xForm != null) ? m_curvesArray.Select(cv => cv.CreateTransformed(xForm)).ToList() : m_curvesArray;
      var curveArray = new List<IList<Curve>> { curves };
      Rebar ffRebar = null;

      try {
        // Each attempt runs in its own subtransaction, so an invalid or null creation is rolled
        // back before the retry.
        using (var trans = new SubTransaction(m_revitDocument)) {
          trans.Start();
          RebarFreeFormValidationResult validToCreate;
          ffRebar = Rebar.CreateFreeForm(m_revitDocument, m_rebarType, m_hostElement, curveArray, out validToCreate);
          if (null == ffRebar || validToCreate != RebarFreeFormValidationResult.Success) {
            Application.Instance.logError("Cannot create rebar using given curves: " + validToCreate.ToString());
            ffRebar = null;
            trans.RollBack();
          } else {
            trans.Commit();
          }
        }

        if (null == ffRebar) {
          using (var trans = new SubTransaction(m_revitDocument)) {
            trans.Start();
            RebarFreeFormValidationResult validToCreate;
            // The retry replaces the curves with the lines from GeomFunc.curves2lines; success
            // here is logged as a message rather than an error.
            ffRebar = Rebar.CreateFreeForm(m_revitDocument, m_rebarType, m_hostElement, new List<IList<Curve>> { GeomFunc.curves2lines(curves) }, out validToCreate);
            if (null == ffRebar || validToCreate != RebarFreeFormValidationResult.Success) {
              Application.Instance.logError("Cannot create rebar using simplified curves: " + validToCreate.ToString());
              ffRebar = null;
              trans.RollBack();
            } else {
              Application.Instance.logMessage("Rebar was generated using simplified Curves");
              trans.Commit();
            }
          }
        }
      } catch (Exception ex) {
        // On an exception from either attempt, the curves are drawn as model curves through a
        // direct shape instead of a rebar.
        Debug.rvt_assert(false, ex.Message);
        Application.Instance.logError("Tendon will be generated as Curve: " + ex.Message + "\n" + ex.StackTrace);
        GeomFunc.createModelCurvesAsDirectShape(curves, m_revitDocument);
      }

      IRebarElement irb = null;
      if (null != ffRebar) {
        // Hook index 0 is the bar start and 1 its end; each end is set only when a hook type is
        // stored for it.
        if (m_startHook != null) {
          ffRebar.SetHookTypeId(0, m_startHook.Id);
          ffRebar.SetHookOrientation(0, m_hookOrientation1);
        }
        if (m_endHook != null) {
          ffRebar.SetHookTypeId(1, m_endHook.Id);
          ffRebar.SetHookOrientation(1, m_hookOrientation2);
        }
        irb = new IRebarElement(ffRebar);
      }
      return irb;
    }

    private IRebarElement createIRebarElementAsFreeFormContainer(Transform xForm)
    {
      var hkArray = new RebarHookOrientation[2];
      IRebarElement irb = null;

      IList<Curve> curves = (xForm != null) ? m_curvesArray.Select(cv => cv.CreateTransformed(xForm)).ToList() : m_curvesArray;
      // Curves are grouped into one curve list per container item, passing true for
      // filletsOnly4Arcs.
      List<List<Curve>> retained = adjustContainerCurves(curves, true);

      try {
        RebarContainer freeFormContainer = RebarContainer.Create(m_revitDocument, m_hostElement, m_rebarContainerType);
        int idx = 0;
        int last = retained.Count - 1;
        foreach (var crvList in retained) {
          var normal = ReinforcementHelper.assignBarNormal(crvList);
          // Only the first item gets the start hook and only the last the end hook. With three
          // groups, item 0 has the start hook, item 2 the end hook and item 1 neither; a single
          // group gets both.
          RebarContainerItem ffItem = freeFormContainer.AppendItemFromCurves(m_rebarStyle,
                                                                             m_rebarType,
                                                                             (idx == 0) ? m_startHook : null,
                                                                             (idx == last) ? m_endHook : null,
                                                                             normal,
                                                                             crvList,
                                                                             m_hookOrientation1,
                                                                             m_hookOrientation2,
                                                                             true,
                                                                             true);
          ++idx;
        }
        irb = new IRebarElement(freeFormContainer);
      } catch (Exception ex) {
        // On an exception the curves are drawn as model curves and null is returned.
        BrareRio.Debug.rvt_assert(false, ex.Message);
        GeomFunc.createModelCurvesAsDirectShape(curves, m_revitDocument);
      }
      return irb;
    }

    /**
    * @brief converts the curves into bend segments
    */
    private List<List<Curve>> adjustContainerCurves(IList<Curve> curves, bool filletsOnly4Arcs)
    {
      // Without fillets, or for a non-planar bar, each curve becomes its own one-curve group.
      if (!IncludeFillets || Is3d) {
        return curves.Select(cv => new List<Curve> { cv }).ToList();
      }
      // Bend radius is half of bend diameter plus bar diameter, using the standard or stirrup/tie
      // bend diameter by style; e.g. bend diameter 0.2 and bar diameter 0.04 give 0.12.
      double bendRadius = ((m_rebarStyle == RebarStyle.Standard ? m_rebarType.StandardBendDiameter : m_rebarType.StirrupTieBendDiameter) + m_diameter) * 0.5;
      var withRadius = ReinforcementHelper.addBendRadius(curves, bendRadius, m_normal, filletsOnly4Arcs, c_maxSeg);
      List<List<Curve>> retained = new List<List<Curve>>();
      // Each pass takes the run of consecutive Line curves that follows those already grouped, or
      // else a single non-line curve. So [Line, Line, Arc, Line] becomes [[Line, Line], [Arc],
      // [Line]]. Every pass consumes at least one curve or breaks, so the loop ends.
      while (retained.Sum(it => it.Count) < withRadius.Count) {
        IEnumerable<Curve> line = withRadius.Skip(retained.Sum(it => it.Count)).TakeWhile(cv => cv is Line);
        if (!line.Any()) {
          line = withRadius.Skip(retained.Sum(it => it.Count)).Take(1); // ensure no infinite loop
        }
        if (!line.Any()) {
          break;
        }
        retained.Add(line.ToList());
      }
      return retained;
    }
  }
}
