/*
 * Derives an axis curve for a Revit element from its solid geometry and then extracts
 * cross-section profiles along that axis. The create method builds the analyser and sets m_curve,
 * either from a supplied edge mapped into the element's local frame or by walking slices through
 * the largest solid. getProfiles then picks a strategy from the source type fixed in the
 * constructor: reading family Form profiles, deserialising stored profile sets, reading a project
 * Form, or slicing the solid at spaced parameters. Most strategies fall back to slicing the solid
 * when their own data is missing or fails validation. m_xForm maps local profile curves and frames
 * back to project coordinates.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis;
using BrareRio.DBUtils;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Geometry;
using BrareRio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Line = Autodesk.Revit.DB.Line;
using Math = BrareRio.Utils.Math;

using static System.Math;

namespace BrareRio.Revit.Infra
{
	/// <summary>
	/// The constructor is private, so instances come only from create, which guarantees m_curve is
	/// set before any profile method reads it.
	/// </summary>
	public class GeometryAnalyser
	{
		protected Document m_revitDocument;
		
		protected Element m_element;
		
		/// <summary>
		/// Set once in the constructor; getProfiles switches on it, and findPredefinedX returns
		/// null for AdaptiveComponent.
		/// </summary>
		private GeometricSource m_sourceType;

		/// <summary>
		/// Axis curve in the element's local frame; profile origins are evaluated on it by
		/// parameter and its midpoint selects the target solid.
		/// </summary>
		private IGeoCurve m_curve;

		/// <summary>
		/// Total transform for family instances and identity for every other element; it carries
		/// local profile curves and section frames into project coordinates.
		/// </summary>
		private Transform m_xForm;

		private GeometryElement m_geoElement;

		/// <summary>
		/// Spacing handed to DistributionRule with MaximumSpacing when the solid is sliced into
		/// profiles.
		/// </summary>
		private double m_interDist; 
		
		/// <summary>
		/// Shared tolerance for collinear point removal, endpoint matching, parameter end tests and
		/// in-plane checks.
		/// </summary>
		private const double c_tol = 0.0001;

		
		private GeometryAnalyser(Element elem)
		{
			m_element = elem;
			m_revitDocument = elem.Document;
			m_sourceType = defineSourceType(elem);
			m_xForm = m_element is FamilyInstance fma ? fma.GetTotalTransform() : Transform.Identity;
			m_interDist = 1.0; //1ft  =~ 30.48cm
		}

		/// <summary>
		/// Returns null when no axis can be found, so callers must check the result; without
		/// defaultInterpolationDistance the spacing is 0.5 passed through Utils.Units.m2ft.
		/// </summary>
		public static GeometryAnalyser create(Element elem, IGeoCurve edge = null, double? defaultInterpolationDistance = null)
		{
			GeometryAnalyser analyser = new GeometryAnalyser(elem);
			// A supplied edge is mapped by the inverse of m_xForm so it shares the local frame;
			// without one, the axis is derived from the location data and the element geometry.
			analyser.m_curve = edge != null ? edge.createTransformed(analyser.m_xForm.Inverse) : analyser.defineGeometricAxis();
			if (analyser.m_curve == null) {
				return null;
			}

			analyser.m_interDist = defaultInterpolationDistance.HasValue ? defaultInterpolationDistance.Value : Utils.Units.m2ft(0.5);
			return analyser;
		}

		/// <summary>
		/// Lazily computed once; the options include non-visible objects and references at Fine
		/// detail, and later calls reuse the cached result.
		/// </summary>
		private GeometryElement GeoElement
		{
			get
			{
				if (m_geoElement != null)
					return m_geoElement;
				//Include reference info to manage required data
				var options = new Options { IncludeNonVisibleObjects = true, ComputeReferences = true, DetailLevel = ViewDetailLevel.Fine };
				m_geoElement = m_element.get_Geometry(options);
				return m_geoElement;
			}
		}

		#region AxisLine
		/// <summary>
		/// Chooses a direction and a point by priority (analytical model, location curve, location
		/// point, bounding box corner), then walks the solid from a plane through that point normal
		/// to that direction and fits one curve to the path.
		/// </summary>
		private IGeoCurve defineGeometricAxis()
		{
			XYZ nvector; XYZ quota;
			AnalyticalModel aModel = m_element.GetAnalyticalModel();
			var eSolid = getHostSolid(m_element);

			// Footings skip the analytical frame and fall through to the location-based branches.
			if (aModel != null && m_element is FamilyInstance faminst && faminst.StructuralType != StructuralType.Footing)
			{
				Transform tFrame = aModel.GetLocalCoordinateSystem();
				nvector = tFrame.BasisX.Normalize();
				// A single-point analytical model supplies its point; otherwise the frame origin
				// is used.
				quota = aModel.IsSinglePoint() ? aModel.GetPoint() : tFrame.Origin;
			}
			else if (m_element.Location is LocationCurve locCrv)
			{
				var curve = locCrv.Curve;
				// Normalised derivatives at parameter 0.0, so BasisX is the unit tangent at the
				// curve's start.
				Transform tFrame = curve.ComputeDerivatives(0.0, true);
				nvector = tFrame.BasisX.Normalize();
				quota = curve.GetEndPoint(0);
			}
			else if (m_element.Location is LocationPoint locP)
			{
				var pnt = locP.Point;
				quota = pnt; Transform tFrame = Transform.Identity;
				var rotation = locP.Rotation;
				// A zero rotation keeps the identity frame, so the direction stays the global X
				// axis; otherwise X is rotated about Z.
				if (!Math.isEqual(rotation, 0.0))
				{
					tFrame = Transform.CreateRotation(tFrame.BasisZ, rotation);
				}
				nvector = tFrame.BasisX.Normalize();
			}
			else  // --ALERT!: Generic (and possibly wrong!) direction and origin!
			{
				var bBox = m_element.get_BoundingBox(null);
				quota = bBox.Min;
				// Among faces touching the bounding box minimum, the smallest by area supplies the
				// normal, taken at UV (0,0); with no such face the method returns null.
				var cFaces = GeomFunc.findALLsolidFacesWithPoint(eSolid, quota, 1e-8);
				nvector = cFaces.Any() ? cFaces.OrderBy(
								fc => fc.Area).First().ComputeNormal(new UV())
						: null;
			}

			if (nvector == null)
			{
				return null;
			}

			// find the face having the defined orientation
			var iPlane = Plane.CreateByNormalAndOrigin(nvector,
				XYZ.IsWithinLengthLimits(quota) ? quota : XYZ.Zero);

			var polyCrv = getElementDevelopmentCurve(eSolid, iPlane);
			if (polyCrv == null)
			{
				return null;
			}

			// The polyline of centroids is reduced to a single curve before being wrapped as an
			// RvtCurve.
			var curva = polyCrv.approximateCurve();
			return RvtCurve.create(curva);
		}

		/// <summary>
		/// Picks the largest-volume solid from the cached geometry; with ptRef it prefers the
		/// largest solid containing that point and falls back to the largest overall. An empty
		/// collection gives null.
		/// </summary>
		private Solid getHostSolid(Element host, XYZ ptRef = null)
		{
			var collector = new SolidCollector();
			collector.setConvertFromSymbolToInstanceCoordinates(true);
			var geometry = collector.collectGeometryObjects(GeoElement);
			if (!geometry.Any()) {
				return null;
			}

			Solid sld = null;
			if (ptRef == null)
			{
				sld = geometry.MaxBy(sl => (sl as Solid).Volume) as Solid;
			}
			else
			{
				var containingSolids = geometry.Where(sd => (sd as Solid).contains(ptRef, false));
				sld = (containingSolids.Any()) ? containingSolids.MaxBy(sl => (sl as Solid).Volume) as Solid
											   : geometry.MaxBy(sl => (sl as Solid).Volume) as Solid;
			}
			return sld;
		}

		/// <summary>
		/// Runs two coarse walks (20 steps per half-diagonal) in XY and YZ modes, keeps the mode
		/// with more points, then repeats it at nSubSet resolution. For example, 15 XY points
		/// against 12 YZ points selects XY, and a tie also selects XY.
		/// </summary>
		private PolyCurve getElementDevelopmentCurve(Solid tSolid, Plane bPlane,
													  bool inPlane = false, double nSubSet = 100.0)
		{
			double minNum = 20.0;
			var ptsXplanar = getElementDevelopmentPath(tSolid, bPlane, true, R3plane.XY, minNum);
			var ptsYplanar = getElementDevelopmentPath(tSolid, bPlane, true, R3plane.YZ, minNum);
			if (ptsXplanar == null || ptsYplanar == null) {
				return null;
			}
			var mainPlane = ptsXplanar.Count >= ptsYplanar.Count ? R3plane.XY : R3plane.YZ;

			var pts = getElementDevelopmentPath(tSolid, bPlane, true, mainPlane, nSubSet);
			// Fewer than two points remaining after collinear removal cannot form a curve, so null
			// is returned.
			pts = GeomFunc.removeCollinerarPoints(pts, c_tol);
			if (pts.Count < 2) {
				Application.Instance.logError("Cannot define Element Development Curve");
				return null;
			}

			// The projection onto the dependent plane runs only when a caller passes inPlane as
			// true.
			if (inPlane && pts.Any()) {
				defineDependentPlanes(bPlane
									  , out Plane depPlane
									  , out var indPlane
									  , mainPlane);
				var planeXY = Plane.CreateByNormalAndOrigin(depPlane.Normal, bPlane.Origin);
				pts = pts.Select(pt => GeometryHelper.orthoProjectIntoPlane(planeXY, pt)).ToList();
			}
			var polyCrv = PolyCurve.create(pts);

			//Check the extrapolated Curve
			var polyCrv2 = PolyCurve.create(mainPlane == R3plane.XY ? ptsXplanar : ptsYplanar);
			// The coarse polyline replaces the fine one when it is more than 5 percent longer. For
			// example, a fine length of 10.0 against a coarse 10.6 gives 10.5 < 10.6, so the
			// coarse curve is used; a coarse 10.4 keeps the fine one.
			if (polyCrv2 != null && Math.isLess(polyCrv.length() * 1.05, polyCrv2.length())) {
				polyCrv = polyCrv2;
			}
			return polyCrv;
		}


		/// <summary>
		/// Marches through the solid in fixed steps. Each step records the current point, steps
		/// forward, slices a plane normal to the direction, takes the slice centroid and turns
		/// toward it. The walk stops when it leaves the bounding box, no slice face exists, the
		/// direction collapses or turns too sharply, or the point cap is hit.
		/// </summary>
		private List<XYZ> getElementDevelopmentPath(Solid tSolid, Plane bPlane, bool inPlane = false,
														 R3plane plane = R3plane.XY, double nSubSet = 100.0)
		{
			var pathList = new List<XYZ>();
			var bBox = tSolid.GetBoundingBox();
			// Step length is the bounding-box half-diagonal length divided by nSubSet; a
			// half-diagonal of 5 ft with nSubSet 100 gives 0.05 ft steps, and with 20 gives 0.25
			// ft.
			var hWidth = bBox.halfwidth(true).GetLength() / nSubSet;
			var initFace = GeomFunc.defineFaceAt(tSolid, bPlane);
			// A null return here propagates to getElementDevelopmentCurve, which then returns no
			// curve.
			if (initFace == null)
				return null;
			var firstFace = new Sof_Face<Face>(initFace);
			// The walk starts at the centroid of the section face under bPlane, not at bPlane's
			// origin.
			var initTPoint = getTargetCenterOfGravity(firstFace, bPlane.Origin);
			
			//Global Direction Definition: X If the Member Axis is along X ; Y Dir
			int roundDecimalPlace = 4;
			// Rounding to four decimals before normalising suppresses tiny numeric drift in the
			// direction.
			XYZ globDir = bPlane.Normal.roundAndNormalize(roundDecimalPlace);

			//Search Direction Definition: Extrapolation related
			XYZ searchDir = globDir;
			
			//Extrapolated Curve In-Plane Definition
			defineDependentPlanes(bPlane, out Plane depPlane, out var indPlane, plane); 

			while (true) {
				if (bBox.contains(initTPoint, false, 1e-6)) {
					pathList.Add(initTPoint);
					var movedPt = initTPoint + hWidth * globDir;
					if (bBox.contains(movedPt, false, 1e-6)) {
						//Since the resulting projection is filtered in raw degrees, it works with any unit
						var dir_inPlane = !inPlane ? searchDir
												   : ExtensionMethods.GeometryExtensions.roundAndNormalize(
													   depPlane.orthoProjectIntoPlane(globDir), roundDecimalPlace);
						if (dir_inPlane.IsZeroLength()) {
							break; //If the z direction is the normal to plane it does not work
						}
						Plane plane2 = Plane.CreateByNormalAndOrigin(dir_inPlane, movedPt);
						var movedF = GeomFunc.defineFaceAt(tSolid, plane2);
						if (movedF == null) {
							break;
						}
						var currFace = new Sof_Face<Face>(movedF);
						var protocurve = getTargetCenterOfGravity(currFace, movedPt);
						XYZ dirVect;
						// The first two samples use a forward difference from the current point;
						// after that, a central difference over the point two back spans 2·hWidth.
						if (pathList.Count < 2) {
							dirVect = (protocurve - initTPoint).roundAndNormalize(roundDecimalPlace);
						}
						else {
							dirVect = (protocurve - pathList[pathList.Count - 2]) / (2.0 * hWidth);
							dirVect = dirVect.roundAndNormalize(roundDecimalPlace);
						}

						// A direction turning beyond the isFollowingDirection limit ends the walk
						// rather than folding back.
						if (!isFollowingDirection(dirVect, globDir))
							break;

						// update the partial References
						initTPoint += hWidth * dirVect;
						globDir = dirVect;
						searchDir = globDir;
					}
					else {
						break;
					}
				}
				else {
					break;
				}
				// Caps the walk at nSubSet·10 points, for example 1000 for nSubSet 100, and shows
				// a message when reached.
				if (pathList.Count > nSubSet * 10) {
					Common.showInfoMsg("too many points!", "Rebar Extrapolator", "", "");
					break;
				}
			}
			return pathList;
		}


		/// <summary>
		/// Both planes pass through the origin; XY mode takes normal YVec for depPlane and XVec for
		/// indPlane, and other modes swap them.
		/// </summary>
		private void defineDependentPlanes(Plane bPlane, out Plane depPlane,
												out Plane indPlane, R3plane planeK = R3plane.XY)
		{
			if (planeK == R3plane.XY) {
				depPlane = Plane.CreateByNormalAndOrigin(bPlane.YVec, XYZ.Zero);
				indPlane = Plane.CreateByNormalAndOrigin(bPlane.XVec, XYZ.Zero);
			}
			else {
				depPlane = Plane.CreateByNormalAndOrigin(bPlane.XVec, XYZ.Zero);
				indPlane = Plane.CreateByNormalAndOrigin(bPlane.YVec, XYZ.Zero);
			}
		}

		/// <summary>
		/// Uses the whole-face centroid when the face has no inner loops or every inner loop's
		/// first start point lies inside the outer loop. Otherwise it returns the polygon centroid
		/// of the first loop, outer loop first, that contains searchPt.
		/// </summary>
		private XYZ getTargetCenterOfGravity(Sof_Face<Face> tFace, XYZ searchPt)
		{
			//exclude openings (inner Loops) if any
			if (!tFace.InnerCurves.Any() || tFace.InnerCurves.All(
					loop => loop.First().GetEndPoint(0).isPointInPlanarRegion(tFace.OuterCurves))) {
				return tFace.calculateFaceCoG();
			}
			// select ContourLoops closest to searchPt
			List<Curve> targetLoop = null;
			var allLoops = new List<List<Curve>>();
			allLoops.Add(tFace.OuterCurves);
			tFace.InnerCurves.ForEach(lp => allLoops.Add(lp));
			foreach (var edgeLoop in allLoops) {
				if (searchPt.isPointInPlanarRegion(edgeLoop)) {
					targetLoop = edgeLoop;
					break;
				}
			}
			// No loop containing searchPt is logged as a warning and falls back to the whole-face
			// centroid.
			if (targetLoop == null) {
				Application.Instance.logWarning("Rebar Extrapolator: Not any face Loop found at target point");
				return tFace.calculateFaceCoG();
			}
			var crvPoly = targetLoop.toPolyline();
			var targetCoG = crvPoly.calculateCenterOfGravityOfPolygon();

			return targetCoG;
		}

		/// <summary>
		/// Accepts v0 as continuing v1 when their angle is at most PI/2 − tol; with the default
		/// tolerance that limit is roughly 0.52 rad.
		/// </summary>
		protected static bool isFollowingDirection(XYZ v0, XYZ v1, double tol = 1.0471974464768425)
		{
			var angle = v0.AngleTo(v1);
			return angle <= PI / 2 - tol || angle >= 3 * PI / 2 + tol;
		}

		#endregion AxisLine

		/// <summary>
		/// FreeFormElement and Undefined sources both slice the solid directly.
		/// </summary>
		public List<AxisSection> getProfiles()
		{
			switch (m_sourceType) {
				case GeometricSource.AdaptiveComponent:
					return getProfilesFromFamily();
				case GeometricSource.FreeFormFamily:
				case GeometricSource.DirectShape:
					return getProfilesFromSerializableData();
				case GeometricSource.Form:
					return getProfilesFromForm();
				case GeometricSource.FreeFormElement:
				default:
					return getTargetProfilesFromSolids(m_element);
			}
		}

		/// <summary>
		/// Opens the family for editing, finds the solid Form near the axis midpoint whose edge
		/// matches the axis endpoints, and pairs each of its profiles with an adaptive-instance or
		/// reference-point frame in the profile plane. The finally block closes the family document
		/// without saving on every return path.
		/// </summary>
		private List<AxisSection> getProfilesFromFamily()
		{
			Document fDoc = null;
			try {
				var famDocManager = new FamilyDocumentManager(); fDoc = famDocManager.editFamily(m_revitDocument, (m_element as FamilyInstance).Symbol.Family);
				if (fDoc == null) {
					return null;
				}

				XYZ midPt = m_curve.evaluate(0.5);
				// A box extending ±0.1 on each axis around the axis midpoint, used to find family
				// elements crossing the axis.
				var delta = new XYZ(0.1, 0.1, 0.1);
				BoundingBoxXYZ bBox = new BoundingBoxXYZ { Max = midPt + delta, Min = midPt - delta };

				var intElems = GeomFunc.findIntersecElements(fDoc, bBox, 1.01, null, null);  // -- First, find intersecting Elements
				if (!intElems.Any()) {
					return null;
				}

				var forms = intElems.Select(id => DocumentHelper.getElement<Autodesk.Revit.DB.Form>(fDoc, id))
					.Where(e => e != null && e.IsSolid).ToList();
				// Without a solid Form, profiles come from slicing the project element.
				if (!forms.Any()) {
					return getTargetProfilesFromSolids(m_element);
				}

				// The axis endpoints are in local coordinates and are compared start-to-start and
				// end-to-end with family edge ends within c_tol.
				XYZ st = m_curve.getEndPoint(0);
				XYZ end = m_curve.getEndPoint(1);
				var collector = new EdgeCollector();
				collector.setConvertFromSymbolToInstanceCoordinates(true);
				var options = new Options();
				options.ComputeReferences = false;
				options.IncludeNonVisibleObjects = false;
				options.DetailLevel = ViewDetailLevel.Fine;
				Autodesk.Revit.DB.Form targetForm = null;
				foreach (var frm in forms) {
					GeometryElement geoElem = frm.get_Geometry(options);
					// When visible geometry is empty, the Form is queried again with non-visible
					// objects included.
					if (!geoElem.Any()) {
						geoElem = frm.get_Geometry(new Options {
							ComputeReferences = false
							, IncludeNonVisibleObjects = true
							, DetailLevel = ViewDetailLevel.Fine
						});
					}
					var edges = collector.collectGeometryObjects(geoElem).Select(ed => (ed as Autodesk.Revit.DB.Edge).AsCurve());
					if (edges.Any(ed => ed.GetEndPoint(0).IsEqual(st, c_tol) && ed.GetEndPoint(1).IsEqual(end, c_tol))) {
						targetForm = frm;
						break;
					}
				}

				if (targetForm == null) {
					return getTargetProfilesFromSolids(m_element);
				}

				var tProfiles = targetForm.GetProfiles();
				if (tProfiles == null || !tProfiles.Any()) {  // No profiles found
					return getTargetProfilesFromSolids(targetForm);
				}

				// Search Adap FamilyInstances in Doc
				var adapFamInst = fDoc.getAdaptiveFamilyInstances(1, (n, minN) => n > 0 && n >= minN);
				List<Transform> additionalXfs = null;
				var usingRefPts = false;
				// With no adaptive instances, the family must contain a structural framing
				// DirectShape with one of the two listed application ids; otherwise the target
				// Form is sliced. Reference point frames are then used, preferring points that do
				// not show only the normal reference plane.
				if (!adapFamInst.Any()) {  // Empty doc
					var cShapes = Common.collectElements<DirectShape>(fDoc);
					if (!cShapes.Any(ds => (ds.ApplicationId == StructuralComponent.DSSectionGeoID ||
										   ds.ApplicationId == "ApplicationId") &&
										   ds.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming)) {
						return getTargetProfilesFromSolids(targetForm);
					}

					var rfPts = Common.collectElements<ReferencePoint>(fDoc);
					if (rfPts.Any()) {
						additionalXfs = rfPts.Where(
							pt => !pt.ShowNormalReferencePlaneOnly).Select(pt => pt.GetCoordinateSystem()).ToList();
						if (!additionalXfs.Any()) {
							additionalXfs = rfPts.Select(pt => pt.GetCoordinateSystem()).ToList();
						}
						usingRefPts = true;
					}
				}

				// Reference point frames, when found, take priority over adaptive instance
				// transforms.
				additionalXfs = additionalXfs ?? adapFamInst.Select(it => it.GetTotalTransform()).ToList();

				// update in Project
				var profiles = new List<AxisSection>();
				foreach (var profile in tProfiles) {
					// ptPrf is the profile in project coordinates, while the normal, centroid and
					// plane are computed from the local tessellation.
					var ptPrf = profile.createTransformed(m_xForm) as PolyCurve;
					var profileC = profile.tessellate().ToList();
					var normal = GeometryHelper.calculateSurfaceNormal(profileC);
					var pCoG = GeometryHelper.calculateCenterOfGravityOfPolygon(profileC);
					var facePlane = Plane.CreateByNormalAndOrigin(normal, pCoG);
					var prfCurves = profile.Curves.ToList();
					// Prefers the first frame whose origin lies in the profile plane and on a
					// profile curve or inside the region; otherwise the in-plane frame nearest the
					// centroid.
					var matchingXf = additionalXfs.FirstOrDefault(
						xf => GeometryHelper.liesInPlane(facePlane, xf.Origin, c_tol)
							  && prfCurves.Any(cv => cv.Distance(xf.Origin).isEqual(0.0, c_tol)
													|| xf.Origin.isPointInPlanarRegion(prfCurves, normal)));
					if (matchingXf == null) {
						var inPlaneXfs = additionalXfs.Where(xf => GeometryHelper.liesInPlane(facePlane, xf.Origin, c_tol));
						if (inPlaneXfs.Any()) {
							matchingXf = inPlaneXfs.MinBy(sy => sy.Origin.DistanceTo(pCoG));
						}
					}
					// Reference point frames are reoriented against the profile normal before use.
					if (usingRefPts) {
						matchingXf = matchingXf.orientTransformationWrtX(normal);
					}

					if (matchingXf == null) {
						profiles.Add(AxisSection.CreateSection(ptPrf));
					}
					else {
						// Composes m_xForm with the local frame so the section frame lands in
						// project coordinates.
						profiles.Add(AxisSection.CreateSection(ptPrf, m_xForm.Multiply(matchingXf)));
					}
				}
				return profiles;
			}
			finally {
				if (fDoc != null) {
					fDoc.Close(false);
				}
			}
		}

		/// <summary>
		/// Reads the stored profile set and uses its first loop list whose first section is solid.
		/// Stored positions are applied only when a matching transform keeps the sections inside
		/// the solid. An empty or missing set falls back to slicing.
		/// </summary>
		private List<AxisSection> getProfilesFromSerializableData()
		{
			var getRootElem = new InfraElementDictionaryAccess(m_element);
			getRootElem.deserializeFromDictionary(SerializableProfileSet.Key, out SerializableProfileSet sPSet);
			if (sPSet == null || sPSet.Set == null || !sPSet.Set.Any()) {
				return getTargetProfilesFromSolids(m_element);
			}

			var serProfileList = sPSet.Set.FirstOrDefault(loop => loop.First().IsSolid);
			if (serProfileList == null || !serProfileList.Any()) {
				return null;
			}

			// Don't use stored position info unless it has same direction as curve
			var profiles = serProfileList.Select(cs => cs.asAxisSection()).ToList();
			Solid geoSolid = null;
			if (sPSet.XForm != null) {
				geoSolid = getTargetSolid(m_element);
				// Tries the last profile origin against the curve start frame (index 0), then the
				// first profile origin against the curve end frame (index 1).
				var matchingTransform = getMatchingXform(sPSet.XForm.asRevitTransform()
											, profiles.Last().Origin
											, 0, geoSolid)
										?? getMatchingXform(sPSet.XForm.asRevitTransform()
											, profiles.First().Origin, 1, geoSolid);
				// Identity or non-conformal transforms are not applied, leaving the stored
				// sections unchanged.
				if (matchingTransform != null && !matchingTransform.IsIdentity && matchingTransform.IsConformal) {
					profiles = profiles.Select(cs => cs.transform(matchingTransform)).ToList();
				}
			}

			// Only the first profile is validated; a failure discards all stored profiles in
			// favour of slicing.
			if (!isValidSection(profiles.FirstOrDefault(), geoSolid)) {
				return getTargetProfilesFromSolids(m_element);
			}
			return profiles;
		}

		/// <summary>
		/// Reads a project Form's profiles and pairs each with an adaptive instance frame whose
		/// origin lies in the profile plane within 1e-6 and inside the profile region. A Form
		/// without profiles is sliced instead.
		/// </summary>
		private List<AxisSection> getProfilesFromForm()
		{
			var elemForm = (Autodesk.Revit.DB.Form)m_element;
			var tProfiles = elemForm.GetProfiles();
			if (tProfiles == null || !tProfiles.Any()) {
				return getTargetProfilesFromSolids(elemForm);
			}

			// Search Adap FamilyInstances in Doc
			var adapFamInst = m_revitDocument.getAdaptiveFamilyInstances(1);
			var additionalXfs = adapFamInst.Select(it => it.GetTotalTransform()).ToList();

			// update in Global Reference System
			var profiles = new List<AxisSection>();
			foreach (var profile in tProfiles) {
				var ptPrf = profile.createTransformed(m_xForm) as PolyCurve;
				var profileC = profile.tessellate().ToList();
				var normal = GeometryHelper.calculateSurfaceNormal(profileC);
				var facePlane = Plane.CreateByNormalAndOrigin(normal, profileC.First());
				var matchingXf = additionalXfs.FirstOrDefault(
					xf => GeometryHelper.liesInPlane(facePlane, xf.Origin, 1e-6)
						  && xf.Origin.isPointInPlanarRegion(profile.Curves.ToList(), normal));
				if (matchingXf == null) {
					profiles.Add(AxisSection.CreateSection(ptPrf));
				}
				else {
					profiles.Add(AxisSection.CreateSection(ptPrf, m_xForm.Multiply(matchingXf)));
				}
			}

			return profiles;
		}


		/// <summary>
		/// Builds a reference frame from the solid face at the axis end idx: origin at the face
		/// outline centroid, X from the face frame, Z as the face normal, Y = Z × X. It then
		/// matches the stored frame to it and accepts the result only if refPt maps into the solid.
		/// </summary>
		private Transform getMatchingXform(Transform from, XYZ refPt, int idx, Solid sd = null)
		{
			sd = sd ?? getTargetSolid(m_element);
			if (sd == null) {
				return null;
			}

			var rootProfile = getReferenceProfile(sd, m_curve.computeDerivatives(idx).BasisX.Normalize(), m_curve.getEndPoint(idx));
			if (rootProfile == null || !rootProfile.Item1.Any()) {
				return null;
			}

			// equivalent face (will have the same orientation)
			Transform refXf = Transform.Identity;
			refXf.Origin = rootProfile.Item1.toPolygon().calculateCenterOfGravityOfPolygon();
			refXf.BasisX = rootProfile.Item2;
			refXf.BasisZ = rootProfile.Item3;
			refXf.BasisY = refXf.BasisZ.CrossProduct(refXf.BasisX).Normalize();
			Transform matTrans = GeomFunc.matchTransformation(from, refXf);
			if (!sd.contains(matTrans.OfPoint(refPt), true)) {
				return null;
			}
			return matTrans;
		}

		/// <summary>
		/// Accepts a section whose normal is parallel to the solid face found at its plane.
		/// Circular sections and those with fewer than four nodes pass directly; otherwise the
		/// first three boundary points must lie inside that face's outline.
		/// </summary>
		private bool isValidSection(AxisSection axisSection, Solid sd = null)
		{
			sd = sd ?? getTargetSolid(m_element);
			if (sd == null) {
				return false;
			}

			var sPlane = Plane.CreateByNormalAndOrigin(axisSection.Normal, axisSection.Origin);
			var rootProfile = getProfileAt(sd, sPlane);

			if (rootProfile == null || !axisSection.Normal.isParallel(rootProfile.Item3)) {   // not equivalent faces
				return false;
			}

			if (axisSection.isCircularSection() || axisSection.Nodes.Count < 4) {
				return true;
			}

			// using distance to edges instead of area criteria
			return axisSection.Boundary.Points.Take(3).All(pt => pt.isPointInPlanarRegion(rootProfile.Item1, axisSection.Normal));
		}

		/// <summary>
		/// Selects the solid containing the axis midpoint, falling back to the largest by volume;
		/// null when the element has no solid geometry.
		/// </summary>
		private Solid getTargetSolid(Element elem, bool convertToProject = true)
		{
			var solidGeo = getSolidGeometry(elem, convertToProject);
			if (solidGeo == null || !solidGeo.Any()) {
				return null;
			}

			// select solid containing the middle point
			XYZ midPt = m_curve.evaluate(0.5);
			Solid targetSolid = solidGeo.FirstOrDefault(geo => geo.contains(midPt, true));
			if (targetSolid == null) {
				targetSolid = solidGeo.MaxBy(geo => geo.Volume);
			}
			return targetSolid;
		}

		/// <summary>
		/// Samples the axis at m_interDist spacing and builds one section per slice. Each origin is
		/// on m_curve at the slice parameter, BasisX is the slice normal, BasisY is the analytical
		/// local Y or the slice X direction, and BasisZ = X × Y. All directions are mapped by
		/// m_xForm.
		/// </summary>
		private List<AxisSection> getTargetProfilesFromSolids(Element elem)
		{
			var sd = getTargetSolid(elem, false);
			if (sd == null)
				return null;

			//Section global X Direction: Must be in Axis line
			var referenceX = findPredefinedX(elem);

			var rule = new DistributionRule() { Distance = m_interDist, LayoutRule = SpacingRuleLayout.MaximumSpacing };
			var profileSet = createProfilesAlongSolid(sd, m_curve, rule, out List<double> parameters, out List<XYZ> normals, out List<XYZ> xDirections);
			if (!profileSet.Any()) {
				return null;
			}

			var profiles = new List<AxisSection>();
			// The four lists are appended together in createProfilesAlongSolid, so equal indices
			// describe the same slice.
			foreach ((List<Curve> curveSet, double param, XYZ normal, XYZ xDir) in profileSet.Zip(
						 parameters.Zip(normals.Zip(xDirections, (n, x) => (n: n, x: x)), (p, nx) => (p: p, n: nx.n, x: nx.x)),
						 (set, dt) => (set, dt.p, dt.n, dt.x))) {
				var ptCrv = PolyCurve.create(curveSet.Select(cv => cv.CreateTransformed(m_xForm)).ToList());
				// A slice whose curves do not chain into one PolyCurve is logged and skipped, so
				// fewer sections than slices can result.
				if (ptCrv == null) {
					Application.Instance.logError("GeometryAnalyser: Profile curves are not contiguous");
					continue;
				}
				Transform localXform = Transform.Identity;
				localXform.Origin = m_curve.evaluate(param);
				localXform.BasisX = m_xForm.OfVector(normal);
				localXform.BasisY = referenceX ?? m_xForm.OfVector(xDir);
				localXform.BasisZ = localXform.BasisX.CrossProduct(localXform.BasisY).Normalize();
				profiles.Add(AxisSection.CreateSection(ptCrv, localXform));
			}
			return profiles;
		}

		/// <summary>
		/// Only non-adaptive family instances whose analytical stick is a single straight line
		/// supply a fixed Y direction; every other element gets null.
		/// </summary>
		private XYZ findPredefinedX(Element elem)
		{
			if (!(elem is FamilyInstance) || m_sourceType == GeometricSource.AdaptiveComponent) {
				return null;
			}
			// RVT Z-direction For StandardFamilyInstance Structural Elements are linear Only!. 

			// The analytic curve should be the whole member (LIMITED TO LINEAR ELEMENTS)
			if (!(elem.GetAnalyticalModel() is AnalyticalModelStick aMod))
				return null;

			if (!aMod.IsSingleCurve() || !(aMod.GetCurve() is Line))
				return null;

			return aMod.GetLocalCoordinateSystem().BasisY.Normalize();
		}

		
		/// <summary>
		/// Projects sampled axis points back to parameters and slices the solid at each. At
		/// parameters 0.0 or 1.0 an existing solid face is used; in between, a section face is cut.
		/// It then harmonises the first and last X directions with their neighbours.
		/// </summary>
		protected List<List<Curve>> createProfilesAlongSolid(Solid tSolid, IGeoCurve dCurve, DistributionRule dRule, out List<double> parameters, out List<XYZ> normals, out List<XYZ> xDirections)
		{
			var listPoints = GeomFunc.getCurvePoints(dCurve, dRule, 1e-8, 100);
			listPoints = GeomFunc.removeCollinerarPoints(listPoints, c_tol);
			var profiles = new List<List<Curve>>();
			parameters = new List<double>();
			normals = new List<XYZ>();
			xDirections = new List<XYZ>();
			foreach (var pt in listPoints) {
				if (!dCurve.project(pt, out double param)) {
					continue;
				}

				// A parameter within c_tol of 1.0 sets onStartPoint and one within c_tol of 0.0
				// sets onEndPoint.
				var onStartPoint = param.isEqual(1.0, c_tol);
				var onEndPoint = param.isEqual(0.0, c_tol);
				var tFrame = dCurve.computeDerivatives(param);
				Plane plane; XYZ normVect; XYZ refVect;
				// With a zero BasisZ, the previous slice's X direction is reused so consecutive
				// frames stay aligned; the first slice takes the plane's own XVec.
				if (tFrame.BasisZ.IsZeroLength()) {
					normVect = tFrame.BasisX.Normalize();
					if (xDirections.Any()) {
						refVect = xDirections.Last();
						plane = Plane.CreateByOriginAndBasis(pt, refVect, normVect.CrossProduct(xDirections.Last()).Normalize());
					}
					else {
						plane = Plane.CreateByNormalAndOrigin(normVect, pt);
						refVect = plane.XVec;
					}
				}
				else {
					refVect = tFrame.BasisZ.CrossProduct(tFrame.BasisX).Normalize();
					plane = Plane.CreateByOriginAndBasis(pt, refVect, tFrame.BasisZ.Normalize());
					normVect = plane.Normal;
				}
				var profile = onEndPoint || onStartPoint ? getProfileAt(tSolid, plane)
				  										 : defineProfileAt(tSolid, plane);
				if (profile != null && profile.Item1.Any()) {
					// Except at onStartPoint, each curve is reversed and the list order inverted,
					// with the normal negated on the next lines, flipping the profile's
					// orientation.
					profiles.Add(onStartPoint ? profile.Item1 : profile.Item1.Select(cv => cv.CreateReversed()).Reverse().ToList());
					parameters.Add(param);
					normals.Add(onStartPoint ? profile.Item3 : -profile.Item3);
					xDirections.Add(profile.Item2);
				}
			}

			// With fewer than two slices there are no neighbours to compare, so the lists are
			// returned unadjusted.
			if (profiles.Count < 2) {
				return profiles;
			}

			// Uniform References for RevitCurves; other than LineBound
			var ending = xDirections.Count - 1;
			// At each end, an X direction whose orientation differs from its neighbour is turned
			// 90 degrees about its normal; one whose sense differs is then negated. Interior
			// slices are never changed.
			if (!GeomFunc.hasSameOrientation(xDirections[ending], xDirections[ending - 1], 1e-11)) {
				xDirections[ending] = Autodesk.Revit.DB.Transform.CreateRotation(normals[ending], PI / 2)
												   .OfVector(xDirections[ending]);
				//ONE TURN ONLY!
				
			}

			// if same direction change one to preserve orientation
			if (!GeomFunc.hasSameOrientation(xDirections[0], xDirections[1], 1e-11)) {
				xDirections[0] = Autodesk.Revit.DB.Transform.CreateRotation(normals[0], PI / 2).OfVector(xDirections[0]); //ONE TURN ONLY
			}

			if (!GeomFunc.hasSameSense(xDirections[ending], xDirections[ending - 1], 1e-11)) {
				xDirections[ending] = -xDirections[ending]; //ONE TURN ONLY!
			}

			if (!GeomFunc.hasSameSense(xDirections[0], xDirections[1], 1e-11)) {
				xDirections[0] = -xDirections[0];//ONE TURN ONLY!
			}

			return profiles;
		}

		/// <summary>
		/// Cuts a section face at the plane. When it has several edge loops, a face found along the
		/// reversed normal replaces it if that face has exactly one loop. Returns the outer curves,
		/// the X basis and the normal at the face's mid UV point.
		/// </summary>
		private Tuple<List<Curve>, XYZ, XYZ> defineProfileAt(Solid tSolid, Plane plane)
		{
			var fTarget = GeomFunc.defineFaceAt(tSolid, plane);
			if (fTarget == null) {
				Application.Instance.logWarning("cannot define profile at plane");
				return null;
			}

			// Tinker: PlanarFace defined by standard function might contain extra edge loops. The Complement to such loop
			// should be a valid profile; this is NOT supposed to happen in Families,
			// but commonly happens in StructuralFramingElement
			if (fTarget.EdgeLoops.Size > 1) {
				var fPerp = GeomFunc.defineSolidFaceAt(m_revitDocument, tSolid, Plane.CreateByNormalAndOrigin(-plane.Normal, plane.Origin), 25);
				if (fPerp != null) {
					if (fPerp.EdgeLoops.Size == 1) {
						fTarget = fPerp;
					}
				}
			}

			var targetFace = new Sof_Face<Face>(fTarget);
			var tFrame = targetFace.ComputeDerivatives(targetFace.getPointUVonFace(0.5));
			var basisRef = tFrame.BasisX.Normalize();
			var normDir = tFrame.BasisZ.Normalize();
			return Tuple.Create(targetFace.OuterCurves, basisRef, normDir);
		}

		#region Static
		/// <summary>
		/// Checks are ordered: DirectShape first, then adaptive family instances (FreeFormFamily
		/// when a serialised profile set exists, else AdaptiveComponent), then FreeFormElement,
		/// then Form, else Undefined.
		/// </summary>
		internal static GeometricSource defineSourceType(Element elem)
		{
			if (elem is DirectShape)
				return GeometricSource.DirectShape;

			if (elem is FamilyInstance && AdaptiveComponentInstanceUtils.IsAdaptiveComponentInstance((FamilyInstance)elem)) {
				// check for Serializable data
				var getRootElem = new InfraElementDictionaryAccess(elem);
				getRootElem.deserializeFromDictionary(SerializableProfileSet.Key, out SerializableProfileSet sPSet);
				if (sPSet == null) {
					return GeometricSource.AdaptiveComponent;
				}
				return GeometricSource.FreeFormFamily;
			}

			if (elem is FreeFormElement)
				return GeometricSource.FreeFormElement;

			if (elem is Autodesk.Revit.DB.Form)
				return GeometricSource.Form;

			return GeometricSource.Undefined;
		}

		/// <summary>
		/// Uses faces containing the plane origin, else faces with the plane's normal. One face is
		/// taken directly; among several, the first planar face parallel to the normal wins, else
		/// the planar face with the smallest sign-matched angle. Null when nothing qualifies.
		/// </summary>
		private static Tuple<List<Curve>, XYZ, XYZ> getProfileAt(Solid tSolid, Plane plane)
		{
			Face findTarget = null;
			var faceTargets = GeomFunc.findALLsolidFacesWithPoint(tSolid, plane.Origin, GeomFunc.GeomFunc_MinTol);
			if (!faceTargets.Any()) {
				faceTargets = GeomFunc.findALLsolidFacesWithNormal(tSolid, plane.Normal);
			}
			if (faceTargets.Any()) {
				if (faceTargets.Count == 1) {
					findTarget = faceTargets.First();
				}
				else {
					var bestTarget = faceTargets.Where(fc => fc is PlanarFace)
											 .FirstOrDefault(fc => (fc as PlanarFace).FaceNormal.isParallel(plane.Normal, c_tol));
					if (bestTarget != null) {
						findTarget = bestTarget;
					}
					else {
						findTarget = faceTargets.Where(fc => fc is PlanarFace)
							.OrderBy(fc =>
							{
							var pFace = (PlanarFace)fc;
							return pFace.FaceNormal.AngleTo(GeomFunc.hasSameSense(plane.Normal, pFace.FaceNormal, 1e-11)
								? plane.Normal : -plane.Normal);
						}).FirstOrDefault();
					}
				}
			}

			if (findTarget == null) {
				return null;
			}

			var targetFace = new Sof_Face<Face>(findTarget);
			var tFrame = targetFace.ComputeDerivatives(targetFace.getPointUVonFace(0.5));
			var basisRef = tFrame.BasisX.Normalize();
			var normDir = tFrame.BasisZ.Normalize();
			return Tuple.Create(targetFace.OuterCurves, basisRef, normDir);
		}
		#endregion Static


		internal static Tuple<List<Curve>, XYZ, XYZ> getReferenceProfile(Solid solid, AxisSection cs)
		{
			return getReferenceProfile(solid, cs.Normal, cs.Origin);
		}

		/// <summary>
		/// Slices at a plane normal to the given direction through basePt, using existing solid
		/// faces rather than a cut.
		/// </summary>
		internal static Tuple<List<Curve>, XYZ, XYZ> getReferenceProfile(Solid solid, XYZ normal, XYZ basePt)
		{
			var refPlane = Plane.CreateByNormalAndOrigin(normal, basePt);
			var rootProfile = getProfileAt(solid, refPlane);
			return rootProfile;
		}

		/// <summary>
		/// Collects visible geometry only, without references; null when the element yields no
		/// geometry. convertToProject controls conversion from symbol to instance coordinates.
		/// </summary>
		private static List<Solid> getSolidGeometry(Element elem, bool convertToProject = true)
		{
			var options = new Options();
			options.ComputeReferences = false;
			options.IncludeNonVisibleObjects = false;
			options.DetailLevel = ViewDetailLevel.Fine;
			var collector = new SolidCollector();
			collector.setConvertFromSymbolToInstanceCoordinates(convertToProject);
			GeometryElement geoElem = elem.get_Geometry(options);
			if (geoElem == null) {
				return null;
			}

			var geometry = collector.collectGeometryObjects(geoElem);
			var sdList = geometry.Select(sd => sd as Solid).ToList();
			return sdList;
		}


		/// <summary>
		/// Chooses the dependent/independent plane pairing in defineDependentPlanes and the walk
		/// mode in getElementDevelopmentPath.
		/// </summary>
		private enum R3plane { XY, YZ, ZX }
	}
}
