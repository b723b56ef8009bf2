/*
 * Classifies reinforcement bars and fabric sheets by where they sit in a wall or floor host, and
 * supplies rebar utilities built on that result. The public defineRelativeLocation overloads take
 * a sample point on the bar and cast rays both ways along the host normal from
 * defineElementNormal; the nearer face gives the side. Unless defLayer is false, they then build
 * influence outlines for the bars in the host, project them onto one plane and let defineLayer
 * compare depths with overlapping neighbours. The resulting RelativeLocation code feeds
 * getRevitLayerName and the spacing and hook-orientation lookups for area systems. Other members
 * set layouts, read covers, add or remove bend radii, find damaged bars, create containers and
 * read divided-surface grid lines. No static state is kept, and layer settings are read from the
 * document on each call unless a LayerParameterData is passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

//----
using BrareRio.Revit;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.ExtensionMethods;

using RvtDB = Autodesk.Revit.DB;
using UiCmdData = Autodesk.Revit.UI.ExternalCommandData;
using UiEvtData = Autodesk.Revit.UI.Events.DocumentOpenedEventArgs;

using BrareRio.DBUtils;
using BrareRio.Utils;
using Math = BrareRio.Utils.Math;
using RvtSt = Autodesk.Revit.DB.Structure;

namespace BrareRio.Revit.Reinforcement
{
    /// <summary>
    /// Static helpers that sort reinforcement into layers, read host cover and area-system
    /// settings, and add or remove bend radii. Several methods open a subtransaction, regenerate
    /// the document or delete elements, so those need an open transaction.
    /// </summary>
    public static class ReinforcementHelper
    {
        public const String c_FreeFormContainerTypeName = "BrareRio_FreeForm_Rebar";
        public const String c_DistributeContainerTypeName = "BrareRio_General";
        public const String c_namePrefix4Detail99 = "BrareRio_Detail_RebarShape_99_ID_";
        public const String c_namePrefix4FabricDetail = "BrareRio_Detail_FabricShape_ID_";
        public const String c_namePrefix4TableSegmentLength = "BrareRio_Annotation_SegmentLengths_ID_";

        #region layer definition

        /// <summary>
        /// Bit flags in three groups: side (1, 2), layer (16, 32) and host kind (256, 512). Named
        /// members are OR-combinations. For example, T1 = 1 | 16 | 256 = 273 and Top = 1 | 256 =
        /// 257, so Top carries no layer bit.
        /// </summary>
        [Flags]
        public enum RelativeLocation
        {
            Undefined        = 0,
            TopOrExterior    = 1,
            BottomOrInterior = 2,

            /// <summary>
            /// FirstLayer marks the row nearest the face on the bar's side, and OtherLayer marks
            /// any row behind it, as decided by defineLayer.
            /// </summary>
            FirstLayer       = 16,
            OtherLayer       = 32,

            Slab             = 256,
            Wall             = 512,
            /// <summary>
            /// Full codes have one bit from each group. Test one group with a mask, as in (loc
            /// &amp; TopOrExterior) == TopOrExterior, never with ==, because a located bar usually
            /// carries extra bits.
            /// </summary>
            T1               = TopOrExterior    | FirstLayer | Slab,
            T2               = TopOrExterior    | OtherLayer | Slab,
            B1               = BottomOrInterior | FirstLayer | Slab,
            B2               = BottomOrInterior | OtherLayer | Slab,
            E1               = TopOrExterior    | FirstLayer | Wall,
            E2               = TopOrExterior    | OtherLayer | Wall,
            I1               = BottomOrInterior | FirstLayer | Wall,
            I2               = BottomOrInterior | OtherLayer | Wall,

            /// <summary>
            /// Side-and-host codes without a layer bit. defineRelativeLocation returns these when
            /// defLayer is false, when the element is a fabric sheet, or when no layer step runs.
            /// </summary>
            Top              = TopOrExterior    | Slab,
            Bottom           = BottomOrInterior | Slab,
            Exterior         = TopOrExterior    | Wall,
            Interior         = BottomOrInterior | Wall,
        }

        //-------------------

        public static String getRevitLayerName(RelativeLocation location, RvtDB.Element hostElement)
        {
            // Throwaway ref target. Callers of this overload get only the layer name, never the
            // alternate flag.
            Boolean b = false;
            return ReinforcementHelper.getRevitLayerName(location, hostElement, ref b);
        }

        //-------------------

        public static String getRevitLayerName(RelativeLocation location, RvtDB.Element hostElement, ref Boolean isAlternate, Boolean isRebar = true, LayerParameterData data = null)
        {
            RvtDB.Document revitDoc  = hostElement.Document;
            // Without a settings object, the stored one is read from the document's user
            // dictionary under a fixed key. A missing or invalid entry is replaced by a default
            // LayerParameterData, so data is non-null from here on. Callers naming many bars can
            // read it once and pass it in to skip this read.
            if (data == null)
            {
                UserDictionaryAccess access = new UserDictionaryAccess(revitDoc);
                access.deserializeFromDictionary<LayerParameterData>("BrareRio_3DRC_LayerParameterData", out data);
                data = (data == null || !data.isValid()) ? new LayerParameterData() : data;
            }
            // Set before the early returns, so every return path leaves isAlternate defined. For
            // an undefined location or a non-wall, non-floor host, it stays the undefined-layer
            // flag.
            isAlternate = data.UndefinedLayerCheck;

            // Undefined, for example for a bar whose rays missed a face, takes the undefined layer
            // name, with the flag already set above.
            if (location == RelativeLocation.Undefined)
                return data.UndefinedLayer;

            // Exact type comparison, so only Wall and Floor themselves pass; a subclass would not.
            // Any other host maps to the undefined layer whatever the location is.
            if ((hostElement.GetType() != typeof(RvtDB.Wall))
                && (hostElement.GetType() != typeof(RvtDB.Floor)))
                return data.UndefinedLayer;
            
            // Only the twelve named full or side-and-host codes reach the table lookup. For
            // example, T1 (273) and Top (257) pass, while a bare TopOrExterior (1) goes to the
            // default branch.
            switch (location)
            {
                case RelativeLocation.T1:
                case RelativeLocation.T2:
                case RelativeLocation.B1:
                case RelativeLocation.B2:
                case RelativeLocation.E1:
                case RelativeLocation.E2:
                case RelativeLocation.I1:
                case RelativeLocation.I2:
                case RelativeLocation.Top:
                case RelativeLocation.Bottom:
                case RelativeLocation.Exterior:
                case RelativeLocation.Interior:
                    break;

                // Codes that are not named T1 through Interior, such as FirstLayer alone, return
                // the enum's own text instead of a configured layer. For a [Flags] enum, an
                // unnamed combination prints as a comma-separated list of names.
                default:
                    return location.ToString();
            }

            // Rebar and fabric sheets keep separate name tables, so the same location can map to
            // different layers for each.
            Dictionary<RelativeLocation, String> dict = isRebar ? data.RebarLayers : data.FabricSheetLayers;
            // The name table is keyed by the exact code, so T1 and Top are separate entries. A bar
            // without a layer bit looks up the side-and-host entry.
            Boolean success = dict.TryGetValue(location, out var layer);
            if (!success)
            {
                layer = data.UndefinedLayer;
            }

            Dictionary<RelativeLocation, Boolean> dictCheck = isRebar ? data.RebarLayersCheck : data.FabricSheetLayersCheck;
            // The check flag is looked up separately from the name, so a location can have a name
            // but no flag. In that case the undefined-layer flag is used.
            success = dictCheck.TryGetValue(location, out isAlternate);
            if (!success)
            {
                isAlternate = data.UndefinedLayerCheck;
            }

            return layer;
        }

        //-------------------

        public static RelativeLocation getRelativeLayer(RvtDB.Document revitDoc, String layer, Boolean isRebar = true, LayerParameterData data = null)
        {
            // Same default loading as getRevitLayerName, so both directions of the mapping see the
            // same settings when data is not passed.
            if (data == null)
            {
                UserDictionaryAccess access = new UserDictionaryAccess(revitDoc);
                access.deserializeFromDictionary<LayerParameterData>("BrareRio_3DRC_LayerParameterData", out data);
                data = (data == null || !data.isValid()) ? new LayerParameterData() : data;
            }

            Dictionary<RelativeLocation, String> dict = isRebar ? data.RebarLayers : data.FabricSheetLayers;

            // Reverse lookup by exact, case-sensitive string equality. If several locations share
            // one layer name, the first in the dictionary's enumeration order is returned. A name
            // that matches none gives Undefined.
            foreach (var location in dict)
            {
                if (location.Value == layer)
                    return location.Key;
            }
            return RelativeLocation.Undefined;
        }
        #endregion

        #region ElementFunctions

        public static List<RvtSt.RebarBarType> findRebarTypes(this RvtDB.Document revitDoc)
        {
            List<RvtSt.RebarBarType> rebarBarTypes = new List<RvtSt.RebarBarType>();
            // The collector keeps only element types of class RebarBarType, and the as-cast guard
            // then adds each one. A document without bar types gives an empty list, not null.
            // Unlike the two finders below, this one is an extension method on Document.
            RvtDB.FilteredElementCollector fElem = new RvtDB.FilteredElementCollector(revitDoc);
            fElem.OfClass(typeof(RvtSt.RebarBarType)).WhereElementIsElementType();

            foreach (RvtDB.Element elem in fElem)
            {
                var type = elem as RvtSt.RebarBarType;

                if (type != null)
                {
                    rebarBarTypes.Add(type);
                }
            }
            return rebarBarTypes;
        }

        //-------------------

        public static List<RvtSt.AreaReinforcementType> findAreaReinforcementTypes(RvtDB.Document revitDoc)
        {
            List<RvtSt.AreaReinforcementType> rebarAreaReinforcementTypes = new List<RvtSt.AreaReinforcementType>();
            // Same collector pattern as findRebarTypes, here for area reinforcement types. The
            // result may be empty.
            RvtDB.FilteredElementCollector fElem = new RvtDB.FilteredElementCollector(revitDoc);

            fElem.OfClass(typeof(RvtSt.AreaReinforcementType)).WhereElementIsElementType();
            foreach (RvtDB.Element elem in fElem)
            {
                var type = elem as RvtSt.AreaReinforcementType;
                if (type != null)
                {
                    rebarAreaReinforcementTypes.Add(type);
                }
            }
            return rebarAreaReinforcementTypes;
        }

        //-------------------

        public static List<RvtSt.FabricSheetType> findFabricSheetTypes(RvtDB.Document revitDoc)
        {
            List<RvtSt.FabricSheetType> rebarFabricSheetTypes = new List<RvtSt.FabricSheetType>();
            // Same collector pattern, here for fabric sheet types.
            RvtDB.FilteredElementCollector fElem = new RvtDB.FilteredElementCollector(revitDoc);

            fElem.OfClass(typeof(RvtSt.FabricSheetType)).WhereElementIsElementType();
            foreach (RvtDB.Element elem in fElem)
            {
                var type = elem as RvtSt.FabricSheetType;
                if (type != null)
                {
                    rebarFabricSheetTypes.Add(type);
                }
            }
            return rebarFabricSheetTypes;
        }

        //-------------------

        public static Boolean isValidElement4Layers(RvtDB.Element hElement)
        {
            // Exact type test, matching the check inside getRevitLayerName.
            Type t = hElement.GetType();
            // Callers can test this before calling defineElementNormal or getRevitLayerName. For
            // any other host, the first throws and the second returns the undefined layer.
            return t == typeof(RvtDB.Wall) || t == typeof(RvtDB.Floor);
        }

        //-------------------
        public static ReinforcementHelper.RelativeLocation defineRelativeLocation(IRebarElement rebar, Boolean defLayer = true, List<Tuple<ReinforcementHelper.ReinforcementGeoData2d, List<RvtDB.Curve>, RvtDB.BoundingBoxXYZ>> sourceData = null)
        {
            // Centreline curves are read once and passed to areRebarCurvesValid, so the validation
            // does not fetch them again.
            System.Collections.Generic.IList<RvtDB.Curve> cvLoops = rebar.GetCenterlineCurves(false, true, true, false, 0);

            //----
            if (!areRebarCurvesValid(rebar, cvLoops))
            {
                return RelativeLocation.Undefined;
            }
            //----
            RvtDB.XYZ barPoint =cvLoops.First().GetEndPoint(0);
            // Bars with a valid geometry take their side from a single sample point, so a bar that
            // crosses the mid-plane is classified by where its first curve starts.
            ReinforcementHelper.RelativeLocation retLocation = defineRelativeLocation(rebar.Element, barPoint, rebar.GetHostId(), rebar.Document,
                                                                                      defLayer, sourceData);
            return retLocation;
        }

        //-------------------

        public static ReinforcementHelper.RelativeLocation defineRelativeLocation(RvtSt.RebarInSystem rebar, Boolean defLayer = true, List<Tuple<ReinforcementHelper.ReinforcementGeoData2d, List<RvtDB.Curve>, RvtDB.BoundingBoxXYZ>> sourceData = null)
        {
            // RebarInSystem uses its own centerline overload. Validation still goes through the
            // IRebarElement wrapper so the plane test is the same as for other bars.
            System.Collections.Generic.IList<RvtDB.Curve> cvLoops = rebar.GetCenterlineCurves(false, true, true);

            //----
            if (!areRebarCurvesValid(new IRebarElement(rebar), cvLoops))
            {
                return RelativeLocation.Undefined;
            }
            //----
            RvtDB.XYZ barPoint  = cvLoops.First().GetEndPoint(0);
            // The RebarInSystem is passed as the element, so the private overload finds it by its
            // own id among the host's bar data.
            ReinforcementHelper.RelativeLocation retLocation = defineRelativeLocation(rebar, barPoint, rebar.GetHostId(), rebar.Document,
                                                                                      defLayer, sourceData);
            return retLocation;
        }

        //-------------------

        public static ReinforcementHelper.RelativeLocation defineRelativeLocation(RvtSt.FabricSheet mesh, Boolean defLayer = true, List<Tuple<ReinforcementHelper.ReinforcementGeoData2d, List<RvtDB.Curve>, RvtDB.BoundingBoxXYZ>> sourceData = null)
        {
            // Fabric sheets use the first wire centerline as the sample. A sheet with no wires is
            // Undefined. Sheets never get a layer bit, because the private overload returns before
            // the layer step for FabricSheet.
            System.Collections.Generic.IList<RvtDB.Curve> cvLoops = mesh.GetWireCenterlines();
            //----

            if (cvLoops.Count == 0)
            {
                return RelativeLocation.Undefined;
            }
            //----
            RvtDB.XYZ barPoint = cvLoops.First().GetEndPoint(0);

            // Fabric sheets expose HostId as a property, unlike the GetHostId call used for bars.
            ReinforcementHelper.RelativeLocation retLocation = defineRelativeLocation(mesh, barPoint, mesh.HostId, mesh.Document,
                                                                                      defLayer, sourceData);
            return retLocation;
        }

        //-------------------

        public static ReinforcementHelper.RelativeLocation defineRelativeLocation(RvtDB.Element rfcElement, Boolean defLayer = true, List<Tuple<ReinforcementHelper.ReinforcementGeoData2d, List<RvtDB.Curve>, RvtDB.BoundingBoxXYZ>> sourceData = null)
        {
            // Containers whose type name decodes with bit 2048 set fail this test. They fall
            // through to the exception below instead of being classified.
            Func<RvtSt.RebarContainer, Boolean> isValidSingleRebar = delegate (RvtSt.RebarContainer c)
            {
                SOFRebarContainerType.Type type = SOFRebarContainerType.getType(c.Name);
                Int32 cFreeFormBar = 2048;
                return !(((Int32)type & cFreeFormBar) == cFreeFormBar);
            };
            //----
            if (rfcElement.GetType() == typeof(RvtSt.Rebar))
            {
                return ReinforcementHelper.defineRelativeLocation(new IRebarElement(rfcElement), defLayer, sourceData);
            }
            else if (rfcElement.GetType() == typeof(RvtSt.RebarInSystem))
            {
                return ReinforcementHelper.defineRelativeLocation(rfcElement as RvtSt.RebarInSystem, defLayer, sourceData);
            }
            else if (rfcElement.GetType() == typeof(RvtSt.FabricSheet))
            {
                return ReinforcementHelper.defineRelativeLocation(rfcElement as RvtSt.FabricSheet, defLayer, sourceData);
            }
            else if ((rfcElement.GetType() == typeof(RvtSt.RebarContainer)) 
                && (isValidSingleRebar(rfcElement as RvtSt.RebarContainer)))
            {
                return ReinforcementHelper.defineRelativeLocation(new IRebarElement(rfcElement), defLayer, sourceData);
            }

            throw new System.Exception("Non supported reinforcement type.");
        }

        //-------------------

        private static Tuple<ReinforcementHelper.ReinforcementGeoData2d,
                            List<RvtDB.Curve>, RvtDB.BoundingBoxXYZ> computeInPlaneReinforcementData(ReinforcementHelper.ReinforcementGeoData2d tInfo, RvtDB.Plane workPlane)
        {
            // The outline is moved rigidly onto the work plane and then boxed in model axes. The
            // overlap filter in the private defineRelativeLocation compares these boxes, and the
            // crossing and inclusion tests use the projected curves.
            List<RvtDB.Curve> pjCurves = projectCurves2Plane(workPlane, tInfo.aCurves, tInfo.normal);
            RvtDB.BoundingBoxXYZ bBox = GeomFunc.getOrientedBoundingBox(pjCurves, RvtDB.Transform.Identity);
            var tupleInfo = new Tuple<ReinforcementHelper.ReinforcementGeoData2d,
                                      List<RvtDB.Curve>, RvtDB.BoundingBoxXYZ>(tInfo, pjCurves,bBox);
            return tupleInfo;
        }

        //-------------------

        public static List<Tuple<ReinforcementHelper.ReinforcementGeoData2d,
                            List<RvtDB.Curve>, RvtDB.BoundingBoxXYZ>> computeInPlaneReinforcementData(List<ReinforcementHelper.ReinforcementGeoData2d> tInfo, RvtDB.Plane workPlane)
        {
            // Gives one triple per input, in input order. Callers classifying many bars in one
            // host can build this list once and pass it as sourceData, which avoids collecting and
            // projecting every bar again for each bar classified.
            List<Tuple<ReinforcementHelper.ReinforcementGeoData2d, 
                       List<RvtDB.Curve>, RvtDB.BoundingBoxXYZ>> infoSeriesInPlane = new List<Tuple<ReinforcementHelper.ReinforcementGeoData2d,
                                                                                                    List<RvtDB.Curve>, RvtDB.BoundingBoxXYZ>>();
            foreach (ReinforcementHelper.ReinforcementGeoData2d rb in tInfo)
            {
                Tuple<ReinforcementHelper.ReinforcementGeoData2d, List<RvtDB.Curve>, RvtDB.BoundingBoxXYZ> tupleInfo = ReinforcementHelper.computeInPlaneReinforcementData(rb, workPlane);
                infoSeriesInPlane.Add(tupleInfo);
            }
            return infoSeriesInPlane;
        }

        //-------------------

        private static ReinforcementHelper.RelativeLocation defineRelativeLocation(RvtDB.Element rfcElement, RvtDB.XYZ barPoint,
                                                                                   RvtDB.ElementId hostId, RvtDB.Document revitDoc, Boolean defLayer,
                                                                                   List<Tuple<ReinforcementHelper.ReinforcementGeoData2d, List<RvtDB.Curve>, RvtDB.BoundingBoxXYZ>> sourceData)
        {
            RvtDB.Element hElement = DocumentHelper.getElement(revitDoc, hostId);
            // A host that cannot be found leaves the bar unclassified; it does not throw.
            if (hElement == null)
            {
                return RelativeLocation.Undefined;
            }
            // The ray along the normal finds the face on the normal's side, and the ray against it
            // finds the opposite face. Which real face counts as top or exterior therefore follows
            // the sign of this vector.
            RvtDB.XYZ normal = defineElementNormal(hElement);
            // The ray length only has to exceed the host thickness. A host thicker than 1000
            // internal units would miss its far face and stay Undefined.
            RvtDB.Line line2Ent = RvtDB.Line.CreateBound(barPoint, barPoint + normal * 1000);
            RvtDB.Line line2Outter = RvtDB.Line.CreateBound(barPoint, barPoint + normal * (-1) * 1000);
            //----
            FaceCollector fColEnt = new FaceCollector();
            // Faces come from the host's geometry with default options, and the loop below treats
            // every collected object as a Face.
            IList<RvtDB.GeometryObject> geomObjsEnt = fColEnt.collectGeometryObjects(hElement.get_Geometry(new RvtDB.Options()));

            // -1 means no face has been found yet on that side. Real distances are absolute values
            // and so never negative, which is what the isGreaterOrEqual(…, 0) tests rely on.
            double distEnt = -1;
            double distOutter = -1;

            RvtDB.Plane pln2Ent = null;
            RvtDB.Plane pln2Outter = null;

            foreach (RvtDB.Face face in geomObjsEnt)
            {
                // Each face is replaced by its tangent plane at UV (0,0). Curved faces are
                // therefore judged by an infinite plane at that point, and a plane far from the
                // bar can still be crossed by the ray.
                RvtDB.Plane pl = RvtDB.Plane.CreateByNormalAndOrigin(face.ComputeNormal(RvtDB.UV.Zero), face.Evaluate(RvtDB.UV.Zero));
                // The forward ray is tested first, so a plane met by both rays, such as one
                // through the bar point itself, counts on the forward side only.
                if (CurveGeometryHelper.intersectsPlane(line2Ent, pl))
                {
                    distEnt = System.Math.Abs(GeometryHelper.distanceToPlane(pl, barPoint));
                    pln2Ent = pl;
                    // The loop stops once both sides have a plane. With several faces on one side,
                    // the last matching face before that point sets the distance, so face order
                    // from the collector matters.
                    if (Math.isGreaterOrEqual(distOutter, 0))
                    {
                        break;
                    }
                }
                else if (CurveGeometryHelper.intersectsPlane(line2Outter, pl))
                {
                    distOutter = System.Math.Abs(GeometryHelper.distanceToPlane(pl, barPoint));
                    pln2Outter = pl;
                    if (Math.isGreaterOrEqual(distEnt, 0))
                    {
                        break;
                    }
                }
            }
            RelativeLocation retLocation = RelativeLocation.Undefined;
            // Both sides must be found; a ray that misses on either side leaves the result
            // Undefined, with no side or host bit.
            if (Math.isGreaterOrEqual(distEnt, 0) && Math.isGreaterOrEqual(distOutter, 0))
            {
                // The nearer face decides the side. For example, distEnt 0.1 and distOutter 0.4
                // give TopOrExterior; with a Wall host the code becomes 1 | 512 = 513, which is
                // Exterior. Equal distances do not satisfy isLess and so give BottomOrInterior.
                retLocation = Math.isLess(distEnt, distOutter) ? RelativeLocation.TopOrExterior : RelativeLocation.BottomOrInterior;
                // The host bit follows the exact type: only Wall gives Wall, and every other host
                // gives Slab.
                retLocation |= hElement.GetType() == typeof(RvtDB.Wall) ? RelativeLocation.Wall : RelativeLocation.Slab;
            }

            // The Undefined test keeps a bar with no side from receiving a lone layer bit, which
            // getRevitLayerName would not treat as a named code.
            if (!defLayer || rfcElement.GetType() == typeof(RvtSt.FabricSheet) || (retLocation == RelativeLocation.Undefined))
            {
                return retLocation;
            }
            //----
            Tuple<ReinforcementHelper.ReinforcementGeoData2d, List<RvtDB.Curve>, RvtDB.BoundingBoxXYZ> tBarInfo;
            IEnumerable<Tuple<ReinforcementHelper.ReinforcementGeoData2d, List<RvtDB.Curve>, RvtDB.BoundingBoxXYZ>> bCol;

            // Without precomputed data, every bar in the host is collected and projected on a
            // plane through the origin with the host normal. The bar being tested must be among
            // them, or it is logged and returned with side and host bits only.
            if (sourceData == null)
            {
                List<ReinforcementHelper.ReinforcementGeoData2d> dataSeries = getReinforcementInElement(hElement);
                // Bars are matched by integer id, so the tested bar is left out of its own
                // neighbour set while its own outline comes from the same data.
                List<ReinforcementHelper.ReinforcementGeoData2d> otherBarInfo = dataSeries.Where(rb => rb.barId.IntegerValue != rfcElement.Id.IntegerValue).ToList();
                ReinforcementHelper.ReinforcementGeoData2d targetBarInfo = dataSeries.FirstOrDefault(rb => rb.barId.IntegerValue == rfcElement.Id.IntegerValue);
                // ReinforcementGeoData2d is a struct, so FirstOrDefault returns a default value
                // with a null barId, not null itself. That null barId marks "not found".
                if (targetBarInfo.barId == null)
                {
                    Application.Instance.logError(String.Format("No target Rebar info found in set. RebarId: {0}, HostId{1}", rfcElement.Id.IntegerValue, hostId.IntegerValue));
                    return retLocation;
                }
                RvtDB.Plane workPlane = RvtDB.Plane.CreateByNormalAndOrigin(normal, RvtDB.XYZ.Zero);
                tBarInfo = computeInPlaneReinforcementData(targetBarInfo, workPlane);
                bCol = otherBarInfo.Select(rb => computeInPlaneReinforcementData(rb, workPlane)).ToList();
            }
            else
            {
                // With sourceData, the caller's projection is reused as given. The tested bar must
                // be in sourceData, or tBarInfo stays null and the box filter below fails.
                bCol = sourceData.Where(rb => rb.Item1.barId.IntegerValue != rfcElement.Id.IntegerValue).ToList();
                tBarInfo = sourceData.FirstOrDefault(rb => rb.Item1.barId.IntegerValue == rfcElement.Id.IntegerValue);
            }
            // Only neighbours whose projected box overlaps the tested bar are considered, which
            // keeps the curve tests cheap.
            bCol = bCol.Where(b => b.Item3.intersects(tBarInfo.Item3)).ToList(); // bBox intersects
            //---
            // intersecting curces
            var setIntCvs = bCol.Where(rfc => ReinforcementHelper.intersectCurves(tBarInfo.Item2, rfc.Item2));

            //---
            // inclusion curves
            var setInclCvs = bCol.Where(rfc => CurveGeometryHelper.isPointInPlanarRegion(tBarInfo.Item2.First().GetEndPoint(0), rfc.Item2)).ToList();
            //---
            var LayerInclCvs = bCol.Where(rfc => CurveGeometryHelper.isPointInPlanarRegion(rfc.Item2.First().GetEndPoint(0), tBarInfo.Item2)).ToList();
            //---
            // Union of influence
            setIntCvs = setIntCvs.Concat(setInclCvs).Concat(LayerInclCvs).Distinct(new RfcDataTupleComparer());

            // select plane and find type
            RvtDB.Plane cmpPlane = (retLocation & RelativeLocation.TopOrExterior) == RelativeLocation.TopOrExterior ? pln2Ent : pln2Outter;
            // A bar with no overlapping, crossing or enclosing neighbour counts as first layer.
            // Otherwise the neighbours decide.
            if (setIntCvs.Any())
            {
                retLocation |= ReinforcementHelper.defineLayer(tBarInfo.Item1, cmpPlane, setIntCvs);
            }
            else
            {
                retLocation |= RelativeLocation.FirstLayer;
            }

            return retLocation;
        }

        //-------------------

        private static ReinforcementHelper.RelativeLocation defineLayer(ReinforcementHelper.ReinforcementGeoData2d testRfc, RvtDB.Plane compPlane, IEnumerable<Tuple<ReinforcementHelper.ReinforcementGeoData2d, List<RvtDB.Curve>, RvtDB.BoundingBoxXYZ>> otherRfc)
        {
            // Uses the start point of each outline's first curve. Bars inclined towards the face
            // are measured at that corner only.
            var mDist = otherRfc.Min(item => System.Math.Abs(GeometryHelper.distanceToPlane(compPlane, item.Item1.aCurves.First().GetEndPoint(0))) + (item.Item1.diameter * 0.5));
            // Distances use the unprojected outlines in Item1, because the projected curves lie in
            // the work plane and carry no depth. The caller checks Any first, so Min never runs on
            // an empty sequence, where it would throw.
            double tDist = System.Math.Abs(GeometryHelper.distanceToPlane(compPlane, testRfc.aCurves.First().GetEndPoint(0))) - (testRfc.diameter * 0.5);
            //
            if (Math.isLess(tDist, mDist))
            {
                // The neighbours' far edge is compared with the tested bar's near edge. For
                // example, a neighbour 0.10 from the face with diameter 0.02 gives mDist 0.11, and
                // a tested bar at 0.05 with diameter 0.02 gives tDist 0.04, so it is first layer.
                // Two bars both at 0.10 give 0.09 against 0.11, so both count as first layer.
                return RelativeLocation.FirstLayer;
            }

            return RelativeLocation.OtherLayer;
        }

        //-------------------
        private static List<RvtDB.Curve> projectCurves2Plane(RvtDB.Plane plane, List<RvtDB.Curve> curves, RvtDB.XYZ normal)
        {
            // One transform is built from the outline's own normal and first point and then
            // applied to every curve. The outline keeps its shape and size and lies flat in the
            // plane when all its curves lie in the plane of that normal.
            RvtDB.Transform xForm = xForm2plane(plane, normal, curves.First().GetEndPoint(0));
            ///
            List<RvtDB.Curve> retCurves = curves.Select(cv => cv.CreateTransformed(xForm)).ToList();
            //
            return retCurves;
        }

        //-------------------

        private static Boolean areRebarCurvesValid(IRebarElement rebar, System.Collections.Generic.IList<RvtDB.Curve> curves = null, double tol = 1e-08)
        {
            // The bar is accepted in two cases. One is a single straight bar lying in the host
            // plane, with its direction orthogonal to the host normal. The other is any bar whose
            // own normal is parallel to the host normal within tol. A bar whose plane stands
            // across the host fails, and it is left out of both classification and neighbour data.
            RvtDB.Element hElement = DocumentHelper.getElement(rebar.Element.Document, rebar.GetHostId());
            if (hElement == null)
            {
                return false;
            }
            RvtDB.XYZ hostNormal = ReinforcementHelper.defineElementNormal(hElement);
            // Curves already read by the caller are reused. Only when none are passed are they
            // fetched here, with the same arguments the callers use.
            System.Collections.Generic.IList<RvtDB.Curve> cvLoops = curves ?? rebar.GetCenterlineCurves(false, true, true, false, 0);
            //----
            // bars on normale
            if (cvLoops.Count == 1 && (cvLoops.First() as RvtDB.Line) != null)
            {
                var ln = cvLoops.First() as RvtDB.Line;
                if (GeometryHelper.isOrthogonal(ln.Direction, hostNormal))
                {
                    return true;
                }
            }
            // tol applies only to this parallel test. The orthogonal test above uses
            // GeometryHelper's own default.
            if (GeometryHelper.isParallel(hostNormal, rebar.Normal, tol))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rigid transform that maps a plane with the given normal onto the target plane. It first
        /// rotates about normal × plane.Normal by the angle between them (skipped when they are
        /// already parallel), then translates along plane.Normal by the signed distance of the
        /// rotated point. For example, with parallel normals and the point 0.3 above the plane, the
        /// result is a pure shift of -0.3 along the plane normal.
        /// </summary>
        public static RvtDB.Transform xForm2plane(RvtDB.Plane plane, RvtDB.XYZ normal, RvtDB.XYZ ptInPlane)
        {
            RvtDB.Transform xTransf = RvtDB.Transform.Identity;

            if (!GeometryHelper.isParallel(normal, plane.Normal))
            {
                // CreateRotation about normal × plane.Normal, by the AngleTo result, which lies
                // between 0 and π, turns normal onto plane.Normal.
                xTransf = RvtDB.Transform.CreateRotation(normal.CrossProduct(plane.Normal), normal.AngleTo(plane.Normal));
            }
            RvtDB.XYZ movePlnPoint = xTransf.OfPoint(ptInPlane);
            //
            double dist = GeometryHelper.distanceToPlane(plane, movePlnPoint);
            // Multiply applies the rotation first and then the translation, so the distance is
            // measured after rotating.
            RvtDB.Transform xProjPln = RvtDB.Transform.CreateTranslation(-plane.Normal * dist);
            xTransf = xProjPln.Multiply(xTransf);
            //
            return xTransf;
        }

        //-------------------

        private static List<RvtDB.Curve> projectCurves2Plane(RvtDB.Plane plane, List<RvtDB.Curve> curves)
        {
            List<RvtDB.Curve> retCurves = new List<RvtDB.Curve>();
            foreach (RvtDB.Curve cv in curves)
            {
                var ptsOnPlane = GeometryHelper.orthoProjectIntoPlane(plane, cv);
                retCurves.AddRange(ReinforcementHelper.toCurveSet(ptsOnPlane));
            }
            return retCurves;
        }

        //-------------------

        private static List<RvtDB.Curve> toCurveSet(System.Collections.Generic.IList<RvtDB.XYZ> pts3d)
        {
            if (pts3d.Count < 2)
            {
                Debug.rvt_assert(false);
                return null;
            }
            List<RvtDB.Curve> retCurves = new List<RvtDB.Curve>();
            for (int ix = 0; ix < pts3d.Count - 1; ix++)
            {
                RvtDB.Curve cv = RvtDB.Line.CreateBound(pts3d[ix], pts3d[ix + 1]);
                retCurves.Add(cv);
            }
            return retCurves;
        }

        //-------------------

        private static Boolean intersectCurves(List<RvtDB.Curve> set_01, List<RvtDB.Curve> set_02)
        {
            // Returns at the first pair that is not Disjoint, so Overlap, Subset, Superset and
            // Equal all count as contact. Work grows with the product of the two curve counts, for
            // example sixteen pairs for two four-line outlines.
            foreach (RvtDB.Curve cv1 in set_01)
            {
                foreach (RvtDB.Curve cv2 in set_02)
                {
                    var rCode = cv1.Intersect(cv2);
                    if (rCode != RvtDB.SetComparisonResult.Disjoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        //-------------------

        public static RvtDB.XYZ defineElementNormal(RvtDB.Element hElement)
        {
            // Only exact Wall and Floor hosts are supported. For a wall, its Orientation vector is
            // returned as is.
            if (hElement.GetType() == typeof(RvtDB.Wall))
            {
                var wall = hElement as RvtDB.Wall;
                return wall.Orientation;
            }
            else if (hElement.GetType() == typeof(RvtDB.Floor))
            {
                // For a floor without a planar analytical surface, the normal is taken at the
                // bottom face under the box centre. For a sloped or warped floor this is only the
                // normal at that point.
                var analyF = hElement.GetAnalyticalModel() as RvtSt.AnalyticalModelSurface;
                if ((analyF == null) || !analyF.IsPlanar())
                {
                    RvtDB.BoundingBoxXYZ box = hElement.get_BoundingBox(null);
                    RvtDB.XYZ normal = (hElement as RvtDB.Floor).GetNormalAtVerticalProjectionPoint(box.center(), RvtDB.FloorFace.Bottom);
                    return normal;
                }
                // When the planar surface is already enabled, its plane is read directly without
                // touching the document.
                if (analyF.IsEnabled())
                {
                    return analyF.GetPlane().Normal;
                }
                // The analytical surface is switched on only to read its plane. Regenerate is
                // needed before GetPlane returns data, and the state is switched back afterwards.
                // This modifies the document, so it needs an open transaction.
                analyF.Enable(true);
                //
                hElement.Document.Regenerate();
                //
                RvtDB.XYZ normal2 = analyF.GetPlane().Normal;
                analyF.Enable(false);
                return normal2;
            }

            // Any other host throws, so getReinforcementInElement, areRebarCurvesValid and the
            // side test all need a wall or floor host. isValidElement4Layers tests for the same
            // two types.
            throw new System.Exception("Non supported Element type");
        }

        //-------------------

        public static List<ReinforcementHelper.ReinforcementGeoData2d> getReinforcementInElement(RvtDB.Element hElement)
        {
            //-
            // on the general plane where the rebar is allocated
            RvtDB.XYZ plateNormal = ReinforcementHelper.defineElementNormal(hElement);

            // Outlines are gathered in a fixed order: bars of area systems, bars of path systems,
            // sheets of fabric areas, free rebars, then containers. Bars that fail
            // areRebarCurvesValid are left out of the list.
            List<ReinforcementHelper.ReinforcementGeoData2d> dataSeries = new List<ReinforcementHelper.ReinforcementGeoData2d>();
            RvtSt.RebarHostData hostRfc = RvtSt.RebarHostData.GetRebarHostData(hElement);

            get2dReinforcementData(hostRfc.GetAreaReinforcementsInHost(), plateNormal, ref dataSeries);
            get2dReinforcementData(hostRfc.GetPathReinforcementsInHost(), plateNormal, ref dataSeries);
            get2dReinforcementData(hostRfc.GetFabricAreasInHost(), plateNormal, ref dataSeries);
            //---
            // single bars
            getRebarData(hostRfc.GetRebarsInHost().Select(bar => new IRebarElement(bar)).ToList(), plateNormal, ref dataSeries);
            getRebarData(hostRfc.GetRebarContainersInHost().Select(bar => new IRebarElement(bar)).ToList(), plateNormal, ref dataSeries);
            return dataSeries;
        }

        //-------------------
        private static void getRebarData(IEnumerable<IRebarElement> rfcElements, RvtDB.XYZ plateNormal, ref List<ReinforcementHelper.ReinforcementGeoData2d> dataSeries)
        {
            // Each bar adds at most one entry to dataSeries.
            foreach (IRebarElement rebar in rfcElements)
            {
                ReinforcementHelper.getReinforcementData(rebar, rebar.Document, plateNormal, ref dataSeries);
            }
        }

        //-------------------

        private static void getReinforcementData(IRebarElement rebar, RvtDB.Document revitDoc, RvtDB.XYZ hElemNormal, ref List<ReinforcementHelper.ReinforcementGeoData2d> dataSeries)
        {
            IList<RvtDB.Curve> cvLoops = rebar.GetCenterlineCurves(false, true, true, false, 0);
            if (!ReinforcementHelper.areRebarCurvesValid(rebar, cvLoops))
            {
                return;
            }
            // isSingleLine chooses between a strip built around one straight bar and an outline
            // built from the bar's shape.
            Boolean isSingleLine = (cvLoops.Count == 1 && cvLoops.First() as RvtDB.Line != null);
            ReinforcementHelper.ReinforcementGeoData2d tGeoInfo = new ReinforcementHelper.ReinforcementGeoData2d();
            tGeoInfo.barId = rebar.Element.Id;

            // The diameter comes from the bar type, and defineLayer later uses half of it to shift
            // depths.
            var barType = DocumentHelper.getElement<RvtSt.RebarBarType>(revitDoc, rebar.GetTypeId());
            tGeoInfo.diameter = barType.BarDiameter;

            RvtDB.Line dLine;
            List<RvtDB.Curve> defInflArea;
            // Three cases follow: a container, a bar with Single layout, and a distributed bar.
            // Each one sets the outline, its normal and the distribution line whose direction is
            // stored.
            if (rebar.BarClass == IRebarElement.RebarClass.RebarContainer)
            {
                // The container's path spans from the first item to the last, ItemsCount - 1.
                dLine = rebar.GetDistributionPath(0, rebar.RebarContainer.ItemsCount - 1);
                defInflArea = ReinforcementHelper.defineInfluenceAreaFromRebarContainer(rebar);
                if (defInflArea == null)
                {
                    Application.Instance.logError("cannot define Influence Area From RebarContainer");
                    return;
                }
                tGeoInfo.normal = GeometryHelper.calculateSurfaceNormal(defInflArea.curveSet2xyzSet());
            }
            else if (rebar.LayoutRule(0) == RvtSt.RebarLayoutRule.Single)
            {
                // The distribution line is read even for a single bar, because its direction sets
                // how the strip is widened and is stored as the data's direction.
                dLine = rebar.GetDistributionPath(-1, -1);
                if (isSingleLine)
                {
                    RvtDB.XYZ barNormalAtDir;
                    // If the bar runs along its own distribution path, the strip widens across the
                    // host instead: path × host normal, which lies in the host plane.
                    if (GeometryHelper.isParallel(((cvLoops.First() as RvtDB.Line).Direction), dLine.Direction))
                    {
                        barNormalAtDir = dLine.Direction.CrossProduct(hElemNormal).Normalize();
                    }
                    else
                    {
                        barNormalAtDir = dLine.Direction;
                    }
                    // A single straight bar gets a strip three diameters wide, centred on it. The
                    // host normal is stored instead of one computed from such a thin strip.
                    defInflArea = ReinforcementHelper.defineInfluenceAreaFromRebar(cvLoops.First(), barNormalAtDir, barType.BarDiameter);
                    tGeoInfo.normal = hElemNormal;
                }
                else
                {
                    // A single shaped bar uses its oriented box, projected onto the host plane
                    // through its first point, and its own normal is stored.
                    defInflArea = ReinforcementHelper.defineInfluenceAreaFromRebarInPlane(rebar, hElemNormal);
                    tGeoInfo.normal = rebar.Normal;
                }
            }
            else
            {
                dLine = rebar.GetDistributionPath(-1, -1);
                if (isSingleLine)
                {
                    // tGeoInfo.normal for these cases comes from the outline, so a degenerate
                    // outline gives a degenerate normal.
                    defInflArea = ReinforcementHelper.defineInfluenceAreaFromRebar(cvLoops.First(), dLine);
                }
                else
                {
                    // A distributed shaped bar uses the same box outline as the single case. Only
                    // the stored normal differs, as it is computed from the outline.
                    defInflArea = ReinforcementHelper.defineInfluenceAreaFromRebarInPlane(rebar, hElemNormal);
                }
                tGeoInfo.normal = GeometryHelper.calculateSurfaceNormal(defInflArea.curveSet2xyzSet());
            }
            // Every stored item needs a non-empty aCurves, because the layer step reads
            // aCurves.First() for all neighbours.
            tGeoInfo.aCurves = defInflArea;
            // The distribution line's direction is stored for every bar class, single bars
            // included.
            tGeoInfo.direction = dLine.Direction;

            dataSeries.Add(tGeoInfo);
        }

        //-------------------

        private static void get2dReinforcementData(IList<RvtSt.AreaReinforcement> rfcElements, RvtDB.XYZ hElemNormal, ref List<ReinforcementHelper.ReinforcementGeoData2d> dataSeries)
        {
            // Each area system is expanded into its RebarInSystem bars by id, and ids that do not
            // resolve are skipped.
            foreach (RvtSt.AreaReinforcement system in rfcElements)
            {
                IList<RvtDB.ElementId> sysBar = system.GetRebarInSystemIds();
                foreach (RvtDB.ElementId bar in sysBar)
                {
                    var elem = DocumentHelper.getElement<RvtSt.RebarInSystem>(system.Document, bar);
                    if (elem != null)
                    {
                        IRebarElement iTmpRebar = new IRebarElement(elem);
                        getReinforcementData(iTmpRebar, iTmpRebar.Document, hElemNormal, ref dataSeries);
                    }
                }
            }
        }

        //-------------------

        private static void get2dReinforcementData(IList<RvtSt.PathReinforcement> rfcElements, RvtDB.XYZ hElemNormal, ref List<ReinforcementHelper.ReinforcementGeoData2d> dataSeries)
        {
            // Same expansion for path systems.
            foreach (RvtSt.PathReinforcement path in rfcElements)
            {
                IList<RvtDB.ElementId> sysBar = path.GetRebarInSystemIds();
                foreach (RvtDB.ElementId bar in sysBar)
                {
                    var elem = DocumentHelper.getElement<RvtSt.RebarInSystem>(path.Document, bar);
                    if (elem != null)
                    {
                        IRebarElement iTmpRebar = new IRebarElement(elem);
                        getReinforcementData(iTmpRebar, iTmpRebar.Document, hElemNormal, ref dataSeries);
                    }
                }
            }
        }

        //-------------------
        private static void get2dReinforcementData(IList<RvtSt.FabricArea> rfcElements, RvtDB.XYZ hElemNormal, ref List<ReinforcementHelper.ReinforcementGeoData2d> dataSeries)
        {
            // Fabric areas are expanded into their sheets, and getReinforcementDataFabricSheet
            // reads each one.
            foreach (RvtSt.FabricArea fabric in rfcElements)
            {
                IList<RvtDB.ElementId> sheets = fabric.GetFabricSheetElementIds();
                foreach (RvtDB.ElementId sheet in sheets)
                {
                    var elem = DocumentHelper.getElement<RvtSt.FabricSheet>(fabric.Document, sheet);
                    if (elem != null)
                    {
                        ReinforcementHelper.getReinforcementDataFabricSheet(elem, hElemNormal, ref dataSeries);
                    }
                }
            }
        }

        //-------------------

        private static void getReinforcementDataFabricSheet(RvtSt.FabricSheet sheet, RvtDB.XYZ hElemNormal, ref List<ReinforcementHelper.ReinforcementGeoData2d> dataSeries)
        {
            // on the general plane where the rebar is allocated
            ReinforcementHelper.ReinforcementGeoData2d tGeoInfo = new ReinforcementHelper.ReinforcementGeoData2d();
            tGeoInfo.barId = sheet.Id;

            //-
            // the diameter
            RvtDB.ElementId fydIds = sheet.GetTypeId();
            var fsTypes = DocumentHelper.getElement<RvtSt.FabricSheetType>(sheet.Document, fydIds);
            if (fsTypes == null)
            {
                // Without a sheet type the diameter stays 0, so defineLayer treats the sheet as a
                // plane with no thickness.
                tGeoInfo.diameter = 0.0;
            }
            else
            {
                var majorWire = DocumentHelper.getElement<RvtSt.FabricWireType>(sheet.Document, fsTypes.MajorDirectionWireType);
                var mirWire = DocumentHelper.getElement<RvtSt.FabricWireType>(sheet.Document, fsTypes.MinorDirectionWireType);
                // The two wire diameters are summed because the wires cross in two stacked rows,
                // so the sheet's thickness is about both together. For example, 0.02 + 0.015 gives
                // 0.035.
                tGeoInfo.diameter = majorWire.WireDiameter + mirWire.WireDiameter;
            }

            //-
            // the path
            IList<RvtDB.Curve> majorCvs = sheet.GetWireCenterlines(RvtSt.WireDistributionDirection.Major);
            IList<RvtDB.Curve> minorCvs = sheet.GetWireCenterlines(RvtSt.WireDistributionDirection.Minor);

            List<RvtDB.Curve> dLine = new List<RvtDB.Curve>();
            // With wires in both directions, the outline is the rectangle spanned by the first
            // major wire and the first minor wire's length and direction. For example, a major
            // wire of length 2 and a minor wire of length 1.5 give a 2 by 1.5 rectangle.
            if (majorCvs.Any() && minorCvs.Any())
            {
                RvtDB.Line mLine = majorCvs.First() as RvtDB.Line;
                RvtDB.Line minorLine = minorCvs.First() as RvtDB.Line;
                if (mLine == null || minorLine == null)
                {
                    Debug.rvt_assert(false, "The centerlines are not defined as RvtDB.Line");
                    return;
                }
                double mLen = minorLine.Length;
                RvtDB.XYZ direction = minorLine.Direction;

                RvtDB.XYZ ptA = mLine.GetEndPoint(0);
                RvtDB.XYZ ptB = mLine.GetEndPoint(1);
                RvtDB.XYZ ptC = ptB + direction * mLen;
                RvtDB.XYZ ptD = ptA + direction * mLen;

                dLine.Add(RvtDB.Line.CreateBound(ptA, ptD));
                dLine.Add(RvtDB.Line.CreateBound(ptD, ptC));
                dLine.Add(RvtDB.Line.CreateBound(ptC, ptB));
                dLine.Add(RvtDB.Line.CreateBound(ptB, ptA));
                // The normal follows the wire order, major × minor, so its sign comes from the
                // sheet and not from the host.
                tGeoInfo.normal = mLine.Direction.CrossProduct(minorLine.Direction);
                tGeoInfo.direction = mLine.Direction;
            }
            else
            {
                // Without both wire sets, the outline is the oriented box of the sheet's geometry
                // in the sheet's own frame. That frame's X and Z axes become direction and normal.
                RvtDB.Transform dataTransf = sheet.GetSheetLocation();
                //----
                RvtDB.Options geoOpt = new RvtDB.Options() { DetailLevel = RvtDB.ViewDetailLevel.Fine, ComputeReferences = false, IncludeNonVisibleObjects = true };
                CurveCollector curCol = new CurveCollector();
                // Symbol curves are converted to instance coordinates so the box is built in model
                // space together with the sheet's transform.
                curCol.setConvertFromSymbolToInstanceCoordinates(true);
                RvtDB.GeometryElement geoSheet = sheet.get_Geometry(geoOpt);
                List<RvtDB.Curve> boundary = curCol.collectGeometryObjects(geoSheet).Select(it => it as RvtDB.Curve).ToList();
                RvtDB.BoundingBoxXYZ bBoxSheet = GeomFunc.getOrientedBoundingBox(boundary, dataTransf);
                List<RvtDB.Line> bBoxLines = GeomFunc.getBoundingBoxBorders(bBoxSheet);
                if (!bBoxLines.Any())
                {
                    Debug.rvt_assert(false, "The centerlines are not defined");
                    return;
                }
                dLine = bBoxLines.Select(it => it as RvtDB.Curve).ToList();
                tGeoInfo.direction = dataTransf.BasisX.Normalize();
                tGeoInfo.normal = dataTransf.BasisZ.Normalize();
            }
            tGeoInfo.aCurves = dLine;
            dataSeries.Add(tGeoInfo);
        }

        //-------------------

        private static List<RvtDB.Curve> defineInfluenceAreaFromRebar(RvtDB.Curve centerLine, RvtDB.Line dLine)
        {
            // Builds the closed loop A→D→C→B→A from the centreline's ends and the same ends moved
            // along the distribution line by its full length. For example, a bar of length 3
            // distributed over 1.2 gives a 3 by 1.2 rectangle that covers every bar of the set.
            List<RvtDB.Curve> defInflArea = new List<RvtDB.Curve>();
            //-
            //
            double mLen = dLine.Length;
            RvtDB.XYZ direction = dLine.Direction;
            RvtDB.XYZ topA = centerLine.GetEndPoint(0);
            RvtDB.XYZ topB = centerLine.GetEndPoint(1);
            RvtDB.XYZ bottomC = topB + direction * mLen;
            RvtDB.XYZ bottomD = topA + direction * mLen;

            defInflArea.Add(RvtDB.Line.CreateBound(topA, bottomD));
            defInflArea.Add(RvtDB.Line.CreateBound(bottomD, bottomC));
            defInflArea.Add(RvtDB.Line.CreateBound(bottomC, topB));
            defInflArea.Add(RvtDB.Line.CreateBound(topB, topA));

            return defInflArea;
        }

        //-------------------

        private static List<RvtDB.Curve> defineInfluenceAreaFromRebar(RvtDB.Curve centerLine, RvtDB.XYZ dPath, double diam)
        {
            //-
            List<RvtDB.Curve> defInflArea = new List<RvtDB.Curve>();
            //-
            RvtDB.XYZ direction = dPath;
            // Both ends are shifted back 1.5 diameters, and the strip is 3 diameters wide, centred
            // on the bar. For example, diameter 0.02 gives a strip 0.06 wide, from -0.03 to +0.03.
            // dPath is used as given, so its length scales the width; both callers pass a unit
            // vector.
            RvtDB.XYZ topA = centerLine.GetEndPoint(0) - direction * diam * 1.5;
            RvtDB.XYZ topB = centerLine.GetEndPoint(1) - direction * diam * 1.5;
            RvtDB.XYZ bottomC = topB + direction * diam * 3;
            RvtDB.XYZ bottomD = topA + direction * diam * 3;

            defInflArea.Add(RvtDB.Line.CreateBound(topA, bottomD));
            defInflArea.Add(RvtDB.Line.CreateBound(bottomD, bottomC));
            defInflArea.Add(RvtDB.Line.CreateBound(bottomC, topB));
            defInflArea.Add(RvtDB.Line.CreateBound(topB, topA));

            return defInflArea;
        }

        //-------------------

        private static List<RvtDB.Curve> defineInfluenceAreaFromRebarContainer(IRebarElement rebar)
        {
            // The loop runs along the top points forward, the last item's end curves, the bottom
            // points backward, then the first item's curves reversed, so all pieces follow one
            // direction around the container.
            List<RvtDB.Curve> flrPlanArea = new List<RvtDB.Curve>();
            if (rebar.BarClass != IRebarElement.RebarClass.RebarContainer)
            {
                return flrPlanArea; // empty
            }
            RvtSt.RebarContainer rc = rebar.RebarContainer;
            List<RvtDB.XYZ> topPts = new List<RvtDB.XYZ>();
            List<RvtDB.XYZ> botPts = new List<RvtDB.XYZ>();
            SofPair<IList<RvtDB.Curve>, IList<RvtDB.Curve>> endCurves = new SofPair<IList<RvtDB.Curve>, IList<RvtDB.Curve>>();
            // Each item gives the start of its first curve to topPts and the end of its last curve
            // to botPts. A distributed item also gives the same two points from its last bar
            // position. For example, two distributed items yield four top points.
            for (Int32 ix = 0; ix < rc.ItemsCount; ix++)
            {
                RvtSt.RebarContainerItem rci = rc.GetItem(ix);
                IList<RvtDB.Curve> cvLoops = rci.GetCenterlineCurves(false, true, true);
                // With one item, only the ix == 0 branch runs. Second is then filled only when
                // that item is distributed, through its offset copy.
                if (ix == 0)
                {
                    endCurves.First = cvLoops;
                }
                else if (ix == rc.ItemsCount - 1)
                {
                    endCurves.Second = cvLoops;
                }
                //----
                topPts.Add(cvLoops.First().GetEndPoint(0));
                botPts.Add(cvLoops.Last().GetEndPoint(1));
                if (rci.LayoutRule != RvtSt.RebarLayoutRule.Single)
                {
                    RvtDB.Transform curTransf = rci.GetBarPositionTransform(rci.NumberOfBarPositions - 1);
                    List<RvtDB.Curve> offsetCvs = cvLoops.Select(cv => cv.CreateTransformed(curTransf)).ToList();
                    topPts.Add(offsetCvs.First().GetEndPoint(0));
                    botPts.Add(offsetCvs.Last().GetEndPoint(1));
                    if (ix == rc.ItemsCount - 1)
                    {
                        endCurves.Second = offsetCvs;
                    }
                }
            }
            //
            // top curves
            //
            endCurves.First = endCurves.First.Reverse().Select(cv => cv.CreateReversed()).ToList();
            if (topPts.Count > 1)
            {
                // Points too close together for a Revit curve are merged first, because
                // CreateBound rejects segments shorter than the short-curve tolerance.
                List<RvtDB.Curve> topCurves = GeomFunc.xyzSet2curveSet(topPts.preprocessAccordingRevitCurveTolerance(), false);
                flrPlanArea.AddRange(topCurves);
            }
            if (endCurves.Second != null)
            {
                flrPlanArea.AddRange(endCurves.Second);
            }
            if (botPts.Count > 1)
            {
                // Reversing the bottom points makes the loop run back from the last item towards
                // the first.
                botPts.Reverse();
                List<RvtDB.Curve> botCurves = GeomFunc.xyzSet2curveSet(botPts.preprocessAccordingRevitCurveTolerance(), false);
                flrPlanArea.AddRange(botCurves);
            }
            if (endCurves.First != null)
            {
                flrPlanArea.AddRange(endCurves.First);
            }
            return flrPlanArea;
        }

        //-------------------

        private static List<RvtDB.Curve> defineInfluenceAreaFromRebarInPlane(IRebarElement rebar, RvtDB.XYZ hElemNormal)
        {
            List<RvtDB.Curve> flrPlanArea = new List<RvtDB.Curve>();
            if (rebar.BarClass == IRebarElement.RebarClass.RebarContainer)
            {
                return flrPlanArea; // empty
            }
            //----
            IList<RvtDB.Curve> cvLoops = rebar.GetCenterlineCurves(false, true, true, false, 0);
            RvtDB.Transform refSys = RvtDB.Transform.Identity;
            // X is the tangent at the middle of the single curve, or of the longest curve, so the
            // box lines up with the bar's main run.
            refSys.BasisX = cvLoops.Count == 1 ? cvLoops.First().ComputeDerivatives(0.5, true).BasisX.Normalize() : cvLoops.MaxBy(cv => cv.ApproximateLength).ComputeDerivatives(0.5, true).BasisX.Normalize();
            refSys.BasisZ = rebar.Normal;
            // Y completes the frame as Z × X, with the bar's normal as Z.
            refSys.BasisY = refSys.BasisZ.CrossProduct(refSys.BasisX).Normalize();
            RvtDB.BoundingBoxXYZ bBox = GeomFunc.getOrientedBoundingBox(cvLoops, refSys);
            //---
            // normale plane
            RvtDB.Plane elemPlane = RvtDB.Plane.CreateByNormalAndOrigin(hElemNormal, cvLoops.First().GetEndPoint(0));
            List<RvtDB.Curve> defInflArea = GeomFunc.getBoundingBoxBorders(bBox).Select(it => it as RvtDB.Curve).ToList();
            // The box borders become a point list with duplicates removed, and the points are then
            // projected onto the host plane through the bar's first point. Fewer than two distinct
            // points leave the outline empty.
            List<RvtDB.XYZ> borderPts = defInflArea.toPolyline().Distinct(new GeomFunc.SofXYZcomparer()).ToList();
            if (borderPts.Count >= 2)
            {
                var infArPln = GeomFunc.orthoProjectIntoPlane(borderPts, elemPlane);
                flrPlanArea = GeomFunc.xyzSet2curveSet(infArPln, true);
            }
            return flrPlanArea;
        }

        //-------------------

        public static Boolean extendLongitudinalBar(RvtSt.Rebar bar, double extA, double extB)
        {
            // Only a bar whose centreline is one straight line is extended. Any other shape
            // returns false, and the bar is left unchanged.
            IList<RvtDB.Curve> cvLoops = bar.GetCenterlineCurves(false, true, true, RvtSt.MultiplanarOption.IncludeAllMultiplanarCurves, 0);
            if (cvLoops.Count > 1 || (cvLoops.First() as RvtDB.Line) == null)
            {
                return false;
            }
            RvtDB.XYZ rebarEndPoint = cvLoops[0].GetEndPoint(0);
            RvtDB.XYZ defDirection = (cvLoops[0].GetEndPoint(1) - cvLoops[0].GetEndPoint(0)).Normalize();
            RvtSt.RebarBarType barType = DocumentHelper.getElement<RvtSt.RebarBarType>(bar.Document, bar.GetTypeId());
            double diameter = barType.BarDiameter;
            // boxSize is the bar vector lengthened by extA + extB. For example, a bar of length 2
            // with extA 0.1 and extB 0.3 gives length 2.4, and the origin below starts 0.1 before
            // the old start point.
            RvtDB.XYZ boxSize = cvLoops[0].GetEndPoint(1) - cvLoops[0].GetEndPoint(0) + defDirection * (extA + extB);
            // The width runs across the bar within its shape plane, as shape normal × bar
            // direction.
            RvtDB.XYZ widthDir = bar.GetShapeDrivenAccessor().Normal.CrossProduct(boxSize).Normalize();
            // A zero cross product means the bar is parallel to its own shape normal. A global
            // axis is then used as the width direction.
            if (widthDir.IsZeroLength())
            {
                if (!GeometryHelper.isParallel(boxSize, RvtDB.XYZ.BasisZ))
                {
                    widthDir = RvtDB.XYZ.BasisZ;
                }
                else
                {
                    widthDir = RvtDB.XYZ.BasisY;
                }
            }

            // The origin is moved back half a diameter across the width, so the box is centred on
            // the bar and the scaled bar keeps its axis.
            RvtDB.XYZ origin = rebarEndPoint - extA * defDirection - 0.5 * diameter * widthDir;
            bar.GetShapeDrivenAccessor().ScaleToBox(origin, boxSize, widthDir);

            return true;
        }

        //-------------------
        public static void setLayoutRule(Object obj, RvtSt.RebarLayoutRule distRule, Int32 number, double spacing, double dpLength, Boolean barsOnNormalSide = true, Boolean includeFirstBar = true, Boolean includeLastBar = true)
        {
            // obj is either a Rebar or a RebarContainerItem. Both casts are tried and only the
            // matching one is non-null, so at most one setter runs per case.
            Boolean controlParam = true;
            // eps is the lower bound used below for both spacing and array length.
            var eps = GeomFunc.GeomFunc_EPS2;
            var bar = obj as RvtSt.Rebar;
            var barCont = obj as RvtSt.RebarContainerItem;

            Debug.rvt_assert((bar != null) || (barCont != null));

            // Free-form bars have their own layout setters, which take fewer arguments.
            if ((bar != null) && bar.IsRebarFreeForm())
            {
                setLayoutRuleFreeFormRebar(bar, distRule, number, spacing);
            }
            else
            {
                switch (distRule)
                {
                    case RvtSt.RebarLayoutRule.FixedNumber:
                        // FixedNumber with fewer than two bars is skipped without setting
                        // controlParam, so the assert below stays quiet for it.
                        if (2 <= number)
                        {
                            // A near-zero array length is replaced by 1.0 internal unit instead of
                            // rejecting the call.
                            if (dpLength < eps)
                            {
                                dpLength = 1.0;
                            }
                            //
                            if (bar != null)
                            {
                                bar.GetShapeDrivenAccessor().SetLayoutAsFixedNumber(number, dpLength, barsOnNormalSide, includeFirstBar, includeLastBar);
                            }
                            if (barCont != null)
                            {
                                barCont.SetLayoutAsFixedNumber(number, dpLength, barsOnNormalSide, includeFirstBar, includeLastBar);
                            }
                        }
                        break;

                    case RvtSt.RebarLayoutRule.MaximumSpacing:
                        // number is not passed on for this rule, but it must still be at least 2.
                        if (2 > number || spacing < eps || dpLength < eps)
                        {
                            controlParam = false;
                        }
                        else
                        {
                            if (bar != null)
                            {
                                bar.GetShapeDrivenAccessor().SetLayoutAsMaximumSpacing(spacing, dpLength, barsOnNormalSide, includeFirstBar, includeLastBar);
                            }
                            if (barCont != null)
                            {
                                barCont.SetLayoutAsMaximumSpacing(spacing, dpLength, barsOnNormalSide, includeFirstBar, includeLastBar);
                            }
                        }
                        break;

                    // Same checks as for MaximumSpacing.
                    case RvtSt.RebarLayoutRule.MinimumClearSpacing:
                        if (2 > number || spacing < eps || dpLength < eps)
                        {
                            controlParam = false;
                        }
                        else
                        {
                            if (bar != null)
                            {
                                bar.GetShapeDrivenAccessor().SetLayoutAsMinimumClearSpacing(spacing, dpLength, barsOnNormalSide, includeFirstBar, includeLastBar);
                            }
                            if (barCont != null)
                            {
                                barCont.SetLayoutAsMinimumClearSpacing(spacing, dpLength, barsOnNormalSide, includeFirstBar, includeLastBar);
                            }
                        }
                        break;

                    // NumberWithSpacing passes on number and spacing, but still requires dpLength
                    // ≥ eps. Its spacing test is eps >= spacing, so a spacing exactly equal to eps
                    // fails here but passes the two spacing rules above.
                    case RvtSt.RebarLayoutRule.NumberWithSpacing:
                        if (2 > number || eps >= spacing || dpLength < eps)
                        {
                            controlParam = false;
                        }
                        else
                        {
                            if (bar != null)
                            {
                                bar.GetShapeDrivenAccessor().SetLayoutAsNumberWithSpacing(number, spacing, barsOnNormalSide, includeFirstBar, includeLastBar);
                            }
                            if (barCont != null)
                            {
                                barCont.SetLayoutAsNumberWithSpacing(number, spacing, barsOnNormalSide, includeFirstBar, includeLastBar);
                            }
                        }
                        break;

                    // Single ignores number, spacing and dpLength, and is never reported as
                    // invalid.
                    case RvtSt.RebarLayoutRule.Single:
                        if (bar != null)
                        {
                            bar.GetShapeDrivenAccessor().SetLayoutAsSingle();
                        }
                        if (barCont != null)
                        {
                            barCont.SetLayoutAsSingle();
                        }
                        break;
                }

                // When a case rejects its parameters no setter runs, so the layout stays as it
                // was, and this assert is the only report.
                Debug.rvt_assert(controlParam, "Invalid layout rule parameters: number = " + number.ToString() + " spacing = " + spacing.ToString() + " dpLength = " + dpLength.ToString());
            }
        }

        //-------------------

        private static void setLayoutRuleFreeFormRebar(RvtSt.Rebar bar, RvtSt.RebarLayoutRule distRule, Int32 number, double spacing)
        {
            // Returns without change for a shape-driven bar, or when the free-form accessor
            // reports no valid server.
            if (!bar.IsRebarFreeForm())
            {
                return;
            }
            var rfform = bar.GetFreeFormAccessor();
            if (!rfform.HasValidServer())
            {
                return;
            }
            Boolean controlParam = true;
            var eps = GeomFunc.GeomFunc_EPS2;

            // Free-form setters take no array length or side options. Unlike the shape-driven
            // path, FixedNumber with fewer than two bars is reported as invalid.
            switch (distRule)
            {
                case RvtSt.RebarLayoutRule.FixedNumber:
                    if (2 > number)
                    {
                        controlParam = false;
                    }
                    else
                    {
                        rfform.SetLayoutAsFixedNumber(number);
                    }
                    break;

                case RvtSt.RebarLayoutRule.MaximumSpacing:
                    if (2 > number || spacing < eps)
                    {
                        controlParam = false;
                    }
                    else
                    {
                        rfform.SetLayoutAsMaximumSpacing(spacing);
                    }
                    break;

                case RvtSt.RebarLayoutRule.MinimumClearSpacing:
                    if (2 > number || spacing < eps)
                    {
                        controlParam = false;
                    }
                    else
                    {
                        rfform.SetLayoutAsMinimumClearSpacing(spacing);
                    }
                    break;

                case RvtSt.RebarLayoutRule.NumberWithSpacing:
                    if (2 > number || eps >= spacing)
                    {
                        controlParam = false;
                    }
                    else
                    {
                        rfform.SetLayoutAsNumberWithSpacing(number, spacing);
                    }
                    break;

                case RvtSt.RebarLayoutRule.Single:
                    rfform.SetLayoutAsSingle();
                    break;
            }

            Debug.rvt_assert(controlParam, "Invalid layout rule parameters: number = " + number.ToString() + " spacing = " + spacing.ToString());
        }

        //-------------------
        public static double getMaxCover(RvtDB.Element element)
        {
            // The result is the largest of the common cover, each exposed face's cover and the
            // cover types named by the four clear-cover parameters. It is 0 for an element that is
            // not a valid host. For example, common 0.025, one face at 0.04 and a top cover type
            // of 0.03 give 0.04.
            double c = 0.0;

            if (!RvtSt.RebarHostData.IsValidHost(element))
            {
                return c;
            }
            RvtSt.RebarHostData hostData = RvtSt.RebarHostData.GetRebarHostData(element);
            if (hostData == null)
            {
                return c;
            }
            IList<RvtDB.Reference> exposedFaces = hostData.GetExposedFaces();
            double distance = 0.0;
            if (hostData.GetCommonCoverType() != null)
            {
                distance = hostData.GetCommonCoverType().CoverDistance;
            }
            c = System.Math.Max(distance, c);

            for (Int32 ix = 0; ix < exposedFaces.Count; ix++)
            {
                if (hostData.GetCoverType(exposedFaces[ix]) != null)
                {
                    distance = hostData.GetCoverType(exposedFaces[ix]).CoverDistance;
                    if (distance > c)
                    {
                        c = distance;
                    }
                }
            }

            // The clear-cover parameters are read even when exposed faces carry covers, so a
            // larger parameter cover can still win.
            RvtDB.BuiltInParameter[] bips = new RvtDB.BuiltInParameter[]
            {
                    RvtDB.BuiltInParameter.CLEAR_COVER_TOP,
                    RvtDB.BuiltInParameter.CLEAR_COVER_BOTTOM,
                    RvtDB.BuiltInParameter.CLEAR_COVER_EXTERIOR,
                    RvtDB.BuiltInParameter.CLEAR_COVER_INTERIOR
            };

            foreach (var bip in bips)
            {
                var bParam = element.get_Parameter(bip);
                if (bParam != null)
                {
                    // The clear-cover parameters hold the id of a cover type, not a distance, so
                    // the distance is read from that element.
                    var eid = bParam.AsElementId();
                    var rct = DocumentHelper.getElement<RvtSt.RebarCoverType>(element.Document, eid);
                    if ((rct != null) && (rct.CoverDistance > c))
                    {
                        c = rct.CoverDistance;
                    }
                }
            }

            return c;
        }

        //--------------------
        public static double getRelatedCover(RvtDB.Element element, RvtDB.Face tFace)
        {
            // Lookup order: a face without a reference uses the common cover, and a face with its
            // own cover type uses that. Otherwise the first exposed face whose stable reference is
            // contained in the face's reference gives the cover, else 0. Unlike getMaxCover, the
            // clear-cover parameters are not read.
            double c = 0.0;

            if ((element == null) || (tFace == null))
            {
                throw new System.ArgumentNullException();
            }

            if (!RvtSt.RebarHostData.IsValidHost(element))
            {
                return c;
            }
            RvtSt.RebarHostData hostData = RvtSt.RebarHostData.GetRebarHostData(element);
            if (hostData == null)
            {
                return c;
            }
            if (tFace.Reference == null)
            {
                if (hostData.GetCommonCoverType() != null)
                {
                    c = hostData.GetCommonCoverType().CoverDistance;
                }
                return c;
            }
            if (hostData.GetCoverType(tFace.Reference) != null)
            {
                c = hostData.GetCoverType(tFace.Reference).CoverDistance;
                return c;
            }
            //
            IList<RvtDB.Reference> exposedFaces = hostData.GetExposedFaces();

            // Substring matching lets a face reference that extends an exposed-face reference
            // count as that face.
            string strRef = tFace.Reference.ConvertToStableRepresentation(element.Document);
            foreach (RvtDB.Reference ref_ in exposedFaces)
            {
                string strExposedRef = ref_.ConvertToStableRepresentation(element.Document);
                if ((hostData.GetCoverType(ref_) != null) && strRef.Contains(strExposedRef))
                {
                    c = hostData.GetCoverType(ref_).CoverDistance;
                    break;
                }
            }
            return c;
        }

        //-------------------

        public static IList<RvtDB.Curve> offsetRebarCurves(IList<RvtDB.Curve> curves, double offset, RvtDB.XYZ rebarNormal = null)
        {

            // A single curve is returned as is, with no offset.
            if (curves.Count == 1)
            {
                return curves;
            }
            //
            RvtDB.XYZ normal = rebarNormal ?? GeometryHelper.calculateSurfaceNormal(CurveGeometryHelper.toPolyline(curves));
            BrareRio.Revit.Geometry.RebarPolyCurve tPCv = new BrareRio.Revit.Geometry.RebarPolyCurve(curves, normal);
            // When preprocessing reports false, the input list is returned unchanged.
            if (!tPCv.preProcessCurves(offset, false))
            {
                return curves;
            }
            List<RvtDB.Curve> retCurves = tPCv.produceOffsetCurves().ToList();
            //
            return retCurves;
        }

        //-------------------

        public static RvtDB.XYZ assignBarNormal(RvtDB.Curve tCurve)
        {
            //assign normal
            if (tCurve is RvtDB.Arc)
            {
                // Arcs and ellipses use their own plane normal.
                return (tCurve as RvtDB.Arc).Normal;
            }
            else if (tCurve is RvtDB.Ellipse)
            {
                return (tCurve as RvtDB.Ellipse).Normal;
            }
            else if (tCurve is RvtDB.Line)
            {
                // A line has no plane, so one is chosen: direction × X, or direction × Y when the
                // line runs along X. For example, a line along Z gives Z × X = Y, and a line along
                // X gives X × Y = Z.
                RvtDB.Line ln = tCurve as RvtDB.Line;
                if (!GeometryHelper.isParallel(ln.Direction, RvtDB.XYZ.BasisX))
                {
                    return ln.Direction.CrossProduct(RvtDB.XYZ.BasisX).Normalize();
                }

                if (!GeometryHelper.isParallel(ln.Direction, RvtDB.XYZ.BasisY))
                {
                    return ln.Direction.CrossProduct(RvtDB.XYZ.BasisY).Normalize();
                }
                return RvtDB.XYZ.BasisZ;
            }
            else if (tCurve is RvtDB.CylindricalHelix)
            {
                throw new System.NotSupportedException();
            }

            // Other curves, such as splines, use BasisZ of the derivative frame at the middle of
            // the parameter range.
            return tCurve.ComputeDerivatives(0.5, true).BasisZ.Normalize();
        }

        //-------------------

        public static RvtDB.XYZ assignBarNormal(List<RvtDB.Curve> curves)
        {
            // Two or more curves give a normal estimated from their polyline, and a single curve
            // uses the per-curve rule above.
            if (curves.Count >= 2)
            {
                IList<RvtDB.XYZ> points = CurveGeometryHelper.toPolyline(curves);
                RvtDB.XYZ normalEst = GeometryHelper.calculateSurfaceNormal(points);

                return normalEst;
            }

            return assignBarNormal(curves.First());
        }

        //-------------------

        public static bool canCreateRebar(List<RvtDB.Curve> curves)
        {
            //
            //only lines support create in ModelSpace
            if (curves.All(cv => (cv as RvtDB.Line != null)))
            {
                return true;
            }
            //
            //Lines and Arc create Rebar on Model Line.
            //Unsupported curves: complex curves with parallel plans not parallel normal to components, spline etc. So we create DirectShape with model lines
            if (!curves.All(cv => ((cv as RvtDB.Line != null) || (cv as RvtDB.Arc != null))))
            {
                return false;
            }
            if (curves.Count == 1)
            {
                return true;
            }
            //
            //special for user definition of rebar geometry.
            //the curves can start from arc and finish by arc, this type of complex path direct shape but not rebar
            if (!((curves.First() as RvtDB.Line != null) && (curves.Last() as RvtDB.Line != null)))
            {
                // For example, [Arc, Line] returns false here because it starts with an arc, while
                // [Line, Arc, Line] goes on to the tangency test.
                return false;
            }
            //
            // check the 1st and 2nd axis of each points's csys. Thus can check different normals with one time. And easy geom algorithms with Transform class.
            for (int ix = 1; ix < curves.Count - 1; ix++)
            {
                RvtDB.Curve cvPrev = curves[ix - 1];
                RvtDB.Curve cv = curves[ix];
                RvtDB.Curve cvNext = curves[ix + 1];
                // Inner lines are not checked here. Each inner arc must meet both neighbours
                // tangentially.
                if (!(cv as RvtDB.Line != null))
                {
                    RvtDB.Transform csysCurStart = cv.ComputeDerivatives(0.0, true);
                    RvtDB.Transform csysCurEnd = cv.ComputeDerivatives(1.0, true);

                    RvtDB.Transform csysPrevEnd = cvPrev.ComputeDerivatives(1.0, true);
                    RvtDB.Transform csysNextStart = cvNext.ComputeDerivatives(0.0, true);
                    // Tangency is tested with parallel directions, so a reversed tangent passes as
                    // well.
                    if (!(GeometryHelper.isParallel(csysCurStart.BasisX.Normalize(), csysPrevEnd.BasisX.Normalize())
                            && GeometryHelper.isParallel(csysCurEnd.BasisX.Normalize(), csysNextStart.BasisX.Normalize())))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Rounds each corner with an arc of bendRad. The trimmed second curve replaces the next
        /// source curve, so the following corner is cut from the shortened curve. With onlyArcs,
        /// line-to-line corners stay sharp until the count of consecutive sharp lines reaches
        /// maxLines - 1. At that point one fillet is forced and the count restarts. For example,
        /// with maxLines 100, the corner after 99 sharp lines is filleted. A single curve comes
        /// back unchanged.
        /// </summary>
        public static System.Collections.Generic.IList<RvtDB.Curve> addBendRadius(System.Collections.Generic.IList<RvtDB.Curve> source, double bendRad, RvtDB.XYZ normal = null, Boolean onlyArcs = false, Int32 maxLines = 100)
        {
            //----
            if (source.Count == 1)
            {
                return source;
            }
            //----
            List<RvtDB.Curve> targetCurves = new List<RvtDB.Curve>();
            // tSource is a copy, so writing trimmed curves into it leaves the caller's list
            // unchanged.
            List<RvtDB.Curve> tSource = new List<RvtDB.Curve>(source);
            //----
            // for additinal line case
            Int32 lineCounter = 0;
            //
            for (Int32 ix = 0; ix < tSource.Count - 1; ix++)
            {
                RvtDB.Curve prev2Curve = tSource[ix];
                RvtDB.Curve curCurve = tSource[ix + 1];
                // the max number of lines to derive the Rebar in Container  is 244 line / crash
                //
                List<RvtDB.Curve> filletCurves = onlyArcs && (prev2Curve as RvtDB.Line != null) && (curCurve as RvtDB.Line != null) && lineCounter + 1 < maxLines ? null : GeomFunc.filletArc(prev2Curve, curCurve, bendRad, normal);
                if (filletCurves == null)
                {
                    // if tCV as arc then -> straight line between, else check the distance between adjacent curves
                    targetCurves.Add(prev2Curve);
                    // The count grows only while unfilleted curves are lines. An arc or a fillet
                    // resets it.
                    lineCounter = prev2Curve as RvtDB.Line != null ? lineCounter + 1 : 0;
                    continue;
                }
                //
                targetCurves.AddRange(filletCurves.Take(filletCurves.Count - 1));
                tSource[ix + 1] = filletCurves.Last();
                lineCounter = 0;
            }
            //
            targetCurves.Add(tSource.Last());
            return targetCurves;
        }
        /// <summary>
        /// Reverse of addBendRadius. Inner arcs whose radius equals bendRad are removed, and their
        /// neighbours are extended to meet. The first and last curves are never treated as bends.
        /// All-spline, all-line or bend-free input comes back unchanged.
        /// </summary>
        public static System.Collections.Generic.IList<RvtDB.Curve> removeBendRadius(System.Collections.Generic.IList<RvtDB.Curve> source, double bendRad)
        {
            // Spline-only and line-only inputs cannot hold a bend arc, so they return early.
            if (source.All(cv => cv is RvtDB.NurbSpline))
            {
                return source;
            }
            if (source.All(cv => cv is RvtDB.Line))
            {
                return source;
            }
            if (!source.Any(cv => ReinforcementHelper.isBendCurve(cv, bendRad)))
            {
                return source;
            }

            List<RvtDB.Curve> targetCurves = new List<RvtDB.Curve>();
            // Works on a copy, because extended neighbours are written back into tSource.
            List<RvtDB.Curve> tSource = new List<RvtDB.Curve>(source);
            //
            targetCurves.Add(tSource.First());
            for (Int32 ix = 1; ix < tSource.Count - 1; ix++)
            {
                RvtDB.Curve curCurve = tSource[ix];
                // prevCurve comes from the output, so it is the neighbour as already extended by
                // any earlier unfillet.
                RvtDB.Curve prevCurve = targetCurves.Last();
                RvtDB.Curve nextCurve = tSource[ix + 1];

                List<RvtDB.Curve> unfilletCurves = null;
                // The assignment inside the condition runs only for bend arcs. When unfilletArc
                // returns null, the arc is kept unchanged.
                if (!ReinforcementHelper.isBendCurve(curCurve, bendRad) || (unfilletCurves = GeomFunc.unfilletArc(prevCurve, curCurve as RvtDB.Arc, nextCurve)) == null)
                {
                    targetCurves.Add(curCurve);
                }
                else
                {
                    // Unfilleting changes the curve already output and the next source curve, so
                    // the following arc is tested against the extended neighbours.
                    targetCurves[targetCurves.Count - 1] = unfilletCurves.First();
                    tSource[ix + 1] = unfilletCurves.Last();
                }
            }
            //
            targetCurves.Add(tSource.Last());
            return targetCurves;
        }
        /// <summary>
        /// Checks, corner by corner, that filleting would leave every straight part longer than the
        /// short-curve tolerance. A corner whose lengths cannot be computed ends the check with
        /// true. Zero or one curve is always valid.
        /// </summary>
        public static Boolean areFilletCurvesValid(System.Collections.Generic.IList<RvtDB.Curve> source, double bendRad, RvtDB.XYZ normal = null)
        {
            //----
            if (source.Count <= 1)
            {
                return true;
            }
            //----
            List<RvtDB.Curve> tSource = new List<RvtDB.Curve>(source);
            //
            for (Int32 ix = 0; ix < tSource.Count - 1; ix++)
            {
                RvtDB.Curve prev2Curve = tSource[ix];
                RvtDB.Curve curCurve = tSource[ix + 1];

                // with this also process checked
                List<double> lineLengths = GeomFunc.computefilletArcLengths(prev2Curve, curCurve, bendRad, normal);
                if ((lineLengths == null) || (!lineLengths.Any()))
                {
                    return true;
                }
                // Any straight part at or below the short-curve tolerance makes the set invalid.
                // For example, a corner that leaves a straight part of length 0 fails at once.
                if (lineLengths.Any(ln => Math.isLessOrEqual(ln, GeomFunc.ShortCurveTolerance)))
                {
                    return false; // valid ment without Exception
                }
                //
                List<RvtDB.Curve> filletCurves = GeomFunc.filletArc(prev2Curve, curCurve, bendRad, normal);
                if (filletCurves == null)
                {
                    continue;
                }
                //
                tSource[ix + 1] = filletCurves.Last();
            }
            //
            return true;
        }

        //-------------------
        private static Boolean isBendCurve(RvtDB.Curve curve, double bendRad)
        {
            // Radius equality uses the library tolerance, not exact comparison.
            return (curve is RvtDB.Arc)
                && ((curve as RvtDB.Arc).Radius).isAlmostEqualTo(bendRad);
        }

        //-----------------------
        public static Boolean hasHooks(IRebarElement bar)
        {
            // A hook type on either end counts, and ids are compared by integer value.
            return (bar.GetHookTypeId(0).IntegerValue != RvtDB.ElementId.InvalidElementId.IntegerValue)
                    || (bar.GetHookTypeId(1).IntegerValue != RvtDB.ElementId.InvalidElementId.IntegerValue);
        }

        //---------------------
        public static IList<RvtDB.ElementId> removeSystemAndSetSpacing(RvtSt.AreaReinforcement system)
        {
            if (system == null)
            {
                throw new System.ArgumentNullException();
            }
            RvtDB.Document revitDoc = system.Document;

            // Spacings and the main direction are read before the system is removed, while the
            // system element still holds them.
            Dictionary<RvtDB.BuiltInParameter, double> spacing = getAllLayerSpacing(system);

            RvtDB.XYZ mainDir = system.Direction.Normalize();
            // The returned ids are the bars that replace the system, and this same list is
            // returned after the loop.
            IList<RvtDB.ElementId> rebarIds = RvtSt.AreaReinforcement.RemoveAreaReinforcementSystem(revitDoc, system);
            //
            foreach (RvtDB.ElementId eid in rebarIds)
            {
                RvtSt.Rebar rebar = DocumentHelper.getElement<RvtSt.Rebar>(revitDoc, eid);
                if (rebar == null)
                {
                    continue;
                }
                // Length per bar, for example total 10 over quantity 5 gives 2.
                double rebarLength = rebar.TotalLength / rebar.Quantity;
                //
                if (Math.isLessOrEqual(rebarLength, GeomFunc.RebarShapeTolerance))
                {
                    // A bar this short is deleted, but its id stays in the returned list.
                    revitDoc.Delete(eid);
                    continue;
                }
                //
                if (rebar.LayoutRule == RvtSt.RebarLayoutRule.Single)
                {
                    continue;
                }
                //
                double layerSpacing = getLayerSpacingFromRemovedSystem(rebar, mainDir, spacing);
                // 0 means "no spacing found", so the bar keeps its own spacing.
                if (!Math.isZero(layerSpacing))
                {
                    rebar.MaxSpacing = layerSpacing;
                }
            }
            return rebarIds;
        }

        //---------------------
        public static Dictionary<RvtDB.BuiltInParameter, double> getAllLayerSpacing(RvtSt.AreaReinforcement system)
        {
            HashSet<RvtDB.BuiltInParameter> builtInParams = new HashSet<RvtDB.BuiltInParameter>
            {
                RvtDB.BuiltInParameter.REBAR_SYSTEM_SPACING_TOP_DIR_1,
                RvtDB.BuiltInParameter.REBAR_SYSTEM_SPACING_TOP_DIR_2,
                RvtDB.BuiltInParameter.REBAR_SYSTEM_SPACING_BOTTOM_DIR_1,
                RvtDB.BuiltInParameter.REBAR_SYSTEM_SPACING_BOTTOM_DIR_2
            };
            //
            Dictionary<RvtDB.BuiltInParameter, double> allSpacing = new Dictionary<RvtDB.BuiltInParameter, double>();
            // Only parameters that exist and have a value are stored, so a missing key means there
            // is no spacing for that layer and direction.
            foreach (RvtDB.BuiltInParameter biParam in builtInParams)
            {
                RvtDB.Parameter param = system.get_Parameter(biParam);
                if ((param != null) && param.HasValue)
                {
                    allSpacing[biParam] = param.AsDouble();
                }
            }
            return allSpacing;
        }

        //-----------------
        public static double getLayerSpacingFromRemovedSystem(RvtSt.Rebar bar, RvtDB.XYZ mainDir, Dictionary<RvtDB.BuiltInParameter, double> spacing)
        {

            IRebarElement rebar = new IRebarElement(bar);

            // defLayer is false because only the side bit picks the parameter, so the neighbour
            // search is skipped.
            ReinforcementHelper.RelativeLocation loc = ReinforcementHelper.defineRelativeLocation(rebar, false);
            //
            // first curve for center line and its derivative's BasisX direction
            //
            Boolean isMaindir = GeometryHelper.isParallel(mainDir.Normalize(), rebar.GetCenterlineCurves(false, true, true, false, 0).First().ComputeDerivatives(0.0, true).BasisX.Normalize());
            // An Undefined location gives INVALID, which is never one of the four keys, so the
            // result is then 0.
            RvtDB.BuiltInParameter spType = ReinforcementHelper.getBuiltInParameterSpacing(loc, isMaindir);
            //
            double spacingDistance;
            if (spacing.TryGetValue(spType, out spacingDistance))
            {
                return spacingDistance;
            }
            return 0.0;
        }

        //---------------------
        public static double getLayerSpacing(RvtSt.RebarInSystem bar, RvtSt.AreaReinforcement system = null)
        {
            if (system == null)
            {
                // Without a system, one is looked up from the bar's SystemId, and 0 is returned
                // when none is found.
                system = DocumentHelper.getElement<RvtSt.AreaReinforcement>(bar.Document, bar.SystemId);
                if (system == null)
                {
                    return 0.0;
                }
            }

            IRebarElement rebar = new IRebarElement(bar);

            ReinforcementHelper.RelativeLocation loc = ReinforcementHelper.defineRelativeLocation(rebar, false);
            //
            // first curve for center line and its derivative's BasisX direction
            //
            Boolean isMaindir = GeometryHelper.isParallel(system.Direction.Normalize(), rebar.GetCenterlineCurves(false, true, true, false, 0).First().ComputeDerivatives(0.0, true).BasisX.Normalize());
            // Unlike getLayerSpacingFromRemovedSystem, the parameter is read live from the system
            // element.
            RvtDB.BuiltInParameter spType = ReinforcementHelper.getBuiltInParameterSpacing(loc, isMaindir);
            //
            RvtDB.Parameter layerSpacing = system.get_Parameter(spType);
            if ((layerSpacing == null) || !layerSpacing.HasValue)
            {
                return 0.0;
            }
            return layerSpacing.AsDouble();
        }

        //---------------------

        private static RvtDB.BuiltInParameter getBuiltInParameterSpacing(ReinforcementHelper.RelativeLocation type, Boolean mainDir)
        {
            //
            if ((type & ReinforcementHelper.RelativeLocation.TopOrExterior) == ReinforcementHelper.RelativeLocation.TopOrExterior)
            {
                // The top side is checked before the bottom side, so TopOrExterior wins if both
                // side bits are set. Walls use the same TOP and BOTTOM parameters. For example,
                // Exterior (513) with mainDir false gives REBAR_SYSTEM_SPACING_TOP_DIR_2.
                return !mainDir ? RvtDB.BuiltInParameter.REBAR_SYSTEM_SPACING_TOP_DIR_2 : RvtDB.BuiltInParameter.REBAR_SYSTEM_SPACING_TOP_DIR_1;
            }

            if ((type & ReinforcementHelper.RelativeLocation.BottomOrInterior) == ReinforcementHelper.RelativeLocation.BottomOrInterior)
            {
                return !mainDir ? RvtDB.BuiltInParameter.REBAR_SYSTEM_SPACING_BOTTOM_DIR_2 : RvtDB.BuiltInParameter.REBAR_SYSTEM_SPACING_BOTTOM_DIR_1;
            }

            // Codes with no side bit, Undefined included, give INVALID.
            return RvtDB.BuiltInParameter.INVALID;
        }

        //---------------------

        private static RvtDB.BuiltInParameter getBuiltInParameterActive(ReinforcementHelper.RelativeLocation type, Boolean mainDir)
        {
            //
            if ((type & ReinforcementHelper.RelativeLocation.TopOrExterior) == ReinforcementHelper.RelativeLocation.TopOrExterior)
            {
                return mainDir ? RvtDB.BuiltInParameter.REBAR_SYSTEM_ACTIVE_TOP_DIR_1 : RvtDB.BuiltInParameter.REBAR_SYSTEM_ACTIVE_TOP_DIR_2;
            }

            if ((type & ReinforcementHelper.RelativeLocation.BottomOrInterior) == ReinforcementHelper.RelativeLocation.BottomOrInterior)
            {
                return mainDir ? RvtDB.BuiltInParameter.REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_1 : RvtDB.BuiltInParameter.REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_2;
            }

            return RvtDB.BuiltInParameter.INVALID;
        }

        //-----------------------

        private static RvtDB.BuiltInParameter getBuiltInParameterHookOrientation(ReinforcementHelper.RelativeLocation type, Boolean mainDir)
        {
            //
            if ((type & ReinforcementHelper.RelativeLocation.TopOrExterior) == ReinforcementHelper.RelativeLocation.TopOrExterior)
            {
                // Same mapping as getBuiltInParameterSpacing, here for the hook orientation
                // parameters.
                return mainDir ? RvtDB.BuiltInParameter.REBAR_SYSTEM_HOOK_ORIENT_TOP_DIR_1 : RvtDB.BuiltInParameter.REBAR_SYSTEM_HOOK_ORIENT_TOP_DIR_2;
            }

            if ((type & ReinforcementHelper.RelativeLocation.BottomOrInterior) == ReinforcementHelper.RelativeLocation.BottomOrInterior)
            {
                return mainDir ? RvtDB.BuiltInParameter.REBAR_SYSTEM_HOOK_ORIENT_BOTTOM_DIR_1 : RvtDB.BuiltInParameter.REBAR_SYSTEM_HOOK_ORIENT_BOTTOM_DIR_2;
            }

            return RvtDB.BuiltInParameter.INVALID;
        }

        //-----------------


        public static RevitHookOrientationInternal getHookOrientation(RvtSt.RebarInSystem bar, RvtSt.AreaReinforcement system = null)
        {
            if (system == null)
            {
                system = DocumentHelper.getElement<RvtSt.AreaReinforcement>(bar.Document, bar.SystemId);
                if (system == null)
                {
                    return RevitHookOrientationInternal.Invalid;
                }
            }
            IRebarElement rebar = new IRebarElement(bar);
            // Only the side bit is needed, so defLayer is false.
            ReinforcementHelper.RelativeLocation loc = ReinforcementHelper.defineRelativeLocation(rebar, false);
            Boolean isMaindir = GeometryHelper.isParallel(system.Direction.Normalize(), rebar.GetCenterlineCurves(false, true, true, false, 0).First().ComputeDerivatives(0.0, true).BasisX.Normalize());
            RvtDB.BuiltInParameter hookType = ReinforcementHelper.getBuiltInParameterHookOrientation(loc, isMaindir);
            RvtDB.Parameter hkParam = system.get_Parameter(hookType);
            if ((hkParam == null) || !hkParam.HasValue)
            {
                return RevitHookOrientationInternal.Invalid;
            }
            // The integer value is cast directly, so a value outside the enum's members passes
            // through as that number.
            return (RevitHookOrientationInternal)(hkParam.AsInteger());
        }

        //--------------------
        // reverse problem with Start/End Hook orientation
        // Using Direction: StartUp and correcting ...
        //
        public static RvtSt.RebarHookOrientation toRebarHookOrientation(RevitHookOrientationInternal orient)
        {
            // Up and Right both map to Right, Down and Left both to Left. Any other value,
            // including Invalid, gets the enum default.
            switch (orient)
            {
                case RevitHookOrientationInternal.Up:
                    return RvtSt.RebarHookOrientation.Right;
                case RevitHookOrientationInternal.Right:
                    return RvtSt.RebarHookOrientation.Right;
                case RevitHookOrientationInternal.Down:
                    return RvtSt.RebarHookOrientation.Left;
                case RevitHookOrientationInternal.Left:
                    return RvtSt.RebarHookOrientation.Left;
            }
            return default(RvtSt.RebarHookOrientation);
        }



        //---------------------
        public static HashSet<RvtDB.ElementId> collectCorruptedReinforcement(RvtDB.Document revitDoc, Boolean incRebarInSystem = false)
        {
            // Rebars and containers are always collected, and RebarInSystem only when
            // incRebarInSystem is true.
            List<RvtSt.Rebar> rebars = Common.collectElements<RvtSt.Rebar>(revitDoc);
            List<RvtSt.RebarInSystem> rebarInSystems = incRebarInSystem ? Common.collectElements<RvtSt.RebarInSystem>(revitDoc) : new List<RvtSt.RebarInSystem>();
            List<RvtSt.RebarContainer> rebarContainers = Common.collectElements<RvtSt.RebarContainer>(revitDoc);
            // The id and element comparers keep each id and each element once, even if one is
            // collected twice.
            HashSet<RvtDB.ElementId> invalidIds = new HashSet<RvtDB.ElementId>(new ElementIdEqualityComparer());
            HashSet<RvtDB.Element> elements4check = new HashSet<RvtDB.Element>(new ElementEqualityComparer());

            //
            foreach (var elem in rebars.Select(r => r as RvtDB.Element).Concat(rebarInSystems).Concat(rebarContainers))
            {
                // Elements failing here skip all later tests, so those tests never touch a deleted
                // object.
                if (!elem.IsValidObject || (elem.GetTypeId() == null) || (elem.GetTypeId() == RvtDB.ElementId.InvalidElementId))
                {
                    invalidIds.Add(elem.Id);
                    continue;
                }
                elements4check.Add(elem);
            }

            foreach (RvtDB.Element elem in elements4check)
            {
                // An empty container is flagged before it is wrapped, since the later tests read
                // its items.
                if ((elem is RvtSt.RebarContainer) && (elem as RvtSt.RebarContainer).ItemsCount == 0)
                {
                    invalidIds.Add(elem.Id);
                    continue;
                }
                //
                IRebarElement rebar = new IRebarElement(elem);
                //----
                if (Math.isLessOrEqual(rebar.TotalLength, GeomFunc.RebarShapeTolerance)
                    || rebar.GetCenterlineCurves().Any(cv => Math.isLessOrEqual(cv.ApproximateLength, GeomFunc.RebarShapeTolerance)))
                {
                    invalidIds.Add(elem.Id);
                    continue;
                }
                // A distributed bar whose array length is at or below the short-curve tolerance is
                // flagged.
                if ((rebar.LayoutRule(0) != RvtSt.RebarLayoutRule.Single)
                    && Math.isLessOrEqual(rebar.ArrayLength(0), GeomFunc.ShortCurveTolerance))
                {
                    invalidIds.Add(elem.Id);
                    continue;
                }
                if (rebar.BarClass == IRebarElement.RebarClass.RebarContainer)
                {
                    // For containers, every item's centreline pieces are checked as well, not only
                    // the combined ones.
                    if (rebar.RebarContainer.Any(rci => rci.GetCenterlineCurves(false, true, true).Any(cv => Math.isLessOrEqual(cv.ApproximateLength, GeomFunc.RebarShapeTolerance))))
                    {
                        invalidIds.Add(elem.Id);
                        continue;
                    }
                }
            }
            // Each element is flagged at its first failing test.
            return invalidIds;
        }

        //---------------------

        public static List<RvtSt.RebarContainer> createRebarContainer(RvtDB.Element host, List<RevitRebar> barDefnitions,
                                                                       List<RvtSt.Rebar> externBars = null, IGeoCurve dCurve = null, RebarDistributionRule rule = null)
        {
            RvtDB.Document revitDoc = host.Document;

            // Definitions are routed by kind. Complex curves become direct shapes of model curves,
            // single-bar and free-form definitions create their own elements, and the rest gather
            // into one distribution container.
            RebarDistribution distributionContainer = new RebarDistribution(revitDoc, host, dCurve, rule);
            List<RvtSt.RebarContainer> createdContainers = new List<RvtSt.RebarContainer>();
            foreach (RevitRebar rebar in barDefnitions)
            {
                // hasComplexCurves is checked first, so such a definition never reaches the
                // single-bar or free-form branches.
                if (rebar.hasComplexCurves())
                {
                    // Direct shapes are created but not returned, because the result holds only
                    // containers.
                    GeomFunc.createModelCurvesAsDirectShape(rebar.getCurves(), revitDoc, RvtDB.BuiltInCategory.OST_Rebar);
                }
                else if (rebar as RevitSingleIRebar != null)
                {
                    IRebarElement iContRebar = (rebar as RevitSingleIRebar).createIRebarInHost();
                    // A single bar is added to the result only when it was created as a container
                    // of either kind.
                    if ((iContRebar != null)
                        && ((iContRebar.BarClass == IRebarElement.RebarClass.FreeFormContainer)
                        || (iContRebar.BarClass == IRebarElement.RebarClass.RebarContainer)))
                    {
                        createdContainers.Add(iContRebar.RebarContainer);
                    }
                }
                else if (rebar as RevitFreeFormRebar != null)
                {
                    IRebarElement iFF = (rebar as RevitFreeFormRebar).createIRebarInHost();
                    if (iFF != null)
                    {
                        createdContainers.Add(iFF.RebarContainer);
                    }
                }
                else
                {
                    distributionContainer.add(rebar);
                }
            }
            //---
            if (distributionContainer.HasDefinitions)
            {
                // External bars join only when at least one definition was gathered, so they never
                // create a container on their own.
                if (externBars != null && externBars.Any())
                {
                    foreach (RvtSt.Rebar rfBar in externBars)
                    {
                        distributionContainer.add(rfBar);
                    }
                }
                RvtSt.RebarContainer rc = distributionContainer.createDistributionInHost();
                if (rc != null)
                {
                    createdContainers.Add(rc);
                }
            }
            return createdContainers;
        }

        //-------------------

        public static RvtSt.RebarLayoutRule toRebarLayoutRule(this RvtDB.SpacingRuleLayout rule)
        {
            // Inverse of toSpacingRuleLayout. FixedDistance pairs with NumberWithSpacing,
            // MinimumSpacing with MinimumClearSpacing, and None with Single; any other value
            // throws.
            switch (rule)
            {
                case RvtDB.SpacingRuleLayout.FixedDistance:
                    return RvtSt.RebarLayoutRule.NumberWithSpacing;

                case RvtDB.SpacingRuleLayout.FixedNumber:
                    return RvtSt.RebarLayoutRule.FixedNumber;

                case RvtDB.SpacingRuleLayout.MaximumSpacing:
                    return RvtSt.RebarLayoutRule.MaximumSpacing;

                case RvtDB.SpacingRuleLayout.MinimumSpacing:
                    return RvtSt.RebarLayoutRule.MinimumClearSpacing;

                case RvtDB.SpacingRuleLayout.None:
                    return RvtSt.RebarLayoutRule.Single;

                default:
                    throw new System.ArgumentException("non supported rule");
            }
        }

        //-------------------

        public static RvtDB.SpacingRuleLayout toSpacingRuleLayout(RvtSt.RebarLayoutRule rule)
        {
            // Each rule maps back to the value toRebarLayoutRule accepts, so a round trip returns
            // the same rule.
            switch (rule)
            {
                case RvtSt.RebarLayoutRule.NumberWithSpacing:
                    return RvtDB.SpacingRuleLayout.FixedDistance;

                case RvtSt.RebarLayoutRule.FixedNumber:
                    return RvtDB.SpacingRuleLayout.FixedNumber;

                case RvtSt.RebarLayoutRule.MaximumSpacing:
                    return RvtDB.SpacingRuleLayout.MaximumSpacing;

                case RvtSt.RebarLayoutRule.MinimumClearSpacing:
                    return RvtDB.SpacingRuleLayout.MinimumSpacing;

                case RvtSt.RebarLayoutRule.Single:
                    return RvtDB.SpacingRuleLayout.None;

                default:
                    throw new System.ArgumentException("non supported rule");
            }
        }

        //------------------------

        public static Boolean is3DBar(IRebarElement bar)
        {
            switch (bar.BarClass)
            {
                case IRebarElement.RebarClass.Rebar:
                    // A shape-driven bar is 3D when its shape has a multiplanar definition.
                    return bar.RebarShape.GetMultiplanarDefinition() != null;

                case IRebarElement.RebarClass.FreeFormRebar:
                    if (IRebarElement.isFreeFormSpacer(bar.Rebar))
                    {
                        return true;
                    }
                    IList<RvtDB.Curve> cvLoops = bar.GetCenterlineCurves(false, true, true, false, 0);
                    // A free-form bar is 3D when it has more than one curve and those curves are
                    // not coplanar; a single curve counts as planar.
                    return cvLoops.Count > 1 && !cvLoops.areCurvesCoplanar();

                case IRebarElement.RebarClass.RebarInSystem:
                    // Bars of area and path systems are always treated as planar here.
                    return false;

                case IRebarElement.RebarClass.RebarContainer:
                    // Chairs and splitting-tensile containers count as 3D whatever their shape.
                    return IRebarElement.isChair(bar.Element) || IRebarElement.isSplittingTensileReinf(bar.Element) || (bar.RebarShape.GetMultiplanarDefinition() != null);

                case IRebarElement.RebarClass.FreeFormContainer:
                    IList<RvtDB.Curve> cvLoops2 = bar.GetCenterlineCurves(false, true, true, false, 0);
                    return cvLoops2.Count > 1 && !cvLoops2.areCurvesCoplanar();
            }
            // Any other class throws, so get2DCurves also throws for it.
            throw new System.Exception("Non supported class");
        }

        //---------------

        public static IList<RvtDB.Curve> getAllCenterlineCurves(RvtSt.RebarContainer rebarContainer, Boolean adjustForSelfIntersection,
                                                              Boolean suppressHooks, Boolean suppressBendRadius)
        {
            List<RvtDB.Curve> curves = new List<RvtDB.Curve>();
            // Curves of every item are joined in item order. makeContiguous gives null when they
            // cannot form one chain, and null is then returned.
            for (Int32 ix = 0; ix < rebarContainer.ItemsCount; ix++)
            {
                RvtSt.RebarContainerItem cont = rebarContainer.GetItem(ix);
                curves.AddRange(cont.GetCenterlineCurves(adjustForSelfIntersection, suppressHooks, suppressBendRadius));
            }
            IList<RvtDB.Curve> processedCvs = curves.makeContiguous();
            if (processedCvs == null)
            {
                return null;
            }
            curves = processedCvs.ToList();
            //
            // remove collinear curves for Revit stability
            // exceptions mechanism breaks exc + save
            //
            List<RvtDB.Curve> curvesWithoutCollinear = GeomFunc.removeCollinerarCurves(curves);
            return curvesWithoutCollinear;
        }

        //--------------

        public static IList<RvtDB.Curve> get2DCurves(IRebarElement bar, Boolean adjustForSelfIntersection, Boolean suppressHooks, Boolean suppressBendRadius, Int32 index = 0)
        {
            if (bar == null)
            {
                throw new System.ArgumentNullException();
            }
            // Planar bars return their centrelines as read.
            if (!is3DBar(bar))
            {
                return bar.GetCenterlineCurves(adjustForSelfIntersection, suppressHooks, suppressBendRadius, false, index);
            }
            // Free-form containers merge all their items into one chain, and other 3D bars read
            // their own centrelines.
            IList<RvtDB.Curve> curves = bar.BarClass == IRebarElement.RebarClass.FreeFormContainer ?
                ReinforcementHelper.getAllCenterlineCurves(bar.Element as RvtSt.RebarContainer, adjustForSelfIntersection, suppressHooks, suppressBendRadius)
                : bar.GetCenterlineCurves(adjustForSelfIntersection, suppressHooks, suppressBendRadius, true, index);

            // The 3D chain is laid out in 2D about the bar's normal.
            return GeomFunc.computeSequenceIn2Dspace(curves, bar.Normal);
        }

        /// <summary>
        /// Copies the layout fields; Spacing maps to Distance.
        /// </summary>
        public static DistributionRule toDistributionRule(RebarDistributionRule rule)
        {
            DistributionRule sRule = new DistributionRule()
            {
                LayoutRule = rule.LayoutRule,
                JustificationRule = rule.JustificationRule,
                NumberOfItems = rule.NumberOfItems,
                Distance = rule.Spacing
            };
            return sRule;
        }
        //------------------


        public static List<RvtDB.XYZ> getCurvePoints(RvtDB.Curve tCurve, RebarDistributionRule rule, double tol = 1e-08, Int32 nSeg = 1000)
        {
            // Wraps the Revit curve so both overloads share the IGeoCurve path, and tol and nSeg
            // pass through unchanged.
            BrareRio.Revit.Geometry.RvtCurve rvCurve = BrareRio.Revit.Geometry.RvtCurve.create(tCurve);
            return getCurvePoints(rvCurve, rule, tol, nSeg);
        }

        //------------------
        
        public static List<RvtDB.XYZ> getCurvePoints(IGeoCurve tCurve, RebarDistributionRule rule, double tol = 1e-08, Int32 nSeg = 1000)
        {
            DistributionRule dRule = toDistributionRule(rule);
            return GeomFunc.getCurvePoints(tCurve, dRule, tol, nSeg);
        }
        //---
        //
        // filling of lists is based on negative side of value and not null check
        //
        public static Tuple<List<RvtDB.Curve>, List<RvtDB.Curve>> getSurfaceGridCurvesUV(RvtDB.Document revitDoc, RvtDB.Face aFace,
                                                                                         RebarDistributionRule ruleU = null, RebarDistributionRule ruleV = null,
                                                                                         RvtDB.Reference extRef = null)
        {
            List<RvtDB.Curve> gridsU = new List<RvtDB.Curve>();
            List<RvtDB.Curve> gridsV = new List<RvtDB.Curve>();
            // Without any rule, two empty lists are returned before any transaction starts.
            if (ruleU == null && ruleV == null)
            {
                return Tuple.Create(gridsU, gridsV);
            }
            // Both directions share one AllGridRotation, taken from U when it is present. V's
            // rotation is used only when U is null.
            Double initRotation = (ruleU != null) ? ruleU.Rotation : ruleV.Rotation;

            // All changes happen in a subtransaction that is rolled back, so the document is left
            // as it was and only the cloned curves remain.
            using (RvtDB.SubTransaction temp = new RvtDB.SubTransaction(revitDoc))
            {
                temp.Start();
                RvtDB.Options roptions = new RvtDB.Options() { ComputeReferences = true, IncludeNonVisibleObjects = true, DetailLevel = RvtDB.ViewDetailLevel.Fine };
                // The surface is created with 10 by 10 divisions, and each direction's own rule
                // replaces them below.
                RvtDB.DividedSurface divSurf = GeometryHelper.creatDividedSurfaceFromFace(revitDoc, aFace, 10, 10, extRef);
                divSurf.AllGridRotation = initRotation;
                RvtDB.GeometryElement gElmDs;
                try
                {
                    revitDoc.Regenerate();
                }
                catch
                {
                    Application.Instance.logWarning("SurfaceGridCurvesUV cannot regenerate Document");
                    // If regeneration fails, both directions are cleared and regeneration is tried
                    // again before any layout is applied.
                    divSurf.VSpacingRule.SetLayoutNone();
                    divSurf.USpacingRule.SetLayoutNone();
                    gElmDs = divSurf.get_Geometry(roptions);
                    revitDoc.Regenerate();
                }

                // A rule that reports not valid is skipped, and that direction's list stays empty.
                if (ruleU != null && ruleU.isValid)
                {
                    // The other direction is cleared so the geometry holds only U lines. V does
                    // the same for itself below.
                    divSurf.VSpacingRule.SetLayoutNone();
                    switch (ruleU.LayoutRule)
                    {
                        case RvtDB.SpacingRuleLayout.FixedDistance:
                            divSurf.USpacingRule.SetLayoutFixedDistance(ruleU.Spacing, ruleU.JustificationRule, 0.0, 0.0);
                            break;

                        case RvtDB.SpacingRuleLayout.MaximumSpacing:
                            divSurf.USpacingRule.SetLayoutMaximumSpacing(ruleU.Spacing, ruleU.JustificationRule, 0.0, 0.0);
                            break;

                        case RvtDB.SpacingRuleLayout.MinimumSpacing:
                            divSurf.USpacingRule.SetLayoutMinimumSpacing(ruleU.Spacing, ruleU.JustificationRule, 0.0, 0.0);
                            break;

                        case RvtDB.SpacingRuleLayout.FixedNumber:
                            divSurf.USpacingRule.SetLayoutFixedNumber(ruleU.NumberOfItems, ruleU.JustificationRule, 0.0, 0.0);
                            break;

                        // Any other layout, such as None, throws NotSupportedException.
                        default:
                            throw new System.NotSupportedException();
                    }
                    revitDoc.Regenerate();
                    RvtDB.GeometryElement geoElmU = divSurf.get_Geometry(roptions);
                    foreach (RvtDB.GeometryObject item in geoElmU)
                    {
                        if (item is RvtDB.Curve)
                        {
                            // Curves are cloned because the surface that owns them is deleted and
                            // rolled back below.
                            gridsU.Add((item as RvtDB.Curve).Clone());
                        }
                    }
                }
                if (ruleV != null && ruleV.isValid)
                {
                    divSurf.USpacingRule.SetLayoutNone();

                    switch (ruleV.LayoutRule)
                    {
                        case RvtDB.SpacingRuleLayout.FixedDistance:
                            divSurf.VSpacingRule.SetLayoutFixedDistance(ruleV.Spacing, ruleV.JustificationRule, 0.0, 0.0);
                            break;

                        case RvtDB.SpacingRuleLayout.MaximumSpacing:
                            divSurf.VSpacingRule.SetLayoutMaximumSpacing(ruleV.Spacing, ruleV.JustificationRule, 0.0, 0.0);
                            break;

                        case RvtDB.SpacingRuleLayout.MinimumSpacing:
                            divSurf.VSpacingRule.SetLayoutMinimumSpacing(ruleV.Spacing, ruleV.JustificationRule, 0.0, 0.0);
                            break;

                        case RvtDB.SpacingRuleLayout.FixedNumber:
                            divSurf.VSpacingRule.SetLayoutFixedNumber(ruleV.NumberOfItems, ruleV.JustificationRule, 0.0, 0.0);
                            break;

                        default:
                            throw new System.NotSupportedException();
                    }
                    revitDoc.Regenerate();
                    RvtDB.GeometryElement gElmV = divSurf.get_Geometry(roptions);
                    foreach (RvtDB.GeometryObject item in gElmV)
                    {
                        if (item is RvtDB.Curve)
                        {
                            gridsV.Add((item as RvtDB.Curve).Clone());
                        }
                    }
                }
                //----
                revitDoc.Delete(divSurf.Id);
                temp.RollBack();
            }
            return Tuple.Create(gridsU, gridsV);
        }

        //-------------------
        public static Boolean markAsTendon(IRebarElement bar)
        {
            // Only shape-driven and free-form bars can be marked; other classes return false.
            if ((bar.BarClass != IRebarElement.RebarClass.Rebar) && (bar.BarClass != IRebarElement.RebarClass.FreeFormRebar))
            {
                return false;
            }
            return PrestressHelper.markAsTendon(bar.Element as RvtSt.Rebar);
        }

        //-------------------
        public static Boolean markAsRebar(IRebarElement bar)
        {
            // Other classes return true without any change, whereas markAsTendon returns false for
            // them.
            if ((bar.BarClass != IRebarElement.RebarClass.Rebar) && (bar.BarClass != IRebarElement.RebarClass.FreeFormRebar))
            {
                return true;
            }
            return PrestressHelper.markAsRebar(bar.Element as RvtSt.Rebar);
        }

        //-------------------
        private class RfcDataTupleComparer : IEqualityComparer<Tuple<ReinforcementHelper.ReinforcementGeoData2d, List<RvtDB.Curve>, RvtDB.BoundingBoxXYZ>>
        {
            /// <summary>
            /// Tuples are equal when their bar ids match, and curves and boxes are ignored. The
            /// hash uses the same id, so Distinct keeps one entry per bar.
            /// </summary>
            public Boolean Equals(Tuple<ReinforcementHelper.ReinforcementGeoData2d, List<RvtDB.Curve>, RvtDB.BoundingBoxXYZ> a, Tuple<ReinforcementHelper.ReinforcementGeoData2d, List<RvtDB.Curve>, RvtDB.BoundingBoxXYZ> b)
            {
                return a.Item1.barId.IntegerValue == b.Item1.barId.IntegerValue;
            }

            public Int32 GetHashCode(Tuple<ReinforcementHelper.ReinforcementGeoData2d, List<RvtDB.Curve>, RvtDB.BoundingBoxXYZ> elem)
            {
                return elem.Item1.barId.IntegerValue.GetHashCode();
            }
        }
        /// <summary>
        /// Struct, so a default value has a null barId. Code that searches a list for a bar tests
        /// barId to detect "not found".
        /// </summary>
        public struct ReinforcementGeoData2d
        {
            /// <summary>
            /// Matched by IntegerValue when the tested bar is separated from its neighbours.
            /// </summary>
            public RvtDB.ElementId barId;
            /// <summary>
            /// Closed influence outline; it must not be empty.
            /// </summary>
            public List<RvtDB.Curve> aCurves;
            /// <summary>
            /// Normal of the outline's plane; projectCurves2Plane rotates it onto the work plane's
            /// normal.
            /// </summary>
            public RvtDB.XYZ normal;
            /// <summary>
            /// The distribution direction of a bar, or the major wire direction or sheet X axis for
            /// fabric.
            /// </summary>
            public RvtDB.XYZ direction;
            /// <summary>
            /// The bar diameter, or the sum of both wire diameters for fabric; it is 0 when the
            /// sheet type is missing.
            /// </summary>
            public double diameter;
        }
        #endregion
    }
}
