/*
 * Builds Revit geometry for one structural component from its interpolation data sets, each data
 * set being a list of section locations along the axis or along a dependent curve.
 * DefineParametricSections opens the profile family and has a ComponentCurve make parametric
 * profiles for each data set inside a transaction. createAdaptiveGeometry writes adaptive family
 * files and returns their paths, and createModel places those files in a project document, so the
 * two run in that order. The shared Abort flag is checked before each data set or file, and
 * processData runs first only when the component is not yet initialised.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.ApplicationServices;

using BrareRio.Analysis;
using BrareRio.Analysis.Import;
using static BrareRio.Analysis.Import.CabdModel;
using BrareRio.DBUtils;
using BrareRio.Geometry;
using BrareRio.Revit;
using BrareRio.Revit.Geometry;
using BrareRio.Utils;

using brarerio.model.bridge;
using brarerio.model.geometry;
using Placement = brarerio.model.bridge.Placement;
using Units = BrareRio.Utils.Units;

namespace BrareRio.Revit.Infra
{
    public partial class StructuralComponent : TaskReporter
    {
        /// <summary>
        /// The defaults are given as 0.5 and 0.001 before conversion through Units.m2ft.
        /// </summary>
        public static readonly double s_DefaultInterpolationDistance = Units.m2ft(0.5);
        public static readonly double s_DefaultinterpolationTolerance = Units.m2ft(0.001);
        internal static readonly string DSSectionGeoID = "BrareRio_Section_InfraX";

        #region  private methods

        /// <summary>
        /// Copies one section parameter into the family parameter of the same name at the station
        /// held in at. Only double-valued family parameters are written. A reference to local axes
        /// keeps its raw value when resetRefereces2Axis is set, and every other parameter is
        /// evaluated at the station with the deformation given.
        /// </summary>
        private static void writeParameterAtStation(brarerio.model.bridge.SectionParameter param, bool resetRefereces2Axis, ref ParameterAtStation at)
        {
            var fmParameter = at.fm.get_Parameter(param.name);
            if (fmParameter == null || fmParameter.StorageType != StorageType.Double)
            {
                // foreign type or unused parameter
                return;
            }
            double? value;

            // Both conditions must hold for the raw value. With resetRefereces2Axis false, even
            // local-axis references go through the evaluator.
            if (resetRefereces2Axis && param.type == ParameterVariation.REFERENCES_TO_LOCAL_AXES)
            {
                value = param.value;
            }
            else
            {
                // The evaluator may return null. In that case the family parameter keeps its
                // current value.
                value = at.evaluator.GetParameterAtStation(at.station, param, at.deformation, 0, at.undeformed);
            }

            // Set is skipped when the current type already holds the value within 1e-8. For
            // example, current 2.000000001 and new 2.000000005 differ by 4e-9, so nothing is
            // written.
            if (!value.HasValue || Utils.Math.isEqual(at.fm.CurrentType.AsDouble(fmParameter).Value, value.Value, .00000001))
            {
                return;
            }
            at.fm.Set(fmParameter, value.Value);

        }


        #endregion

        #region public methods


        /// <summary>
        /// Creates the paramtric profiles for this component.
        /// </summary>
        /// <returns>Lists of created parametric sections per data set or null on error</returns>
        /// <see cref="BrareRio.Analysis.StructuralCurve.createAdaptiveGeometry"/>
        public List<List<ElevationSection>> DefineParametricSections()
        {
            // One inner list per data set. An abort before any work returns this empty list, while
            // failing initialisation or failing to open the family returns null, so callers can
            // tell the two apart.
            var createdSections = new List<List<ElevationSection>>();

            if (Abort)
            {
                return createdSections;
            }

            log_process("Create paramtric sections for component " + Name);

            // Short-circuit: processData is called only when the component is not initialised, and
            // its failure ends the method with null.
            if (!Isinitilized && !processData())
            {
                return null;
            }

            Document scvDocument = null;
            try
            {
                Family profile = m_op.ProfileFamilySource.Family;

                FamilyDocumentManager fdm = new FamilyDocumentManager();

                // The profile family is opened as its own family document. The finally block
                // closes it without saving, whatever happens in the loop.
                scvDocument = fdm.editFamily(profile.Document, profile);

                if (scvDocument == null)
                {
                    return null;
                }

                // Sorting by element id gives every data set the same curve order inside the
                // family document.
                var xySizeElevations = InfraExtension.collectAssociateCurves(scvDocument).OrderBy(cv => cv.Id).ToList();

                // For dependent components, stations are mapped from the dependent curve back to
                // the alignment. Null is passed otherwise, and ComponentCurve treats a null
                // mapping as an independent component.
                var FunMapStation = (IsDependentComponent ? (Func<double, double>)(s => InfraCurveFactory.mapFromDependentAxis(m_alignment, m_dependentCurve, s)) : null);

                // ComponentCurve polls this delegate, so setting Abort on this component also
                // stops work already handed to it.
                Func<bool> del_abort = () => Abort;
                int sfix = 0;

                foreach (var script in InterpolationSections)
                {
                    if (Abort)
                    {
                        break;
                    }
                    log_process($"Create paramtric section for Data set {sfix}");


                    // The interval runs from the first to the last station of the data set. The
                    // data set must not be empty, because First and Last throw on an empty list.
                    var intrvl = Interval.create(script.First().Station, script.Last().Station);
                    // Zero-length data sets are logged and skipped without advancing sfix. The
                    // next data set's log message therefore reuses the same index, and the skipped
                    // set never counts toward progress.
                    if (Utils.Math.isEqual(intrvl.length(), 0, c_tol))
                    {
                        log_process($"Error in Interval definition for data set {sfix}");
                        continue;
                    }

                    var axisgeo = IsDependentComponent ? m_dependentCurve : m_alignment;

                    log_process("Creating Component paramtric section");
                    // Copying Fields hands this component's field functions to the new curve's
                    // parameter evaluator.
                    var comp = new ComponentCurve(script, m_axis, axisgeo, AxisId, m_curve, intrvl, m_parameters, m_profile, m_op.ProfileTypeName, profile, m_relatedAxes, FunMapStation)
                    {
                        Fields = this.Fields
                    };

                    comp.SetAbortDelegate(del_abort);

                    try
                    {
                        // Profile creation edits the family document, so it needs an open
                        // transaction.
                        using (var trans = new InfraFamilyCreationTransaction(scvDocument, "SetParameterValues"))
                        {
                            trans.Start();

                            var scv = comp.CreateParametricProfiles(scvDocument, xySizeElevations);

                            if (scv != null)
                                createdSections.Add(scv);
                            log_process("Component created as paramtric section.");
                            sfix++;
                            // Geometry generation fills up to 80 of the progress scale. For
                            // example, 3 of 4 data sets gives 80 × 0.75 = 60. The cast avoids
                            // integer division, which would give 0 until the end.
                            updateProgress(ProcessManager.TaskType.GenerateGeometry, 100, tprog: 80 * (sfix / (double)InterpolationSections.Count));


                            // The transaction is rolled back rather than committed, so edits made
                            // to the family document are not kept. Only the returned section lists
                            // survive.
                            trans.RollBack();
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing data set is logged and still counted for progress, and the
                        // loop moves on to the next one.
                        Application.Instance.logWarning($"Cannot generate paramtric section for Structural Curve {AxisId} - {Name}. {e.Message} \n {e.StackTrace.ToString()}");
                        sfix++;
                        updateProgress(ProcessManager.TaskType.GenerateGeometry, 100, tprog: 80 * (sfix / (double)InterpolationSections.Count));
                    }
                }
            }
            finally
            {
                // Closing with false discards changes, so the profile family file is never saved
                // here.
                if (scvDocument != null)
                    scvDocument.Close(false);
            }

            updateProgress(ProcessManager.TaskType.GenerateGeometry, 100);
            log_process($"{createdSections.Sum(set => set.Count)} parametric sections created");

            return createdSections;
        }

        /// <summary>
        /// Creates the adaptive geometry for this component. The created adaptive geometries are dependend from the design intervals
        /// </summary>
        /// <param name="app">Access to the revit base.</param>
        /// <returns>List of file pathes to the created families containing the adaptive geometry or null on error</returns>
        /// <see cref="BrareRio.Analysis.StructuralCurve.createAdaptiveGeometry"/>
        public List<string> createAdaptiveGeometry(Autodesk.Revit.ApplicationServices.Application app)
        {
            // Holds the file paths of saved adaptive families. Paths are added only for documents
            // that were saved.
            var createdGeometries = new List<string>();

            if (Abort)
            {
                return createdGeometries;
            }

            log_geo("Create AdaptiveGeometry Data for component " + Name);

            if (Isinitilized == false && !processData())
            {
                return null;
            }

            Document scvDocument = null;

            int sfix = 0;

            // Starts as null. Once a ComponentCurve has loaded a profile family, that family is
            // passed on to the later ComponentCurves. getProfileFamily reuses it only when its
            // document matches the target document.
            Family profile = null;


            var FunMapStation = (IsDependentComponent ? (Func<double, double>)(s => InfraCurveFactory.mapFromDependentAxis(m_alignment, m_dependentCurve, s)) : null);

            Func<bool> del_abort = () => Abort;
            foreach (var script in InterpolationSections)
            {
                if (Abort)
                {
                    break;
                }
                log_geo($"Create AdaptiveGeometry for Data set {sfix}");


                var intrvl = Interval.create(script.First().Station, script.Last().Station);
                if (Utils.Math.isEqual(intrvl.length(), 0, c_tol))
                {
                    log_geo($"Error in Interval definition for data set {sfix}");
                    continue;
                }

                var axisgeo = IsDependentComponent ? m_dependentCurve : m_alignment;

                log_geo("Creating Component geometry");
                var comp = new ComponentCurve(script, m_axis, axisgeo, AxisId, m_curve, intrvl, m_parameters, m_profile, m_op.ProfileTypeName, profile, m_relatedAxes, FunMapStation)
                {
                    Fields = this.Fields
                };

                comp.SetAbortDelegate(del_abort);

                try
                {
                    // The family document is created lazily. With CombineElements it stays open
                    // across data sets and collects all of their geometry; otherwise it is closed
                    // at the end of each data set.
                    if (scvDocument == null)
                    {
                        scvDocument = InfraExtension.createAdaptiveFamily(app, Name, InfraExtension.getFamilyTemplateName());

                        if (scvDocument == null)
                        {
                            // If no family document can be created, the data set is skipped and
                            // sfix is not advanced.
                            continue;
                        }
                    }

                    // scvDocument is passed by reference because the component may close the
                    // document and set it to null when its reference elements cannot be built.
                    var cform = comp.createAdaptiveGeometry(app, m_op, ref scvDocument);
                    if (!m_op.CombineElements)
                    {
                        if (cform != null)
                        {
                            createdGeometries.Add(scvDocument.PathName);
                        }
                        // Close(true) saves only when a form was created, which matches adding the
                        // path above. Either way the next data set starts a fresh document.
                        scvDocument.Close(cform != null);
                        scvDocument = null;
                    }

                    log_geo("Component created as Adaptive Family.");
                    // The loaded cross-section family is carried into the next iteration through
                    // profile.
                    if (comp.HasFamily)
                    {
                        //works only is m_profile is a fimiliy
                        profile = comp.CurrentFamily;
                    }
                    sfix++;
                    updateProgress(ProcessManager.TaskType.GenerateGeometry, 100, tprog: 80 * (sfix / (double)InterpolationSections.Count));
                }
                catch (Exception e)
                {
                    Application.Instance.logWarning($"Cannot generate Adaptive geometry for Structural Curve {AxisId} - {Name}. {e.Message} \n {e.StackTrace.ToString()}");
                    // Outside combined mode, the failed document is discarded unsaved if it is
                    // still valid. In combined mode it stays open, so geometry from earlier data
                    // sets is kept and saved at the end.
                    if (!m_op.CombineElements && scvDocument != null)
                    {
                        if (scvDocument.IsValidObject)
                            scvDocument.Close(false);
                        scvDocument = null;
                    }
                }
            }

            log_geo("Update Model Document");

            // In combined mode, this saves the single document holding all the data sets. It also
            // covers any document still open when the loop breaks on Abort.
            if (scvDocument != null && scvDocument.IsValidObject)
            {
                createdGeometries.Add(scvDocument.PathName);
                scvDocument.Close(true);

            }
            else if (!createdGeometries.Any())
            {
                // Null is returned only when no document is left open and no file was saved.
                return null;
            }
            updateProgress(ProcessManager.TaskType.GenerateGeometry, 100);

            log_geo($"{createdGeometries.Count} Adaptive components created");
            return createdGeometries;
        }


        /// <summary>
        /// Creates actual instances for the structural components using using adaptive families.
        /// </summary>
        /// <param name="adComponents">List of pathes where the adaptive compononents where previously created using<see cref="StructuralComponent.createAdaptiveGeometry"/> </param>
        /// <param name="rvtDoc">Revit Document where the instances are created.</param>
        /// <param name="reportProgress">Action for reporting the creation progess.</param>
        /// <returns>the list of the created structural components.</returns>
        public List<ElementId> createModel(List<string> adComponents, Document rvtDoc, Action<double> reportProgress = null)
        {
            // Returns an empty list on abort, so null never comes back from this method.
            if (Abort)
            {
                return new List<ElementId>();
            }
            updateProgress(ProcessManager.TaskType.CreateElements, 5);

            log_mod("Create AdaptiveComponent " + Name + " in Project");

            var lfi = new List<ElementId>();
            for (int i = 0; i < adComponents.Count; i++)
            {
                if (Abort)
                {
                    break;
                }
                // Two progress scales run per file. Before placement, reportProgress gets half a
                // step. Afterwards it gets the full fraction, and the task progress gets a
                // percentage. With 4 files, file 0 reports 0.125 and then 0.25.
                updateProgress(ProcessManager.TaskType.CreateElements, 100, 5.0 * (i + 1) / adComponents.Count);
                if (reportProgress != null)
                    reportProgress(0.5 * (i + 1) / adComponents.Count);

                log_mod($"Creating Component {i}");

                var file = adComponents[i];
                // One instance is created from each family file, with the update option passed
                // through. Failed files return null and are left out, so the result can be shorter
                // than adComponents.
                var fi = InfraExtension.createParametricAdaptiveComponent(rvtDoc, file, m_op.UpdateElements);

                if (fi != null)
                {
                    log_mod($"Component {i} was successfully created");
                    lfi.Add(fi.Id);
                }

                if (reportProgress != null)
                    reportProgress((double)(i + 1) / adComponents.Count);

                updateProgress(ProcessManager.TaskType.CreateElements, 100.0, tprog: 100.0 * (i + 1) / adComponents.Count);
            }

            updateProgress(ProcessManager.TaskType.CreateElements, 100);
            log_mod("Done.");
            return lfi;
        }

        /// <summary>
        /// Defines the section locations and orientation from a list of <see cref="SectionParameter"/> at certain station points given as numbers in an interval.
        /// </summary>
        /// <param name="alignment">The supporting alignment.</param>
        /// <param name="parameters">The parameters intended to define the sections.</param>
        /// <param name="intrvl">The interval where the section the section locations are to be specified.</param>
        /// <returns> List of new created sections in </returns>
        private List<List<SectionLocation>> createPseudoSections4SegmentalComponent(Curve3d alignment, List<SectionParameter> parameters, BrareRio.Geometry.Interval intrvl, bool vertical, List<Placement> allPlacements)
        {
            // Builds section locations only from the component's two placements,
            // m_placements.Item1 and Item2. Each placement inside intrvl becomes a CurveStation
            // with its station, origin, curve derivatives and placement frame.
            log_process($"Define Section Locations and orientation.");

            var firstInterpoationStations = new List<CurveStation>();

            var allstationPlacements = new[] { m_placements.Item1, m_placements.Item2 };

            foreach (var pl in allstationPlacements)
            {
                // A placement outside the interval gives no section here. Item1 is still used
                // below as firstPlacement.
                if (!intrvl.contains(pl.station))
                {
                    continue;
                }

                // A dependent component maps the placement onto the dependent curve; otherwise the
                // frame is built on alignment itself. A null frame drops the placement.
                var transform = (IsDependentComponent
                    ? InfraCurveFactory.mapToDependentAxis(alignment, m_alignment, pl)
                    : InfraCurveFactory.getPlacementCoordinateSystem(alignment, pl));

                if (transform == null)
                    continue;

                // The station must go through the same mapping as the frame, so Parameter and
                // Point refer to the same curve.
                var station = IsDependentComponent
                    ? InfraCurveFactory.mapToDependentAxis(alignment, m_alignment, pl.station)
                    : pl.station;

                var csys = InfraCurveFactory.getDerivativesAtStation(alignment, station, vertical);

                firstInterpoationStations.Add(new CurveStation()
                {
                    Parameter = station,
                    Point = transform.Origin,
                    Csys = csys,
                    Psys = transform,
                    PlacamentId = new PlacementId(pl),
                    PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(pl),
                });
            }

            var allinterpolationStations = new List<List<SectionLocation>>();

            // On abort the outer list is returned empty, with no inner list.
            if (Abort)
            {
                return allinterpolationStations;
            }


            CurveStation firstPlacement;
            CurveStation lastPlacement;

            // firstPlacement always comes from Item1. lastPlacement is the first collected station
            // beyond it that has a frame, and falls back to a CurveStation built from Item2. If
            // both placements lie inside the interval, the collected Item2 station, which also
            // carries a PlacementId, is used.
            if (IsDependentComponent)
            {
                var firstTransform = InfraCurveFactory.mapToDependentAxis(alignment, m_alignment, m_placements.Item1);

                var lastTransform = InfraCurveFactory.mapToDependentAxis(alignment, m_alignment, m_placements.Item2);

                var firstCsys = InfraCurveFactory.getDerivativesAtStation(alignment, InfraCurveFactory.mapToDependentAxis(alignment, m_alignment, m_placements.Item1.station), vertical);

                var lastCsys = InfraCurveFactory.getDerivativesAtStation(alignment, InfraCurveFactory.mapToDependentAxis(alignment, m_alignment, m_placements.Item2.station), vertical);

                // In this branch the mapped frames are read with ?., so a null frame gives a null
                // Point and Psys instead of throwing.
                firstPlacement = new CurveStation()
                {
                    Parameter = InfraCurveFactory.mapToDependentAxis(alignment, m_alignment, m_placements.Item1.station),
                    Point = firstTransform?.Origin,
                    Psys = firstTransform,
                    Csys = firstCsys,
                    PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(m_placements.Item1),
                };

                lastPlacement = firstInterpoationStations.FirstOrDefault(it => it.Parameter > firstPlacement.Parameter && it.Psys != null)
                                ?? new CurveStation()
                                {
                                    Parameter = InfraCurveFactory.mapToDependentAxis(alignment, m_alignment, m_placements.Item2.station),
                                    Point = lastTransform?.Origin,
                                    Psys = lastTransform,
                                    Csys = lastCsys,
                                    PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(m_placements.Item2),
                                };
            }
            else
            {
                var firstTransform = InfraCurveFactory.getPlacementCoordinateSystem(alignment, m_placements.Item1);

                var lastTransform = InfraCurveFactory.getPlacementCoordinateSystem(alignment, m_placements.Item2);

                var firstCsys = InfraCurveFactory.getDerivativesAtStation(alignment, m_placements.Item1.station, vertical);

                var lastCsys = InfraCurveFactory.getDerivativesAtStation(alignment, m_placements.Item2.station, vertical);

                firstPlacement = new CurveStation()
                {
                    Parameter = m_placements.Item1.station,
                    Point = firstTransform.Origin,
                    Csys = firstCsys,
                    Psys = firstTransform,
                    PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(m_placements.Item1),
                };

                lastPlacement = firstInterpoationStations.FirstOrDefault(it => it.Parameter > firstPlacement.Parameter && it.Psys != null) ??
                    new CurveStation()
                    {
                        Parameter = m_placements.Item2.station,
                        Point = lastTransform.Origin,
                        Csys = lastCsys,
                        Psys = lastTransform,
                        PlacamentRotation = InfraCurveFactory.hasPlacementDistortion(m_placements.Item2),
                    };
            }

            log_process("Defining Section's coordinate systems.");


            // Exactly one inner list is added, so the result holds a single list with at most two
            // sections.
            allinterpolationStations.Add(new List<SectionLocation>());

            foreach (var cstation in firstInterpoationStations)
            {

                var pt = new Xform();
                var s = cstation.Parameter;
                // The alignment is evaluated at the station into pt. pt is then passed with the
                // first and last placements to defineDrivingVectors, which fills both direction
                // vectors and the deformation.
                alignment.eval(s, pt);

                DeformationMatrix def = null;
                XYZ csys = null;
                XYZ psys = null;

                defineDrivingVectors(cstation, pt, vertical, firstPlacement, lastPlacement, ref csys, ref psys, ref def);

                // The section origin is the placement frame origin, not the evaluated alignment
                // point, while the station is the mapped parameter s.
                allinterpolationStations.Last().Add(SectionLocation.CreateSection(cstation.Point,
                                                                            psys,
                                                                            csys,
                                                                            vertical: vertical,
                                                                            station: s,
                                                                            dxForm: def));
            }


            return allinterpolationStations;
        }

        /// <summary> Simple wrapper for creating a Revit model curve from a given 3d curve   </summary>
        /// <param name="curves">The curves to create the model curves</param>
        /// <param name="revitDoc">The revit family document.</param>
        /// <param name="setInvisible">If set to <c>true</c> the elements will be invisible.</param>
        /// <returns> A list of instance model curves.</returns>
        private static List<ModelCurve> createModelCurves(IList<Curve> curves, Document revitDoc, bool setInvisible = true)
        {
            // The curves are joined into a polyline to find one common normal. The sketch plane
            // goes through the first polyline point, so every curve is drawn on that single plane.
            var pts = CurveGeometryHelper.toPolyline(curves);

            var geoN = GeometryHelper.calculateSurfaceNormal(pts);

            var plane = Plane.CreateByNormalAndOrigin(geoN, pts.First());

            // Creating the sketch plane and the curves changes revitDoc, so the caller must have a
            // transaction open.
            var skPlane = SketchPlane.Create(revitDoc, plane);

            // With a SketchPlane as third argument, this call resolves to the public overload
            // below rather than recursing.
            var retmc = createModelCurves(curves, revitDoc, skPlane);

            if (setInvisible)
            {
                foreach (var mc in retmc)
                {
                    // Only curves that expose this parameter get it set to 0; the others are
                    // returned unchanged.
                    var par = mc.get_Parameter(BuiltInParameter.CURVE_IS_SKETCH_PLANE);
                    if (par != null)
                    {
                        par.Set(0);
                    }
                }
            }

            return retmc;
        }
        /// <summary> Create a list of  Revit ModelCurves and add them to the document.  </summary>
        /// <param name="curves">The list of curves to be created</param>
        /// <param name="revitDoc">The revit family document.</param>
        /// <param name="skPlane">The sketch plane of the created curves.</param>
        /// <returns> A list of instance model curves.</returns>
        public static List<ModelCurve> createModelCurves(IEnumerable<Curve> curves, Document revitDoc, SketchPlane skPlane)
        {
            var retmc = new List<ModelCurve>();

            // Empty input returns an empty list and leaves the document untouched.
            if (!curves.Any())
            {
                return retmc;
            }

            foreach (var crv in curves)
            {
                // Family documents must use FamilyCreate and project documents use Create. Both
                // calls place the curve on the given sketch plane.
                var mcurve = revitDoc.IsFamilyDocument ? revitDoc.FamilyCreate.NewModelCurve(crv, skPlane) : revitDoc.Create.NewModelCurve(crv, skPlane);
                retmc.Add(mcurve);
            }

            return retmc;
        }
        /// <summary> Wrapper for creating a Revit reference line from a given 3d curve </summary>
        /// <param name="curves">The curves to create the reference lines</param>
        /// <param name="revitDoc">The revit family document.</param>
        /// <returns> A list of curves by points.</returns>
        public static List<CurveByPoints> createCurvesByPoints(IEnumerable<Curve> curves, Document revitDoc)
        {
            List<CurveByPoints> retCurves = new List<CurveByPoints>();

            if (!curves.Any())
            {
                return retCurves;
            }

            foreach (var crv in curves)
            {
                // Each curve is approximated by its tessellation points. Every point becomes a new
                // reference point, and the points are joined into one CurveByPoints. FamilyCreate
                // is used unconditionally, so revitDoc must be a family document.
                var pti = new ReferencePointArray();
                foreach (var pt in crv.Tessellate())
                {
                    pti.Append(revitDoc.FamilyCreate.NewReferencePoint(pt));
                }
                var cv = revitDoc.FamilyCreate.NewCurveByPoints(pti);
                retCurves.Add(cv);
            }

            return retCurves;
        }
        #endregion

        private partial class ComponentCurve : StructuralCurve
        {
            /// <summary>
            /// Returned as Locations, so the base class builds its geometry from these sections.
            /// </summary>
            protected List<SectionLocation> m_interpolationSections;
            /// <summary>
            /// First holds the profile name passed in; Second holds the loaded Family, which
            /// getProfileFamily replaces and caches.
            /// </summary>
            protected SofPair<string, Family> m_profile;
            protected string m_profileType;
            protected List<SectionParameter> m_parameters;
            private Curve3d m_axisGeo;
            private ParameterEvaluator m_evaluator;
            /// <summary>
            /// Non-null exactly when the component is dependent; see IsDependentComponent.
            /// </summary>
            protected Func<double, double> m_mapStation;
            private List<Form> m_FormsBySegments;
            private Func<bool> m_abort;

            private const ReferenceExtractionMode c_mode = ReferenceExtractionMode.FamilyGeometry | ReferenceExtractionMode.Symbol;
            private const ReferenceExtractionMode c_deformedMode = ReferenceExtractionMode.Instance | ReferenceExtractionMode.DuplicatedCurves | ReferenceExtractionMode.DirectShape;

            /// <summary>
            /// Collects the axis curves for the evaluator: the related curves by key, plus this
            /// axis geometry under axis.uid. A related curve with the same uid is overwritten, and
            /// when relatedCurves is null the evaluator gets a null referenced-axis dictionary.
            /// </summary>
            public ComponentCurve(List<SectionLocation> sections, Axis axis, Curve3d axisGeo, string axisId, IGeoCurve curve, Interval intrvl, List<SectionParameter> parameters, string profileDoc, string typeName = null, Family profile = null, Dictionary<string, Tuple<Curve3d, ReferencedAxis>> relatedCurves = null, Func<double, double> mapStation = null)
                : base(axisId, curve, intrvl, 256, 0, 0, 0)
            {
                m_interpolationSections = sections;
                m_profile = new SofPair<string, Family>(profileDoc, profile);
                m_profileType = typeName;
                m_parameters = parameters;
                m_mapStation = mapStation;
                m_axisGeo = axisGeo;

                var axisCurves = relatedCurves?.ToDictionary(it => it.Key, it => it.Value.Item1) ?? new Dictionary<string, Curve3d>();
                axisCurves[axis.uid] = m_axisGeo;

                m_evaluator = new ParameterEvaluator(axis, relatedCurves?.ToDictionary(it => it.Key, it => it.Value.Item2), axisCurves);
            }

            /// <summary>
            /// Fields stay unset here. m_evaluator is null, so Fields returns null and setting it
            /// does nothing.
            /// </summary>
            private ComponentCurve(string axisId, IGeoCurve curve, Interval intrvl)
                : base(axisId, curve, intrvl, 256, 0, 0, 0)
            {
            }

            private bool IsDependentComponent { get { return m_mapStation != null; } }

            public Dictionary<string, FieldFunction> Fields
            {
                // Fields are read with argument 0, and the ?. returns null when no evaluator
                // exists.
                get { return m_evaluator?.GetFields(0); }
                set { m_evaluator?.SetFields(value); }
            }

            /// <summary>
            /// Independent components use s as it is; dependent ones pass it through the mapping
            /// supplied at construction.
            /// </summary>
            private double mapStation(double s)
            {
                if (IsDependentComponent)
                {
                    return m_mapStation(s);
                }
                return s;
            }

            public void SetAbortDelegate(Func<bool> delAbort)
            {
                m_abort = delAbort;
            }

            /// <summary>
            /// With no delegate set, the curve never aborts.
            /// </summary>
            private bool abort()
            {
                if (m_abort == null)
                {
                    return false;
                }
                return m_abort();
            }

            /// <summary>
            /// Returns the cached family when its document's hash code equals the target's.
            /// Otherwise the cross-section profile is loaded into targetDoc in its own transaction,
            /// which is rolled back on failure and committed on success, and the loaded family is
            /// cached in m_profile.Second.
            /// </summary>
            private Family getProfileFamily(Document targetDoc)
            {
                if (targetDoc == null)
                {
                    return null;
                }

                if (m_profile.Second != null && m_profile.Second.Document.GetHashCode() == targetDoc.GetHashCode())
                {
                    return m_profile.Second;
                }

                using (var trans = new InfraImportTransaction(targetDoc, "LoadCrossSectionFamily"))
                {
                    trans.Start();
                    m_profile.Second = loadCrossSectionProfile(targetDoc, m_profile.First);
                    if (m_profile.Second == null)
                    {
                        trans.RollBack();
                        return null;
                    }
                    trans.Commit();
                }
                return m_profile.Second;
            }

            /// <summary>
            /// This curve always reports itself as valid, whatever its sections hold.
            /// </summary>
            public override bool IsValid()
            {
                return true;
            }

            public bool HasFamily { get { return m_profile.Second != null; } }

            public Family CurrentFamily { get { return m_profile.Second; } }

            protected override IEnumerable<SectionLocation> Locations { get { return m_interpolationSections; } }

            /// <summary>
            /// Reference elements are built first, and Item3 of their result becomes the reference
            /// id. A null result closes the document unsaved and sets it to null through ref, so
            /// the caller sees the loss. An exception is only logged, and the base overload then
            /// runs with an invalid reference id.
            /// </summary>
            public override Form createAdaptiveGeometry(Autodesk.Revit.ApplicationServices.Application app, ParametricModelImportOptions op, ref Document scvDocument)
            {
                var referenceId = ElementId.InvalidElementId;
                if (scvDocument == null)
                {
                    return null;
                }

                try
                {
                    var referenceElements = createReferenceElementsInFamily(scvDocument, m_interpolationSections, op);
                    if (referenceElements != null)
                    {
                        referenceId = referenceElements.Item3;
                    }
                    else
                    {
                        scvDocument.Close(false);
                        scvDocument = null;
                    }
                }
                catch (Exception e)
                {
                    Application.Instance.logWarning($"Cannot create Structural Component objects in Component {AxisId}-{m_id}.{e.Message}");
                }

                if (scvDocument == null)
                {
                    return null;
                }

                return createAdaptiveGeometry(m_interpolationSections, app, op, s_crossSectionNameId, referenceId, true, ref scvDocument);
            }
        }
    }
}
