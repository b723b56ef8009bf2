/*
 * Serves Revit's rebar update service as a dynamic free-form rebar server that rebuilds a bar's
 * curves from a host face. When GenerateCurves is called, it finds the free-form bar in the host
 * whose centerline matches the incoming geometry, checks whether anything changed, and reads the
 * face targeted by the handle tagged BaseHandleTag. It then queues a callback into the Revit
 * context. Inside a transaction, that callback detaches the custom-handle constraints, rebuilds
 * the curves through RebarSurface from the stored distribution and orientation, resets the layout
 * and reattaches the constraints. Before committing, the bar id is recorded per document, so the
 * update call caused by that commit is consumed and skipped.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.ExternalService;

using BrareRio.DBUtils;
using BrareRio.Revit.Geometry;

using Debug = System.Diagnostics.Debug;

namespace BrareRio.Revit.Reinforcement {
    using HandleList = List<RebarConstrainedHandle>;
    using ConstraintList = List<RebarConstraint>;
    using XYZPair = Tuple<XYZ, XYZ>;
    using HandleIdPair = Tuple<int, int>;

	/// <summary>
    /// RebarSurfaceServer class.
    /// </summary>
	public class RebarSurfaceServer : IRebarUpdateServer {
		/// <summary>
		/// Identifies this server to the external service and is returned by GetServerId.
		/// </summary>
		public static readonly Guid Guid = new Guid("19DA35B0-517E-4383-9D82-1F3FB8274CE7");

		/// <summary>
		/// Transaction that installs FailurePreprocessor in its constructor, so every commit of the
		/// curve update runs through that preprocessor.
		/// </summary>
		private class ServerTransaction : Transaction {
			public ServerTransaction(Document rvtDoc, string name) : base(rvtDoc, name) {
				FailureHandlingOptions failOptions = GetFailureHandlingOptions();
				failOptions.SetFailuresPreprocessor(new FailurePreprocessor());
				SetFailureHandlingOptions(failOptions);
			}
		}
		private class FailurePreprocessor : IFailuresPreprocessor {
			/// <summary>
			/// Deletes only the rebar-outside-of-host warnings and lets processing continue, so
			/// regenerated bars that leave the host raise no such warning; all other failures pass
			/// through unchanged.
			/// </summary>
			public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor) {
				foreach (FailureMessageAccessor fma in failuresAccessor.GetFailureMessages()) {
					FailureDefinitionId typeId = fma.GetFailureDefinitionId();
					if (typeId == BuiltInFailures.RebarFailures.OutSideOfHost) {
						failuresAccessor.DeleteWarning(fma);
					}
				}
				return FailureProcessingResult.Continue;
			}
		}

		/// <summary>
		/// Lazily created single instance, reached through Server by RegisterService and other
		/// callers.
		/// </summary>
		private static RebarSurfaceServer m_server;
		
		public static RebarSurfaceServer Server {
			get {
				if (m_server == null) {
					m_server = new RebarSurfaceServer();
				}
				return m_server;
			}
			private set {
				m_server = Server;
			}
		}

		/// <summary>
		/// Two custom handles are declared, with tags 1 and 2 (see GetCustomHandles); the
		/// constraint on BaseHandleTag chooses the target face and the offset from it.
		/// </summary>
		public const int c_nHandles = 2;
		public const int BaseHandleTag = 1;
		public const int OverallHandleTag = 2;

		/// <summary>
		/// Maps a document's hash code to the integer ids of bars this server has just updated
		/// itself; registerExternUpdate fills it and checkExternUpdate empties it when the
		/// resulting update call arrives.
		/// </summary>
		private Dictionary<int, HashSet<int>> m_externUpdateElements;

		
		public RebarSurfaceServer() {
			m_externUpdateElements = new Dictionary<int, HashSet<int>>();
		}
		/// <summary>
		/// Registers a dynamic rebar server on the service. This function should be called on Revit startup.
		/// </summary>
		public static void RegisterService() {
			// If the rebar update service cannot be found, nothing is registered and no error is
			// raised.
			ExternalService service = ExternalServiceRegistry.GetService(Server.GetServiceId());
			if(service != null) {
				service.AddServer(Server);
			}
		}
		//----------------------------
		// Server functionality
		//
		private Tuple<Face, Reference> getTargetFace(RebarUpdateCurvesData curvesData) {
			// Returns null when no custom constraint carries BaseHandleTag or its first target
			// face is null; otherwise it pairs the face with its reference, falling back to the
			// constraint's target host face reference. Only the first constraint with that tag is
			// examined.
			Tuple<Face, Reference> faceReferencePair = null;
			foreach(RebarConstraint constraint in curvesData.GetCustomConstraints()){
				if(constraint.GetCustomHandleTag() == BaseHandleTag) {
					Transform offset = Transform.Identity;
					// Target index 0 is enough because checkConstraints requires the base handle
					// to have exactly one target before this runs.
					Face face = constraint.GetTargetHostFaceAndTransform(0, offset);
					if(face == null) {
						break;
					} else {
						faceReferencePair = Tuple.Create<Face, Reference>(face, face.Reference ?? constraint.GetTargetHostFaceReference());
					}
					break;
				}
			}
			return faceReferencePair;
		}
		/// <summary>
		/// Reads the distribution rule stored on the bar, defaulting to spacing 1, rotation 0 and
		/// end justification. Unless the update is constraint-only, the rule is refreshed from the
		/// bar's current layout. The rule is written back to the bar before the orientation is
		/// read, which defaults to U.
		/// </summary>
		private bool getLayoutData(Face tFace, Rebar bar, bool isConstraintOnly, out RebarDistributionRule distribution, out RebarSurfaceOrientation orientation) {
			var accessor = new ElementDictionaryAccess(bar);
			accessor.deserializeFromDictionary<RebarDistributionRule>(RebarDistributionRule.Key, out distribution);
			if(distribution == null) {
				distribution = new RebarDistributionRule() {
					Spacing = 1,
					Rotation = 0,
					JustificationRule = SpacingRuleJustification.End
				};
			}
			distribution.BarType = bar.Document.getElement<RebarBarType>(bar.GetTypeId());
			if(!isConstraintOnly) {
				distribution.LayoutRule = ReinforcementHelper.toSpacingRuleLayout(bar.LayoutRule);
				// A bar with 5 positions gives NumberOfItems 4; with 1 position Math.Max keeps it
				// at 1.
				distribution.NumberOfItems = Math.Max(bar.NumberOfBarPositions - 1, 1);
				if(bar.LayoutRule != RebarLayoutRule.Single) {
					distribution.Spacing = bar.MaxSpacing;
				} else {
					// A single bar is stored as fixed distance with one item, ignoring MaxSpacing.
					distribution.LayoutRule = SpacingRuleLayout.FixedDistance;
					distribution.NumberOfItems = 1;
				}
			}
			accessor.serializeToDictionary<RebarDistributionRule>(RebarDistributionRule.Key, distribution);
			accessor.deserializeFromDictionary<RebarSurfaceOrientation>(RebarSurfaceOrientation.Key, out orientation);
			if(orientation == null) {
				orientation = new RebarSurfaceOrientation() {
					Directiuon = RebarSurfaceOrientation.ParametricDirection.U
				};
			}
			return true;
		}
		/// <summary>
		/// Matches every bar position, not just the first: the bar must be free-form and have
		/// exactly as many positions as there are curve lists, and each position's centerline must
		/// match its list curve by curve.
		/// </summary>
		private static Rebar getTargetFreeFormRebar(Document rvtDoc, ElementId hostId, List<IList<Curve>> curves) {
			var host = rvtDoc.getElement(hostId);
			if(host == null) {
				return null;
			}
			RebarHostData hostData = RebarHostData.GetRebarHostData(host);
			if(hostData == null || hostData.GetRebarsInHost().Count < 1) {
				return null;
			}
			foreach(Rebar rebar in hostData.GetRebarsInHost()) {
				if(rebar.IsRebarFreeForm() && curves.Count == rebar.NumberOfBarPositions) {
					bool found = true;
					for(int i = 0; i < rebar.NumberOfBarPositions; i++) {
						var baseCurves = rebar.GetCenterlineCurves(false, true, true, MultiplanarOption.IncludeAllMultiplanarCurves, i);
						// Zip pairs curves by index and stops at the shorter list, so extra curves
						// on either side are not compared.
						if(curves[i].Zip(baseCurves, (a, b) => new { a, b }).Any(it => !hasSameLocation(it.a, it.b))) {
							found = false;
							break;
						}
					}
					if(found) {
						return rebar;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Returns the first free-form bar in the host whose position-0 centerline matches the
		/// given curves pairwise. Because Zip stops at the shorter list and All is true on an empty
		/// sequence, an empty curve list matches the first free-form bar.
		/// </summary>
		private static Rebar getTargetFreeFormRebar(Document rvtDoc, ElementId hostId, IList<Curve> curves) {
			var host = rvtDoc.getElement(hostId);
			if(host == null) {
				return null;
			}
			RebarHostData hostData = RebarHostData.GetRebarHostData(host);
			if(hostData == null || hostData.GetRebarsInHost().Count < 1) {
				return null;
			}
			foreach(Rebar rebar in hostData.GetRebarsInHost()) {
				if(rebar.IsRebarFreeForm()) {
					var baseCurves = rebar.GetCenterlineCurves(false, true, true, MultiplanarOption.IncludeAllMultiplanarCurves, 0);
					if(curves.Zip(baseCurves, (a, b) => new { a, b }).All(it => hasSameLocation(it.a, it.b))) {
						return rebar;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Compares start point, midpoint (normalized parameter 0.5) and end point within tol, so
		/// two curves that agree at those three points but differ elsewhere still count as the
		/// same.
		/// </summary>
		private static bool hasSameLocation(Curve curve, Curve other, double tol = 1e-8) {
			var pts0 = new List<XYZ>(){ curve.GetEndPoint(0), curve.Evaluate(0.5, true), curve.GetEndPoint(1) };
			var pts1 = new List<XYZ>(){ other.GetEndPoint(0), other.Evaluate(0.5, true), other.GetEndPoint(1) };
			return pts0.Zip(pts1, (a, b) => new { a, b }).All(it => {
				return it.a.IsAlmostEqualTo(it.b, tol);
			});
		}
		private static bool hasConstraintChanged(RebarUpdateCurvesData curvesData) {
			return curvesData.GetChangedCustomHandles().Any();
		}
		private static bool hasRebarChanged(RebarUpdateCurvesData curvesData) {
			return curvesData.IsAttachmentTypeChanged || curvesData.IsBarsNumberChanged ||
				curvesData.IsEndConstraintChanged || curvesData.IsBendingRadiusChanged ||
				curvesData.IsStartConstraintChanged || curvesData.IsStyleChanged ||
				curvesData.IsSpacingChanged || curvesData.IsEndConstraintChanged ||
				curvesData.IsStartConstraintChanged || curvesData.IsBarsNumberChanged ||
				curvesData.IsLayoutChanged;
		}
		private static bool hasChanged(RebarUpdateCurvesData curvesData) {
			return hasRebarChanged(curvesData) || hasConstraintChanged(curvesData);
		}

		private bool isUpdateRequired(RebarUpdateCurvesData curvesData, Document rvtDoc, ElementId id) {
			// checkExternUpdate runs first and has a side effect: a registered bar is unregistered
			// and the update is skipped without evaluating hasChanged, so that order must be kept.
			return !checkExternUpdate(rvtDoc.GetHashCode(), id.IntegerValue) && hasChanged(curvesData);
		}
		private bool checkConstraints(RebarUpdateCurvesData curvesData) {
			// Only constraints on the base handle are checked, and each must have exactly one
			// target; constraints on other tags always pass.
			return curvesData.GetCustomConstraints().All(ct => ct.GetCustomHandleTag() == BaseHandleTag ? ct.NumberOfTargets == 1 : true);
		}

		/// <summary>
		/// Called when the curve generation of this dynamic bar needs updating.
		/// </summary>
		/// <param name="data">The service data used to retrieve the needed update data and to set the new generated curves.</param>
		/// <returns>True is the curve generation was successful.</returns>
		public bool GenerateCurves(RebarCurvesData data) {
			RebarUpdateCurvesData curvesData = data.GetRebarUpdateCurvesData();
			// A change to the start or end constraint is refused by returning false.
			if(!validateConstraints(curvesData)) {
				return false;
			}
			Document rvtDoc = curvesData.GetDocument();
			Element host = rvtDoc.getElement(curvesData.GetHostId());
			if(host == null) {
				return false;
			}
			// The bar is identified by matching the update data's position-0 geometry against the
			// host's free-form bars.
			Rebar bar = getTargetFreeFormRebar(rvtDoc, host.Id, curvesData.GetBarGeometry(0));
			if(bar == null) {
				return false;
			}
			// Returns true without new geometry when this call is the echo of the server's own
			// update or nothing relevant changed.
			if(!isUpdateRequired(curvesData, rvtDoc, bar.Id)) {
				return true;
			}
			if(!checkConstraints(curvesData)) {
				return false;
			}
			Tuple<Face, Reference> surfaceData = getTargetFace(curvesData);
			if(surfaceData == null) {
				// A missing target face is treated as success and leaves the bar unchanged.
				return true;
			}
			if(bar != null) {
				// Geometry added here is only provisional; the real curves are set later by the
				// deferred callback through the free-form accessor.
				data.ClearAllAddedBarGeometry();
				// If the requested bar count is not above the current count, an empty list is
				// added per bar. Otherwise every bar gets a copy of position 0's curves, retried
				// as lines if validation fails. For example, 3 requested with 2 existing gives
				// three copies.
				if(curvesData.GetBarsNumber() <= curvesData.GetNumberOfBars()) {
					for(int i=0; i<curvesData.GetBarsNumber(); i++) {
						data.AddBarGeometry(new List<Curve>());
					}
				} else {
					for(int i = 0; i < curvesData.GetBarsNumber(); i++) {
						var curves = curvesData.GetBarGeometry(0);
						var result = data.AddBarGeometry(curves);
						if(result != RebarFreeFormValidationResult.Success) {
							result = data.AddBarGeometry(curves.curves2lines());
						}
					}
				}
				// The rebuild runs later through executeInRevitContext rather than inside this
				// callback. Its inputs travel in a tuple: bar id, face, reference, and a flag that
				// is true when only custom handles moved.
				Application.Instance.executeInRevitContext((a, b) => {
					var updateData = b as Tuple<ElementId, Face, Reference, bool>;
					ElementId barId = updateData.Item1;
					Face surface = updateData.Item2;
					// Falls back to the face's own reference, and does nothing if neither
					// reference exists.
					Reference surfaceRef = updateData.Item3 ?? surface.Reference;
					bool isConstraintOnly = updateData.Item4;
					var document = a.ActiveUIDocument.Document;
					if(surfaceRef == null) {
						return;
					}
					Rebar rebar = document.getElement<Rebar>(barId);
					if(rebar == null || !rebar.IsRebarFreeForm()) {
						return;
					}
					// Looks the face up again from its element in the active document; the
					// captured face is kept only if the lookup does not yield a Face.
					Element surfaceElem = document.getElement(surfaceRef);
					GeometryObject obj = surfaceElem.GetGeometryObjectFromReference(surfaceRef);
					if(obj != null && obj is Face) {
						surface = obj as Face;
					}
					// Cover between host and face, passed as both cover arguments when curves are
					// created.
					double cover = ReinforcementHelper.getRelatedCover(host, surface);

					using (var t = new ServerTransaction(document, "Update ReinforcementSurface")) {
						t.Start();
						// If the constraints cannot be edited, the transaction is rolled back and
						// the bar is left unchanged.
						if(!rebar.ConstraintsCanBeEdited()) {
							t.RollBack();
							return;
						}
						var constraintManager = rebar.GetRebarConstraintsManager();
						var constraints = new ConstraintList();
						double distToSurface = 0;
                        // Valid custom constraints are detached before the curves are replaced and
                        // kept so they can be reapplied by tag afterwards. The base handle's
                        // distance to cover or to the host face becomes the offset from the
                        // surface.
                        foreach(RebarConstrainedHandle handle in constraintManager.GetAllConstrainedHandles()) {
                            RebarConstraint constraint = constraintManager.GetCurrentConstraintOnHandle(handle);
                            if(handle.IsCustomHandle() && constraint.IsValid()) {
								if(handle.GetCustomHandleTag() == BaseHandleTag) {
									distToSurface = constraint.IsToCover() ? constraint.GetDistanceToTargetCover() : constraint.GetDistanceToTargetHostFace();
								}
                                constraintManager.RemovePreferredConstraintFromHandle(handle);
                                constraints.Add(constraint);
                            }
                        }
						RebarDistributionRule rule;
						RebarSurfaceOrientation orientation;
						if(!getLayoutData(surface, rebar, isConstraintOnly, out rule, out orientation)) {
							t.RollBack();
							return;
						}
						// U orientation passes the rule and the offset as the first (U) arguments
						// and keeps the U curves; V swaps both.
						var normalFirst = orientation.Directiuon == RebarSurfaceOrientation.ParametricDirection.U;
						RebarSurface surf = new RebarSurface(rvtDoc, surfaceElem, surface, normalFirst ? rule : null, normalFirst ? null : rule, true, surfaceRef);
						surf.refreshNormal(false);
						List<IList<Curve>> uCurves, vCurves;
						surf.createFreeFormRebarCurves(normalFirst, !normalFirst, normalFirst ? distToSurface : 0, normalFirst ? 0 : distToSurface, cover, cover, out uCurves, out vCurves);
						var curves = normalFirst? uCurves : vCurves;
						rebar.GetFreeFormAccessor().SetCurves(curves);
						// The count argument is the number of curve lists, but at least 2: 4 lists
						// give max(3,1)+1 = 4, while 1 list gives 2.
						ReinforcementHelper.setLayoutRule(rebar, ReinforcementHelper.toRebarLayoutRule(rule.LayoutRule), Math.Max(curves.Count - 1, 1) + 1, rule.Spacing, 1, true, true, true);
						// Registered before commit, so the update call triggered by this commit is
						// recognised by checkExternUpdate and skipped.
						registerExternUpdate(document.GetHashCode(), barId.IntegerValue);
						// Each saved constraint is reattached to the custom handle with the same
						// tag; if several share a tag, the first saved one is used.
						foreach(RebarConstrainedHandle handle in constraintManager.GetAllHandles()) {
							if(handle.IsCustomHandle() && constraints.Any(it => it.GetCustomHandleTag() == handle.GetCustomHandleTag())) {
								RebarConstraint con = constraints.First(it => it.GetCustomHandleTag() == handle.GetCustomHandleTag());
								constraintManager.SetPreferredConstraintForHandle(handle, con);
							}
						}
						t.Commit();
					}
				}, Tuple.Create<ElementId, Face, Reference, bool>(bar.Id, surfaceData.Item1, surfaceData.Item2, !hasRebarChanged(curvesData)));
				return true;
            }
            return true;
		}
		/// <summary>
		/// Called to retrieve the name of each handle.
		/// </summary>
		/// <param name="handleNameData">The service data used to retrieve the needed information and set the new generated handle names.</param>
		/// <returns>True is the handle naming was successful.</returns>
		public bool GetCustomHandleName(RebarHandleNameData handleNameData) {
			// Names follow the tag, e.g. "Handle - 1".
			handleNameData.SetCustomHandleName(string.Format("Handle - {0}", handleNameData.GetCustomHandleTag()));
			return true;
		}
		/// <summary>
		/// Called to retrieve the definition of the handle slots.
		/// </summary>
		/// <param name="data">The service data used to retrieve the needed information and set the new list of handle slots.</param>
		/// <returns>True is the handle slot definition was successful.</returns>
		public bool GetCustomHandles(RebarHandlesData data) {
			// Declares start handle 0, custom handles 1 and 2, and end handle 3, the four ids that
			// GetHandlesPosition places.
			data.SetStartHandle(0);
			for(int i=0; i<c_nHandles; i++) {
				data.AddCustomHandle(BaseHandleTag + i);
			}
			data.SetEndHandle(OverallHandleTag + 1);
			return true;
		}
		/// <summary>
		/// Called to retrieve the position of each handle.
		/// </summary>
		/// <param name="data">The service data used to retrieve the needed information and set the new handle positions.</param>
		/// <returns></returns>
		public bool GetHandlesPosition(RebarHandlePositionData data) {
			// Without any bar there is no geometry to place handles on, so false is returned.
			if(data.GetNumberOfBars() <= 0) {
				return false;
			}
			var curves = data.GetBarGeometry(0);
			var py = PolyCurve.create(curves);
			// Start, custom handle 1, custom handle 2 and end sit at parameters 0, 0.5, 1 and 1
			// of the first bar's joined curve.
			data.SetPosition(0, py.evaluate(0));
			data.SetPosition(1, py.evaluate(0.5));
			data.SetPosition(OverallHandleTag, py.evaluate(1));
			data.SetPosition(3, py.evaluate(1));

			return true;
		}
		/// <summary>
		/// Called to trim or extend this dynamic rebar against another element (i.e. rebar or element).
		/// No trimming or extending is done.
		/// </summary>
		/// <param name="trimExtendData">The service data sued to retrieve the needed information and set the new tirmmed or extended curves.</param>
		/// <returns>Always true.</returns>
		public bool TrimExtendCurves(RebarTrimExtendData trimExtendData) {
			return true;
		}

		/// <summary>
		/// Returns the server unique ID.
		/// </summary>
		/// <returns>The server unique ID.</returns>
		public Guid GetServerId() {
			return Guid;
		}
		/// <summary>
		/// Returns the vendor ID which published this external service.
		/// </summary>
		/// <returns>The vendor ID</returns>
		public string GetVendorId() {
			return "ZallaLin";
		}
		/// <summary>
		/// Returns the server name.
		/// </summary>
		/// <returns>The server name.</returns>
		public string GetName() {
			return "BrareRio_RCD_RebarSurfaceServer";
		}
		/// <summary>
		/// Returns the server description.
		/// </summary>
		/// <returns>The server description.</returns>
		public string GetDescription() {
			return "Dynamic FreeForm Rebar Server";
		}
		/// <summary>
		/// Returns the service Id of Autodesk' <see cref="RebarUpdateService"/>.
		/// </summary>
		/// <returns>The service Id of Autodesk's Rebar Update Service.</returns>
		public ExternalServiceId GetServiceId() {
			return ExternalServices.BuiltInExternalServices.RebarUpdateService;
		}


		//-----------------------------
		// Extern Update documentation
		//
		public void registerExternUpdate(int doc, int id) {
			// A set is created on first use per document; registering the same id twice has no
			// extra effect.
			if(!m_externUpdateElements.ContainsKey(doc)) {
				m_externUpdateElements.Add(doc, new HashSet<int>());
			}
			m_externUpdateElements[doc].Add(id);
		}
		/// <summary>
		/// Removes the document's entry once its set is empty, so later lookups find no key for it.
		/// </summary>
		public void unregisterExternUpdate(int doc, int id) {
			if(!m_externUpdateElements.ContainsKey(doc)) {
				return;
			}
			m_externUpdateElements[doc].Remove(id);
			if(!m_externUpdateElements[doc].Any()) {
				m_externUpdateElements.Remove(doc);
			}
		}
		/// <summary>
		/// Drops every registered bar of one document at once.
		/// </summary>
		public void unregisterExternUpdate(int doc) {
			if(!m_externUpdateElements.ContainsKey(doc)) {
				return;
			}
			m_externUpdateElements.Remove(doc);
		}
		private bool isElementExternallyUpdated(int doc, int id) {
			return m_externUpdateElements.ContainsKey(doc) && m_externUpdateElements[doc].Contains(id);
		}
		/// <summary>
		/// Works as a one-shot flag: it returns true once and clears the registration, so the next
		/// update for the same bar is processed normally.
		/// </summary>
		private bool checkExternUpdate(int doc, int id) {
			if(!isElementExternallyUpdated(doc, id)) {
				return false;
			} else {
				unregisterExternUpdate(doc, id);
				return true;
			}
		}
		/// <summary>
		/// True only when neither the start nor the end constraint changed.
		/// </summary>
		private bool validateConstraints(RebarUpdateCurvesData curvesData) {
			return !curvesData.IsStartConstraintChanged && !curvesData.IsEndConstraintChanged;
		}
	}
}
