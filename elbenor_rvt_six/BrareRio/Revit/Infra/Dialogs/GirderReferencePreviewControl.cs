/*
 * Builds a preview in a Revit view that marks where a chain of girder reference curves starts and
 * ends. setupPreview deletes the elements it made on the previous run and collects the associated
 * curves drawn in the girder reference line style. It orders them through
 * GirderSystem.ProcessGirderReferenceCurves, then lofts a small green cylinder at the chain start
 * and a red one at its end. The two matched end curves are kept with a new DirectShape.
 * updateVisualization redraws two hidden-line offset marks into that shape whenever either offset
 * raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Analysis;
using BrareRio.DBUtils;
using BrareRio.Revit;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Geometry;

namespace BrareRio.Revit.Infra.Dialogs
{
  public class GirderReferencePreviewControl : CrossSectionControl
  {
    /// <summary>
    /// Materials are found or created by these exact names, so a material of the same name already
    /// in the document is reused.
    /// </summary>
    private const string c_materialStartName = "BrareRio_Start_of_Element_0";
    private const string c_materialEndName = "BrareRio_End_of_Element_1";
    private static readonly Color s_startColor = new Color(0, 255, 0);
    private static readonly Color s_endColor = new Color(255, 0, 0);

    /// <summary>
    /// Every element setupPreview creates is listed here: reference points, sketch planes, lofts
    /// and the DirectShape. The next setupPreview deletes each one still present.
    /// </summary>
    private List<ElementId> m_viasualizationItems; // to delete on update
    /// <summary>
    /// Item1 and Item2 are the associated curves matched at the chain start and end; either is null
    /// when matching or loft creation failed for that end.
    /// </summary>
    private Tuple<AssociatedCurve, AssociatedCurve> m_currentCurves;

    private const double c_markDiameter = 0.2;
    /// <summary>
    /// Each mark reaches this far to both sides of its offset point, so it is 6 units long in
    /// total.
    /// </summary>
    private const double c_markLength = 3.0;

    public GirderReferencePreviewControl()
      : base()
    {
      m_viasualizationItems = new List<ElementId>();
      m_matStart = null;
      m_matEnd = null;
      m_materials = null;
    }

    private GirderSystemCreatorData GirderData
    {
      get
      {
        // Offsets and the parameterization mode are read from this; a Data object of another type
        // gives null.
        return Data as GirderSystemCreatorData;
      }
    }

    #region CoverMarks
    ElementId m_matStart;
    ElementId m_matEnd;
    List<Material> m_materials;
    DirectShape m_visualShape = null;
    private ElementId m_graphicsStyleInvisible;
    private List<GraphicsStyle> m_allGraphicsStyles;

    /// <summary>
    /// Compares the first cached material's document with rvtDoc by hash code. On a mismatch or an
    /// invalid element it clears all material caches and returns false; with nothing cached it
    /// returns true.
    /// </summary>
    private bool checkCurrentMaterials(Document rvtDoc)
    {
      if (m_materials == null || !m_materials.Any())
        return true;

      var mtrl = m_materials.First();
      if (!mtrl.IsValidObject || !mtrl.Document.IsValidObject || mtrl.Document.GetHashCode() != rvtDoc.GetHashCode())
      {
        m_matStart = null;
        m_matEnd = null;
        m_materials = null;
        return false;
      }
      return true;
    }

    /// <summary>
    /// Returns the cached start material id, or finds the material named c_materialStartName, or
    /// creates it with green colors and a solid fill. Returns null only if the new material cannot
    /// be read back.
    /// </summary>
    private ElementId getStartMaterial(Document rvtDoc)
    {
      checkCurrentMaterials(rvtDoc);

      if (m_matStart != null)
        return m_matStart;

      // try to find materials
      if (m_materials == null)
        m_materials = rvtDoc.collectElements<Material>();

      var mat = m_materials.FirstOrDefault(mt => mt.Name == c_materialStartName);
      if (mat == null)
      {
        // need to create one
        var matId = Material.Create(rvtDoc, c_materialStartName);
        rvtDoc.Regenerate();
        // store in memory and add to list?
        mat = DocumentHelper.getElement<Material>(rvtDoc, matId);
        if (mat == null)
          return null;
        // Adding it to the shared list lets getEndMaterial search it without collecting materials
        // again.
        m_materials.Add(mat);

        mat.Color = s_startColor;

        mat.SurfaceForegroundPatternColor = s_startColor;
        mat.SurfaceBackgroundPatternColor = s_startColor;

        // setup pattern and color
        var patterns = rvtDoc.collectElements<FillPatternElement>();
        // The first solid fill pattern is used; with none, both surface patterns get
        // InvalidElementId.
        var solidFill = patterns.FirstOrDefault(it => it.GetFillPattern().IsSolidFill)?.Id ?? ElementId.InvalidElementId;
        mat.SurfaceForegroundPatternId = solidFill;
        mat.SurfaceBackgroundPatternId = solidFill;
      }

      m_matStart = mat.Id;
      return m_matStart;
    }

    /// <summary>
    /// Same steps as getStartMaterial, but for the red end material; both share m_materials, so
    /// whichever runs first collects it.
    /// </summary>
    private ElementId getEndMaterial(Document rvtDoc)
    {
      checkCurrentMaterials(rvtDoc);

      if (m_matEnd != null)
        return m_matEnd;
      // try to find materials
      if (m_materials == null)
        m_materials = rvtDoc.collectElements<Material>();

      var mat = m_materials.FirstOrDefault(mt => mt.Name == c_materialEndName);
      if (mat == null)
      {
        // need to create one
        var matId = Material.Create(rvtDoc, c_materialEndName);
        rvtDoc.Regenerate();
        // store in memory and add to list?
        mat = DocumentHelper.getElement<Material>(rvtDoc, matId);
        if (mat == null)
          return null;
        m_materials.Add(mat);

        mat.Color = s_endColor;

        mat.SurfaceForegroundPatternColor = s_endColor;
        mat.SurfaceBackgroundPatternColor = s_endColor;

        // setup pattern and color
        var patterns = rvtDoc.collectElements<FillPatternElement>();
        var solidFill = patterns.FirstOrDefault(it => it.GetFillPattern().IsSolidFill)?.Id ?? ElementId.InvalidElementId;
        mat.SurfaceForegroundPatternId = solidFill;
        mat.SurfaceBackgroundPatternId = solidFill;
      }

      m_matEnd = mat.Id;
      return m_matEnd;
    }

    /// <summary>
    /// Finds and caches the graphics style of the hidden lines category, dropping the cache when it
    /// comes from another or invalid document. Returns null when no such style exists, and then
    /// searches again on the next call.
    /// </summary>
    private ElementId getGraphicsStyleHidden(Autodesk.Revit.DB.Document rvtDoc)
    {
      if (m_allGraphicsStyles != null && m_allGraphicsStyles.Any())
      {
        var gs = m_allGraphicsStyles.First();
        if (!gs.IsValidObject || !gs.Document.IsValidObject || gs.Document.GetHashCode() != rvtDoc.GetHashCode())
        {
          m_allGraphicsStyles = null;
          m_graphicsStyleInvisible = null;
        }
      }

      if (m_graphicsStyleInvisible == null)
      {
        if (m_allGraphicsStyles == null)
          m_allGraphicsStyles = rvtDoc.collectElements<GraphicsStyle>();

        var gs = m_allGraphicsStyles
          .FirstOrDefault(g => g.GraphicsStyleCategory != null
                               && g.GraphicsStyleCategory.Id.IntegerValue == (int)BuiltInCategory.OST_LinesHiddenLines);
        if (gs != null)
          m_graphicsStyleInvisible = gs.Id;
      }

      return m_graphicsStyleInvisible;
    }
    #endregion CoverMarks

    protected override void setupPreview(View view)
    {
      base.setupPreview(view);

      // Wireframe and hidden-line styles are switched to flat colors so the colored marker
      // materials show; the three shaded styles are kept.
      if (view.DisplayStyle != DisplayStyle.FlatColors && view.DisplayStyle != DisplayStyle.Shading
           && view.DisplayStyle != DisplayStyle.ShadingWithEdges)
        view.DisplayStyle = DisplayStyle.FlatColors;

      var rvtDoc = view.Document;

      foreach (var id in m_viasualizationItems)
      {
        // Ids whose elements are already gone are skipped.
        if (DocumentHelper.getElement(rvtDoc, id) != null)
          rvtDoc.Delete(id);
      }
      m_viasualizationItems.Clear();

      // approach: get associated curves from curve refs.. any curves with for which the element is a known element of the category support is great
      var acvs = InfraExtension.collectAssociateCurves(rvtDoc)
        .OrderBy(cv => cv.Id)
        .Where(cv => cv.Element != null && cv.Element.LineStyle.Name == "BrareRio_Girder_Reference")
        .ToList();
      var curves = GirderSystem.ProcessGirderReferenceCurves(acvs.Select(cv => cv.GeometryCurve).ToList());

      // On null the method returns before creating markers or subscribing handlers. The old
      // DirectShape was deleted above, so updateVisualization then does nothing.
      if (curves == null)
        // resulting curves or exception !
        return;

      // These are read before makeEndMarkForm runs because the local function uses them; a null id
      // leaves a form's material unset.
      var matStartId = getStartMaterial(rvtDoc);
      var matEndId = getEndMaterial(rvtDoc);
      // Index 0 marks the start of the first processed curve, index 1 the end of the last.
      var (startForm, startCurve) = makeEndMarkForm(0);
      var (endForm, endCurve) = makeEndMarkForm(1);
      // also store the curves in the shape thing
      m_currentCurves = Tuple.Create(startCurve, endCurve);
      m_visualShape = createVisualizationObject(rvtDoc);
      m_viasualizationItems.Add(m_visualShape.Id);

      (Form form, AssociatedCurve curve) makeEndMarkForm(int i)
      {
        var curve = i == 0 ? curves.First() : curves.Last();
        var pt = curve.GetEndPoint(i);
        // find the corresponding curve
        var cv = acvs.FirstOrDefault(c => c.GeometryCurve.GetEndPoint(i).IsEqual(pt, 0.0001));
        if (cv == null)
        {
          cv = acvs.FirstOrDefault(c => c.GeometryCurve.GetEndPoint(i == 0 ? 1 : 0).IsEqual(pt, 0.0001));
          if (cv != null)
            cv.IsReversed = true;
        }

        // Any (null, null) return leaves that entry of m_currentCurves null, so
        // updateVisualization draws nothing; elements already made stay listed for deletion.
        if (cv == null)
          return (null, null);

        // create loft form topology
        var arrays = new ReferenceArrayArray();

        // Parameters on the associated curve's own range: 0 and 0.1 when i is 0, 1 and 0.9 when i
        // is 1, so each cylinder spans a tenth of that curve.
        var params_ = new double[]{i == 0 ? 0.0 : 1.0, i == 0 ? 0.1 : 0.9}; // small cylinders

        foreach (double parameter in params_)
        {
          var pol = new PointLocationOnCurve(PointOnCurveMeasurementType.NormalizedCurveParameter, parameter, PointOnCurveMeasureFrom.Beginning);

          // for some strange reason .. the point on edge is only needed during the loft form creation process
          var ptOnEdge = rvtDoc.Application.Create.NewPointOnEdge(cv.Reference, pol);
          if (ptOnEdge == null)
            return (null, null);

          var refPoint = rvtDoc.FamilyCreate.NewReferencePoint(ptOnEdge);
          if (refPoint == null)
            return (null, null);

          rvtDoc.Regenerate();

          var sk = SketchPlane.Create(rvtDoc, refPoint.GetCoordinatePlaneReferenceYZ());

          var plane = sk.GetPlane();
          var references = new ReferenceArray();

          // Listed at once so they are deleted next run even if a later step returns early.
          m_viasualizationItems.Add(refPoint.Id);
          m_viasualizationItems.Add(sk.Id);

          // A full circle from 0 to 2π, with c_markDiameter passed as the radius argument.
          var markC = Arc.Create(plane, c_markDiameter, 0.0, 2 * Math.PI);
          var mCurve = rvtDoc.FamilyCreate.NewModelCurve(markC, sk);
          if (mCurve == null)
            return (null, null);

          references.Append(new Reference(mCurve));

          // One circle profile per parameter; NewLoftForm(true, …) joins the two into a solid
          // cylinder.
          arrays.Append(references);
        }

        var form = rvtDoc.FamilyCreate.NewLoftForm(true, arrays);
        var matId = i == 0 ? matStartId : matEndId;
        // try to set material of form
        var matP = form.get_Parameter(BuiltInParameter.MATERIAL_ID_PARAM);
        if (matP != null && !matP.IsReadOnly && matId != null)
          matP.Set(matId);

        m_viasualizationItems.Add(form.Id);

        return (form, cv);
      }

      var categoryManager = new CategoryManager(rvtDoc);
      var hiddenLinesCategory = categoryManager.GetOrCreateCategory(FamilyComponentPart.HiddenLines);
      // Only a gradient background with a valid neutral gray ground, with red, green and blue
      // equal, changes the hidden lines color.
      if (hiddenLinesCategory != null && view.GetBackground().Type == BackgroundStyle.Gradient)
      {
        var groundColor = view.GetBackground().GroundColor;
        if (groundColor.IsValid && groundColor.Red == groundColor.Green && groundColor.Green == groundColor.Blue)
          hiddenLinesCategory.LineColor = new Color(175, 175, 175);
      }

      #region update property changed event handler
      var del = new PropertyChangedEventHandler(OnOffsetChanged);
      // This check stops each setupPreview call from adding the handler again, which would redraw
      // once per extra subscription.
      if (!GirderData.Offsets.End.IsDelegateSet(del))
      {
        GirderData.Offsets.End.PropertyChanged += del;
      }

      if (!GirderData.Offsets.Start.IsDelegateSet(del))
      {
        GirderData.Offsets.Start.PropertyChanged += del;
      }
      #endregion
    }

    private void OnOffsetChanged(object s, PropertyChangedEventArgs e)
    {
      updateVisualization();
    }

    /// <summary>
    /// Returns without change until setupPreview has left a valid shape and matched curves;
    /// otherwise it replaces the shape's geometry in its own transaction.
    /// </summary>
    public override void updateVisualization()
    {
      // get the current curves to draw a hidden line mark at each point ...
      if (m_visualShape == null || !m_visualShape.IsValidObject || m_currentCurves == null)
        return;

      Line defineMarkAt(Curve curve, int end, double offset, bool isReversed)
      {
        // For a reversed curve the requested end is swapped, so chain end 0 is read at the curve's
        // parameter 1.
        end = isReversed ? (end == 0 ? 1 : 0) : end;
        // With normalized true, 0 and 1 are the curve's ends; Origin is the point, BasisX the
        // first derivative and BasisY the second.
        var transform = curve.ComputeDerivatives(end == 0 ? 0.0 : 1.0, true);
        var toTheSide = transform.BasisX.Normalize();
        // In horizontal projection the side becomes +Y or −Y by GeomFunc.hasSameSense against +Y,
        // and the mark is drawn along Z.
        if (GirderData.ParameterizationMode == ParametrizationMode.HorizontalProjection)
        {
          toTheSide = GeomFunc.hasSameSense(toTheSide, XYZ.BasisY, 1e-11)
            ? XYZ.BasisY
            : -XYZ.BasisY;
        }
        if (isReversed)
          toTheSide *= -1;

        // Example: origin (10,0,0), offset 2 and side +Y give (10,2,0); in horizontal projection
        // the mark runs from (10,2,3) to (10,2,−3).
        var offsetPoint = transform.Origin + offset * toTheSide;
        var tangent = GirderData.ParameterizationMode == ParametrizationMode.HorizontalProjection
          ? XYZ.BasisZ
          : transform.BasisY.Normalize();

        // A straight curve has a zero second derivative, so the cross direction comes from an
        // orthonormal system built on the first derivative.
        if (tangent.IsZeroLength())
        {
          transform = GeomFunc.createOrthoNormalSystem(transform.BasisX);
          tangent = transform.BasisZ.Normalize();
        }

        var p1 = offsetPoint + c_markLength * tangent;
        var p2 = offsetPoint - c_markLength * tangent;

        var line = Line.CreateBound(p1, p2);

        // set graphics style if applicable (so there are no weird lines)
        var gStyle = getGraphicsStyleHidden(m_visualShape.Document);
        if (gStyle != null)
          line.SetGraphicsStyleId(gStyle);

        return line;
      }

      var startCurve = m_currentCurves.Item1;
      var endCurve = m_currentCurves.Item2;
      if (startCurve == null || endCurve == null)
        return;

      var st = defineMarkAt(startCurve.GeometryCurve, 0, GirderData.Offsets.Start.OffsetXValue,
        startCurve.IsReversed);
      var et = defineMarkAt(endCurve.GeometryCurve, 1, GirderData.Offsets.End.OffsetXValue,
        endCurve.IsReversed);

      if (st == null || et == null)
        return;

      using (var fct = new InfraFamilyCreationTransaction(m_visualShape.Document, "createVisualObjects"))
      {
        fct.Start();
        // SetShape replaces all geometry of the shape, so only the two current marks remain.
        m_visualShape.SetShape(new List<GeometryObject> { st, et });
        fct.Commit();
      }
    }

    /// <summary>
    /// Creates an empty Generic Model DirectShape tagged with the application id and a fixed data
    /// id, named by the name argument.
    /// </summary>
    private static DirectShape createVisualizationObject(Autodesk.Revit.DB.Document rvtDoc, string name = "SiX_Girder_Reference_visual_object")
    {
      // SiX application id
      var appId = StructuralHelper.s_AppID;
      var appDataGuid = "GirderSystem_SiX";

      var _categoryId = BuiltInCategory.OST_GenericModel;
      var shape = DirectShape.CreateElement(rvtDoc, new ElementId(_categoryId));

      // set app id and so on.
      shape.ApplicationId = appId;
      shape.ApplicationDataId = appDataGuid;
      shape.SetName(name);
      return shape;
    }

  }
}
