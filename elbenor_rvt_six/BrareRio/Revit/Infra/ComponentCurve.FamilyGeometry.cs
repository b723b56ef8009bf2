/*
 * Builds a single Revit loft form for a component curve from a sequence of section locations, and
 * applies a material to it. The protected entry point tries a whole-curve loft, then a segmented
 * loft, then a loft over the reversed curve, moving on only when an attempt throws. Each attempt
 * opens a transaction, places one profile family instance per location, sets its parameters, lofts
 * the instances' profile references, applies the material and commits. Only the first solid loft
 * is returned. Segment forms are collected in m_FormsBySegments so they can share the material.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis;
using static BrareRio.Analysis.Import.CabdModel;
using BrareRio.Geometry;
using BrareRio.Revit.Geometry;
using BrareRio.DBUtils;
using BrareRio.UI;
using BrareRio.Utils;
using Math = System.Math;

namespace BrareRio.Revit.Infra
{
	public partial class StructuralComponent : TaskReporter
	{
		//--------------------------------
		// private members

		private partial class ComponentCurve : BrareRio.Analysis.StructuralCurve
		{
			protected Form createAdaptiveGeometry( IEnumerable< SectionLocation > set, Autodesk.Revit.ApplicationServices.Application app, ParametricModelImportOptions op, string CSname, ElementId matId, bool isSolid, ref Document scvDocument )
			{
				Form createdForm = null;

				// PROBLEM: loft recipe fails for certain arrangements :(
				try
				{
					// First attempt lofts the whole set in one pass; a null result is returned as
					// is and does not trigger the fallbacks below, which only run on exceptions.
					createdForm = createAdaptiveGeometry( set, app, scvDocument, isSolid, false, CSname, matId );
				}
				catch ( Exception e )
				{
					BrareRio.Application.Instance.logWarning( string.Format( "Cannot generate Adaptive geometry for Component {0} - {1}. {2} \n {3}", AxisId, Id, e.Message, e.StackTrace.ToString() ) );
					try
					{
						createdForm = createAdaptiveGeometry( set, app, scvDocument, isSolid, true, CSname, matId );
					}
					catch ( Exception e2 )
					{
						BrareRio.Application.Instance.logError( string.Format( "Cannot generate Adaptive segmented geometry for Component {0} - {1}. {2} \n {3}", AxisId, Id, e2.Message, e2.StackTrace.ToString() ) );
						try
						{
							ComponentCurve reversed = createReversed() as ComponentCurve;
							// Last fallback rebuilds the curve in reverse and lofts its own
							// locations rather than the given set, again without segmenting.
							createdForm = reversed.createAdaptiveGeometry( reversed.Locations, app, scvDocument, isSolid, false, CSname, matId );
						}
						catch ( Exception e3 )
						{
							BrareRio.Application.Instance.logError( string.Format( "Cannot generate Adaptive reduced geometry for Component {0} - {1}. {2} \n {3}", AxisId, Id, e3.Message, e3.StackTrace.ToString() ) );
						}
					}
				}

				return createdForm;
			}

			private Form createAdaptiveGeometry( IEnumerable< SectionLocation > set, Autodesk.Revit.ApplicationServices.Application app, Document modelFamily, bool isSolid, bool bySeg, string CSname, ElementId matId )
			{
				// Pass-through to the loft variant; the file has no other way of generating the
				// geometry.
				return createAdaptiveGeometryByLoft( set, app, modelFamily, isSolid, bySeg, CSname, matId );
			}

			private Form createAdaptiveGeometryByLoft( IEnumerable< SectionLocation > set, Autodesk.Revit.ApplicationServices.Application app, Document modelFamily, bool isSolid, bool bySeg, string CSname, ElementId matId )
			{
				// An empty set returns null before any transaction is opened.
				if ( !set.Any() ) return null;

				// Look for suitable Adaptive component in the library
				var profile = getProfileFamily( modelFamily );
				// A missing profile family yields null rather than an exception, so the caller's
				// fallback chain stops here.
				if ( null == profile )
				{
					return null;
				}


				Form createdForm = createParametricModel( set, profile, app, modelFamily, isSolid, matId, bySeg );
				return createdForm;
			}

			private Form createParametricModel( IEnumerable< SectionLocation > set, Family profile, Autodesk.Revit.ApplicationServices.Application app, Document scvDocument, bool isSolid, ElementId matId, bool bySeg )
			{
				Form parametricModel = null;
				try
				{
					parametricModel = createParametricModelInFamily( scvDocument, profile, set, isSolid, matId, bySeg );
					if ( null == parametricModel )
					{
						BrareRio.Application.Instance.logWarning( string.Format( "Cannot create parametric model for Component {0}.", m_id ) );
						return null;
					}
				}
				catch ( Autodesk.Revit.Exceptions.InvalidOperationException e )
				{
					BrareRio.Application.Instance.logWarning( string.Format( "Cannot create master parametric model for Component {0}. {1} \n {2}", m_id, e.Message, e.StackTrace.ToString() ) );
					// Revit's InvalidOperationException is rethrown as
					// System.InvalidOperationException so the caller's catch runs the next
					// fallback. Any other exception is logged and leaves the result null, which
					// ends the chain with null.
					throw ( new InvalidOperationException( e.Message ) );
				}
				catch ( Exception e )
				{
					BrareRio.Application.Instance.logWarning( string.Format( "Cannot create master parametric model for Component {0}. {1}", m_id, e.Message ) );
				}
				return parametricModel;
			}

			private Form createParametricModelInFamily( Document scvDocument, Family profile, IEnumerable< SectionLocation > set, bool isSolid, ElementId matId, bool bySeg )
			{
				Form model = null;

				// Reset on every attempt so segment forms from an earlier failed attempt are not
				// given the material.
				m_FormsBySegments = new List< Form >();

				using ( var scope = new InfraImportTransaction( scvDocument, "createCrossSectionAsParametricComponent" ) )
				{
					scope.Start();

					List< InstanceDxform > set2 = placeParametricProfile( scvDocument, profile, set );

					if ( null == set2 || !set2.Any() )
					{
						// Nothing placed means nothing to loft, so every change made in this
						// transaction is undone.
						scope.RollBack();
						return null;
					}

					model = createParametricGeometryByLoft( scvDocument, set2, bySeg );
					// The material is only applied when the id is real; an invalid or null id
					// leaves the forms with their default material.
					if ( null != model && matId != null && matId.IntegerValue != ElementId.InvalidElementId.IntegerValue )
					{
						Action< Form > setMaterial = ( form ) =>
						{
							var parameterMaterial = form.get_Parameter( BuiltInParameter.MATERIAL_ID_PARAM );
							parameterMaterial?.Set( matId );

							var parameterCutMaterial = form.get_Parameter( BuiltInParameter.MATERIAL_ID_2_PARAM );
							parameterCutMaterial?.Set( matId );
						};
						setMaterial( model );

						if ( m_FormsBySegments.Any() )
						{
							m_FormsBySegments.ForEach( setMaterial );
							// Segment forms other than the returned one get the same material
							// here, so they must be created before this point.
							m_FormsBySegments.Clear();
						}
					}

					scope.Commit();
				}

				return model;
			}

			protected FamilySymbol GetSymbol( Family profile, bool activate = true )
			{
				if ( null == profile ) return null;
				// Prefers the symbol matching m_profileType and falls back to the family's other
				// getFamilySymbol overload when that lookup returns null.
				FamilySymbol targetSymbol = profile.getFamilySymbol( m_profileType, activate ) ?? profile.getFamilySymbol( activate );

				return targetSymbol;
			}

			private List< InstanceDxform > placeParametricProfile( Document scvDocument, Family profile, IEnumerable< SectionLocation > set )
			{
				List< InstanceDxform > instanceSet = new List< InstanceDxform >();

				// Create a instance in the project document. 
				FamilySymbol targetSymbol = GetSymbol( profile );

				if ( null == targetSymbol )
					return instanceSet;

				foreach ( SectionLocation cs in set )
				{
					// On abort the instances placed so far are still returned and lofted.
					if ( abort() ) break;

					// Place Profile Component
					FamilyInstance projectInstance = base.placeParametricProfile( scvDocument, targetSymbol, cs );

					// Set Profile Parametric Values
					if ( null != projectInstance && setParametricValues( projectInstance, m_parameters, cs ) )
					{
						// An instance is kept only if placement succeeded and every parameter
						// could be set, so a failing location drops out of the loft rather than
						// stopping it.
						instanceSet.Add( new InstanceDxform {
							Instance = projectInstance,
							Deformation = cs.Deformation,
							CoordinateSystem = cs.Xform,
							Station = cs.Station
						} );
					}

				}

				return instanceSet;
			}

			private bool setParametricValues( FamilyInstance instance, List< brarerio.model.bridge.SectionParameter > parameters, SectionLocation cs )
			{
				ElevationSection undeformed = null;
				// Evaluates one parameter and writes it. When the flag is set, REFERENCE_TO_AXIS
				// parameters take their raw value; all others are evaluated at the station against
				// the current undeformed section. A null value leaves the parameter untouched but
				// still counts as success.
				Func< brarerio.model.bridge.SectionParameter, bool, bool > setParameter = ( param, resetRefereces2Axis ) =>
				{
					var familyParam = instance.LookupParameter( param.name );
					// A parameter missing from the family fails the whole instance.
					if ( null == familyParam )
					{
						BrareRio.Application.Instance.logError( string.Format( "Cannot set parameter values for cross section in Component {0}", m_id ) );
						return false;
					}

					double? parameterValue;

					if ( resetRefereces2Axis && param.type == brarerio.model.bridge.ParameterVariation.REFERENCE_TO_AXIS )
					{
						parameterValue = param.value;
					}
					else
					{
						parameterValue = getValueAtPoint( cs, param, undeformed );
					}

					// Writes only when the value differs, so unchanged parameters do not dirty the
					// instance.
					if ( parameterValue != null && !familyParam.AsDouble().isEqual( parameterValue.Value ) )
					{
						familyParam.Set( parameterValue.Value );
					}
					return true;
				};
				foreach ( var param in parameters )
				{
					// First pass: every parameter gets a value with no section geometry, so the
					// profile has a usable shape before sections are derived from it.
					if ( !setParameter( param, true ) )
						return false;
				}
				// Second pass runs in the evaluator's order for the mapped station. Before each
				// parameter the document is regenerated and the undeformed section is rebuilt from
				// the instance, so each value is computed against geometry that already reflects
				// the values set before it.
				List< brarerio.model.bridge.SectionParameter > orderedList = m_evaluator.OrderParametersReferencedAxis( parameters, mapStation( cs.Station ) );
				foreach ( var param in orderedList )
				{
					instance.Document.Regenerate();
					undeformed = instance.defineSectionFromProfile();
					undeformed.IsOrthogonalToAxis = cs.IsOrthogonalToAxis;
					if ( !setParameter( param, false ) )
						return false;
				}
				return true;
			}

			private double? getValueAtPoint( SectionLocation cs, brarerio.model.bridge.SectionParameter param, ElevationSection geometry )
			{
				double station = mapStation( cs.Station );
				// Requires orientation matrix - cs.DeformedOrientation
				Transform deformation = ( null != cs.Deformation && !cs.Deformation.IsIdentity ) ? cs.DeformedOrientation : null;
				var parameterValue = m_evaluator.GetParameterAtStation( station, param, deformation, 0, geometry );
				return parameterValue;
			}

			protected Form createParametricGeometryByLoft( Document fDoc, List< InstanceDxform > instances, bool bySegments = false )
			{
				// Regeneration makes the placed instances' geometry reflect the parameters just
				// set before references are extracted from it.
				fDoc.Regenerate();
				List< InstanceReferences > references = getReferenceForLoft( instances );

				Action cleanup = () =>
				{
					// Placed profile instances are scaffolding; once a loft exists they are
					// deleted from the document.
					instances.ForEach( it => fDoc.Delete( it.Instance.Id ) );
				};

				Form created = null;

				// getReferenceForLoft keeps one entry per instance, so a single null means some
				// instance had no extractable references. In that case whole instances are lofted
				// as profiles, or the instances are lofted by segments.
				if ( references.Any( i => null == i ) )
				{
					if ( bySegments )
					{
						List< Form > forms = createParametricGeometryBySegments( fDoc, instances.Where( it => null != it.Instance ).Select( it => it.Instance ).ToList(), true );
						return forms.FirstOrDefault();
					}

					ReferenceArrayArray instanceRefs = new ReferenceArrayArray();
					instances.ForEach( it => {
						if ( null == it.Instance ) return;
						ReferenceArray rArr = new ReferenceArray();
						rArr.Append( new Reference( it.Instance ) );
						instanceRefs.Append( rArr );
					} );

					// Combine profiles by loft
					if ( instanceRefs.Size > 0 )
						created = fDoc.FamilyCreate.NewLoftForm( true, instanceRefs );
				}
				else
				{
					var profiles = references.Select( rf => rf.Set ).ToList();
					var arranged = profiles
						.Select( i =>
							i.OrderByDescending( sec => sec.IsSolid ).ThenBy( s => {
								if ( null == s.Xform ) return 0.0d;
								// Curves extracted from family geometry are in the family's local
								// space and must be moved into the instance frame before the
								// centroid is measured.
								var orientedCurves = s.Mode.HasFlag( ReferenceExtractionMode.FamilyGeometry ) ? s.Curves.Select( cv => cv.CreateTransformed( s.Xform ) ).ToList() : s.Curves;
								var poly = PolyCurve.create( orientedCurves );
								// If the curves do not form a polygon, the first curve's start
								// point stands in for the centroid.
								XYZ start = null != poly ? GeometryHelper.calculateCenterOfGravityOfPolygon( poly.Points.ToList() ) : orientedCurves.First().GetEndPoint( 0 );
								double length = start.DistanceTo( s.Xform.Origin );

								double sign = ( s.Xform.BasisY.hasSameSense( start - s.Xform.Origin ) ) ? 1.0d : -1.0d;

								return length * sign;
							} ).ToList()
						).ToList();

					foreach ( var section in arranged.Transpose() )
					{
						// The first member of the group decides whether its loft is solid or a
						// void.
						bool isSolid = section.First().IsSolid;

						if ( bySegments )
						{
							var forms = createParametricGeometryBySegments( fDoc, section, isSolid );
							if ( null == forms )
							{
								// A failed solid group clears any earlier result and stops the
								// loop; a failed void group is skipped.
								created = null;
								if ( isSolid ) break;
							}
							if ( created == null && isSolid )
							{
								created = forms.FirstOrDefault( sg => null != sg );
								m_FormsBySegments.AddRange( forms.Where( sg => null != sg ) );
							}
							continue;
						}

						ReferenceArrayArray compatibleReferences = new ReferenceArrayArray();
						foreach ( var item in section.Select( t => t.References ) )
						{
							compatibleReferences.Append( item );
						}
						if ( compatibleReferences.Size <= 0 )
							continue;

						try
						{
							Form tryLoft = fDoc.FamilyCreate.NewLoftForm( isSolid, compatibleReferences );
							// Only the first solid loft is returned; voids and later solids are
							// still created in the family document.
							if ( created == null && isSolid )
							{
								created = tryLoft;
							}
						}
						catch ( Exception e )
						{
							BrareRio.Application.Instance.logError( "Cannot create Loft Geometry from Family Instance curves: " + e.Message );
							// The curve-based retry only runs when some instance is deformed. It
							// draws the oriented profile curves as model curves and lofts their
							// references instead of the instance references.
							var createFromCurves = instances.Any( ir => ir.IsDeformed == true );
							if ( createFromCurves )
							{
								try
								{
									compatibleReferences = new ReferenceArrayArray();
									foreach ( var cs in section )
									{
										var orientedCurves = cs.Mode.HasFlag( ReferenceExtractionMode.FamilyGeometry ) ? cs.Curves.Select( cv => cv.CreateTransformed( cs.Xform ) ).ToList() : cs.Curves;

										var modelCurves = createModelCurves( orientedCurves, fDoc, true );

										ReferenceArray refArr = new ReferenceArray();
										modelCurves.ForEach( t => refArr.Append( t.GeometryCurve.Reference ) );
										compatibleReferences.Append( refArr );
									}
									var forceLoft = fDoc.FamilyCreate.NewLoftForm( isSolid, compatibleReferences );
									if ( created == null && isSolid )
									{
										created = forceLoft;
									}

									continue;
								}
								catch ( Exception e2 )
								{
									BrareRio.Application.Instance.logError( "Cannot create Loft Geometry from Family Instance curves: " + e2.Message );
								}
							}

							if ( bySegments )
								continue;

							// Final fallback for this group lofts it piece by piece, passing
							// whether curve-based profiles were attempted.
							var createdForms = createParametricGeometryBySegments( fDoc, section, isSolid, createFromCurves );
							if ( null == createdForms )
							{
								created = null;
								if ( isSolid ) break;
							}
							if ( created == null && isSolid )
							{
								created = createdForms.FirstOrDefault( sg => null != sg );
								m_FormsBySegments.AddRange( createdForms.Where( sg => null != sg ) );
							}
						}
					}
				}

				// The early segmented return above exits before this point, so that path leaves
				// the placed instances in the document.
				cleanup();

				return created;
			}

			protected List< InstanceReferences > getReferenceForLoft( List< InstanceDxform > instances )
			{
				List< InstanceReferences > instanceReferences = new List< InstanceReferences >();
				foreach ( var it in instances )
				{
					// Every result is appended, including null, to keep positions aligned with the
					// instance list.
					InstanceReferences additionalReferences = getReferenceForLoft( it );
					instanceReferences.Add( additionalReferences );
				}
				return instanceReferences;
			}
		}
	}
}
