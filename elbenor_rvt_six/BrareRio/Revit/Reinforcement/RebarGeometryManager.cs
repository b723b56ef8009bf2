/*
 * Builds the geometry of one bar of a Revit reinforcement element and derives from it the values
 * used to label a bar drawing: segment lengths, bend angles, inner bend radii, two outline
 * contours and PNG or model-curve output. The constructor reads the bar class, the centerline
 * curve lists, hooks, diameter, bend radius and a tangent/normal frame, then reads unit formats
 * and optional rounding. The planar data is built lazily: public queries call
 * preprocess2DRebarGeometry when m_isInitialized is false. That step maps the curves onto the XY
 * plane, offsets them by half the diameter on both sides, splits straight segments from bends and
 * records turn angles. The completion steps then insert hook values at the ends and convert from
 * feet to display units. m_segmentsSeq finally spreads the lengths and angles over the full curve
 * sequence, using -1 or 0 placeholders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using BrareRio.DBUtils;
using BrareRio.Utils;

using Math = BrareRio.Utils.Math;


namespace BrareRio.Revit.Reinforcement
{
  public class RebarGeometryManager
  {
    /// <summary>
    /// Turns false for an undefined bar class, a null container curve list, a tangent that stays
    /// parallel to the normal, or an XY transform that cannot be made conformal; derived queries
    /// return empty, null or false results while it is false.
    /// </summary>
    public bool IsValid { get { return m_isValid; } }

    private Document m_revitDocument;
    private Element m_baseElement;
    private IRebarElement m_irebar;

    /// <summary>
    /// All flags false; this is the fullest centerline list, and the 3D path reloads it in
    /// initialize3DRebarGeometry.
    /// </summary>
    private IList<Curve> m_curves;
    /// <summary>
    /// Requested like m_simpleCurves but with the third flag clear; the fallback rebuild adds bend
    /// radii to m_simpleCurves to produce it, and getSegments splits it into straight segments and
    /// bends.
    /// </summary>
    private IList<Curve> m_internCurves;
    /// <summary>
    /// Third flag set and hooks per m_suppressHooks; its first curve fixes the main tangent and the
    /// origin of the XY frame.
    /// </summary>
    private IList<Curve> m_simpleCurves;

    private XYZ m_sVector;   // main tangent
    /// <summary>
    /// Replaced when it is parallel to the tangent, when a planar container tangent is not
    /// orthogonal to it, or when the (s, t, n) frame is not right-handed.
    /// </summary>
    private XYZ m_normal;
    /// <summary>
    /// Computed as normal × s, so that (s, t, normal) forms a right-handed frame.
    /// </summary>
    private XYZ m_tVector;
    private double m_diameter;
    /// <summary>
    /// Lengths come from the bar type in internal feet (later converted from DUT_DECIMAL_FEET); an
    /// absent hook is stored as (false, 0).
    /// </summary>
    private Tuple<bool, double>[] m_hookLength; //{ Exist, Lenght} fist -> hook[0] / second -> hook[-]
    private double m_bendingRad;

    private IRebarElement.RebarClass m_rebarclass;
    private bool m_isValid;

    private DisplayUnitType m_displayUnitType;
    private DisplayUnitType m_displayUnitAngles;
    /// <summary>
    /// Clone of the current culture format whose decimal count comes from the reinforcement-length
    /// accuracy; m_nfiAngle is cloned from it with the angle accuracy instead.
    /// </summary>
    private NumberFormatInfo m_nfi;
    private NumberFormatInfo m_nfiAngle;
    private string m_sufixRfc;
    private string m_sufixAngle;

    /// <summary>
    /// Also forced true at the end of initializeRebarGeometry when the simple curves contain
    /// anything other than lines and arcs.
    /// </summary>
    private bool m_is3dShape;
    private bool m_isSpiral;
    public DisplayUnitType DisplayUnitLength
    {
      get { return m_displayUnitType; }
    }

    private double m_multiplanarDepth;
    private MultiplanarDescription m_3dDefinition;

    /// <summary>
    /// Set only after the planar data is fully built; cleared again when defineSegmentsLength
    /// switches to a different bar index.
    /// </summary>
    private bool m_isInitialized;
    /// <summary>
    /// Inverse of the frame whose origin is the start of the first simple curve and whose axes are
    /// s, t and normal; it maps world curves onto XY, and drawRebarContour uses its inverse to map
    /// them back.
    /// </summary>
    private Transform m_toXY;
    private List<Curve> m_xySimpleCurves;
    private List<Curve> m_xyCurves;
    public List<Curve> xyCurves { get { return m_xyCurves; } }
    public List<Curve> XySimpleCurves { get { return m_xySimpleCurves; } }

    /// <summary>
    /// Straight segments (plus arcs accepted as segments) in order; each one yields one length in
    /// defineOuterLength.
    /// </summary>
    private IList<Curve> m_xySegments;
    /// <summary>
    /// True marks a segment and false a bend; a start hook adds (true, false) in front and an end
    /// hook adds (false, true) at the back. For example, a start hook plus two legs joined by one
    /// bend gives T, F, T, F, T.
    /// </summary>
    private IList<bool> m_segmentsSeq;

    /// <summary>
    /// Two contours, each offset by half the diameter to one side of m_xySimpleCurves, in the XY
    /// frame; their lengths and end points give the outer dimensions.
    /// </summary>
    private IList<Curve> m_offsetCurves_1;
    private IList<Curve> m_offsetCurves_2;

    private XYZ m_xySdir;  // main tangent
    private XYZ m_xyNormal;//always 0,0,1
    private XYZ m_xyTdir;

    #region  support classes

    /// <summary>
    /// Turn angles, in radians about the XY normal, at the start and end vertex of one curve.
    /// </summary>
    private class Vicinity
    {
      public double AngleStart { get; set; }
      public double AngleEnd { get; set; }
      /// <summary>
      /// An angle larger than 2π (beyond the tolerance of isLessOrEqual) has 2π subtracted once,
      /// e.g. 2π + 0.1 becomes 0.1.
      /// </summary>
      public Vicinity(double angle0, double angle1)
      {
        AngleStart = Math.isLessOrEqual(angle0, 2 * System.Math.PI)?angle0: angle0 - 2 * System.Math.PI;
        AngleEnd = Math.isLessOrEqual(angle1, 2 * System.Math.PI) ? angle1 : angle1 - 2 * System.Math.PI;
      }

      /// <summary>
      /// Zero turns on both ends; used for the single straight bar.
      /// </summary>
      public Vicinity()
      {
        AngleStart = 0;
        AngleEnd = 0;
      }

      /// <summary>
      /// True when the turn stays within a quarter turn either way (≤ π/2 or ≥ 3π/2), e.g. 0.3 or
      /// 5.9 rad gives true and π gives false.
      /// </summary>
      private bool hasSameSense(double angle)
      {
        return Math.isLessOrEqual(angle, 0.5 * System.Math.PI) || Math.isGreaterOrEqual(angle, 1.5 * System.Math.PI);
      }

      /// <summary>
      /// Index 0 tests the start turn and 1 the end turn; any other index returns false.
      /// </summary>
      public bool hasBendingSameOrientation(int idx)
      {
        if (idx != 0 && idx != 1)
          return false;

        if (idx != 0)
        {
          return hasSameSense(AngleEnd);
        }
        return hasSameSense(AngleStart);

      }
    };

    /// <summary>
    /// One entry per XY simple curve, built by defineVecinityOrientation or set to one default
    /// entry for a single bar.
    /// </summary>
    List<Vicinity> m_vicinityConditions;

    /// <summary>
    /// True only when initializeRounding found a rounding source other than NoRounding; it gates
    /// rounding in completeOuterLengthDefinition.
    /// </summary>
    private bool m_roundingInit;
    private double m_roundingTotalLength;
    private RoundingMethod m_roundingTotalLengthMethod;
    private double m_roundingSegmentLength;
    private RoundingMethod m_roundingSegmentLengthMethod;
    private DisplayUnitType m_roundingUnit;

    /// <summary>
    /// Cast to int for GetEndPoint, GetEndParameter and hasBendingSameOrientation, so the values
    /// must stay 0 and 1.
    /// </summary>
    private enum LocationInCurve
    {
      Start = 0,
      End = 1
    }
    #endregion
    /// <summary>
    /// index selects the bar within a set, considerRounding loads rounding settings, and
    /// suppressHooks chooses whether the simple and intern curve lists leave out hooks.
    /// </summary>
    public RebarGeometryManager(IRebarElement rebar, int index = 0, bool considerRounding = false, bool suppressHooks = true)
    {
      m_isValid = false;
      m_isInitialized = false;
      m_rebarclass = rebar.BarClass;

      m_suppressHooks = suppressHooks;

      // Only defined classes are processed. For an undefined one, the object stays invalid with
      // no document set.
      if (m_rebarclass!=IRebarElement.RebarClass.Undefined)
      {
        m_baseElement = rebar.Element;
        m_revitDocument = rebar.Document;
        m_is3dShape = false;
        m_is3dContainer = false;

        // Geometry comes first because it sets m_isValid and m_irebar, which initializeSettings
        // depends on; settings are skipped for invalid geometry.
        initializeRebarGeometry(rebar, index);
        if(m_isValid)
          initializeSettings(considerRounding);
      }      
    }

    private bool m_is3dContainer;
    public bool Is3dContainer
    {
      get { return m_is3dContainer; }
    }
    public bool Is3dShape
    {
      get { return m_is3dShape; }
    }

    public NumberFormatInfo NumberFormatInfo
    {
      get{ return m_nfi; }
    }

    private void initializeSettings(bool considerRounding)
    {
      var UnitProfile = m_revitDocument.GetUnits();
      var formatOption = UnitProfile.GetFormatOptions(UnitType.UT_Reinforcement_Length);
      m_displayUnitType = formatOption.DisplayUnits;
      var accuracy = formatOption.Accuracy;
      // The accuracy step becomes a decimal count, e.g. 0.01 gives 2.
      var nDigits = numberOfDecimals(accuracy);
      m_nfi = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();
      m_nfi.NumberDecimalDigits = nDigits;

      // An empty suffix means the PNG output adds no unit text.
      m_sufixRfc = formatOption.UnitSymbol == UnitSymbolType.UST_NONE ? string.Empty : Common.GetUnitsAbbreviation(m_displayUnitType);

      formatOption = UnitProfile.GetFormatOptions(UnitType.UT_Angle);
      m_displayUnitAngles = formatOption.DisplayUnits;
      accuracy = formatOption.Accuracy;
      nDigits = numberOfDecimals(accuracy);
      m_nfiAngle = (NumberFormatInfo)m_nfi.Clone();
      m_nfiAngle.NumberDecimalDigits = nDigits;

      m_sufixAngle = formatOption.UnitSymbol == UnitSymbolType.UST_NONE ? string.Empty : Common.GetUnitsAbbreviation(m_displayUnitAngles);
      
      m_roundingInit = false;
      if (considerRounding)
      {
        // Relies on m_irebar set during geometry initialization.
        initializeRounding(m_irebar);
      }
    }


    /// <summary>
    /// Reads diameter, bend radius, hooks and shape flags, then picks one of three sources for the
    /// three curve lists, and finally derives the s/t/normal frame from the first usable simple
    /// curve.
    /// </summary>
    private void initializeRebarGeometry(IRebarElement source = null, int idx = 0)
    {
      // With no source given, a wrapper is built for the stored base element at idx.
      var ir = source != null ? source : new IRebarElement(m_baseElement, idx);
      m_irebar = ir;
      // Recorded so that defineSegmentsLength can tell when another bar index is requested.
      m_currentIdx = idx;

      m_normal = ir.Normal;

      if (source.BarClass != IRebarElement.RebarClass.FabricSheet)
      {
        var bendData = ir.BendData(idx);
        m_diameter = bendData.BarDiameter;
        m_bendingRad = bendData.BendRadius;

        m_hookLength = new Tuple<bool, double>[2];
        var barType = m_revitDocument.getElement<RebarBarType>(ir.GetTypeId(idx));
        var hookId =  ir.GetHookTypeId(0, idx);
        // A hook exists when its type id is valid; its length is then read from the bar type.
        m_hookLength[0] = new Tuple<bool, double>(hookId != ElementId.InvalidElementId, hookId != ElementId.InvalidElementId ? barType.GetHookLength(hookId) : 0);
        hookId = ir.GetHookTypeId(1, idx);
        m_hookLength[1] = new Tuple<bool, double>(hookId != ElementId.InvalidElementId, hookId != ElementId.InvalidElementId ? barType.GetHookLength(hookId) : 0);
        var shape = ir.RebarShape;
        var pDefinitionType = shape.GetRebarShapeDefinition() as RebarShapeDefinitionByArc;
        var hasValidLayout = ir.BarClass != IRebarElement.RebarClass.FreeFormRebar || ReinforcementHelper.canCreateRebar(ir.GetCenterlineCurves(false, true, true, false, idx).ToList());
        m_is3dShape = ReinforcementHelper.is3DBar(ir);
        // A bar counts as a spiral when its arc-based shape definition is of spiral type, or when
        // it is a 3D free-form bar that is not a spacer.
        m_isSpiral = pDefinitionType != null && pDefinitionType.Type == RebarShapeDefinitionByArcType.Spiral || (ir.BarClass == IRebarElement.RebarClass.FreeFormRebar && m_is3dShape && !IRebarElement.isFreeFormSpacer(m_irebar.Rebar));
        // A container is treated as 3D only when it is a chair or splitting tensile reinforcement.
        m_is3dContainer = ir.BarClass == IRebarElement.RebarClass.RebarContainer && (IRebarElement.isChair(ir.Element) || IRebarElement.isSplittingTensileReinf(ir.Element));
        m_multiplanarDepth = m_is3dShape && !m_isSpiral ? ir.MultiplanarDepth(idx) : 0;
        // A multiplanar description is built only for non-spiral, non-container 3D shapes that
        // have a multiplanar definition; getSegments reads its out-of-plane bend diameter.
        if (m_is3dShape && !m_isSpiral && !m_is3dContainer && shape.GetMultiplanarDefinition() != null)
        {
          var multidef = shape.GetMultiplanarDefinition();
          m_3dDefinition = new MultiplanarDescription()
          {
            HasDuplicateShape = multidef.IsDuplicateShapePresent,
            ConnectorAtStart = multidef.IsStartConnectorPresent,
            ConnectorAtEnd = multidef.IsEndConnectorPresent,
            OutOfPlaneBendDiameter = multidef.OutOfPlaneBendDiameter,
          };

          double outOfPlaneBendDiameter;
          // The element parameter overrides the shape's value when it can be read.
          if (m_baseElement.readParameter(BuiltInParameter.REBAR_OUT_OF_PLANE_BEND_DIAMETER, out outOfPlaneBendDiameter))
          {
            m_3dDefinition.OutOfPlaneBendDiameter = outOfPlaneBendDiameter;
          }

        }
      }
      else
      {
        m_diameter = ir.Diameter();
        m_hookLength = new Tuple<bool, double>[2] {  new Tuple<bool, double>(false, 0),
                                                     new Tuple<bool, double>(false, 0)};
        m_bendingRad = 0.0;
        // A flat fabric sheet keeps radius 0; a bent one takes half the bend diameter of the wire
        // type running in the bend direction.
        if (ir.FabricSheet.IsBent)
        {          
          var fabric = m_revitDocument.getElement<FabricSheetType>(ir.FabricSheet.GetTypeId());
          var wireType = ir.FabricSheet.BentFabricBendDirection == BentFabricBendDirection.Major ?fabric.MajorDirectionWireType :fabric.MinorDirectionWireType;
          var wt = m_revitDocument.getElement<FabricWireType>(wireType);
          m_bendingRad = wt.BendDiameter * 0.5;             
        }
      }
      
        

      if (m_is3dContainer)
      {        
        m_curves = ReinforcementHelper.getAllCenterlineCurves(ir.Element as RebarContainer, false, false, false);
        // A null curve list makes the object invalid before any of the other lists are read.
        if (m_curves == null)
        {
          m_isValid = false;
          return;
        }
        m_simpleCurves = ReinforcementHelper.getAllCenterlineCurves(ir.Element as RebarContainer, false, m_suppressHooks, true);
        m_internCurves = ReinforcementHelper.getAllCenterlineCurves(ir.Element as RebarContainer, false, m_suppressHooks, false);
      }
      else if (m_is3dShape && !m_isSpiral)
      {
        m_curves = ReinforcementHelper.get2DCurves(ir, false, false, false,idx);
        m_simpleCurves = ReinforcementHelper.get2DCurves(ir, false, m_suppressHooks, true, idx);
        m_internCurves = ReinforcementHelper.get2DCurves(ir, false, m_suppressHooks, false, idx);
      }
      else
      {
        m_curves = ir.GetCenterlineCurvesForItem(false, false, false, false, idx);
        m_simpleCurves = ir.GetCenterlineCurvesForItem(false, m_suppressHooks, true, false, idx);
        m_internCurves = ir.GetCenterlineCurvesForItem(false, m_suppressHooks, false, false, idx);
        // Centerline radius of a bend, e.g. bend radius 0.1 and diameter 0.04 give 0.12.
        var tolerance = m_bendingRad + m_diameter * 0.5; 
        if (!m_isSpiral &&
            m_rebarclass != IRebarElement.RebarClass.RebarContainer &&
            m_rebarclass != IRebarElement.RebarClass.FabricSheet &&
            !ReinforcementHelper.areFilletCurvesValid(m_simpleCurves, tolerance))
        {
          BrareRio.Application.Instance.logWarning("RebarGeometryManager: Rebar segments are shorter then revit tolerance -> " + m_baseElement.Id.IntegerValue.ToString());
          // When the fillet check fails, m_curves and m_internCurves are rebuilt by adding the
          // bend radius to curves without bends.
          m_curves = ReinforcementHelper.addBendRadius(ir.GetCenterlineCurvesForItem(false, false, true, false, idx), m_bendingRad, m_normal, false, 100);
          m_internCurves = ReinforcementHelper.addBendRadius(m_simpleCurves, m_bendingRad, m_normal, false, 100);

        }
      }
      
      
      var bar = m_simpleCurves.First();
      // For a line the direction is used, otherwise the first derivative at normalized parameter
      // 0.5.
      m_sVector = (bar is Line ? (bar as Line).Direction : bar.ComputeDerivatives(0.5, true).BasisX).Normalize();//tangent
      // A tangent parallel to the normal cannot define the bar plane.
      if (m_sVector.isParallel(m_normal))
      {
        if (m_simpleCurves.Count == 1)
        {
          // For a single curve, the normal is replaced by the Z axis of an orthonormal system
          // built around the tangent.
          var tMatrix = Geometry.GeomFunc.createOrthoNormalSystem(m_sVector);
          m_normal = tMatrix.BasisZ;
          m_isValid = !m_sVector.isParallel(m_normal);
        }
        else
        {
          // For several curves, the first later curve whose tangent is not parallel to the normal
          // supplies s, and bar follows it.
          foreach (var cv in m_simpleCurves.Skip(1))
          {
            bar = cv;
            m_sVector = (bar is Line ? (bar as Line).Direction : bar.ComputeDerivatives(0.5, true).BasisX).Normalize();
            if (!m_sVector.isParallel(m_normal))
            {
              m_isValid = true;
              break;
            }
          }
        }

        if (!m_isValid) 
          return;
      }

      //non spiral container
      if (!m_is3dShape && ir.BarClass == IRebarElement.RebarClass.RebarContainer && !m_sVector.isOrthogonal(m_normal))
      {
        // For planar containers whose tangent is not orthogonal to the normal, the normal is
        // recomputed from the polyline surface normal, or for a single curve from the derivative
        // frame at the midpoint.
        if (m_simpleCurves.Count > 1)
        {
          var ptss = m_simpleCurves.toPolyline();
          m_normal = ptss.calculateSurfaceNormal();
        }
        else
        {
          m_normal = bar.ComputeDerivatives(0.5, true).BasisZ.Normalize();
        }
      }

      m_tVector = m_normal.CrossProduct(m_sVector).Normalize(); // tangent

      m_isValid = true;
      // A spline or other non-line, non-arc curve among several simple curves marks the bar 3D,
      // which sends PNG output to the 3D path and makes drawRebarContour return false.
      if (m_simpleCurves.Count > 1)
      {
        if (m_simpleCurves.Any(cv => !(cv is Line) && !(cv is Arc)))
        {
          m_is3dShape = true;
        }
      }

    }

    private void initializeRounding(IRebarElement ibar)
    {
      // Without a manager, m_roundingInit stays false, as initializeSettings set it.
      var rebarRoundingManager = ibar.GetRebarRoundingManager();
      if (rebarRoundingManager == null)
        return;

      // Rebar and fabric use different manager types that expose the same rounding values; each is
      // applied only when its source is not NoRounding.
      if (ibar.BarClass != IRebarElement.RebarClass.FabricSheet)
      {
        var rrm = rebarRoundingManager as RebarRoundingManager;
        if(rrm!=null && rrm.ApplicableReinforcementRoundingSource != ReinforcementRoundingSource.NoRounding)
        {
          this.m_roundingInit = true;
          m_roundingUnit = rebarRoundingManager.LengthDisplayUnit;
          m_roundingSegmentLength = rrm.ApplicableSegmentLengthRounding;
          m_roundingTotalLength = rrm.ApplicableTotalLengthRounding;
          m_roundingSegmentLengthMethod = rrm.ApplicableSegmentLengthRoundingMethod;
          m_roundingTotalLengthMethod = rrm.ApplicableTotalLengthRoundingMethod;
        }


      }
      else
      {
        var frm = rebarRoundingManager as FabricRoundingManager;
        if (frm != null && frm.ApplicableReinforcementRoundingSource != ReinforcementRoundingSource.NoRounding)
        {
          this.m_roundingInit = true;
          m_roundingUnit = rebarRoundingManager.LengthDisplayUnit;
          m_roundingSegmentLength = frm.ApplicableSegmentLengthRounding;
          m_roundingTotalLength = frm.ApplicableTotalLengthRounding;
          m_roundingSegmentLengthMethod = frm.ApplicableSegmentLengthRoundingMethod;
          m_roundingTotalLengthMethod = frm.ApplicableTotalLengthRoundingMethod;
        }
      }
    }


    /// <summary>
    /// Counts the leading decimal zeros until a non-zero digit, e.g. 0.01 → 0.1 → 1.0 gives 2;
    /// values ≥ 1 give 0, and the loop stops after 13 steps, which is the result for an accuracy of
    /// 0.
    /// </summary>
    private static int numberOfDecimals(double val)
    {
      var nDigits = 0;
      if (Math.isGreaterOrEqual(val, 1.0))
        return nDigits;

      var nVal = System.Math.Round(val, 8);

      while ((int)(nVal % 10) == 0)
      {
        nVal *= 10;
        nDigits += 1;
        if (nDigits > 12)
          break;
      }

      return nDigits;
    }

    /// <summary>
    /// Maps the simple and full curves into a local XY frame, builds the half-diameter contours,
    /// classifies segments and bends, and records turn angles; it returns early without marking
    /// initialization on invalid input.
    /// </summary>
    private void initialize2DRebarGeometry()
    {
      if (!m_isValid)
        return;

      var curve = m_simpleCurves.First();
      var orgPt = curve.GetEndPoint(0);

      Autodesk.Revit.DB.Transform orthoNormal;

      orthoNormal = Transform.Identity;
      orthoNormal.BasisX = this.m_sVector;
      orthoNormal.BasisY = this.m_tVector;
      orthoNormal.BasisZ = this.m_normal;
      orthoNormal.Origin = orgPt;

      // A non-conformal or left-handed frame (negative determinant) gets a new normal from
      // assignBarNormal, and t is recomputed from it.
      if (!orthoNormal.IsConformal || Math.isLess(orthoNormal.Determinant, 0))
      {
        var pts = m_simpleCurves.toPolyline().ToList();
        pts = pts.removeCollinerarPoints();
        // After collinear points are removed, two or fewer points or a 3D shape mean only the
        // first curve defines the normal.
        var hasDirectLines = !(pts.Count > 2 && !m_is3dShape);
        this.m_normal = ReinforcementHelper.assignBarNormal(hasDirectLines ? new List<Curve>(1) { m_simpleCurves.First() } : m_simpleCurves.ToList());
        orthoNormal.BasisZ = this.m_normal;
        this.m_tVector = m_normal.CrossProduct(this.m_sVector).Normalize();
        orthoNormal.BasisY = this.m_tVector;

        if (!orthoNormal.IsConformal)
        {
          orthoNormal = Geometry.GeomFunc.createOrthoNormalSystem(orthoNormal.BasisX);
        }
      }

      // When the inverse is not conformal either, the frame is rebuilt from the tangent alone.
      if (!orthoNormal.Inverse.IsConformal)
      {
        orthoNormal = Geometry.GeomFunc.createOrthoNormalSystem(orthoNormal.BasisX);
      }

      // Inverted so that the transform maps world coordinates into the local frame.
      orthoNormal = orthoNormal.Inverse;

      Debug.rvt_assert(orthoNormal.IsConformal, "Transformation Matrix is not Conformal");
      // Failure leaves the object invalid and uninitialized and logs the element id.
      if (!orthoNormal.IsConformal)
      {
        m_isValid = false;
        m_isInitialized = false;
        BrareRio.Application.Instance.logError("initialize 2D Rebar Geometry failed [Transformation Matrix is not Conformal] - element: " + m_baseElement.Id);
        return;
      }

      #region prepare designation

      //compute parameters: 
      //rotate vectors to XY-plane and temporally flatenning geometry
      m_toXY = orthoNormal;          // Align rebar's plane with XY plane //
      m_xySimpleCurves = m_simpleCurves.Select(cv => cv.CreateTransformed(m_toXY)).ToList();
      m_xyCurves = m_curves.Select(cv => cv.CreateTransformed(m_toXY)).ToList();

      // helpers:
      var xySbar = m_xySimpleCurves.First();
      // For a line, this is the local X axis by construction.
      m_xySdir = (xySbar is Line ? (xySbar as Line).Direction : xySbar.ComputeDerivatives(0.5, true).BasisX);//tangent

      m_xyNormal = XYZ.BasisZ;
      m_xyTdir = m_xyNormal.CrossProduct(m_xySdir).Normalize();

      // A single curve takes the simpler contour path and has no vicinity angles to compute.
      if (m_xySimpleCurves.Count == 1)
      {
        this.setCountourSingleStraightBar(m_xySimpleCurves.First());
        m_isInitialized = true;
        return;
      }

      var rebarContour = swellCurves(m_xySimpleCurves, m_xyNormal, m_diameter);
      m_offsetCurves_1 = rebarContour.Item1;
      m_offsetCurves_2 = rebarContour.Item2;

      var xyIntern = m_internCurves.Select(cv => cv.CreateTransformed(m_toXY)).ToList();
      // For bent fabric, the intern curves get their own frame, built from the start tangent of
      // the first intern curve and the global Z axis, instead of m_toXY.
      if(m_rebarclass == IRebarElement.RebarClass.FabricSheet && m_irebar.FabricSheet.IsBent)
      {
        var xySys = Transform.Identity;
        xySys.BasisX = m_internCurves.First().ComputeDerivatives(0, true).BasisX.Normalize();
        xySys.BasisY = XYZ.BasisZ.CrossProduct(xySys.BasisX);
        xySys.BasisZ = XYZ.BasisZ;
        xySys.Origin = m_internCurves.First().GetEndPoint(0);
        if (!xySys.IsConformal || Math.isLess(xySys.Determinant, 0))
        {
          var pts = m_internCurves.toPolyline().ToList();
          pts = pts.removeCollinerarPoints();
          var hasDirectLines = !(pts.Count > 2 && !m_is3dShape);
          var normal = ReinforcementHelper.assignBarNormal(hasDirectLines ? new List<Curve>(1) { m_internCurves.First() } : m_internCurves.ToList());
          xySys.BasisZ = normal;
          xySys.BasisY = normal.CrossProduct(xySys.BasisX).Normalize();

          if (!xySys.IsConformal)
          {
            xySys = Geometry.GeomFunc.createOrthoNormalSystem(xySys.BasisX);
          }
        }

        if (!xySys.Inverse.IsConformal)
        {
          xySys = Geometry.GeomFunc.createOrthoNormalSystem(xySys.BasisX);
        }

        xySys = xySys.Inverse;

        xyIntern = m_internCurves.Select(cv => cv.CreateTransformed(xySys)).ToList();
      }
      
      // locate the zero-lengh segments. Important to define the clippings
      m_xySegments = getSegments(xyIntern, out m_segmentsSeq);

      // Built from the XY simple curves so that each entry lines up with one offset contour pair.
      m_vicinityConditions = defineVecinityOrientation(m_xySimpleCurves, m_xyNormal);

      m_isInitialized = true;
      #endregion
    }

    /// <summary>
    /// Needs at least two curves; for n curves it returns n vicinities in which each start angle
    /// repeats the previous end angle. For three lines with turns θ1 and θ2 the result is (0, θ1),
    /// (θ1, θ2), (θ2, 0).
    /// </summary>
    private List<Vicinity> defineVecinityOrientation(List<Curve> curves, XYZ normal)
    {
      var vicinityConditions = new List<Vicinity>();
      // Compares the tangent at the end (parameter 1.0) of one curve with the tangent at the start
      // (0.0) of the next.
      var xyNextDirection = curves[0] is Line ? (curves[0] as Line).Direction : curves[0].ComputeDerivatives(1.0, true).BasisX;
      var xyActDirection = curves[1] is Line ? (curves[1] as Line).Direction : curves[1].ComputeDerivatives(0.0, true).BasisX;
      var angle0 = xyNextDirection.AngleOnPlaneTo(xyActDirection, normal);

      var vc0 = new Vicinity(0, angle0);
      vicinityConditions.Add(vc0);

      for (int i = 1; i < (curves.Count - 1); i++)
      {
        xyNextDirection = curves[i] is Line ? (curves[i] as Line).Direction : curves[i].ComputeDerivatives(1.0, true).BasisX;
        xyActDirection = curves[i + 1] is Line ? (curves[i + 1] as Line).Direction : curves[i + 1].ComputeDerivatives(0.0, true).BasisX;
        var angle1 = xyNextDirection.AngleOnPlaneTo(xyActDirection, normal);

        var actVc = new Vicinity(vicinityConditions.Last().AngleEnd, angle1);
        vicinityConditions.Add(actVc);
      }

      // The last curve has no following turn, so its end angle is 0.
      var lastVc = new Vicinity(vicinityConditions.Last().AngleEnd, 0);
      vicinityConditions.Add(lastVc);

      return vicinityConditions;

    }


    /// <summary>
    /// Determinant of the 3×3 matrix with rows v0, v1, v2, i.e. the scalar triple product
    /// v0·(v1×v2).
    /// </summary>
    private double systemDeterminat(XYZ v0, XYZ v1, XYZ v2)
    {
      return (v0.X * v1.Y * v2.Z + v1.X * v2.Y * v0.Z + v2.X * v0.Y * v1.Z) - (v0.Z * v1.Y * v2.X + v1.Z * v2.Y * v0.X + v2.Z * v0.Y * v1.X);
    }

    /// <summary>
    /// Walks the intern curves in order: lines are segments, and each arc is either a segment or a
    /// bend; hooks add fixed flags at both ends.
    /// </summary>
    private List<Curve> getSegments(IList<Curve> xyInternCurves, out IList<bool> isSegment)
    {
      var lssegments = new List<Curve>(m_xySimpleCurves.Count);
      isSegment = new List<bool>(xyInternCurves.Count + 4);

      //hook[0]
      if (m_hookLength != null && m_hookLength[0].Item1)
      {
        isSegment.Add(true);
        isSegment.Add(false);
      }


      // When a free-form bar has as many intern curves as simple curves, every curve is a segment
      // and no bend is recorded.
      if (m_rebarclass == IRebarElement.RebarClass.FreeFormRebar && m_xySimpleCurves.Count == xyInternCurves.Count)
      {
        for (var i = 0; i < xyInternCurves.Count; i++)
        {
          lssegments.Add(xyInternCurves[i]);
          isSegment.Add(true);
        }

        //hook[n]
        if (m_hookLength[1].Item1)
        {
          isSegment.Add(false);
          isSegment.Add(true);
        }
        return lssegments;
      }


      var tolerance = m_bendingRad + m_diameter * 0.5;

      var j = 0;
      for (var i = 0; i < xyInternCurves.Count; i++)
      {


        var cv = xyInternCurves[i];
        var type = cv.GetType();
        if (type == typeof(Line))
        {
          lssegments.Add(cv);
          isSegment.Add(true);
          j++;
        }
        else
        {
          var arc = cv as Arc;
          var assert = false;
          // For free-form bars, an arc with the centerline bend radius is a bend; any other arc is
          // a segment.
          if (m_rebarclass == IRebarElement.RebarClass.FreeFormContainer || m_rebarclass == IRebarElement.RebarClass.FreeFormRebar)
          {
            assert = !Math.isAlmostEqualTo(tolerance, arc.Radius);
          }
          else if (m_is3dShape && !m_isSpiral && !m_is3dContainer)
          {
            // 3D shapes also treat out-of-plane bends as bends, whose radius is (out-of-plane
            // diameter + bar diameter)/2, e.g. (0.2 + 0.04)/2 = 0.12.
            var diameter = (m_3dDefinition.OutOfPlaneBendDiameter + m_diameter) * 0.5;
            assert = !Math.isAlmostEqualTo(tolerance, arc.Radius) && !Math.isAlmostEqualTo(diameter, arc.Radius);
          }
          else
          {
            // Otherwise an arc is a segment only when the simple curve at j is also an arc, since
            // the simple list has no bend arcs.
            assert = m_xySimpleCurves[j].GetType() == type;
          }

          if (assert)
          {
            lssegments.Add(cv);
            isSegment.Add(true);
            j++;
          }
          else
          {
            isSegment.Add(false);
          }
        }

        Debug.rvt_assert(lssegments.Count <= m_xySimpleCurves.Count, "Inconsistency defining rebar segments");


      }

      //hook[n]
      if (m_hookLength != null && m_hookLength[1].Item1)
      {
        isSegment.Add(false);
        isSegment.Add(true);
      }
      return lssegments;
    }

    /// <summary>
    /// Uses the XY normal as the offset reference, so the two copies lie on either side within the
    /// XY plane.
    /// </summary>
    private void setCountourSingleStraightBar(Curve tCurve)
    {
      this.m_offsetCurves_1 = new List<Curve>(1) { tCurve.CreateOffset(0.5 * m_diameter, m_xyNormal) };
      this.m_offsetCurves_2 = new List<Curve>(1) { tCurve.CreateOffset(0.5 * m_diameter, -m_xyNormal) };
      this.m_xySegments = new List<Curve>(1) { tCurve };

      this.m_vicinityConditions = new List<Vicinity>(1) { new Vicinity() };
      // The sequence is the bar itself, framed by the hook entries.
      this.m_segmentsSeq = new List<bool>(5);

      //hook[0]
      if (m_hookLength[0].Item1)
      {
        m_segmentsSeq.Add(true);
        m_segmentsSeq.Add(false);
      }

      //rebar
      m_segmentsSeq.Add(true);

      //hook[n]
      if (m_hookLength[1].Item1)
      {
        m_segmentsSeq.Add(false);
        m_segmentsSeq.Add(true);
      }
    }

    /// <summary>
    /// For non-container 3D shapes, m_curves is reloaded for index 0 with the fourth flag set, and
    /// the 2D path then runs on it.
    /// </summary>
    private void initialize3DRebarGeometry()
    {
      if (!m_isValid || !m_is3dShape && !m_is3dContainer)
        return;

      if(!m_is3dContainer)
      { 
        var irbar = new IRebarElement(m_baseElement);
        this.m_curves = irbar.GetCenterlineCurvesForItem(false, false, false, true, 0);
      }

      initialize2DRebarGeometry();
    }

    /// <summary>
    /// Spirals match neither branch, so for them m_isInitialized stays false and the length and
    /// angle queries take their spiral shortcuts.
    /// </summary>
    public void preprocess2DRebarGeometry()
    {
      if (!m_is3dShape && !m_isSpiral)
      {
        initialize2DRebarGeometry();
        return;
      }
      if (m_is3dShape && !m_isSpiral)
      {
        initialize3DRebarGeometry();
      }
    }

    /// <summary>
    /// The same polycurve is preprocessed once per side flag, and the offsets are read right after
    /// each pass, so each produceOffsetCurves call reflects the preceding preProcessCurves.
    /// </summary>
    private Tuple<IList<Curve>, IList<Curve>> swellCurves(IList<Curve> curves, XYZ normal, double thickness)
    {
      var rbPolycurve = new Geometry.RebarPolyCurve(curves, normal);
      var statusProcess = rbPolycurve.preProcessCurves(thickness * 0.5, false);

      Debug.rvt_assert(statusProcess);
      var nPersp = rbPolycurve.produceOffsetCurves().ToList();

      statusProcess = rbPolycurve.preProcessCurves(thickness * 0.5, true);
      Debug.rvt_assert(statusProcess);
      var nPersp2 = rbPolycurve.produceOffsetCurves().ToList();

      return new Tuple<IList<Curve>, IList<Curve>>(nPersp, nPersp2);

    }

    /// <summary>
    /// Creates model curves for both contours and the centerline after mapping them back into world
    /// coordinates; 3D shapes and invalid bars return false.
    /// </summary>
    public bool drawRebarContour(GraphicsStyle graphStyle = null)
    {
      if (!m_isValid || m_is3dShape) //m_is3dShape is not implemented yet
        return false;

      if (!m_isInitialized)
      {
        preprocess2DRebarGeometry();
      }

      if (!m_isValid || !m_isInitialized)
        return false;

      var ofsts = new List<Curve>(this.m_offsetCurves_1);
      ofsts.AddRange(m_offsetCurves_2);

      var xForm = m_toXY.Inverse;
      var rvtCurves = ofsts.Select(cv => cv.CreateTransformed(xForm)).ToList();
      rvtCurves.createModelCurves(m_revitDocument, graphStyle: graphStyle);

      var simpleCurves = m_xySimpleCurves.Select(cv => cv.CreateTransformed(xForm)).ToList();
      simpleCurves.createModelCurves(m_revitDocument, graphStyle: graphStyle);

      return true;
    }

    /// <summary>
    /// Collects every GraphicsStyle element of the document.
    /// </summary>
    private List<GraphicsStyle> findGraphicsStyles()
    {
      var lsresult = new List<GraphicsStyle>();

      FilteredElementCollector testCol = new FilteredElementCollector(m_revitDocument);
      testCol.OfClass(typeof(GraphicsStyle));
      foreach (Element ele in testCol)
      {
        if (ele is GraphicsStyle style)
        {
          lsresult.Add(style);

        }
      }
      return lsresult;
    }

    /// <summary>
    /// Lengths come with hooks, in display units and unrounded; angles are not cleared at 90°
    /// (remove90 false), so they are not nulled by the all-zero check.
    /// </summary>
    public bool defineDesignationDimensions(out List<double> designationLength,out List<double> designationAngles, bool considerBendingArcs = true)
    {
      designationLength = null;
      designationAngles = null;

      if (!m_isInitialized)
      {
        preprocess2DRebarGeometry();
      }

      if (!m_isValid || !m_isInitialized)
        return false;

      designationLength = m_isValid ? defineOuterLength() : null;
      completeOuterLengthDefinition(ref designationLength, true, considerBendingArcs);

      designationAngles = m_isValid ? defineAngles().ToList() : null;
      completeAnglesDefinition(ref designationAngles , false, considerBendingArcs);

      return true;
    }
    /// <summary>
    /// The constructor argument overwrites this initializer.
    /// </summary>
    private bool m_suppressHooks = true;
    /// <summary>
    /// A different index triggers re-initialization only when that bar's curves differ after
    /// translation; otherwise the current geometry is reused.
    /// </summary>
    public List<double> defineSegmentsLength(int index = 0)
    {
      if(m_currentIdx != index && requiresGeometryUpdate(index))
      {
        m_isInitialized = false;
        this.initializeRebarGeometry(m_irebar, index);
      }

      if (!m_isInitialized)
      {
        preprocess2DRebarGeometry();
      }
        
      if(this.m_isSpiral && this.m_simpleCurves.Any())
      {
        // A spiral yields one value, the total approximate length of its simple curves in internal
        // units.
        return new List<double>() { this.m_simpleCurves.Sum(cv => cv.ApproximateLength) };
      }

      if (!m_isValid || !m_isInitialized)
        return new List<double>();

      // Raw outer lengths in internal feet, without hook entries.
      return defineOuterLength();
    }

    /// <summary>
    /// The requested bar's curves are shifted so that both first start points coincide, then
    /// compared by type and end points; a differing count means an update is needed.
    /// </summary>
    private bool requiresGeometryUpdate(int idx, double tol = 1e-06)
    {
      var curves = this.m_irebar.GetCenterlineCurvesForItem(false, true, true, false, idx);
      if (this.m_simpleCurves.Count !=curves.Count)
      {
        return true;
      }
      // The shift removes the offset between identical bars placed apart in a set.
      var translat = this.m_simpleCurves.First().GetEndPoint(0) - curves.First().GetEndPoint(0);
      if(translat.GetLength() > Geometry.GeomFunc.ShortCurveTolerance)
      {
        var xForm = Transform.CreateTranslation(translat);
        curves = curves.Select(cv => cv.CreateTransformed(xForm)).ToList();
      }
      //comparision
      var allSame = this.m_simpleCurves.Zip(curves, (a, b) => new { a, b }).All(
        it => it.a.GetType() == it.b.GetType() &&
              it.a.GetEndPoint(0).IsAlmostEqualTo(it.b.GetEndPoint(0), tol) &&
              it.a.GetEndPoint(1).IsAlmostEqualTo(it.b.GetEndPoint(1), tol)
        );

      return ! allSame;
    }

    /// <summary>
    /// Raw radians without hook entries; spirals and invalid bars give a single 0.
    /// </summary>
    public List<double> defineSegmentAngles()
    {
      if(!m_isInitialized)
      {
        preprocess2DRebarGeometry();
      }
      if (this.m_isSpiral)
      {
        return new List<double>(1){ 0 };
      }

      if (!m_isValid || !m_isInitialized)
        return new List<double>(1) { 0 };

      return defineAngles().ToList();
    }

    /// <summary>
    /// For a single curve, the result is the longer offset. Otherwise each simple curve pairs with
    /// its offsets, vicinity and segment, which assumes those lists have equal counts.
    /// </summary>
    private List<double> defineOuterLength()
    {
      if (m_xySimpleCurves.Count == 1)
      {
        return new List<double>(1) { System.Math.Max(m_offsetCurves_1.First().ApproximateLength, m_offsetCurves_2.First().ApproximateLength) };
      }

      var result = new List<double>();

      Debug.rvt_assert(m_xySimpleCurves.Count == m_vicinityConditions.Count && m_xySegments.Count == m_offsetCurves_1.Count, "Inconsistency merging curve Lists");

      var zipped = m_xySimpleCurves.Zip(
                      m_offsetCurves_1.Zip(m_offsetCurves_2,
                        (off1, off2) => new { off1, off2 }),
                      (cl, b) => new { cl, b.off1, b.off2 }).Zip(
                                      m_vicinityConditions.Zip(m_xySegments,
                                        (vc, seg) => new { vc, seg }),
                                      (geo, def) => new { geo, def });
      foreach (var it in zipped)
      {
        if(!(it.geo.cl is Line))
        {
          // An arc segment is measured along the longer of its two offset arcs.
          result.Add(System.Math.Max(it.geo.off1.ApproximateLength, it.geo.off2.ApproximateLength));
          continue;
        }

        var exCurve = Geometry.ClippCurve.extendCurve(it.geo.cl);

        // When the turn at an end stays within a quarter turn, the outermost offset end marks that
        // end; otherwise the segment end is pushed out by diameter + bend radius.
        var z0 = it.def.vc.hasBendingSameOrientation((int)LocationInCurve.Start) ? defineOuterCurveLength(LocationInCurve.Start, it.geo.off1, it.geo.off2, exCurve) : defineSegmentParameter(LocationInCurve.Start, it.def.seg, exCurve);
        var z1 = it.def.vc.hasBendingSameOrientation((int)LocationInCurve.End) ? defineOuterCurveLength(LocationInCurve.End, it.geo.off1, it.geo.off2, exCurve) : defineSegmentParameter(LocationInCurve.End, it.def.seg,  exCurve);

        result.Add(z1 - z0);
      }

      return result;

    }

    /// <summary>
    /// Projects the segment end onto the extended curve and extends it past that end by diameter +
    /// bend radius, e.g. 0.04 + 0.1 subtracts 0.14 at the start.
    /// </summary>
    private double defineSegmentParameter(LocationInCurve idx, Curve segment, Curve exCurve)
    {
      var prmt = m_diameter + m_bendingRad;
      var point = segment.GetEndPoint((int)idx);
      var proj = exCurve.Project(point);
      var z = proj != null ? proj.Parameter : exCurve.GetEndParameter((int)idx);
      return idx == 0 ? z - prmt : z + prmt;
    }

    /// <summary>
    /// Projects both offset ends onto the extended curve and keeps the outermost one: the minimum
    /// at the start and the maximum at the end. A failed projection falls back to the curve's end
    /// parameter.
    /// </summary>
    private double defineOuterCurveLength(LocationInCurve idx, Curve offset1, Curve offset2, Curve exCurve)
    {
      var point = offset1.GetEndPoint((int)idx);
      var proj = exCurve.Project(point);
      var z0 = proj != null ? proj.Parameter : exCurve.GetEndParameter((int)idx);

      point = offset2.GetEndPoint((int)idx);
      proj = exCurve.Project(point);
      var z1 = proj != null ? proj.Parameter : exCurve.GetEndParameter((int)idx);
      
      return idx == 0 ? System.Math.Min(z0, z1) : System.Math.Max(z0, z1);
    }

    /// <summary>
    /// Draws the XY full curves labelled with lengths, angles and inner bend radii; it needs
    /// initialized 2D geometry.
    /// </summary>
    private bool createPng2Dgeometry(string fileName, int width, int height, bool rounding)
    {
      if (m_is3dShape || !m_isInitialized)
        return false;

      var designationLength = m_isValid ? defineOuterLength() : null;
      completeOuterLengthDefinition(ref designationLength, rounding);
      // Computed from the coupled lengths so that their count matches m_xyCurves.
      var complementaryData = getComplementaryData(designationLength);
      var designationAngles = m_isValid ? defineAngles().ToList() : null;
      completeAnglesDefinition(ref designationAngles);

      PngCreator png = new PngCreator(width, height);
      float factor = 3;
      png.setWidth(factor);
      png.setFontSize(7 * factor);
      //Ground line        
      png.drawGround(null);
      png.setNumberFormat(m_nfi, m_nfiAngle);
      if(!string.IsNullOrWhiteSpace(this.m_sufixRfc))
        png.setSufix(this.m_sufixRfc);

      if(!string.IsNullOrWhiteSpace(m_sufixAngle))
        png.setAlternativeSufix(m_sufixAngle);

      // Variable-length container sets get an override string of "-".
      if(m_rebarclass == IRebarElement.RebarClass.RebarContainer && IRebarElement.isVariableRebarSet(this.m_baseElement))
      {
        png.setOverrideString("-");

      }
      png.drawCurves(m_xyCurves, true, true, designationLength,designationAngles, complementaryData);
      //export png image

      png.writeAndClose(fileName);
      return true;
    }

    /// <summary>
    /// Gives -1 for each bend entry, e.g. sequence T, F, T with lengths a, b gives a, -1, b; on a
    /// count mismatch the input is returned unchanged.
    /// </summary>
    private List<double> coupleLengthsWithCurves(List<double> designationLength)
    {
      if(m_segmentsSeq.Count(it=>it) != designationLength.Count)
      {
        Debug.rvt_assert(false, "inconsistency of data-> the number of segments must be equal than the number of lengths");
        return designationLength;
      }

      var res = new List<double>(m_segmentsSeq.Count);

      var j = 0;
      foreach (var it in m_segmentsSeq)
      {
        if(it)
        {
          res.Add(designationLength[j]);
          j++;
        }
        else
          res.Add(-1);
      }
      return res;
    }

    /// <summary>
    /// Gives 0 for segment entries, and bends take the angle at the running index. For example, T,
    /// F, T with angles 0, θ gives 0, θ, 0, since angle k is the turn into curve k.
    /// </summary>
    private List<double> coupleAnglesWithCurves(List<double> designationAngles)
    {
      if (m_segmentsSeq.Count(it => it) != designationAngles.Count)
      {
        Debug.rvt_assert(false, "inconsistency of data-> the number of segments must be equal than the number of lengths");
        return designationAngles;
      }

      var res = new List<double>(m_segmentsSeq.Count);

      var j = 0;
      foreach (var it in m_segmentsSeq)
      {
        if (it)
        {
          res.Add(0);
          j++;
        }
        else
          res.Add(designationAngles[j]);
      }
      return res;
    }


    /// <summary>
    /// Adds hook lengths at the ends, adjusts 3D container values, rounds or converts units, and
    /// finally spreads the result over the curve sequence.
    /// </summary>
    private void completeOuterLengthDefinition(ref List<double> designationLength, bool rounding, bool considerBendingArcs = true)
    {
      if (m_isValid)
      {
        if (m_hookLength[0].Item1)
        {
          designationLength.Insert(0, m_hookLength[0].Item2);
        }

        if (m_hookLength[1].Item1)
        {
          designationLength.Add(m_hookLength[1].Item2);
        }

        if(this.m_is3dContainer)
        {
          purge3dSpacerLength(ref designationLength);
        }
        
        if(rounding && m_roundingInit)
        {

          // Non-negative values are converted from feet to the rounding unit and rounded with the
          // segment rule; negative values pass through.
          designationLength = designationLength.Select(dl => Math.isLess(dl, 0) ? dl : RCD_Utils_Base.round(UnitUtils.Convert(dl, DisplayUnitType.DUT_DECIMAL_FEET, m_roundingUnit), m_roundingSegmentLength, m_roundingSegmentLengthMethod)).ToList();

          if (this.m_displayUnitType != this.m_roundingUnit)
            designationLength = designationLength.Select(val => UnitUtils.Convert(val, m_roundingUnit, m_displayUnitType)).ToList();
        }
        else
        {
          if (this.m_displayUnitType != DisplayUnitType.DUT_DECIMAL_FEET)
            designationLength = designationLength.Select(val => UnitUtils.Convert(val, DisplayUnitType.DUT_DECIMAL_FEET, m_displayUnitType)).ToList();
        }

        // Coupling comes last, so the -1 bend placeholders are never converted or rounded.
        if (considerBendingArcs)
          designationLength = coupleLengthsWithCurves(designationLength);
      }
    }

    /// <summary>
    /// Adds 0 for each hook, folds and converts each angle, and optionally spreads the result over
    /// the curve sequence.
    /// </summary>
    private void completeAnglesDefinition(ref List<double> designationAngles,bool remove90 = true,bool considerBendingArcs = true)
    {
      if (m_isValid)
      {
        if (m_hookLength[0].Item1)
        {
          designationAngles.Insert(0, 0);
        }

        if (m_hookLength[1].Item1)
        {
          designationAngles.Add(0);
        }

        var arrays = new List<double>(designationAngles.Count);
        foreach (var ang in designationAngles)
        {
          var angle = ang;
          // A reflex turn is folded to its complement, e.g. 3π/2 becomes π/2.
          if (Math.isGreater(angle, System.Math.PI))
            angle = 2 * System.Math.PI - angle;

          if (remove90 && Math.isAlmostEqualTo(angle, System.Math.PI / 2, 0.0001))
            angle = 0;
          if(m_displayUnitAngles != DisplayUnitType.DUT_RADIANS)
            arrays.Add(UnitUtils.Convert(angle, DisplayUnitType.DUT_RADIANS, m_displayUnitAngles));
          else
            arrays.Add(angle);
        }

        // When every angle ends up as 0, the list becomes null, so drawings get no angle labels.
        if (remove90)
        {
          if (arrays.All(ang => Math.isAlmostEqualTo(ang, 0.0, 0.0001)))
          {
            designationAngles = null;
            return;
          }
        }

        if(considerBendingArcs)
          designationAngles = coupleAnglesWithCurves(arrays);

      }
    }

    /// <summary>
    /// Draws m_curves with lengths and angles but without bend radii; it needs a 3D shape and
    /// initialized geometry.
    /// </summary>
    private bool createPng3Dgeometry(string fileName, int width, int height, bool rounding)
    {
      if (!m_is3dShape || !m_isInitialized)
        return false;

      var designationLength = m_isValid ? defineOuterLength() : null;
      completeOuterLengthDefinition(ref designationLength, rounding);
      var designationAngles = m_isValid ? defineAngles().ToList() : null;
      completeAnglesDefinition(ref designationAngles);

      PngCreator png = new PngCreator(width, height);
      float factor = 3;
      png.setWidth(factor);
      png.setFontSize(7 * factor);
      //Ground line        
      png.drawGround(null);
      png.setNumberFormat(m_nfi, m_nfiAngle);
      if (!string.IsNullOrWhiteSpace(m_sufixRfc))
        png.setSufix(this.m_sufixRfc);

      if (!string.IsNullOrWhiteSpace(m_sufixAngle))
        png.setAlternativeSufix(m_sufixAngle);

      png.drawCurves(m_curves, true, true, designationLength, designationAngles);
      //export png image

      png.writeAndClose(fileName);
      return true;
    }

    /// <summary>
    /// Adds half the diameter to each non-negative inner entry (first and last excluded), and a
    /// second half to the middle one. With 5 entries, indices 1 to 3 change and index 2 gains a
    /// full diameter.
    /// </summary>
    private void purge3dSpacerLength(ref List<double> designationLength)
    {
      var tolerance = m_diameter * 0.5;
      var middle = (int)System.Math.Truncate(designationLength.Count * 0.5);
      for (var i = 1; i < (designationLength.Count - 1); i++ )
      {
        if (designationLength[i] < 0)
          continue;
        designationLength[i] += tolerance;
        if(i== middle)
        {
          designationLength[i] += tolerance;
        }
      }
    }

    /// <summary>
    /// Gives one entry per XY full curve: -1 for non-arcs and negative lengths, otherwise the inner
    /// bend radius in display units.
    /// </summary>
    private List<double> getComplementaryData(List<double> designationLength)
    {
      if(m_xyCurves.Count!=designationLength.Count)
      {
        Debug.rvt_assert(false, "inconsistency of data-> the number of segments must be equal than the number of lengths");
        return null;
      }
      var lsData = new List<double>(m_xyCurves.Count);

      for (var i = 0; i < m_xyCurves.Count;i++ )
      {
        if (Math.isLess(designationLength[i], 0) || m_xyCurves[i] as Arc == null)
        {
          lsData.Add(-1);
          continue;
        }
        // Centerline radius minus half the diameter, e.g. 0.12 − 0.02 = 0.10 ft before conversion.
        var radius = UnitUtils.Convert((m_xyCurves[i] as Arc).Radius - m_diameter * 0.5, DisplayUnitType.DUT_DECIMAL_FEET, m_displayUnitType);
        lsData.Add(radius);
      }

      return lsData;
    }

    /// <summary>
    /// Used for spirals: draws the simple curves without any labels.
    /// </summary>
    private bool createPngUndefinedgeometry(string fileName, int width, int height)
    {
      if(!m_isValid)
        return false;

      PngCreator png = new PngCreator(width, height);
      float factor = 3;
      png.setWidth(factor);
      png.setFontSize(5 * factor);
    //Ground line        
      png.drawGround(null);

      png.drawCurves(m_simpleCurves, true, true, null,null,null);
    //export png image

      png.writeAndClose(fileName);

      return true;
    }
    /// <summary>
    /// Planar bars take the 2D path, non-spiral 3D shapes the 3D path, and spirals the unlabelled
    /// path.
    /// </summary>
    public bool createPngGeometry(string fileName, int width, int height, bool rounding = false)
    {
      if (!m_is3dShape && !m_isSpiral)
      {
        return createPng2Dgeometry(fileName, width, height, rounding);
      }
      if(m_is3dShape && !m_isSpiral)
      {
        return createPng3Dgeometry(fileName, width, height, rounding);
      }

      return createPngUndefinedgeometry(fileName, width, height);
    }

    private IEnumerable<double> defineAngles()
    {
      // A single vicinity (the straight bar) yields one 0; otherwise each curve's start turn,
      // beginning with 0.
      if (m_vicinityConditions.Count == 1)
        return new List<double>(1) {0};

      return m_vicinityConditions.Select(vc => vc.AngleStart);
      
    }

    private struct MultiplanarDescription
    {
      public bool HasDuplicateShape;
      public bool ConnectorAtStart;
      public bool ConnectorAtEnd;
      /// <summary>
      /// getSegments reads this value to recognise out-of-plane bends.
      /// </summary>
      public double OutOfPlaneBendDiameter;
    }


    /// <summary>
    /// Bar index whose geometry is currently loaded.
    /// </summary>
    private int m_currentIdx;

  }
}// namespace BrareRio.Revit.Reinforcement
