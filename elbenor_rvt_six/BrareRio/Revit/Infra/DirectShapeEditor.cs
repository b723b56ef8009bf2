/*
 * Edits a DirectShape by rebuilding it as editable geometry in a family document and writing the
 * result back. collectGeometry reads profile sets stored on the shape, or falls back to its
 * solids. createModelInFamilyDocument turns each profile set into a loft form and each solid into
 * a free-form element, tags them with the shape's id and records a DirectShapeEditorData link in
 * the family. update later resolves the shape from that data, gathers solids and form profiles
 * from the family, and replaces the shape's geometry and stored profiles in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Analysis;
using BrareRio.DBUtils;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Geometry;

namespace BrareRio.Revit.Infra
{
  internal class DirectShapeEditor : GeometryEditor
  {
    /// <summary>
    /// isDirectShapeEditor recognises editor family documents by this suffix in their path.
    /// </summary>
    private static readonly string s_editor_sufix = "_DIRECT_SHAPE_EDITOR";
    private static readonly string s_ediotr_id =    "BrareRio_DIRECT_SHAPE_EDITOR";

    private DirectShape m_ds;

    public DirectShapeEditor(Autodesk.Revit.ApplicationServices.Application app, DirectShape ds)
      : base(app, ds.Document)
    {
      m_ds = ds;

      string sufix = s_editor_sufix;
      string id = s_ediotr_id;

      // Each construction adds this descriptor to the shared s_geoEditors list, keyed by
      // DirectShapeEditorData.Sof_Key.
      var et = new EditorType() { DataKey = DirectShapeEditorData.Sof_Key, EditorSufix = sufix, Id = id, DataType  = typeof(DirectShapeEditorData), EditorClass = typeof(DirectShapeEditor)};
      s_geoEditors.Add(et);
    }

    protected override string getEditorSufix()
    {
      return s_editor_sufix;
    }

    protected override bool getVisibilityOptions()
    {
      return false;
    }

    /// <summary>
    /// Stored profiles take priority: each stored set becomes one list of (curves, solid flag,
    /// circle flag) tuples and Solids stays empty. Otherwise the shape's solids are used, and a
    /// shape with neither yields null.
    /// </summary>
    protected override IMapGeometry collectGeometry()
    {
      var map = new DirectShapeObjects(){DS = m_ds, Profiles = new List<List<Tuple<List<Curve>, bool, bool>>>(), Solids = new List<Solid>()};

      InfraElementDictionaryAccess da = new InfraElementDictionaryAccess(m_ds);
      da.deserializeFromDictionary<SerializableProfileSet>(SerializableProfileSet.Key, out SerializableProfileSet dynGeo);
      if (dynGeo != null && dynGeo.Set != null && dynGeo.Set.Any())
      {
        foreach (var pset in dynGeo.Set)
        {
          map.Profiles.Add(pset.Select(cs => Tuple.Create(cs.asRevitCurves(), cs.IsSolid, cs.IsCircle)).ToList());
        }
        map.Solids = new List<Solid>();
      }
      else
      {
        List<Solid> sols = getSolidGeometry(m_ds);
        if (!sols.Any())
          return null;
        map.Solids = sols;
      }

      return map;
    }

    /// <summary>
    /// Returns null for any map not built by collectGeometry. Existing link data in the family is
    /// reused; otherwise a new record ties the model document, this family document and the shape's
    /// UniqueId, and it is saved before the outer transaction commits.
    /// </summary>
    protected override GeometryEditorData createModelInFamilyDocument(Document fDoc, IMapGeometry map)
    {
      if (!(map is DirectShapeObjects))
        return null;

      var geo = map as DirectShapeObjects;

      ProjectDictionaryAccess pda = new ProjectDictionaryAccess(fDoc);
      pda.deserializeFromDictionary(DirectShapeEditorData.Sof_Key, out DirectShapeEditorData data);
      if (data == null)
      {
        data = new DirectShapeEditorData()
        {
          ModelDocumentHash = geo.DS.Document.GetHashCode(), EditorDocumentHash = fDoc.GetHashCode(), DirectShapeId = geo.DS.UniqueId
        };
      }

      using (InfraImportTransaction it = new InfraImportTransaction(fDoc, "CreateFreeFormAsFamily"))
      {
        it.Start();
        Action<Element> setGeometryId = (e) =>
        {
          // Every created element is tagged with the DirectShape's integer id and Id 0, tying
          // family geometry back to its source.
          GeometryIdentifier id = new GeometryIdentifier() { SourceId = geo.DS.Id.IntegerValue, Id = 0 };
          new InfraElementDictionaryAccess(e).serializeToDictionary(GeometryIdentifier.Sof_Key, id);
        };
        // Copies a model material into the family and sets it on the element, skipping null or
        // invalid ids and read-only material parameters.
        Action<Element, ElementId> setMaterialId = (tElem, matId) =>
        {
          if (matId == null ||
              matId.IntegerValue == ElementId.InvalidElementId.IntegerValue)
            return;

          //Create material in family
          ElementId newMatId = StructuralHelper.getOrCreateMaterialInFamilyDocument(
            m_revitDocument, fDoc, matId, false);
          //Assign new material to family solid
          var pm = tElem.get_Parameter(BuiltInParameter.MATERIAL_ID_PARAM);
          if (pm != null && !pm.IsReadOnly)
            pm.Set(newMatId);
        };

        // Forms are built in a sub-transaction so a failure rolls back only them. On failure the
        // shape's solids are used instead, and the first profile set's curves are drawn as Generic
        // Model direct shapes.
        using (var st = new SubTransaction(fDoc))
        {
          st.Start();
          try
          {
            foreach (var profileLoop in geo.Profiles)
            {
              Form form = createForm(fDoc, profileLoop);
              if (form != null)
                setGeometryId(form);
            }
            st.Commit();
          }
          catch (Exception e)
          {
            Application.Instance.logError($"DirectShapeEditor: Cannot create Form from given profiles. {e.Message}");
            st.RollBack();
            geo.Solids = getSolidGeometry(m_ds);
            geo.Profiles.First().ForEach(loop => GeomFunc.createModelCurvesAsDirectShape(loop.Item1, fDoc, BuiltInCategory.OST_GenericModel, "ApplicationId", "Id_", ""));
          }
        }

        // Solids is empty when forms were built, and holds the shape's solids on the solid path or
        // after a failed form build.
        foreach (var solid in geo.Solids)
        {
          var freeForm = FreeFormElement.Create(fDoc, solid);
          if (freeForm != null)
            setGeometryId(freeForm);
        }

        pda.serializeToDictionary(DirectShapeEditorData.Sof_Key, data);
        it.Commit();
      }

      return data;
    }

    /// <summary>
    /// Builds one loft form, one reference array per loop in order. Circle loops become model
    /// curves on one sketch plane. Other loops get a reference point at each curve's start, joined
    /// by curves-by-points with the last closing to the first; four curves give points p0..p3 and
    /// segments p0-p1, p1-p2, p2-p3, p3-p0.
    /// </summary>
    private Form createForm(Document fDoc, List<Tuple<List<Curve>, bool, bool>> loops)
    {
      var cas = new ReferenceArrayArray();
      foreach (var loop in loops)
      {
        ReferenceArray ras = new ReferenceArray();
        if (loop.Item3)
        {
          // circles or ellipses must be a model curve and then be converted to a reference
          SketchPlane sk = SketchPlane.Create(fDoc, Plane.CreateByNormalAndOrigin((loop.Item1.First() as Arc).Normal, (loop.Item1.First() as Arc).Center));
          foreach (var c in loop.Item1)
          {
            var mc = fDoc.FamilyCreate.NewModelCurve(c, sk);
            if (mc != null)
            {
              ras.Append(new Reference(mc));
            }
          }
        }
        else
        {
          // set up reference points for the curves
          List<ReferencePoint> rps = new List<ReferencePoint>();
          foreach (var c in loop.Item1)
          {
            var rp = fDoc.FamilyCreate.NewReferencePoint(c.GetEndPoint(0));
            if (rp != null)
            {
              rps.Add(rp);
            }
          }

          // connect the reference points with curves
          for (int i = 0; i < rps.Count; i++)
          {
            ReferencePointArray line = new ReferencePointArray();
            line.Append(rps[i]);
            line.Append(rps[i < rps.Count - 1 ? i + 1 : 0]);
            var cbp = fDoc.FamilyCreate.NewCurveByPoints(line);
            if (cbp != null)
            {
              ras.Append(new Reference(cbp));
            }
          }
        }
        cas.Append(ras);
      }

      // Null when there are no loops, so no form is made.
      if (cas.Size <= 0) return null;

      // The first loop's second flag is passed as the solid argument.
      return fDoc.FamilyCreate.NewLoftForm(loops.First().Item2, cas);
    }

    /// <summary>
    /// Data of any other editor type is ignored.
    /// </summary>
    public override void update(Document tendonDoc, Document fDoc, GeometryEditorData data)
    {
      if (!(data is DirectShapeEditorData )) 
        return;
      update(tendonDoc, fDoc, data as DirectShapeEditorData);
    }

    /// <summary>
    /// Nothing happens if the shape in data.DirectShapeId no longer exists or the family holds no
    /// generic forms.
    /// </summary>
    private static void update(Document modelDoc, Document fDoc, DirectShapeEditorData data)
    {
      DirectShape ds = modelDoc.getElement<DirectShape>(data.DirectShapeId);
      if (ds == null)
        return;

      var items = fDoc.collectElements<GenericForm>().Select(it => it as CombinableElement);
      if (!items.Any())
        return;

      // When combinations exist, the list becomes every combination plus each form outside all
      // combinations, so a combined form's solid is not collected twice.
      var combs = fDoc.collectElements<GeomCombination>();
      Func<ElementId, bool> onlyContainedPredicate = (id) =>
      {
        bool cont = combs.Any(c => c.AllMembers.Cast<CombinableElement>().Any(m => m.Id.IntegerValue == id.IntegerValue));
        return cont;
      };
      if (combs.Any())
      {
        List<CombinableElement> upd = new List<CombinableElement>(combs);
        foreach (var comb in items)
        {
          if (!onlyContainedPredicate(comb.Id))
            upd.Add(comb);
        }

        items = upd;
      }

      using (InfraImportTransaction it = new InfraImportTransaction(modelDoc, "EditDirectShape"))
      {
        it.Start();
        // Solids from every item form one shape; each Form also adds its tessellated profiles as
        // one set, so a later collectGeometry can rebuild the loft.
        List<GeometryObject> solids = new List<GeometryObject>();
        SerializableProfileSet sol = new SerializableProfileSet();
        foreach (var item in items)
        {
          List<Solid> sol1 = getSolidGeometry(item);
          if (sol1.Any())
            solids.AddRange(sol1);

          if (item is Form)
          {
            Form form = item as Form;
            var profs = form.GetProfiles();
            if (profs.Any())
            {
              var profSet = new List<SerializableProfile>();
              profs.ForEach(pf =>
              {
                var tess = pf.tessellate().ToList();
                var prof = SerializableProfile.create(tess, !form.IsSolid, isCircularSection(tess));
                profSet.Add(prof);
              });
              sol.Set.Add(profSet);
            }
          }
        }

        // With no solids the shape and its stored profiles stay unchanged, though the transaction
        // still commits.
        if (solids.Any())
        {
          ds.SetShape(solids);
          InfraElementDictionaryAccess ida = new InfraElementDictionaryAccess(ds);
          ida.serializeToDictionary(SerializableProfileSet.Key, sol);
        }
        it.Commit();
      }
    }

    /// <summary>
    /// A profile counts as circular only with more than four nodes that are evenly spaced and
    /// almost on an arc, both within 0.0001; a square's four corners never qualify.
    /// </summary>
    private static bool isCircularSection(List<XYZ> nodes)
    {
      const double tang_tol = 0.0001;

      return nodes.Count > 4 && nodes.areEquidistant(tang_tol) && nodes.isAlmostArc(tang_tol);
    }

    /// <summary>
    /// Needs a valid family document whose path contains the editor suffix.
    /// </summary>
    public static bool isDirectShapeEditor(Document editor)
    {
      return editor != null && editor.IsValidObject
        && editor.IsFamilyDocument && isDirectShapeEditor(editor.PathName);
    }

    public static bool isDirectShapeEditor(string path)
    {
      return !string.IsNullOrEmpty(path) && path.Contains(s_editor_sufix);
    }

    private class DirectShapeObjects : IMapGeometry
    {
      public List<Solid> Solids;
      public List<List<Tuple<List<Curve>, bool, bool>>> Profiles;
      public DirectShape DS;
    }
  }
}
