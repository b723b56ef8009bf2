/*
 * Writes a plain-text geometry report of Revit elements to a ".dat" file beside the project's data
 * folder. subExecute picks the elements: the current selection if there is one, otherwise every
 * geometric element InfraExtension returns for the document. It then builds the file path and
 * hands off to createElementGeometryReport. That method writes a header and then one block per
 * element, where a generic part is followed by a type-specific part chosen by runtime type. The
 * overloaded txt helpers turn numbers, points, curves, solids, boxes and locations into text with
 * invariant culture. The two document fields are set at the start of subExecute, and every later
 * step reads them.
 */
using System.Linq;
using System.IO;
using System.Text;
using System;
using System.Collections.Generic;
using System.Globalization;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

using BrareRio.DBUtils;
using BrareRio.Revit.Reinforcement;
using BrareRio.Revit.Geometry;
using BrareRio.Revit;

using GeometryExtensions = BrareRio.Revit.ExtensionMethods.GeometryExtensions;
using brarerio.model.bridge;

namespace BrareRio.Revit.Infra
{
   /// <summary>
   /// Manual transaction mode is declared, but the command only reads the model and writes a file,
   /// so it never opens a transaction.
   /// </summary>
   [Transaction(TransactionMode.Manual)]
   public class CreateGeometryReportCmd : NoLicCommand
   {
      public CreateGeometryReportCmd()
      {
      }
      protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
      {
         // Both fields must be set before any report method runs, because type and material
         // lookups and the report title all go through m_revitDocument.
         m_UIrevitDocument = cmdData.Application.ActiveUIDocument;
         m_revitDocument = cmdData.Application.ActiveUIDocument.Document;

         ICollection<ElementId> ids = m_UIrevitDocument.Selection.GetElementIds();
         // An empty selection gives null rather than an empty list, which is what triggers the
         // fallback to all geometric elements below.
         List<Element> selectedElements = ids.Count <= 0 ? null : ids.Select(id => DocumentHelper.getElement(m_revitDocument, id)).ToList();

         if (selectedElements == null)
            selectedElements = InfraExtension.getGeometricElements(m_revitDocument, null);

         // With nothing to report, no file is written and the command still counts as succeeded.
         if (selectedElements == null || selectedElements.Count() == 0)
         {
            return Result.Succeeded;
         }

         string strDataPath = BrareRio.Application.Instance.MainSystemPathName(cmdData.Application.ActiveUIDocument.Document);
         if (string.IsNullOrEmpty(strDataPath))
         {
            Common.showErrorMsg(
               InfraResources.Instance.Provider.GetString("SIX_ERROR_CANNOT_OPEN_FOLDER"),
               InfraResources.Instance.Provider.GetString("SIX_APP_NAME_SHORT"),
               InfraResources.Instance.Provider.GetString("SIX_ERROR_CANNOT_OPEN_FOLDER_DESCRIPTION"),
               "");
            return Result.Failed;
         }

         // The report goes one level above the folder that holds the data file; for example
         // "C:\P\data\main.x" gives the directory "C:\P\data" and the parent "C:\P".
         string projectFolder = Directory.GetParent(Path.GetDirectoryName(strDataPath)).FullName;

         // An unsaved document has an empty PathName, so a new GUID is used as the base name and
         // each run of such a document writes a new file.
         string fileName = string.IsNullOrEmpty(m_revitDocument.PathName) ? Guid.NewGuid().ToString() : Path.GetFileNameWithoutExtension(m_revitDocument.PathName);
         // The active view name is appended with its spaces turned into dashes, e.g. "Bridge" and
         // view "Level 1" give "Bridge_Level-1" before makeValidFileName is applied with "-".
         fileName += "_" + m_revitDocument.ActiveView.Name.Replace(" ", "-");
         fileName = BrareRio.Revit.Common.makeValidFileName(fileName, "-");

         string reportFile = Path.Combine(projectFolder, fileName + ".dat");
         createElementGeometryReport(reportFile, selectedElements);
         return Result.Succeeded;
      }

      void createElementGeometryReport(string path, List<Element> elements)
      {
         // The file is opened with append set to false, so an existing report of the same name is
         // overwritten, and it is written as UTF-8.
         using (StreamWriter stream = new StreamWriter(path, false, Encoding.UTF8))
         {
            stream.WriteLine("-----------------------------------------------------------------------------");
            stream.WriteLine("ElementGeometry Report for Document " + m_revitDocument.Title);
            stream.WriteLine("-----------------------------------------------------------------------------");

            // Sorting by integer id fixes the element order, so two reports of the same model list
            // elements in the same sequence.
            foreach (Element elem in elements.OrderBy(e => e.Id.IntegerValue))
            {
               createElementGeometryReport(stream, elem);
            }

            stream.WriteLine("-----------------------------------------------------------------------------");
            stream.WriteLine("-----------------------------------------------------------------------------");
            // The count is of the list passed in, including elements whose type-specific block
            // wrote nothing.
            stream.WriteLine(string.Format("Report created for {0} elements", elements.Count));
         }
      }

      void createElementGeometryReport(StreamWriter sw, Element e)
      {
         // The type element is resolved through the document, and its Name line is written only
         // when that lookup yields an element.
         Element typ = e.GetTypeId() == null ? null : DocumentHelper.getElement(m_revitDocument, e.GetTypeId());
         Material mat = getMaterial(e);
         // A null view asks for the model bounding box; elements without one simply get no Bbox
         // line.
         BoundingBoxXYZ bbox = e.get_BoundingBox(null);

         sw.WriteLine("-----------------------------------------------------------------------------");
         sw.WriteLine("Element: " + e.Name);
         if (e.Category != null)
            sw.WriteLine("Category: " + e.Category.Name);
         if (typ != null)
            sw.WriteLine("Type: " + typ.Name);
         // This second "Element:" line holds the .NET class name of the element, while the first
         // holds the element's Revit name.
         sw.WriteLine("Element: " + e.GetType().Name);
         if (mat != null)
            sw.WriteLine("Material: " + mat.Name);
         if (bbox != null)
            sw.WriteLine("Bbox: " + txt(bbox));
         if (e.Location != null)
            sw.WriteLine("Location: " + txt(e.Location));
         sw.WriteLine();


         // Only the first matching branch runs, so FamilyInstance is tested first; Rebar and
         // RebarContainer share one path by being wrapped in IRebarElement, and any other element
         // gets only the generic lines above.
         if (e is FamilyInstance)
            createItemReport(sw, e as FamilyInstance);
         else if (e is DirectShape)
            createItemReport(sw, e as DirectShape);
         else if (e is Rebar || e is RebarContainer)
            createItemReport(sw, new IRebarElement(e));
         else if (e is CurveElement)
            createItemReport(sw, e as CurveElement);
         else if (e is IndependentTag)
            createItemReport(sw, e as IndependentTag);
         else if (e is Dimension)
            createItemReport(sw, e as Dimension);
      }

      void createItemReport(StreamWriter sw, DirectShape ds)
      {
         sw.WriteLine("ApplicationId: " + ds.ApplicationId);
         sw.WriteLine("ApplicationDataId: " + ds.ApplicationDataId);
         sw.WriteLine(string.Format("TypeId: {0}", ds.TypeId));


         // Fine detail with non-visible objects included, and no references, so the report covers
         // all geometry in the shape.
         Autodesk.Revit.DB.Options opts = new Autodesk.Revit.DB.Options()
         {
            ComputeReferences = false,
            DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine,
            IncludeNonVisibleObjects = true
         };

         GeometryElement geom = ds.get_Geometry(opts);
         createItemReport(sw, geom);

         // The axis block is written only when axis data can be read from the shape; otherwise the
         // report for a DirectShape ends after its geometry.
         brarerio.model.bridge.Axis axis = AxisModeler.readAxisData(ds);
         if (axis == null)
            return;

         // The origin combines the plan-view point as X and Y with the elevation view's start
         // elevation as Z.
         XYZ origin = new XYZ(axis.geometry.plan_view.origin.point.x, axis.geometry.plan_view.origin.point.y, axis.geometry.elevation_view.start_elevation);
         // The direction comes from the plan view alone, so its Z is fixed at 0.
         XYZ direction = new XYZ(axis.geometry.plan_view.origin.direction.x, axis.geometry.plan_view.origin.direction.y, 0);

         sw.WriteLine("Axis.Id: " + InfraExtension.decodeAxisId(axis.id));
         sw.WriteLine("Axis.Origin: " + txt(origin));
         sw.WriteLine("Axis.Direction: " + txt(direction));

         var supplementaryAxisAttributes = AxisModeler.readSupplementaryAxisData(ds);
         if (supplementaryAxisAttributes != null)
         {
            sw.WriteLine(string.Format("Axis.CoordinateSystem: {0}", supplementaryAxisAttributes.CoordinateSystem));
            sw.WriteLine("Axis.StationingBeginning: " + txt(supplementaryAxisAttributes.StationingBeginning));
         }


         sw.WriteLine();
         sw.WriteLine(AxisModeler.serializeToJson(axis));
      }

      void createItemReport(StreamWriter sw, GeometryElement geo)
      {
         if (geo == null)
            return;

         // Collected geometry is converted from symbol to instance coordinates, so nested family
         // geometry is reported where it sits in the model.
         SolidCollector geoSolidCollector = new SolidCollector();
         geoSolidCollector.setConvertFromSymbolToInstanceCoordinates(true);
         // Solids are ordered by ascending volume, so Solid[0] is the smallest and indices stay
         // stable regardless of collection order.
         List<Solid> sdCol = geoSolidCollector.collectGeometryObjects(geo).Select(sd => sd as Solid).OrderBy(sd => sd.Volume).ToList();
         for (int i = 0; i < sdCol.Count; i++)
         {
            sw.WriteLine(string.Format("Solid[{0}]:", i));
            sw.WriteLine(txt(sdCol[i]));
         }

         CurveCollector geoCurveCollector = new CurveCollector(false);
         geoCurveCollector.setConvertFromSymbolToInstanceCoordinates(true);
         IList<GeometryObject> crCol = geoCurveCollector.collectGeometryObjects(geo);
         if (crCol.Any())
         {
            // A single curve is wrapped directly, while several curves are chained into one
            // CurveByParts and reported as a single axis.
            IGeoCurve axisCurve = crCol.Count != 1
            ? CurveByParts.create(crCol.Select(c => c as Curve).ToList())
            : RvtCurve.create(crCol.First() as Curve);

            if (axisCurve != null)
               sw.WriteLine("Axis Geometry: " + txt(axisCurve));
         }
      }

      void createItemReport(StreamWriter sw, FamilyInstance instance)
      {
         sw.WriteLine("Family: " + instance.Symbol.Family.Name);

         double volume;
         // Volume and area lines appear only when readParameter reports success for the computed
         // host parameters.
         if (Parameters.readParameter(instance, BuiltInParameter.HOST_VOLUME_COMPUTED, out volume))
            sw.WriteLine("Volume: " + txt(volume));

         double area;
         if (Parameters.readParameter(instance, BuiltInParameter.HOST_AREA_COMPUTED, out area))
            sw.WriteLine("Area: " + txt(area));

         // Component and substructure definitions are both tried, and each writes its block only
         // when deserialize returns a non-null definition.
         ComponentDefinition cd = AxisComponentCreator.deserialize(instance);
         if (cd != null)
         {
            sw.WriteLine(string.Format("CrossSectionMode: {0}", cd.CrossSectionMode));
            sw.WriteLine(string.Format("DependentAxis: {0}", cd.DependentAxis != null));
            sw.WriteLine("ProfileName: " + cd.ProfileName);
            sw.WriteLine("SymbolName: " + cd.SymbolName);
            sw.WriteLine(string.Format("SymbolId: {0}", cd.SymbolId));
            sw.WriteLine("MaterialId: " + txt(cd.MaterialId));
            sw.WriteLine(string.Format("VerticalSections: {0}", cd.VerticalSections));

            sw.WriteLine();
            sw.WriteLine(AxisModeler.serializeToJson(cd.Segment));
         }

         SubstructureDefinition sd = SubstructureManager.deserialize(instance, null);
         if (sd != null)
         {
            sw.WriteLine(string.Format("Id: {0}", sd.Id));
            sw.WriteLine("AxisId: " + sd.AxisId);
            sw.WriteLine((string.Format("CreateVertical: {0}", sd.CreateVertical)));
            sw.WriteLine("FamilyName: " + sd.FamilyName);
            sw.WriteLine("SymbolName: " + sd.SymbolName);
            sw.WriteLine((string.Format("SymbolId: {0}", sd.SymbolId)));
            sw.WriteLine("OffsetX: " + txt(sd.OffsetX));
            sw.WriteLine("OffsetY: " + txt(sd.OffsetY));
            sw.WriteLine("OffsetZ: " + txt(sd.OffsetZ));
            sw.WriteLine(string.Format("Orientation: {0}", sd.Orientation));
            sw.WriteLine("Rotation: " + txt(sd.Rotation));
         }

         sw.WriteLine();

         // A view-specific instance gets options bound to its owner view; every other instance
         // uses fine detail with non-visible objects included.
         Autodesk.Revit.DB.Options geometryOptions = instance.ViewSpecific ? new Options() { View = DocumentHelper.getElement<View>(m_revitDocument, instance.OwnerViewId) } :
            new Autodesk.Revit.DB.Options()
            {
               ComputeReferences = false,
               DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine,
               IncludeNonVisibleObjects = true
            };

         GeometryElement geom = instance.get_Geometry(geometryOptions);
         createItemReport(sw, geom);
      }


      void createItemReport(StreamWriter sw, IRebarElement irebar)
      {
         sw.WriteLine(string.Format("BarClass: {0}", irebar.BarClass));
         // Length, like BarClass and Anz, goes through string.Format rather than txt, so it is
         // neither rounded to four decimals nor forced to invariant culture.
         sw.WriteLine(string.Format("Length: {0}", irebar.Length));
         sw.WriteLine("Diameter: " + txt(irebar.Diameter(0)));
         sw.WriteLine("RebarShape: " + irebar.RebarShape.Name);
         sw.WriteLine(string.Format("Anz: {0}", irebar.Anz));
         // Each centerline curve is printed as its own indexed entry via txt(Curve), which wraps
         // it with RvtCurve.create.
         IList<Curve> crCol = irebar.GetCenterlineCurves(false, false, true, false, 0);
         for (int i = 0; i < crCol.Count; i++)
         {
            sw.WriteLine(string.Format("Curve[{0}]: ", i) + txt(crCol[i]));
         }
      }

      void createItemReport(StreamWriter sw, CurveElement e)
      {
         sw.WriteLine(string.Format("CurveElement: {0}", e.CurveElementType));
         sw.WriteLine("Curve Geometry: " + txt(e.GeometryCurve));
      }

      void createItemReport(StreamWriter sw, IndependentTag tag)
      {
         sw.WriteLine("TagText: " + tag.TagText);
         sw.WriteLine("LeaderEnd: " + txt(tag.LeaderEnd));
         sw.WriteLine("TagHeadPosition: " + txt(tag.TagHeadPosition));
      }

      void createItemReport(StreamWriter sw, Dimension dim)
      {
         // A dimension with at most one segment is read from the dimension itself; a multi-segment
         // one is reported segment by segment with a running index starting at 0.
         if (dim.NumberOfSegments <= 1)
         {
            sw.WriteLine("Origin: " + txt(dim.Origin));
            sw.WriteLine("LeaderEndPosition: " + txt(dim.LeaderEndPosition));
            sw.WriteLine("TextPosition: " + txt(dim.TextPosition));
            // A null Value is printed as 0.0000.
            sw.WriteLine("Value: " + txt(dim.Value ?? 0));
            sw.WriteLine("ValueString: " + dim.ValueString);
         }
         else
         {
            int n = 0;
            foreach (Autodesk.Revit.DB.DimensionSegment ds in dim.Segments)
            {
               sw.WriteLine();
               sw.WriteLine(string.Format("DimensionSegment {0}", n++));
               sw.WriteLine("Origin: " + txt(ds.Origin));
               sw.WriteLine("LeaderEndPosition: " + txt(ds.LeaderEndPosition));
               sw.WriteLine("TextPosition: " + txt(ds.TextPosition));
               sw.WriteLine("Value: " + txt(ds.Value ?? 0));
               sw.WriteLine("ValueString: " + ds.ValueString);
            }
         }

         sw.WriteLine(string.Format("DimensionShape: {0}", dim.DimensionShape));

         // A direction is written only for a linear dimension curve.
         if (dim.Curve is Line)
            sw.WriteLine("Direction: " + txt((dim.Curve as Line).Direction));

         // Only the reference type of each referenced item is listed, not what it refers to.
         foreach (Reference r in dim.References)
         {
            sw.WriteLine(string.Format("ElementReferenceType: {0}", r.ElementReferenceType));
         }
      }

      static string txt(int d) => d.ToString(s_culturalInfo);
      /// <summary>
      /// Rounds to four places and always prints four decimals with a dot, e.g. 1.23456 gives
      /// "1.2346" and 2 gives "2.0000".
      /// </summary>
      static string txt(double d) => Math.Round(d, 4).ToString("F4", s_culturalInfo);
      static string txt(XYZ pt) => "X=" + txt(pt.X) + ",Y=" + txt(pt.Y) + ",Z=" + txt(pt.Z);
      static string txt(Curve cv) => txt(RvtCurve.create(cv));

      /// <summary>
      /// Unbound curves return a fixed message because endpoints and derivatives are read only for
      /// bound curves.
      /// </summary>
      static string txt(IGeoCurve cv)
      {
         if (!cv.IsBound) return "UnBound curve.";
         // A composite curve prints each part on its own line through txt(Curve), so every part
         // gets its own endpoint and derivative lines.
         if (cv is CurveByParts)
         {
            List<string> cvAsStringList = new List<string>();
            foreach (Curve cvPart in (cv as CurveByParts).Curves)
            {
               string t = txt(cvPart);
               cvAsStringList.Add(t);
            }
            return string.Join("\n", cvAsStringList);
         }


         // The "EndPoint(0.5)" entry is the curve evaluated at 0.5, not a stored endpoint.
         string pointAsString = "EndPoint(0) -> " + txt(cv.getEndPoint(0)) + ", EndPoint(1) -> " + txt(cv.getEndPoint(1)) + ", EndPoint(0.5) -> " + txt(cv.evaluate(0.5));
         // Each derivative uses the first-derivative vector BasisX, normalized, so it shows only
         // the tangent direction at parameters 0, 1 and 0.5.
         string derivatAsString = "Derivative(0) -> " + txt(cv.computeDerivatives(0.0).BasisX.Normalize()) +
            ", Derivative(1) -> " + txt(cv.computeDerivatives(1.0).BasisX.Normalize()) +
            ", Derivative(0.5) -> " + txt(cv.computeDerivatives(0.5).BasisX.Normalize());

         return pointAsString + "\n" + derivatAsString;
      }

      static string txt(Autodesk.Revit.DB.Edge ed) => txt(ed.AsCurve());

      static string txt(Autodesk.Revit.DB.Solid sd)
      {
         // Volume, surface area and centroid go through string.Format without the txt helpers,
         // while the box goes through txt(BoundingBoxXYZ); every edge is then appended as a curve
         // on its own line.
         string result = string.Format("Volume={0}, SurfaceArea={1}, Centroid={2}, Bbox: {3}", sd.Volume, sd.SurfaceArea, sd.ComputeCentroid(), txt(sd.GetBoundingBox()));
         for (int i = 0; i < sd.Edges.Size; i++)
         {
            result += string.Format("\n Edge[{0}]: ", i) + txt(sd.Edges[i]);
         }
         return result;
      }

      /// <summary>
      /// Max and min come from GeometryExtensions with the flag true, while the origin is taken
      /// from the box's transform.
      /// </summary>
      static string txt(BoundingBoxXYZ bbox) => " max [ " + txt(GeometryExtensions.max(bbox, true)) + " ], min [ " + txt(GeometryExtensions.min(bbox, true)) + " ], origin [" + txt(bbox.Transform.Origin) + "]";

      static string txt(Autodesk.Revit.DB.Location loc)
      {
         if (loc is LocationPoint)
         {
            LocationPoint lpt = (LocationPoint)loc;
            // The rotation is written by string.Format without the txt helper.
            return string.Format(" LocationPoint [ {0} ], Rotation [ {1} ]]", txt(lpt.Point), lpt.Rotation);
         }

         if (loc is LocationCurve)
         {
            LocationCurve lcv = (LocationCurve)loc;
            // A curve location is printed in full through txt(Curve), under the same
            // "LocationPoint" label used for point locations.
            return " LocationPoint [ " + txt(lcv.Curve) + "]";
         }

         // Any other kind of location returns an empty string, so the "Location:" line is written
         // with nothing after it.
         return string.Empty;
      }

      /// <summary>
      /// Returns null for an invalid material id, a lookup that yields no Material, or a material
      /// named "Default", and in each case the Material line is left out.
      /// </summary>
      Material getMaterial(Element element)
      {
         ElementId materialElementId = MaterialHelper.getElementMaterial(element);
         if (materialElementId == ElementId.InvalidElementId)
            return null;

         Material material = DocumentHelper.getElement<Material>(m_revitDocument, materialElementId);
         if (material == null || material.Name == "Default")
            return null;

         return material;
      }

      private Autodesk.Revit.DB.Document m_revitDocument;
      private Autodesk.Revit.UI.UIDocument m_UIrevitDocument;

      /// <summary>
      /// Shared by every txt helper, so numbers and points in the report are formatted the same
      /// regardless of the machine's regional settings.
      /// </summary>
      static readonly CultureInfo s_culturalInfo = CultureInfo.InvariantCulture;
   }
}
