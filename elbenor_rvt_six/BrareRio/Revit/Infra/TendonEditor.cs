/*
 * Turns a Revit tendon (a Rebar) into editable free-form geometry in a separate family document,
 * then writes edited curves back onto the tendon. collectGeometry gathers solids of the valid
 * rebar hosts around the tendon, plus interpolation points along each bar position's centerline,
 * into a TendonMap. createModelInFamilyDocument turns that map into FreeFormElements and
 * CurveByPoints, and stores a tendon-to-curve map as TendonEditorData in the editor's project
 * dictionary. The public update overload later reads that data back and pushes each curve onto its
 * tendon. Editor documents are recognised by the suffix in their path name.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DBUtils;
using FreeFormAccessor = Autodesk.Revit.DB.Structure.RebarFreeFormAccessor;

namespace BrareRio.Revit.Infra
{
  /// <summary>
  /// Specific information part of the GeometryEditor Infra interface for ADDON2. 
  /// Gathers geometry that is needed and construct FreeForm geometry in a new created editor document.
  /// Also the update method is overwritten to update the geometry, used by ADDON2.
  /// </summary>
  internal class TendonEditor : GeometryEditor
  {
    /// <summary>
    /// Tendon this editor is connected to
    /// </summary>
    Rebar m_tendon;

    static readonly string s_editor_sufix = "_TENDON_EDITOR";
    static readonly string s_ediotr_id = "BrareRio_TENDON_EDITOR";
    public TendonEditor(Autodesk.Revit.ApplicationServices.Application app, Autodesk.Revit.DB.Structure.Rebar tdn) :
      base(app, tdn.Document)
    {
      // Each construction adds one registration entry to the shared s_geoEditors list, tying the
      // data key, suffix and data type to this class.
      m_tendon = tdn;
      //Register for super class
      var type = new EditorType()
      {
        DataKey = TendonEditorData.Sof_Key,
        EditorSufix = s_editor_sufix,
        Id = s_ediotr_id,
        DataType = typeof(TendonEditorData),
        EditorClass = typeof(TendonEditor)
      };

      s_geoEditors.Add(type);
    }

    protected override string getEditorSufix()
    {
      return s_editor_sufix;
    }

    protected override bool getVisibilityOptions()
    {
      return true;
    }

    public override void update(Document tendonDoc, Document fDoc, GeometryEditorData data)
    {
      // Data of any other editor type is ignored silently, so only data written by
      // createModelInFamilyDocument reaches the static update.
      if (!(data is TendonEditorData))
        return;
      update(tendonDoc, fDoc, data as TendonEditorData);
    }

    #region Geometry Retrieval
    /// <summary>
    /// Points is keyed by bar position index, and each pair holds a location and the direction
    /// vector used to orient its reference point. Host is keyed by ElementId integer value.
    /// </summary>
    private class TendonMap : IMapGeometry
    {
      public Dictionary<int, IList<Tuple<XYZ, XYZ>>> Points = null;
      public Dictionary<int, List<Solid>> Host = null;
      public Rebar Tendon = null;
    }

    protected override IMapGeometry collectGeometry()
    {
      // Passing false widens the search from the host alone to every element whose geometry meets
      // the tendon's bounding box.
      var solids = getRelatedGeometry(false);
      if (solids == null)
        return null;

      var curves = getTendonGeometry(m_tendon);
      if (!curves.Any())
        return null;

      Dictionary<int, IList<Tuple<XYZ, XYZ>>> points = new Dictionary<int, IList<Tuple<XYZ, XYZ>>>();
      foreach (var it in curves)
      {
        var polyCurve = Geometry.PolyCurve.create(it.Value);
        var pnts = Geometry.CurveFactory.defineInterpolationPoints(polyCurve, 0.1,false,5);
        if (pnts != null)
          points[it.Key] = pnts.Select(pt => Tuple.Create(pt.Item2, pt.Item3)).ToList();
      }

      if (!points.Any())
        return null;

      TendonMap map = new TendonMap()
      {
        Tendon = m_tendon,
        Points = points,
        Host = solids
      };
      return map;

    }

    private Dictionary<int, IList<Curve>> getTendonGeometry(Rebar tend)
    {
      Dictionary<int, IList<Curve>> geo = new Dictionary<int, IList<Curve>>();
      // Positions whose centerline query returns no curves get no entry, so the keys can skip
      // indices.
      for (int iPosition = 0; iPosition < tend.NumberOfBarPositions; iPosition++)
      {
        var curves = tend.GetCenterlineCurves(false, true, true, MultiplanarOption.IncludeAllMultiplanarCurves, iPosition);
        if (curves.Any())
        {
          geo[iPosition] = curves;
        }
      }

      return geo;
    }

    private Dictionary<int, List<Solid>> getRelatedGeometry(bool onlyConsiderHost)
    {
      List<ElementId> selectedIds;
      if (onlyConsiderHost)
        selectedIds = new List<ElementId>(1) { m_tendon.GetHostId() };
      else
      {

        // The bounding box is built only from tessellated points of bar position 0, so other
        // positions are not included in the intersection search.
        var points = m_tendon.GetCenterlineCurves(false, true, true, MultiplanarOption.IncludeAllMultiplanarCurves, 0).SelectMany(td => td.Tessellate()).ToList();
        BoundingBoxXYZ tendonBB = Geometry.GeomFunc.getOrientedBoundingBox(points, Transform.Identity);

        selectedIds = Geometry.GeomFunc.findIntersecElements(m_revitDocument, tendonBB, 1.1, null, null);
        //ensure the host is included
        if (!selectedIds.Contains(m_tendon.GetHostId()))
          selectedIds.Add(m_tendon.GetHostId());
      }

      Dictionary<int, List<Solid>> curves = new Dictionary<int, List<Solid>>();
      foreach (var it in selectedIds)
      {
        List<Solid> crvs = getSolidGeometry(it);
        // Elements with no solids are dropped, so they never become free-form elements.
        if (crvs != null && crvs.Any())
        {
          curves[it.IntegerValue] = crvs;
        }
      }

      return curves;
    }

    protected override List<Solid> getSolidGeometry(ElementId id)
    {
      Element elem = m_revitDocument.getElement(id);
      if (elem == null)
        return null;
      // Only elements accepted as rebar hosts yield solids; null here makes getRelatedGeometry
      // skip the element.
      if (!RebarHostData.IsValidHost(elem))
        return null;

      return getSolidGeometry(elem, null);
    }

    private static HashSet<int> getExistingGeometryIds(Document fDoc)
    {
      HashSet<int> existingIds = new HashSet<int>();
      var freeForms = Common.collectElements<FreeFormElement>(fDoc);
      foreach (FreeFormElement freeFormElem in freeForms)
      {
        var dici = new InfraElementDictionaryAccess(freeFormElem);
        // Free-form elements without a GeometryIdentifier are ignored. The resulting set lists
        // source element ids that were already imported, whatever their geometry index.
        dici.deserializeFromDictionary(GeometryIdentifier.Sof_Key, out GeometryIdentifier geoId);
        if (geoId != null)
        {
          existingIds.Add(geoId.SourceId);
        }
      }

      return existingIds;
    }

    #endregion


    #region Editor Doc creation

    protected override GeometryEditorData createModelInFamilyDocument(Document fDoc, IMapGeometry map)
    {

      if (!(map is TendonMap))
        return null;
      TendonMap tendonMap = map as TendonMap;

      //auxiliary editor data as project info in our editor
      var aux_dici = new DBUtils.ProjectDictionaryAccess(fDoc);
      // Existing data is reused so that several tendons can share one editor. A new record is made
      // only the first time.
      aux_dici.deserializeFromDictionary(TendonEditorData.Sof_Key, out TendonEditorData data);
      if (data == null)
      {
        data = new TendonEditorData()
        {
          TendonCurveMap = new Dictionary<string, Dictionary<int, string>>(),
          ModelDocumentHash = tendonMap.Tendon.Document.GetHashCode(),
          EditorDocumentHash = fDoc.GetHashCode()
        };
      }

      // A tendon that is already mapped returns null without opening a transaction, which keeps a
      // second import of the same tendon from creating duplicate curves.
      if (data.TendonCurveMap.ContainsKey(tendonMap.Tendon.UniqueId))
      {
        return null;
      }


      HashSet<int> existingIds = getExistingGeometryIds(fDoc);


      using (var t = new InfraImportTransaction(fDoc, "CreateFreeFormAsFamily"))
      {
        t.Start();

        //create host geometry as freeform elements
        foreach (var iter in tendonMap.Host)
        {
          // Host solids already imported by an earlier tendon are skipped, so each source element
          // is created only once in the editor.
          if (existingIds.Contains(iter.Key))
            continue;
          for (int iGeoItem = 0; iGeoItem < iter.Value.Count; iGeoItem++)
          {
            var geoItem = iter.Value[iGeoItem];
            FreeFormElement ff = FreeFormElement.Create(fDoc, geoItem);
            if (ff != null)
            {
              GeometryIdentifier geoId = new GeometryIdentifier()
              {
                SourceId = iter.Key,
                Id = iGeoItem
              };
              var dici = new InfraElementDictionaryAccess(ff);
              dici.serializeToDictionary(GeometryIdentifier.Sof_Key, geoId);
            }
          }
        }

        //create a representation of the tendon geometry as curves
        foreach (var it in tendonMap.Points)
        {
          ReferencePointArray refPts = new ReferencePointArray();
          foreach (var point in it.Value)
          {
            var rp = fDoc.FamilyCreate.NewReferencePoint(point.Item1);
            if (rp != null)
            {
              // The stored direction defines the reference point's coordinate system. Moving the
              // origin onto the point makes the frame sit on the curve.
              Transform trf = Geometry.GeomFunc.createOrthoNormalSystem(point.Item2);

              trf.Origin = point.Item1;
              rp.ShowNormalReferencePlaneOnly = false;
              rp.CoordinatePlaneVisibility = CoordinatePlaneVisibility.WhenSelected;
              rp.SetCoordinateSystem(trf);

              refPts.Append(rp);
            }
          }
          var cbp = fDoc.FamilyCreate.NewCurveByPoints(refPts);

          if (cbp != null)
          {
            //save tendon - curve correspondence
            if (!data.TendonCurveMap.ContainsKey(tendonMap.Tendon.UniqueId))
              data.TendonCurveMap[tendonMap.Tendon.UniqueId] = new Dictionary<int, string>();
            // Storing the curve's UniqueId under the tendon UniqueId and bar position is what lets
            // update find the edited curve again.
            data.TendonCurveMap[tendonMap.Tendon.UniqueId][it.Key] = cbp.UniqueId;
          }
        }

        //save tendon editor data
        aux_dici.serializeToDictionary(TendonEditorData.Sof_Key, data);
        t.Commit();
      }

      return data;
    }

    #endregion

    #region Update model

    private static void update(Document tendonDoc, Document fDoc, TendonEditorData data)
    {
      using (var t = new InfraImportTransaction(tendonDoc, "EditTendon"))
      {
        t.Start();

        foreach (var it in data.TendonCurveMap)
        {
          //get tendon that has been changed
          Rebar tend = tendonDoc.getElement<Rebar>(it.Key);

          // Tendons that were deleted or are not free-form are skipped, because only a free-form
          // accessor can take new curves.
          if (tend == null || !tend.IsRebarFreeForm())
            continue;

          List<IList<Curve>> curves = new List<IList<Curve>>();
          foreach (var it2 in it.Value)
          {
            var crv = fDoc.getElement<CurveByPoints>(it2.Value);
            if (crv != null)
            {
              // Each bar position gets a set with exactly one curve, cloned from the CurveByPoints
              // geometry in the editor document.
              IList<Curve> tendCurves = new List<Curve>(1) { crv.GeometryCurve.Clone() };
              curves.Add(tendCurves);
            }
          }

          FreeFormAccessor acc = tend.GetFreeFormAccessor();

          if (acc.HasValidServer())
            acc.DisconnectFromServer(); // New curve => disconnect from server

          RebarFreeFormValidationResult result = tend.GetFreeFormAccessor().SetCurves(curves);
          if (result != RebarFreeFormValidationResult.Success)
          {
            //fix tendon curve
            var curveCurveSet = new List<IList<Curve>>();
            foreach (var item in curves)
            {
              // On a failed validation, each position's single curve is tessellated and rebuilt as
              // a curve set from those points, then applied in a second SetCurves call.
              curveCurveSet.Add(Geometry.GeomFunc.xyzSet2curveSet(item.First().Tessellate(), false));
            }
            //reset tendon to valid curve
            tend.GetFreeFormAccessor().SetCurves(curveCurveSet);
          }
        }
        t.Commit();
      }
    }

    #endregion


    #region Validity methods

    public static bool isTendonEditor(Document editor)
    {
      bool isTE = false;
      // All four conditions must hold: a valid family document whose path name contains the editor
      // suffix.
      if (editor != null
          && editor.IsValidObject
          && editor.IsFamilyDocument
          && isTendonEditor(editor.PathName))
        isTE = true;
      return isTE;
    }

    /// <summary>
    /// Check if the given path is a ADDON2 editor
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static bool isTendonEditor(string path)
    {
      if (String.IsNullOrEmpty(path))
        return false;

      // This is a plain substring test, so the suffix can appear anywhere in the path, not only at
      // its end.
      return path.Contains(s_editor_sufix);
    }
    #endregion
  }
}
