/*
 * Creates Revit DirectShape curve elements from bridge axis models, stores each axis as JSON in
 * the element's dictionary storage, and reads that data back. The protected fields that run reads
 * (m_axisData, m_supData, m_dependentAxes, m_AssociatedAxisDefinition) are never assigned in this
 * class, so a subclass must fill them before run. run then names the element, converts
 * AxisGeometry into a Revit curve, creates or updates the DirectShape, and stores the axis data;
 * it can also add placement geometry and dependent offset axes. getAxisCreatrorData supplies input
 * from a modal dialog, or from journal replay data when AQS.IsAQS is set. The static helpers find
 * axis elements by uid and deserialize their data. They also realign the stored geometry with the
 * element's real position in the model, using either its associated or constrained host axes or
 * the element's first curve.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Xml.Serialization;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using Bond;
using Bond.Protocols;
using System.Diagnostics;

namespace BrareRio.Revit.Infra
{
  using Analysis;
  using DBUtils;
  using Dialogs;
  using Geometry;
  using static ExternalCommandBase;

  using brarerio.model.bridge;
  using brarerio.model;
  using brarerio.model.geometry;

  using BrareRio.Revit.ExtensionMethods;
  using Placement = BrareRio.Analysis.Placement;

  [HelpResource("https://docs.example/documentation/2020/en/bridge_modeler/cmdref/create/axis.html", "en", true, HelpResourceAttribute.HelpResourceType.HTML)]
  [HelpResource("https://docs.example/documentation/2020/de/bridge_modeler/cmdref/create/axis.html", "de", false, HelpResourceAttribute.HelpResourceType.HTML)]
  [Transaction(TransactionMode.Manual)]
  public abstract class AxisModeler : AxisFactory
  {
    internal static readonly string InvalidId = "-";
    /// <summary>
    /// isAxisViewer tests whether a path contains this name.
    /// </summary>
    internal const string s_AxisViewerName = "BrareRio_Axis_Geometry_Viewer";

    /// <summary>
    /// Dictionary key for the Bond JSON of the main Axis. StoreAxisData writes it and readAxisData
    /// reads it.
    /// </summary>
    internal const string s_AxisModelData = "BRARERIO_SIX_AXIS_GEOMETRY_DATA";
    /// <summary>
    /// Dictionary key for the serialized DependentAxisDefinition stored on each dependent-axis
    /// element.
    /// </summary>
    internal const string s_DependentAxisModelData = "BRARERIO_SIX_DEPENDENT_AXIS_GEOMETRY_DATA";
    /// <summary>
    /// Default journal key for replay data. Subclasses can change it by overriding
    /// getReplayStorageKey.
    /// </summary>
    internal const string s_AxisCreatorData = "BRARERIO_SIX_AXIS_CREATOR_DATA";

    /// <summary>
    /// Pick filter that admits only this tool's axis DirectShapes, optionally narrowed by axis
    /// category and an ignore set of element ids.
    /// </summary>
    internal class AxisSelectionFilter : ISelectionFilter
    {
      private HashSet<string> m_ids;
      private AxisCategory? m_category;
      private HashSet<int> m_ignoreSet;

      public AxisSelectionFilter(AxisCategory? cat = null, HashSet<int> ignorable = null)
      {
        // The main-axis GeoID is always accepted. DependentAxisGeoID is added only when the
        // requested category includes the Dependent flag.
        m_ids = new HashSet<string> { GeoID };
        if (cat != null && cat.Value.HasFlag(BrareRio.Revit.Infra.AxisCategory.Dependent))
          m_ids.Add(DependentAxisGeoID);

        m_category = cat;
        m_ignoreSet = ignorable;
      }

      public bool AllowElement(Element elem)
      {
        if (elem == null) return false;
        if (!(elem is DirectShape ds)) return false;
        // The ignore set holds ElementId integer values; any element listed there is rejected
        // before any other test.
        if (m_ignoreSet != null && m_ignoreSet.Contains(ds.Id.IntegerValue))
          return false;

        bool retVal = ds.ApplicationId == StructuralHelper.s_AppID && m_ids.Contains(ds.ApplicationDataId);
        // When a category is requested and the element carries supplementary data, the category
        // flag test replaces the application/GeoID result. Elements without supplementary data
        // keep the id-based result.
        if (m_category != null)
        {
          var supData = readSupplementaryAxisData(elem);
          // readSupplementaryAxisData maps a stored category of None to Main, so such elements
          // match a Main request.
          if (supData != null) retVal = m_category.Value.HasFlag(supData.Category);
        }

        return retVal;
      }
      public bool AllowReference(Reference r, XYZ p)
      {
        // Every reference is accepted; AllowElement does all the filtering.
        return true;
      }
    }
    protected brarerio.model.bridge.Axis m_axisData = null;
    /// <summary>
    /// Cache filled lazily by AxisGeometry. It is not cleared when m_axisData is replaced, so it
    /// must be reset together with m_axisData.
    /// </summary>
    protected BrareRio.Geometry.Curve3d m_axisGeometry;
    protected List<DependentAxisDefinition> m_dependentAxes = null;
    protected SupplementaryAxisDefinition m_supData;
    protected AssociatedAxisDefinition m_AssociatedAxisDefinition = null;

    /// <summary>
    /// Returns the associated definition only when it is a ConstrainedAxisDefinition; any other
    /// definition type gives null.
    /// </summary>
    protected ConstrainedAxisDefinition Constraints
    {
      get
      {
        if (m_AssociatedAxisDefinition == null) return null;
        return m_AssociatedAxisDefinition as ConstrainedAxisDefinition;
      }
    }

    /// <summary>
    /// Computes the geometry curve from m_axisData.geometry on first access and returns the cached
    /// value after that. Returns null when no axis data is set.
    /// </summary>
    protected BrareRio.Geometry.Curve3d AxisGeometry
    {
      get
      {
        if (m_axisData == null) return null;
        if (m_axisGeometry == null)
          m_axisGeometry = InfraCurveFactory.computeSofGeoCurve(m_axisData.geometry);
        return m_axisGeometry;
      }
    }

    /// <summary>
    /// Requires m_axisData. Without it the command fails before anything is created.
    /// </summary>
    protected override Result run(ref string message)
    {
      if (m_axisData == null)
        return Result.Failed;
      string name = GenerateAxisElementName();
      var revitGeometry = InfraCurveFactory.toGeoCurve(AxisGeometry, true);
      if (revitGeometry == null)
      {
        message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_CANNOT_CREATE_CURVE");
        return Result.Failed;
      }

      // The style is chosen from m_supData: associated axes get their own graphics style, and all
      // others get the main-axis style.
      revitGeometry.setGraphicsStyle(GetGraphicalAxisStyle());

      // m_element is passed by reference. When it is null a new DirectShape is created into it;
      // otherwise the existing element is updated or replaced.
      if (!createGeometryElement(revitGeometry, name, GeoID, ref m_element))
        return Result.Failed;

      // Must follow element creation, because the data is written into m_element's dictionary
      // storage.
      StoreAxisData();

      // Placement text and shapes are appended to the same DirectShape, so they need the element
      // created above.
      if (m_supData != null && m_supData.CreatePlacementRepresentation)
        createPlacementGeometry(m_element as DirectShape);

      if (m_dependentAxes != null && m_dependentAxes.Any())
        createDependentAxes();

      return Result.Succeeded;
    }

    /// <summary>
    /// The optional arguments override the fields, letting callers regenerate dependents for
    /// another axis. Each dependent curve is offset from the axis by its U and V offsets. Existing
    /// elements are reused through getRelatedDependentAxis. Elements are named "&lt;axis
    /// uid&gt;-&lt;dependent Id&gt;"; for example, uid "A1" with Id "3" gives "A1-3".
    /// </summary>
    protected void createDependentAxes(List<DependentAxisDefinition> dependent = null, brarerio.model.bridge.Axis axis = null)
    {
      dependent = dependent ?? m_dependentAxes;
      axis      = axis      ?? m_axisData;

      foreach (var dAx in dependent)
      {
        var seCurve = InfraCurveFactory.computeDependentCurve(axis, dAx.Offsets[DependentAxisDefinition.OffsetDirection.U],
                                                  dAx.Offsets[DependentAxisDefinition.OffsetDirection.V]);
        if (seCurve == null)
        {
          BrareRio.Application.Instance.logError("Cannot compute Dependent Curve " + dAx.Id);
          // A failed curve is logged and skipped, so one bad dependent does not stop the others.
          continue;
        }
        seCurve.setGraphicsStyle(GraphicsStyleDependetAxis);
        Element elem  = getRelatedDependentAxis(dAx);
        if (!createGeometryElement(seCurve, axis.uid + "-" + dAx.Id, DependentAxisGeoID, ref elem))
        {
          BrareRio.Application.Instance.logError("Cannot create Dependent Curve Element " + dAx.Id);
          continue;
        }
        // Definition data is stored only after the element exists, so a skipped dependent leaves
        // no data behind.
        var serialData = serializeDependentAxis(dAx);
        if (serialData != null)
        {
          var dctAccess = new InfraElementDictionaryAccess(elem);
          dctAccess.serializeToDictionary(AxisModeler.s_DependentAxisModelData, serialData);
        }
      }
    }

    protected void StoreAxisData()
    {
      StoreAxisData(m_element, m_axisData, m_supData, m_AssociatedAxisDefinition);
    }

    /// <summary>
    /// Nothing is written when the axis serializes to an empty string, not even the supplementary
    /// or associated data. Each of those two optional records is written under its own Sof_Key only
    /// when it is non-null.
    /// </summary>
    protected void StoreAxisData(Element element, brarerio.model.bridge.Axis axisData, SupplementaryAxisDefinition supData, AssociatedAxisDefinition assocData)
    {
      var json = serializeToJson(axisData);
      if (!string.IsNullOrEmpty(json))
      {
        var dctAccess = new InfraElementDictionaryAccess(element);
        dctAccess.serializeToDictionary(s_AxisModelData, json);
        if (supData != null)
          dctAccess.serializeToDictionary<SupplementaryAxisDefinition>(SupplementaryAxisDefinition.Sof_Key, supData);
        if (assocData != null)
          dctAccess.serializeToDictionary<AssociatedAxisDefinition>(AssociatedAxisDefinition.Sof_Key, assocData);
      }
    }

    /// <summary>
    /// Builds the name from the localized prefix plus the axis uid. If another element of this
    /// application and GeoID already has that name, a new GUID is appended, as in
    /// "&lt;prefix&gt;A1-&lt;guid&gt;".
    /// </summary>
    protected string GenerateAxisElementName()
    {
      string name = InfraResources.Instance.Provider.GetString("SIX_AXIS_PREFIX") + m_axisData.uid;
      if (!isUnique(StructuralHelper.s_AppID, GeoID, name))
        name += "-" + Guid.NewGuid().ToString();

      return name;
    }

    protected virtual ElementId GetGraphicalAxisStyle()
    {
      if (m_supData == null || !m_supData.Category.HasFlag(BrareRio.Revit.Infra.AxisCategory.Associated))
        return GraphicsStyleMainAxis;
      return GraphicsStyleAssociatedAxis;
    }

    protected virtual string getReplayStorageKey()
    {
      return s_AxisCreatorData;
    }
    protected virtual ChangeType getChangeType()
    {
      return ChangeType.Axis | ChangeType.Create;
    }
    /// <summary>
    /// Returns (null, false) when the journal has no data, or has nothing under the replay key.
    /// Otherwise it rebuilds AxisCreatorData from the recorded source, supplementary data and
    /// dependent axes, and reports true as the dialog result.
    /// </summary>
    protected (AxisCreatorData, bool?) getReplayAxisCreatrorData()
    {
      if (!RevitJournalData.Any()) return (null, false);

      var replayData = AqsUtils.getReplayData<AxisCreatorSerializableSource>(this, getReplayStorageKey());
      if (replayData == null) return (null, false);

      var replayObj = replayData.toAxisCreatorSource();
      AxisCreatorData ixData = new AxisCreatorData(m_revitDocument);
      ixData.load(replayObj.Source, replayObj.SupplementaryData, null, replayObj.DependentAxes);
      return (ixData, true);
    }
    /// <summary>
    /// Records the dialog result in the journal so a replay reproduces it. Only supplementary data
    /// of the Main category is recorded.
    /// </summary>
    protected void setReplayAxisCreatrorData(AxisCreatorData ix)
    {
      var axisCreatorSrc = new AxisCreatorSource
      {
        Source         = ix.RawData(),
        SupplementaryData = ix.RawAdditionalAxisData(BrareRio.Revit.Infra.AxisCategory.Main),
        DependentAxes = ix.RawDependentAxesData()
      };

      AqsUtils.writeReplayDataToJournal<AxisCreatorSerializableSource>(this, getReplayStorageKey(), axisCreatorSrc.asSerializable());
    }

    /// <summary>
    /// The nullable bool separates outcomes. null means the dialog threw, false or true carry the
    /// dialog's own result, and replay mode bypasses the dialog entirely.
    /// </summary>
    protected (AxisCreatorData, bool?) getAxisCreatrorData(ref string message)
    {
      if (AQS.IsAQS)
        return getReplayAxisCreatrorData();

      IxAxisWindow window = createIxAxisWindow();

      // The Revit main window becomes the owner, so the modal dialog stays in front of Revit.
      WindowHandle.setRevitAsOwner(window);
      bool? ret;
      try
      {
        ret = window.ShowDialog();
      }
      catch(Exception e)
      {
        // The window is closed explicitly before returning, because the exception left ShowDialog
        // without a normal close.
        window.Close();
        message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_IN_DEFINITION") + " " + e.Message;
        BrareRio.Application.Instance.logError("Error defining Axis: " + e.Message + "\n" + e.StackTrace);
        return (null, null);
      }
      AxisCreatorData ixData = window.getData().IxModel;

      // Any non-null model is journaled, whatever the dialog result was.
      if (ixData != null)
        setReplayAxisCreatrorData(ixData);

      return (ixData, ret);
    }

    /// <summary>
    /// Subclasses override this to show a specialized axis window.
    /// </summary>
    protected virtual IxAxisWindow createIxAxisWindow()
    {
      IxAxisWindow window = new IxAxisWindow(m_UIDocument);
      return window;
    }

    /// <summary>
    /// Loads the placement text family on first use through getOrLoadFamily and caches it for later
    /// calls.
    /// </summary>
    private Family PlacementText
    {
      get
      {
        if (m_placementText == null)
          m_placementText = getPlacementTextFamily();
        return m_placementText;
      }
    }

    private ElementId PlacementMaterial
    {
      get
      {
        if (m_placementMaterial == null)
        {
          FilteredElementCollector colector = new FilteredElementCollector(m_revitDocument);
          var material = colector.OfCategory(BuiltInCategory.OST_Materials).FirstOrDefault(o => o.Name == "BrareRio-Model-Placement");
          // When the material is missing, InvalidElementId is cached instead of null, so the
          // collector search runs only once.
          m_placementMaterial = material?.Id ?? ElementId.InvalidElementId;
        }

        return m_placementMaterial;
      }
    }
    private Family m_placementText = null;
    private ElementId m_placementMaterial = null;

    private Family getPlacementTextFamily()
    {
      string placementfileName = InfraExtension.getPlacementTextName();
      return InfraExtension.getOrLoadFamily(m_revitDocument, placementfileName);
    }

    // Creating the placement based on the native axis
    protected void createPlacementGeometry(DirectShape ds)
    {
      if (ds == null) return;

      // Text symbols are used only in project documents. In a family document the placement is
      // built without text.
      FamilySymbol placementFS = !ds.Document.IsFamilyDocument && PlacementText != null ?
                                  InfraExtension.getFamilySymbol(PlacementText, true) : null;
      var goList = Placement.CreatePlacementRepresentation(m_axisData, AxisGeometry, placementFS, ds);
      // The shape is appended only when placement objects were produced, leaving the axis curve
      // untouched otherwise.
      if (goList.Any())
        ds.AppendShape(goList);
    }


    /// <summary>
    /// This command needs no prior selection, so the step always succeeds.
    /// </summary>
    protected override Result select(ref string message)
    {
      return Result.Succeeded;
    }

    protected override void finalize()
    {
      m_revitDocument.cleanWorkingDirectory();
    }

    /// <summary>
    /// Handles three cases. With no element, a new DirectShape is created. An element of the wrong
    /// category is deleted and recreated in AxisCategory. A matching DirectShape keeps its id and
    /// has its shape replaced. A non-DirectShape element fails.
    /// </summary>
    protected virtual bool createGeometryElement(IGeoCurve curve, string name, string geoId, ref Element element)
    {
      if (element == null)
      {
        element = curve.createModelAsDirectShape(m_revitDocument, AxisCategory, StructuralHelper.s_AppID, geoId, name);
        return element != null;
      }
      var ds = element as DirectShape;
      if (ds == null) return false;

      if (ds.Category.Id.IntegerValue != (int)AxisCategory)
      {
        m_revitDocument.Delete(element.Id);
        m_allDirectShapes = null;

        element = curve.createModelAsDirectShape(m_revitDocument, AxisCategory, StructuralHelper.s_AppID, geoId, name);
        return element != null;
      }

      ds.SetShape(curve.toGeometryObjects());
      return ds != null;
    }

    /// <summary>
    /// Null or empty paths return false; otherwise the test is a plain substring match.
    /// </summary>
    public static bool isAxisViewer(string path)
    {
      if (string.IsNullOrEmpty(path))
        return false;
      return path.Contains(s_AxisViewerName);
    }

    /// <summary>
    /// Collects every DirectShape in the document and searches it. Use the list overload to avoid
    /// repeated collection.
    /// </summary>
    public static Tuple<DirectShape, brarerio.model.bridge.Axis> getRelatedAxis(string uid, Document rvtDoc)
    {
      var dsSet = Common.collectElements<DirectShape>(rvtDoc);
      return getRelatedAxis(uid, dsSet);
    }
    public static Tuple<DirectShape, brarerio.model.bridge.Axis> getRelatedAxis(string uid, List<DirectShape> dsSet)
    {
      if (!dsSet.Any())
        return null;
      brarerio.model.bridge.Axis data = null;
      // data is captured by the lambda. FirstOrDefault stops at the first match, so data then
      // holds that element's axis.
      var found = dsSet.FirstOrDefault(ds => {
        if (ds.ApplicationId != StructuralHelper.s_AppID || ds.ApplicationDataId != GeoID) return false;
        data = readAxisData(ds);
        if (data == null) return false;
        return data.uid == uid;
      });

      if (found == null || data == null) return null;

      // Before returning, the axis is moved to where its element actually lies, through its
      // associated/constrained hosts or its own curve.
      setLocation(data, found);
      return Tuple.Create(found, data);
    }

    /// <summary>
    /// Looks up pre-read pairs without touching the document or adjusting location. Item1 is null
    /// when the element is not a DirectShape.
    /// </summary>
    public static Tuple<DirectShape, brarerio.model.bridge.Axis> getRelatedAxis(string uid, List<Tuple<brarerio.model.bridge.Axis, Element>> allAxes)
    {
      var found = allAxes.FirstOrDefault(ds => ds.Item1.uid == uid);
      if (found == null) return null;
      return Tuple.Create(found.Item2 as DirectShape, found.Item1);
    }

    public static string serializeToJson<T>(T axis)
    {
      StringBuilder stringBuilder = new StringBuilder();
      var writer = new SimpleJsonWriter(new StringWriter(stringBuilder));
      Bond.Serialize.To(writer, axis);
      // The writer buffers output, so it must be flushed before the builder's text is complete.
      writer.Flush();
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Any deserialization error is logged and turned into null, so callers test for null instead
    /// of catching.
    /// </summary>
    public static T deserializeFromJson<T>(string data) where T : class
    {
      T varDefn;
      try
      {
        var reader = new SimpleJsonReader(new StringReader(data));
        varDefn = Bond.Deserialize<T>.From(reader);
      }
      catch (Exception err)
      {
        BrareRio.Application.Instance.logError("Cannot deserialize From Json. " + err.Message);
        varDefn = null;
      }

      return varDefn;
    }

    public static brarerio.model.bridge.Axis readAxisData(ElementId id, Document rvtDoc)
    {
      var ds = rvtDoc.getElement(id);
      if (ds == null)
        return null;
      return readAxisData(ds);
    }

    public static brarerio.model.bridge.Axis readAxisData(Element elem)
    {
      var dctAccess = new InfraElementDictionaryAccess(elem);
      dctAccess.deserializeFromDictionary(s_AxisModelData, out string json);
      if (string.IsNullOrEmpty(json)) return null;
      return readAxisData(json);
    }

    public static brarerio.model.bridge.Axis readAxisData(string json)
    {
      if (string.IsNullOrEmpty(json)) return null;
      var axis = deserializeFromJson<brarerio.model.bridge.Axis>(json);
      // Placement ids are cleaned on every loaded axis, whether it came from an element or from a
      // file.
      if (axis != null) axis.CleanPlacementsIds();
      return axis;
    }

    /// <summary>
    /// StreamReader throws when the file is missing, and that exception propagates to the caller.
    /// </summary>
    public static brarerio.model.bridge.Axis readAxisDataFromFile(string path)
    {
      string strData = string.Empty;
      using (var reader = new StreamReader(path))
      {
        strData = reader.ReadToEnd();
      }
      return readAxisData(strData);
    }

    public static SupplementaryAxisDefinition readSupplementaryAxisData(Element elem)
    {
      var dctAccess = new InfraElementDictionaryAccess(elem);
      dctAccess.deserializeFromDictionary<SupplementaryAxisDefinition>(SupplementaryAxisDefinition.Sof_Key, out var md);
      // Data stored with category None is treated as a Main axis.
      if (md != null && md.Category == BrareRio.Revit.Infra.AxisCategory.None)
        md.Category = BrareRio.Revit.Infra.AxisCategory.Main;
      return md;
    }

    public static AssociatedAxisDefinition readAssociatedAxisData(Element elem)
    {
      var dctAccess = new InfraElementDictionaryAccess(elem);
      dctAccess.deserializeFromDictionary<AssociatedAxisDefinition>(AssociatedAxisDefinition.Sof_Key, out var md);
      // A definition without a secondary host uses the primary host for both roles.
      // setAssociatedLocation then reuses a single lookup.
      if (md != null && string.IsNullOrEmpty(md.SecondaryHostAxis))
        md.SecondaryHostAxis = md.HostAxis;

      return md;
    }

    /// <summary>
    /// Returns null when no data or offsets are stored, or when a given axis's uid differs from the
    /// stored AxisId. With an axis given, the result is bound to it.
    /// </summary>
    public static DependentAxisDefinition readDependentAxisData(Element elem, brarerio.model.bridge.Axis axis = null)
    {
      var dctAccess = new InfraElementDictionaryAccess(elem);
      dctAccess.deserializeFromDictionary(s_DependentAxisModelData, out DependentAxisSerializableDefinition info);

      if (info == null || info.Offsets == null) return null;
      if (axis != null && axis.uid != info.AxisId) return null;
      var retData = info.toDependentAxisDefinition();
      if (axis == null) return retData;

      retData.Axis = axis;
      return retData;
    }

    public static DependentAxisSerializableDefinition serializeDependentAxis(DependentAxisDefinition data)
    {
      var info = data.asSerializable();
      return info;
    }

    public static bool isDependentAxis(Element elem)
    {
      if (!(elem is DirectShape)) return false;
      var ds = (DirectShape)elem;
      // Checks only ApplicationDataId, not ApplicationId.
      return ds.ApplicationDataId == DependentAxisGeoID;
    }



    /// <summary>
    /// Returns an empty list when the document has no DirectShapes.
    /// </summary>
    public static List<DependentAxisDefinition> CollectDependentAxes(brarerio.model.bridge.Axis axis, Document rvtDoc)
    {
      var dependent = new List<DependentAxisDefinition>();
      var dsSet = Common.collectElements<DirectShape>(rvtDoc);
      if (!dsSet.Any())
        return dependent;

      // Distinct names of the axis's secondary axes. A dependent element matching one of these
      // names is adopted even if its AxisId points elsewhere.
      var assignedDependent = new HashSet<string>(axis.secondary_axis.Select(ax => ax.name)
                                                       .GroupBy(it => it)
                                                       .Select(gp => gp.Key));

      dependent = dsSet.Select(ds => {
        if (ds.ApplicationId != StructuralHelper.s_AppID || ds.ApplicationDataId != DependentAxisGeoID) return null;
        var data = readDependentAxisData(ds);
        if (data == null) return null;
        // Elements already pointing at this axis are bound directly. Adopted elements get their
        // AxisId rewritten to this axis's uid, and any other element is dropped.
        if (data.AxisId == axis.uid)
          data.Axis = axis;
        else if (assignedDependent.Contains(data.Key))
        {
          var refAx = axis.secondary_axis.FirstOrDefault(ax => ax.name == data.Key);
          data.AxisId = axis.uid;
          data.Axis = axis;

          if (refAx != null)
            refAx.name = data.Key;
        }
        else return null;
        return data;
      }).Where(it => it != null)
        .GroupBy(it => it.Id)
        .Select(it => it.First())
        .ToList();

      return dependent;
    }

    /// <summary>
    /// PickObject throws when the user cancels the pick, and any such exception returns null.
    /// </summary>
    public static Element selectModelAxis(UIDocument uiDoc, AxisCategory? axisCategory = null,
                                          HashSet<int> ignorable = null)
    {
      var filter = new AxisSelectionFilter(axisCategory, ignorable);

      Reference picked = null;
      try
      {
        picked = uiDoc.Selection.PickObject(ObjectType.Element, filter, InfraResources.Instance.Provider.GetString("SIX_AXIS_SELECT"));
      }
      catch (Exception) { return null; }

      var elem = uiDoc.Document.getElement(picked);
      return elem;
    }

    /// <summary>
    /// Finds the host axis by HostAxis uid. The document overload also relocates the host itself
    /// first. For geometry-based axes, the current transform is undone and the matrix is recomputed
    /// from the untransformed axis, so the transform is applied exactly once.
    /// </summary>
    protected static bool setConstrainedLocation(brarerio.model.bridge.Axis axis, Element ds,
                                          ConstrainedAxisDefinition cad,
                                          List<Tuple<brarerio.model.bridge.Axis, Element>> shapes = null)
    {
      if (cad == null)
        return false;

      var hostResult = shapes == null ? getRelatedAxis(cad.HostAxis, ds.Document) :
                                        getRelatedAxis(cad.HostAxis, shapes);
      var host = hostResult?.Item2;
      var topTransform = AssociatedAxisEditor.ComputeConstraintsMatrix(axis, host, cad);
      // No matrix means no constrained placement, and the caller falls back to the element's
      // actual location.
      if (topTransform == null) return false;

      if (InfraCurveFactory.isGeometryBased(axis.geometry))
      {
        axis.Xform(topTransform.Inverse);
        topTransform = AssociatedAxisEditor.ComputeConstraintsMatrix(axis, host, cad);
      }

      axis.Xform(topTransform);
      return true;
    }

    protected static bool setAssociatedLocation(brarerio.model.bridge.Axis axis, Element ds, AssociatedAxisDefinition assoc,
                                         List<Tuple<brarerio.model.bridge.Axis, Element>> shapes = null)
    {
      if (assoc == null) return false;

      // DirectShapes are collected once and shared by the primary and secondary host lookups.
      var collectedElems = shapes == null ? Common.collectElements<DirectShape>(ds.Document) : null;

      var hostResult = shapes == null ? getRelatedAxis(assoc.HostAxis, collectedElems) :
                                        getRelatedAxis(assoc.HostAxis, shapes);
      var secondaryHostResult = assoc.HostAxis == assoc.SecondaryHostAxis ? hostResult :
                                        shapes == null ? getRelatedAxis(assoc.SecondaryHostAxis, collectedElems) :
                                                         getRelatedAxis(assoc.SecondaryHostAxis, shapes);

      // Both hosts must be found, or the axis is left unchanged.
      if (hostResult == null || secondaryHostResult == null) return false;
      var baseAxis = new ExtendenAxis
      {
        Element = hostResult.Item1,
        Axis = hostResult.Item2,
        Supplementary = readSupplementaryAxisData(hostResult.Item1)
      };
      var secondaryAxis = new ExtendenAxis
      {
        Element = secondaryHostResult.Item1,
        Axis = secondaryHostResult.Item2,
        Supplementary = readSupplementaryAxisData(secondaryHostResult.Item1)
      };
      var currentAxis = new ExtendenAxis
      {
        Element = ds,
        Axis = axis,
        Supplementary = readSupplementaryAxisData(ds),
        Definition = assoc
      };

      // The editor type comes from the current element's supplementary category, and the Rail flag
      // is passed through as well.
      var editor = AssociatedAxisEditor.CreateAssociatedAxisEditor(currentAxis.Supplementary.Category);
      editor.m_element = ds;
      editor.m_revitDocument = ds.Document;

      var (newAxisData, supData, geo) = editor.CreateAssociatedAxisData(assoc, currentAxis, baseAxis, secondaryAxis,
                                                                   currentAxis.Supplementary.Category.HasFlag(BrareRio.Revit.Infra.AxisCategory.Rail));

      // Only geometry, placements and variables are copied back; every other field of axis keeps
      // its value.
      axis.geometry = newAxisData.geometry;
      axis.placements = newAxisData.placements;
      axis.variables = newAxisData.variables;

      return true;
    }

    /// <summary>
    /// A ConstrainedAxisDefinition goes only through the constrained path; it does not fall back to
    /// the plain associated path. Returns false when nothing was stored or applied.
    /// </summary>
    protected static bool setAssociatedLocation(brarerio.model.bridge.Axis axis, Element ds,
                                         List<Tuple<brarerio.model.bridge.Axis, Element>> allAxes = null)
    {
      var assocData = readAssociatedAxisData(ds);
      if (assocData != null)
      {
        if (assocData is ConstrainedAxisDefinition cad)
        {
          if (setConstrainedLocation(axis, ds, cad, allAxes))
            return true;
        }
        else if (setAssociatedLocation(axis, ds, assocData, allAxes)) { return true; }
      }

      return false;
    }

    /// <summary>
    /// Associated or constrained placement takes priority. Only when that fails is the axis aligned
    /// to the element's own curve.
    /// </summary>
    public static void setLocation(brarerio.model.bridge.Axis axis, Element ds,
                                   List<Tuple<brarerio.model.bridge.Axis, Element>> allAxes = null)
    {
      if (axis == null || ds == null) return;

      if (setAssociatedLocation(axis, ds, allAxes))
        return;

      setActualLocation(axis, ds);
    }

    /// <summary>
    /// Uses the start point and start tangent of the first curve in the element's geometry, in
    /// instance coordinates. The plan origin is set from their projection onto the XY plane at z =
    /// 0. For example, a curve starting at (10, 5, 3) with tangent (1, 0, 0) gives plan point (10,
    /// 5) and direction (1, 0).
    /// </summary>
    public static void setActualLocation(brarerio.model.bridge.Axis axis, Element ds)
    {
      Options opt    = new Options { ComputeReferences = false, DetailLevel = ViewDetailLevel.Fine,  IncludeNonVisibleObjects = true };

      GeometryElement geo = ds.get_Geometry(opt);
      
      var curveCollector = new CurveCollector(collectReferences: false);
      curveCollector.setConvertFromSymbolToInstanceCoordinates(true);
      var curveList     = curveCollector.collectGeometryObjects(geo);

      if (!curveList.Any()) return;

      Curve geometryCurve = curveList.First() as Curve;
      if (geometryCurve == null) return;

      XYZ geometryOrigin = geometryCurve.GetEndPoint(0);
      Transform derivatives = geometryCurve.ComputeDerivatives(0, true);
      XYZ basisX = derivatives.BasisX.Normalize();
      //Planes are not always aligned with the levels
      //if we always want to set the z value to 0, then we
      //should project the points onto Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero)
      Autodesk.Revit.DB.Plane projectionPlane = Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
      XYZ projectedPut = projectionPlane.orthoProjectIntoPlane(geometryOrigin);
      if (projectedPut == null) return;
      
      XYZ projectDirectionPut = projectionPlane.orthoProjectIntoPlane(basisX);
      // A vertical tangent projects to a zero vector. The unprojected 3D tangent is used instead,
      // so the direction never ends up zero.
      if (projectDirectionPut == null || projectDirectionPut.IsZeroLength())
        projectDirectionPut = basisX;
      projectDirectionPut = projectDirectionPut.Normalize();

      XYZ axisPlacement    = new XYZ(axis.geometry.plan_view.origin.point.x, axis.geometry.plan_view.origin.point.y, 0);
      XYZ axisDirectionPut = new XYZ(axis.geometry.plan_view.origin.direction.x, axis.geometry.plan_view.origin.direction.y, 0);
      axisDirectionPut = axisDirectionPut.Normalize();
      

      bool sameOrigin = projectedPut.IsEqual(axisPlacement);
      if (!sameOrigin)
      {
        axis.geometry.plan_view.origin.point.x = projectedPut.X;
        axis.geometry.plan_view.origin.point.y = projectedPut.Y;
      }

      //inverted axes are very rare, so we don't need to worry about this case
      bool sameDir = !axisDirectionPut.IsZeroLength() && projectDirectionPut.isParallel(axisDirectionPut);
      // The stored direction is overwritten only when it is zero or not parallel to the element's
      // tangent.
      if (!sameDir)
      {
        axis.geometry.plan_view.origin.direction.x = projectDirectionPut.X;
        axis.geometry.plan_view.origin.direction.y = projectDirectionPut.Y;
      }

      // The plan origin now comes from the element, so the axis is marked as user defined.
      axis.geometry.geometry_type = GeometryType.user_defined;
      if (!InfraCurveFactory.isGeometryBased(axis.geometry))
        return;


      //In order to align the 3D curve we need to compute the transform matrix to achieved the best match
      Transform axisDerivatives = axis.geometry.curve.GetDerivativesAtEnd(0);

      //Let's calculate the translation transform matrix
      Transform translationMatrix = Transform.CreateTranslation(geometryOrigin - axisDerivatives.Origin);

      //Let's calculate the scaling, rotation, reflection transform matrixs
      Transform transformMatch    = GeomFunc.matchTransformation(axisDerivatives.BasisX.Normalize(), basisX, geometryOrigin);

      //let's get the final tranformation matrix which is the multiplication of the 2 matrix
      Transform cumulatedTransform = transformMatch.Multiply(translationMatrix);

      // The transform is applied only when it would actually move or rotate the curve.
      if (!cumulatedTransform.IsIdentity || !cumulatedTransform.Origin.IsZeroLength())
        axis.geometry.curve = axis.geometry.curve.XForm(cumulatedTransform);
    }

    protected static brarerio.model.bridge.PlanViewOrigin getOrigin(Autodesk.Revit.DB.Curve geometry)
    {
      var rvt = BrareRio.Revit.Geometry.RvtCurve.create(geometry);
      return getOrigin(rvt);
    }
    /// <summary>
    /// The direction is the start tangent with its Z dropped and then normalized. For example,
    /// tangent (3, 4, 12) gives (0.6, 0.8).
    /// </summary>
    protected static brarerio.model.bridge.PlanViewOrigin getOrigin(BrareRio.Revit.Geometry.IGeoCurve geometry)
    {
      var axisDer = geometry.computeDerivatives(0);
      var xVec = axisDer.BasisX;
      var arrivVec = new XYZ(xVec.X, xVec.Y, 0).Normalize();

      var arrivPos = geometry.getEndPoint(0);

      var planOrigin = new brarerio.model.bridge.PlanViewOrigin
      {
        direction = new Vector2 { x = arrivVec.X, y = arrivVec.Y },
        point     = new Point2 { x = arrivPos.X, y = arrivPos.Y }
      };

      return planOrigin;
    }

    protected static (XYZ, XYZ) getOriginLocation(Autodesk.Revit.DB.Curve geometry)
    {
      var rvt = BrareRio.Revit.Geometry.RvtCurve.create(geometry);
      return getOriginLocation(rvt);
    }
    /// <summary>
    /// Unlike getOrigin, this keeps the full 3D start point and unit tangent.
    /// </summary>
    protected static (XYZ, XYZ) getOriginLocation(BrareRio.Revit.Geometry.IGeoCurve geometry)
    {
      XYZ direction = geometry.computeDerivatives(0).BasisX.Normalize();
      XYZ origin = geometry.getEndPoint(0);

      return (origin, direction);
    }

    /// <summary>
    /// Returns the start point (GetEndPoint(0)) of the element's first collected curve. Returns
    /// null for a null element or one without curves.
    /// </summary>
    public static XYZ getAxisElementEndPoint(Element ds)
    {
      if (ds == null) return null;
      Options opt = new Options { ComputeReferences = false, DetailLevel = ViewDetailLevel.Fine, IncludeNonVisibleObjects = true };

      GeometryElement geo = ds.get_Geometry(opt);

      var curveCollector = new CurveCollector(collectReferences: false);
      curveCollector.setConvertFromSymbolToInstanceCoordinates(true);
      var curveList = curveCollector.collectGeometryObjects(geo);

      if (!curveList.Any()) return null;

      Curve geometryCurve = curveList.First() as Curve;
      if (geometryCurve == null) return null;

      XYZ geometryOrigin = geometryCurve.GetEndPoint(0);
      return geometryOrigin;
    }

    /// <summary>
    /// Matches by uid like getRelatedAxis, but returns only the element and does no location
    /// adjustment.
    /// </summary>
    public static Element getRelatedAxisElement(brarerio.model.bridge.Axis axis, Document rvtDoc)
    {
      var dsSet = Common.collectElements<DirectShape>(rvtDoc);
      if (!dsSet.Any())
        return null;
      var found = dsSet.FirstOrDefault(ds => {
        if (ds.ApplicationId != StructuralHelper.s_AppID || ds.ApplicationDataId != GeoID) return false;
        var data = readAxisData(ds);
        if (data == null) return false;
        return data.uid == axis.uid;
      });

      return found;
    }
  }
}
