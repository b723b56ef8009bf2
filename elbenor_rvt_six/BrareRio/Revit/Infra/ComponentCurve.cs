/*
 * Builds loft section references from a profile family instance and copies or reverses a component
 * curve that holds interpolation sections. getReferenceForLoft collects curves from the instance
 * geometry, or from its sub-components when that geometry yields none, and groups them into closed
 * loops. It then returns either one solid reference to the whole instance or one SectionReference
 * per loop, depending on deformation and the extraction mode flags. CreateParametricProfiles sets
 * a family document's parameters at each station and reads back one elevation section per station.
 * The small classes at the end carry data between these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Analysis;
using BrareRio.DBUtils;
using BrareRio.Revit.Geometry;

namespace BrareRio.Revit.Infra {
	public partial class StructuralComponent : TaskReporter {
		private partial class ComponentCurve : StructuralCurve {
			protected InstanceReferences getReferenceForLoft( InstanceDxform instance )
			{
				var doc = instance.Instance.Document;
				var opt = new Options {
					ComputeReferences        = true,
					DetailLevel              = ViewDetailLevel.Fine,
					IncludeNonVisibleObjects = false
				};

				// get profile element geometry
				var geom = instance.Instance.get_Geometry( opt );
				// A deformation counts only when it is present and not the identity. Deformed
				// instances use AnyGeometry; all others use DuplicatedCurves.
				bool isDeform = instance.Deformation != null && !instance.Deformation.IsIdentity;
				var mode      = isDeform ? ReferenceExtractionMode.AnyGeometry : ReferenceExtractionMode.DuplicatedCurves;
				// Flags of the chosen mode decide whether instance geometry is read and whether
				// symbol coordinates are converted to instance coordinates.
				var buildColl = new CurveCollector( false ) {
					UseInstanceGeometry = mode.HasFlag( ReferenceExtractionMode.Instance )
				};
				buildColl.setConvertFromSymbolToInstanceCoordinates( mode.HasFlag(ReferenceExtractionMode.TransformedSymbol) );

				// try getting the curves of the instances
				var curves      = buildColl.collectGeometryObjects( geom ).OfType<Curve>().ToList();
				var subIds      = instance.Instance.GetSubComponentIds();
				var anySubComps = subIds != null && subIds.Any();
				// Sub-components are searched only when the instance itself gave no curves.
				// Missing sub-elements and empty geometry are skipped, so curves can still end up
				// empty.
				if ( !curves.Any() && anySubComps ) {
					foreach ( var subId in subIds ) {
						var subElement = doc.getElement( subId );
						if ( subElement == null )
							continue;
						geom = subElement.get_Geometry( opt );
						var subCurves = buildColl.collectGeometryObjects( geom )
											.OfType<Curve>()
											.ToList();
						if ( subCurves == null || !subCurves.Any() ) {
							continue;
						}
						curves.AddRange( subCurves );
					}
				}

				// get all closed curves and the subsequent areas
				var curveLoops = GeomFunc.defineCurveLoops( curves );
				// Gives up with null unless every collected curve lies in some loop and each loop
				// has at least two curves. For example, five curves forming a four-curve loop plus
				// one stray curve sum to 4, not 5, so null is returned.
				if ( curveLoops == null || !curveLoops.Any() ||
					curveLoops.Sum(lp => lp.Count) != curves.Count ||
					curveLoops.Any(lp => lp.Count < 2) ) {
					return null;
				}
				// Marks the loop that becomes the solid section below; a value of -1 makes every
				// loop solid.
				var idxLargestLoop = StructuralHelper.determineLargestAreaLoopIndex( curveLoops );

				// return the references
				var result = new InstanceReferences {
					Instance = instance.Instance,
					Set      = new List<SectionReference>()
				};
				// One plain loop with no deformation and no sub-components references the whole
				// instance. Its curves are mapped by the inverse of the from-origin transform, and
				// the mapping is skipped when that transform is the identity.
				if ( curveLoops.Count <= 1 && !isDeform && !anySubComps ) {
					var refArr = new ReferenceArray();
					refArr.Append( new Reference( instance.Instance ) );
					var csys = GeomFunc.computeTransformationFromOrigin( instance.Instance ).Inverse;
					result.Set.Add( new SectionReference {
						IsSolid    = true,
						References = refArr,
						Curves     = csys.IsIdentity
										 ? curveLoops.First()
										 : curveLoops.First().Select( cv => cv.CreateTransformed( csys ) ).ToList(),
						Xform      = instance.CoordinateSystem,
						Mode       = mode,
						Station    = instance.Station
					} );
					return result;
				}
				// Get DirectShape Category for coloring
				bool foundShape = false;
				var dsCtgId =  ElementId.InvalidElementId;
				// The graphics style is looked up only in DirectShape mode. Otherwise dsCtgId
				// stays invalid and the curve styles are left unchanged.
				if(mode.HasFlag(ReferenceExtractionMode.DirectShape)) {
					var graphicsStyles   = doc.collectElements<GraphicsStyle>();
					GraphicsStyle dsGraphStyle = graphicsStyles.FirstOrDefault(g => g.GraphicsStyleCategory != null
																		&& g.GraphicsStyleCategory.Id.IntegerValue == -2001356);
					if(dsGraphStyle != null) {
						dsCtgId = dsGraphStyle.Id;
					}
					
				}
				for(var ii = 0; ii < curveLoops.Count; ++ii ) {
					
					var currCurves = curveLoops[ii];

					// if hosting component is deformed, apply transformation to all the curves
					if ( isDeform ) {
						// Deformed curves are computed from the to-origin transform together with
						// the instance deformation.
						var csys      = GeomFunc.computeTransformationToOrigin( instance.Instance );
						currCurves = GeomFunc.computeDeformedCurves( currCurves, csys, instance.Deformation );
					}

					// get the references depending on chosen processing type
					var reference = new List<Curve>();

					// family element geometry
					if ( mode.HasFlag( ReferenceExtractionMode.FamilyGeometry ) ) {
						// reference keeps the untransformed list. currCurves is replaced by a new
						// list only when there is no deformation, because deformed curves were
						// already mapped above.
						reference = currCurves;
						if ( !isDeform ) {
							var csys      = GeomFunc.computeTransformationFromOrigin( instance.Instance ).Inverse;
							currCurves = csys.IsIdentity ? currCurves : currCurves.Select( cv => cv.CreateTransformed( csys ) ).ToList();
						}
					}
					// duplicated curves
					else if ( mode.HasFlag( ReferenceExtractionMode.DuplicatedCurves ) ) {
						// The style is set before the direct shape is created. Regenerate runs
						// before reading its geometry so the collected curves carry references.
						if(mode.HasFlag(ReferenceExtractionMode.DirectShape) ) {
							if(dsCtgId != ElementId.InvalidElementId) {
								foreach(var cv in currCurves) {
								   cv.SetGraphicsStyleId(dsCtgId);
								}
							}
							var ds = GeomFunc.createModelCurvesAsDirectShape( currCurves, doc, BuiltInCategory.OST_StructuralFraming, DSSectionGeoID, "Id_", "" );
							doc.Regenerate();
							geom = ds.get_Geometry( opt );
							reference = buildColl.collectGeometryObjects( geom ).OfType<Curve>().ToList();
						}
						else if (mode.HasFlag(ReferenceExtractionMode.ModelCurves)) {
							// The sketch plane takes its normal from the polyline and its origin
							// from the polyline's first point. Each model curve then has
							// CURVE_IS_REFERENCE_LINE set to 0.
							var ptlines = currCurves.toPolyline();
							var normal = GeometryHelper.calculateSurfaceNormal(ptlines);
							var plane = Plane.CreateByNormalAndOrigin(normal, ptlines.First());
							var skPlane = SketchPlane.Create(doc, plane);
							var models = createModelCurves(currCurves, doc, skPlane);
							foreach(var mdc in models) {
								reference.Add(mdc.GeometryCurve);
								var itemsParam = mdc.get_Parameter( BuiltInParameter.CURVE_IS_REFERENCE_LINE );
								if(itemsParam != null) {
									itemsParam.Set(0);
								}
							}
						}
						else {
							var lines = createCurvesByPoints( currCurves, doc );
							// The document is regenerated before GeometryCurve is read from the
							// new lines.
							doc.Regenerate();
							foreach(var l in lines) {
								reference.Add(l.GeometryCurve);
									var itemsParam = l.get_Parameter( BuiltInParameter.CURVE_IS_REFERENCE_LINE );
								if(itemsParam != null) {
									itemsParam.Set(0);
								}
							}
						}
						// Records that new elements were created in the document; this is copied
						// to the instance after the loop.
						foundShape = true;
					}
					else {
						reference = currCurves;
					}

					// create reference array
					var refs = new ReferenceArray();
					// Curves without a reference are dropped, so refs can hold fewer entries than
					// Curves, or none.
					foreach ( var cv in reference ) {
						if ( cv.Reference == null )
							continue;
						refs.Append( cv.Reference );
					}

					result.Set.Add( new SectionReference {
						IsSolid    = idxLargestLoop == -1 ? true : ii == idxLargestLoop,
						References = refs,
						Curves     = currCurves,
						Xform      = instance.CoordinateSystem,
						Mode       = mode,
						Station    = instance.Station
					} );
				}
				// The flag is only ever set to true here; an earlier true value is never cleared.
				if(foundShape) {
					instance.IsDeformed = foundShape;
				}
				return result;
			}
			
			/// <summary>
			/// Interpolation sections are cloned one by one, while the other fields share the same
			/// objects as the source. m_FormsBySegments starts empty.
			/// </summary>
			public override IGeoCurve clone() {
				var cv = new ComponentCurve( m_axisId, m_curve, m_range ) {
						m_interpolationSections = m_interpolationSections.Select( cs => cs.clone() )
												  .ToList(),
						m_abort = m_abort,
						m_id = m_id,
						m_subId = m_subId,
						m_matId = m_matId,
						m_type = m_type,
						m_profile = m_profile,
						m_parameters = m_parameters,
						m_sections = m_sections,
						m_mapStation = m_mapStation,
						m_evaluator = m_evaluator,
						HasDegeneracies = HasDegeneracies,
						m_FormsBySegments = new List<Form>()
		};
				return cv;
			}
			/// <summary>
			/// Same as clone, except the cloned interpolation sections are in reverse order. The
			/// axis curve and range are passed unchanged.
			/// </summary>
			public override IGeoCurve createReversed() {
				var cv = new ComponentCurve( m_axisId, m_curve, m_range ) {
						m_interpolationSections = m_interpolationSections.Select( cs => cs.clone() ).Reverse()
												 .ToList(),
						m_abort = m_abort,
						m_id = m_id,
						m_subId = m_subId,
						m_matId = m_matId,
						m_type = m_type,
						m_profile = m_profile,
						m_parameters = m_parameters,
						m_sections = m_sections,
						m_mapStation = m_mapStation,
						m_evaluator = m_evaluator,
						HasDegeneracies = HasDegeneracies,
						m_FormsBySegments = new List<Form>()
					};
				return cv;
			}

			public List<ElevationSection> CreateParametricProfiles( Document famDoc, List<AssociatedCurve> mCurves = null ) {
				var resSections = new List<ElevationSection>();
				// Without given curves, they are collected from the family document and sorted by
				// Id, so their order is the same on every call.
				mCurves = mCurves ?? famDoc.collectAssociateCurves()
							   .OrderBy( cv => cv.Id )
							   .ToList();
				var symbol = GetSymbol(m_profile.Second, false);
				// Without a symbol the result is an empty list.
				if(symbol == null) {
					return resSections;
				}
				foreach ( var ssection in m_interpolationSections ) {
					// Aborting ends the loop and returns the sections built so far.
					if ( abort() )
						break;

					// update in case of undo
					if ( mCurves.Any( cv => !cv.Element.IsValidObject ) ) {
						mCurves = famDoc.collectAssociateCurves()
										.OrderBy( cv => cv.Id )
										.ToList();
					}

					// compute coordinate system for profile
					var xform = ssection.Deformation != null && !ssection.Deformation.IsIdentity
									? ssection.DeformedOrientation
									: null;
					setParameterValuesInFamily( famDoc, symbol, ssection.Station, 
						m_parameters, m_evaluator, xform );

					// get associated curves
					var plane = InfraExtension.defineSectionFromProfile(
						mCurves.Select( cv => cv.Element.GeometryCurve.Clone() ).ToList(),
						ssection.Xform, ssection.Station, string.Empty );
					if ( plane == null ) {
						continue;
					}
					resSections.Add( plane );
				}
				return resSections;
			}
		}

		/// <summary>
		/// IsSolid marks the largest-area loop, or every entry when no largest loop was found or
		/// the whole instance was referenced. Mode records the flags the references were extracted
		/// with.
		/// </summary>
		internal class SectionReference {
			public bool             IsSolid    { get; set; }
			public ReferenceArray   References { get; set; }
			public List<Curve>      Curves     { get; set; }
			public Transform        Xform      { get; set; }
			public ReferenceExtractionMode Mode { get; set; }
			public double Station { get; set; }
		}

		private class InstanceReferences {
			public FamilyInstance Instance;
			public List<SectionReference> Set;
		}

		/// <summary>
		/// A null or identity Deformation means undeformed. getReferenceForLoft sets IsDeformed
		/// when it has created new elements.
		/// </summary>
		private class InstanceDxform {
			public double Station;
			public FamilyInstance Instance;
			public Transform Deformation;
			public Transform CoordinateSystem;
			public bool IsDeformed;
		}
	}
}
