/*
 * Evaluates cross-section parameter values of an infrastructure axis at a station, and derives
 * per-parameter field functions from a Revit family. A ParameterEvaluator caches Bezier functions
 * of plain variables, composed variables, axis curves keyed by uid, and field functions per
 * component id. GetParameterAtStation gathers cached or newly computed functions according to the
 * parameter's variation type and hands them to the static GetValueAtPoint, which dispatches to the
 * curve-map or curve-reference helpers. Curve-reference parameters only evaluate after SetFields
 * has registered their FieldFunction, typically one produced by DefineParameterFields. That method
 * edits the family, perturbs each parameter and compares the profile nodes before and after.
 * OrderParametersReferencedAxis sorts referenced parameters by the signed distance of their axes
 * and then by field dependencies.
 */
using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using BrareRio.Geometry;
using BrareRio.Revit;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Geometry;
using BrareRio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using bh = brarerio.model.bridge;
using Math = System.Math;
using Transform = Autodesk.Revit.DB.Transform;

namespace BrareRio.Revit.Infra
{
    public class ParameterEvaluator
    {
        /// <summary>
        /// Shared tolerance for node equality, value comparisons and the clamp that keeps a station
        /// inside a function's range.
        /// </summary>
        private const double c_tol = 1.0e-4;
        private const double c_eps = 1.0e-4;

        /// <summary>
        /// Keyed by variable name, and also by dependent-axis offset keys of the form
        /// AxisId-Id-direction. InitializeVariables clears it, so offset functions cached by
        /// GetParameterAtStation are dropped and rebuilt lazily on the next evaluation.
        /// </summary>
        private readonly Dictionary<String, SegmentalBezierFunction> m_functions;
        /// <summary>
        /// Keyed by variable name; each entry holds only compositions whose Compose succeeded.
        /// </summary>
        private readonly Dictionary<string, ComposedVariable> m_compositions;
        /// <summary>
        /// Outer key is the section component id (0 by default), inner key the parameter name.
        /// Neither InitializeVariables nor ResetAxis clears it, so fields survive axis changes.
        /// </summary>
        private readonly Dictionary<int, Dictionary<string,FieldFunction>> m_parameterFields;

        private bh.Axis m_axis;
        /// <summary>
        /// Keyed by the names the caller chose. Lookups in this class go through ReferencedAxis.Id
        /// or the parameter's axis_id.
        /// </summary>
        protected Dictionary<string, ReferencedAxis> m_relatedAxes;
        /// <summary>
        /// Curves keyed by axis uid or related-axis id. When the caller passes its own dictionary,
        /// every curve computed here is written into that same instance, so the cache is shared
        /// with the caller.
        /// </summary>
        private readonly Dictionary<string, Curve3d> m_axisGeometry;

        /// <summary>
        /// Requires a non-null axis because its uid is read immediately. The main axis curve is
        /// computed only if the supplied geometry lacks it, and then the variable functions are
        /// built.
        /// </summary>
        public ParameterEvaluator(bh.Axis axis, 
                                  Dictionary<string, ReferencedAxis> relatedCurves = null,
                                  Dictionary<string,Curve3d> axisGeometry = null)
        {
            m_axis = axis;

            m_functions = new Dictionary<string, SegmentalBezierFunction>();
            m_compositions = new Dictionary<string, ComposedVariable>();
            m_parameterFields = new Dictionary<int, Dictionary<string, FieldFunction>>();

            // Null arguments become empty dictionaries, so later TryGetValue calls never hit a
            // null map.
            m_relatedAxes = relatedCurves ?? new Dictionary<string, ReferencedAxis>();
            m_axisGeometry = axisGeometry ?? new Dictionary<string, Curve3d>();

            if(!m_axisGeometry.ContainsKey(m_axis.uid))
            {
                m_axisGeometry[m_axis.uid] = InfraCurveFactory.computeSofGeoCurve(m_axis.geometry);
            }
            InitializeVariables();
        }
        /// <summary>
        /// Null-conditional, so this yields null instead of throwing when no axis is set.
        /// </summary>
        public String AxisId => m_axis?.uid;
        /// <summary>
        /// Switches to another axis while keeping m_axisGeometry and m_parameterFields. Unlike the
        /// constructor, it eagerly builds the curve of every dependent related axis from the new
        /// main axis.
        /// </summary>
        public void ResetAxis(bh.Axis axis, 
                              Dictionary<string, ReferencedAxis> relatedCurves = null)
        {
            m_axis = axis;

            // An existing curve for this uid is reused as is, so a stale curve under the same uid
            // would not be rebuilt.
            if (!m_axisGeometry.ContainsKey(m_axis.uid))
            {
                m_axisGeometry[m_axis.uid] = InfraCurveFactory.computeSofGeoCurve(m_axis.geometry);
            }

            m_relatedAxes = relatedCurves ?? new Dictionary<string, ReferencedAxis>();

            // Each dependent curve is built from the main axis curve plus the U and V offset
            // variables. It is stored under the related-axes dictionary key and overwrites any
            // curve cached for that key. A null result leaves a previously cached curve in place.
            m_relatedAxes.Where(ra => ra.Value.IsDependentAxis)
                         .ForEach(it =>
                         {
                             BrareRio.Geometry.Curve3d dc = InfraCurveFactory.computeSofDependentCurve(m_axis,
                                                                                                     it.Value.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.U],
                                                                                                     it.Value.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.V],
                                                                                                     m_axisGeometry[m_axis.uid], ParametrizationMode.UniformDistribution);
                             if(dc != null)
                             {
                                 m_axisGeometry[it.Key] = dc;
                             }
                         });

            InitializeVariables();
        }
        /// <summary>
        /// Rebuilds both function caches from the given variables, or from the axis variables when
        /// none are given. Plain functions are built first because each composition is handed
        /// m_functions before composing.
        /// </summary>
        public void InitializeVariables(List<bh.Variable> variables = null)
        {
            variables = variables ?? m_axis.variables;
            
            m_functions.Clear();
            // With duplicate names the first variable wins. Variables whose Bezier function cannot
            // be computed are left out, and GetParameterAtStation retries them later.
            foreach (bh.Variable var in variables.Where(p => !ComposedVariable.isComposition(p)))
            {
                if (!m_functions.ContainsKey(var.name))
                {
                    SegmentalBezierFunction func = InfraCurveFactory.computeSofGeoCurve(var);
                    if(func != null)
                    {
                        m_functions[var.name] = func;
                    }
                }
            }

            m_compositions.Clear();
            // A composition that fails to compose is not stored, so a curve-map parameter using it
            // evaluates to null.
            foreach (bh.Variable var in variables.Where(p => ComposedVariable.isComposition(p)))
            {
                if (!m_compositions.ContainsKey(var.name))
                {
                    // Each composition receives the full variable list and the Revit units of its
                    // own variable.
                    ComposedVariable composed = new ComposedVariable(variables, var.unit.getRevitUnits());
                    composed.SetFunctions(m_functions);
                    if(composed.Compose(var))
                    {
                        m_compositions[var.name] = composed;
                    }
                }
            }
        }
        /// <summary>
        /// Merges into any existing set for this component id: entries with the same parameter name
        /// are replaced and the others are kept.
        /// </summary>
        public void SetFields(int id,
                              Dictionary<string, FieldFunction> fields)
        {
            if(!m_parameterFields.TryGetValue(id, out var pmFunc))
            {
                pmFunc = new Dictionary<string, FieldFunction>();
                m_parameterFields[id] = pmFunc;
            }

            fields.ForEach(fl => { pmFunc[fl.Key] = fl.Value; });
        }
        public void SetFields(Dictionary<string, FieldFunction> fields) => SetFields(0, fields);
        public Boolean HasFields(int id = 0) => m_parameterFields.ContainsKey(id);
        /// <summary>
        /// Returns the live inner dictionary, not a copy, so changes to it alter later evaluations.
        /// Returns null when no fields were set for the id.
        /// </summary>
        public Dictionary<string, FieldFunction> GetFields(int id = 0)
        {
            if (!m_parameterFields.TryGetValue(id, out var pmFunc))
                return null;

            return pmFunc;
        }
        /// <summary>
        /// Collects the inputs the parameter's variation type needs and delegates to
        /// GetValueAtPoint. For Constant nothing is collected. For CurveMap the variable's function
        /// or composition is used. For CurveReference the reference curve, the field and, on
        /// dependent axes, the U/V offset functions are used. A missing composition, related axis
        /// or field returns null early. The deformation transform, when given, becomes the frame in
        /// which local distances are measured.
        /// </summary>
        public Double? GetParameterAtStation(Double s,
                                             bh.SectionParameter param,
                                             Transform deformation = null,
                                             int componentId = 0,
                                             ElevationSection geometry = null)
        {
            SegmentalBezierFunction fu = null;
            SegmentalBezierFunction fv = null;
            FieldFunction fl = null;
            ComposedVariable composition = null;
            Curve3d axis = null;
            Curve3d refAxis = null;
            
            // Restores the main axis curve lazily; a null result is not cached and is passed on as
            // null.
            if (!m_axisGeometry.TryGetValue(m_axis.uid, out axis))
            {
                axis = InfraCurveFactory.computeSofGeoCurve(m_axis.geometry);
                if (axis != null)
                {
                    m_axisGeometry[m_axis.uid] = axis;
                }
            }
            
            if (param.type == bh.ParameterVariation.CurveMap)
            {
                // axis of parameter variation is the section itself - no reference axis is used
                bh.Variable var = param.variable;

                // A composition must have been built by InitializeVariables; this method does not
                // create one.
                if (ComposedVariable.isComposition(var))
                {
                    if (!m_compositions.TryGetValue(var.name, out composition))
                    {
                        return null;
                    }
                }
                else if (!m_functions.TryGetValue(var.name, out fu))
                {
                    fu = InfraCurveFactory.computeSofGeoCurve(var);
                    if(fu != null)
                    {
                        m_functions[var.name] = fu;
                    }
                }

            }
            else if (param.type == bh.ParameterVariation.CurveReference)
            {
                // axis of parameter variations is a referenced curve 
                if (!m_relatedAxes.TryGetValue(param.axis_id, out var related))
                {
                    return null;
                }

                // A dependent axis is defined by offset variables from the main axis. Its U and V
                // functions are cached under composite keys, so they cannot collide with variable
                // names.
                if (related.IsDependentAxis)
                {
                    var dependent = related.DependentAxis;

                    string ukey = getDependentAxisOffsetKey(dependent, DependentAxisDefinition.OffsetDirection.U);
                    string vkey = getDependentAxisOffsetKey(dependent, DependentAxisDefinition.OffsetDirection.V);

                    if (!m_functions.TryGetValue(ukey, out fu))
                    {
                        fu = InfraCurveFactory.computeSofGeoCurve(dependent.Offsets[DependentAxisDefinition.OffsetDirection.U]);
                        if(fu != null)
                        {
                            m_functions[ukey] = fu;
                        }
                    }

                    if (!m_functions.TryGetValue(vkey, out fv))
                    {
                        fv = InfraCurveFactory.computeSofGeoCurve(dependent.Offsets[DependentAxisDefinition.OffsetDirection.V]);
                        if(fv != null)
                        {
                            m_functions[vkey] = fv;
                        }
                    }
                }

                // The reference curve is cached under the related axis id. For a dependent axis it
                // is derived from the main axis curve found above.
                if (!m_axisGeometry.TryGetValue(related.Id, out refAxis))
                {
                    refAxis = related.IsDependentAxis ? InfraCurveFactory.computeSofDependentCurve(m_axis,
                                                   related.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.U],
                                                   related.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.V], axis, ParametrizationMode.UniformDistribution) 
                                                           : InfraCurveFactory.computeSofGeoCurve(related.Axis.geometry);
                    if(refAxis != null)
                    {
                        m_axisGeometry[related.Id] = refAxis;
                    }
                }

                // Curve-reference parameters need a field registered through SetFields for this
                // component. Without one, a warning is logged and null is returned.
                if (!m_parameterFields.TryGetValue(componentId, out var msfunc) || !msfunc.TryGetValue(param.name, out fl))
                {
                    Application.Instance.logWarning("Cannot find parameter field " + param.name);
                    return null;
                }
            }
            
            // fv is non-null only for dependent axes, and that selects the offset-function
            // overload of getCurveValueAtPoint.
            Double? pnt = ParameterEvaluator.GetValueAtPoint(s, param, fu, fv, fl, composition, axis, refAxis, deformation, geometry);
            return pnt;
        }
        /// <summary>
        /// Evaluates without any cached state. Constant parameters return their value. CurveMap
        /// parameters rebuild their function on every call. CurveReference parameters lack a field
        /// here and yield null with a warning.
        /// </summary>
        internal static Double? GetValueAtStation(Double station, bh.SectionParameter param)
        {
            return ParameterEvaluator.GetValueAtPoint(station, param);
        }
       
        private static Double? GetValueAtPoint(Double station,
                                               bh.SectionParameter param,
                                               SegmentalBezierFunction u = null,
                                               SegmentalBezierFunction v = null,
                                               FieldFunction field = null,
                                               ComposedVariable composition = null,
                                               Curve3d axis = null,
                                               Curve3d referencedAxis = null,
                                               Transform csys = null,
                                               ElevationSection geometry = null)
        {
            // Any variation type not listed falls through to null.
            switch (param.type)
            {
                case bh.ParameterVariation.Constant:
                {
                    return param.value;
                }
                case bh.ParameterVariation.CurveMap:
                {
                    if (ComposedVariable.isComposition(param.variable))
                    {
                        return getVariableValueAtPoint(station, param, composition);
                    }

                    // When the cache had no function, it is computed here without storing it.
                    SegmentalBezierFunction fu = u ?? InfraCurveFactory.computeSofGeoCurve(param.variable);

                    return getVariableValueAtPoint(station, param, fu, axis, csys);
                }
                case bh.ParameterVariation.CurveReference:
                {
                    // v == null means a plain reference axis, where distances come from the
                    // curves. Otherwise the dependent-axis overload is used with its offset
                    // functions.
                    return v == null ? getCurveValueAtPoint(station, param, axis, referencedAxis, field, csys, geometry)
                                     : getCurveValueAtPoint(station, param, u, v, field, axis, referencedAxis, csys, geometry);
                }
            }

            return null;
        }
        
        /// <summary>
        /// Measures the reference curve's offset from the main axis at the station and feeds the
        /// two local components into the field. All three inputs are required; if any is missing, a
        /// warning is logged and null is returned.
        /// </summary>
        private static Double? getCurveValueAtPoint(Double station, 
                                                    bh.SectionParameter param,
                                                    Curve3d axis,
                                                    Curve3d refAxis,
                                                    FieldFunction field,
                                                    Transform csys = null,
                                                    ElevationSection geometry = null)
        {
            if (axis == null || refAxis == null || field == null)
            {
                Application.Instance.logWarning("Cannot define curve reference to axis " + param.axis_id);
                return null;
            }

            // Without a transform, a section that is not orthogonal to the axis takes the axis
            // derivatives at the station as its frame, so the mapping follows the section's
            // direction.
            if (csys == null && geometry != null && !geometry.IsOrthogonalToAxis)
            {
                csys = InfraCurveFactory.getDerivativesAtStation(axis, station, true);
            }

            var (valU, valV) = getAxisLocalDistanceAtPoint(station, axis, refAxis, csys);

            if (!valU.HasValue || !valV.HasValue)
            {
                return null;
            }

            Double value = field.Eval(valU.Value, valV.Value, geometry);

            return value;
        }
        
        /// <summary>
        /// Dependent-axis variant. With both a reference curve and a frame, the offsets are
        /// measured geometrically. Otherwise they are read directly from the U and V offset
        /// functions at the station. GetParameterAtStation passes the deformation as the frame, so
        /// without a deformation the offset functions are used.
        /// </summary>
        private static Double? getCurveValueAtPoint(Double station,
                                                    bh.SectionParameter param,
                                                    SegmentalBezierFunction fu,
                                                    SegmentalBezierFunction fv,
                                                    FieldFunction field,
                                                    Curve3d axis = null,
                                                    Curve3d refAxis = null,
                                                    Transform csys = null,
                                                    ElevationSection geometry = null)
        {
            if(fu == null || fv == null || field == null)
            {
                Application.Instance.logWarning("Cannot define curve Progression for " + param.axis_id);
                return null;
            }

            Double? valU, valV;

            if (refAxis != null && csys != null)
            {
                (valU, valV) = getAxisLocalDistanceAtPoint(station, axis, refAxis, csys);
            }
            else
            {
                valU = getVariableValueAtPoint(station, param, fu);
                valV = getVariableValueAtPoint(station, param, fv);
            }

            if (!valU.HasValue || !valV.HasValue)
            {
                return null;
            }

            Double value = field.Eval(valU.Value, valV.Value, geometry);

            return value;
        }
        
        /// <summary>
        /// Evaluates a composed variable at the station; a missing composition gives a warning and
        /// null.
        /// </summary>
        private static Double? getVariableValueAtPoint(Double station, 
                                                       bh.SectionParameter param,
                                                       ComposedVariable variable)
        {
            bh.Variable var = param.variable;

            if (variable == null)
            {
                Application.Instance.logWarning("Cannot define Variable Coposition for " + var.name);
                return null;
            }

            Double value = variable.Evaluate(station);
            return value;
        }

        /// <summary>
        /// Evaluates a single Bezier function at the station. Stations outside its x range give a
        /// warning and null instead of an extrapolated value.
        /// </summary>
        private static Double? getVariableValueAtPoint(Double station,
                                                       bh.SectionParameter param,
                                                       SegmentalBezierFunction curve,
                                                       Curve3d axis = null, 
                                                       Transform csys = null)
        {
            bh.Variable var = param.variable;

            if (curve == null)
            {
                Application.Instance.logWarning("Cannot define Variable Progression for " + var.name);
                return null;
            }

            if(!curve.x_range().contains(station))
            {
                Application.Instance.logWarning($"Cross Section Location is out of Range {var.name} at {station}");
                return null;
            }

            // Pulls the station at most to max − 1e-4 so the upper end is evaluated inside the
            // last segment. For a range 0..100, station 100 is evaluated at 99.9999 while station
            // 50 is unchanged.
            Double val = Math.Min(station, curve.x_range().maxVal() - ParameterEvaluator.c_tol);
            Double value = curve.eval(val);

            return value;
        }
        /// <summary>
        /// Finds where the reference curve crosses the section at this station and expresses that
        /// point in the main axis frame. Returns its local Y and Z components as (U, V) and drops
        /// the along-axis X component. Returns (null, null) when the station cannot be mapped onto
        /// the reference curve.
        /// </summary>
        private static (Double? U, Double? V) getAxisLocalDistanceAtPoint(Double station,
                                                                          Curve3d axis,
                                                                          Curve3d refAxis,
                                                                          Transform csys = null)
        {
            BrareRio.Geometry.Vector3d v = null;

            // The frame's X basis, when present, gives the cutting direction used for the mapping;
            // otherwise the mapping gets no direction vector.
            XYZ xaxis = csys?.BasisX.Normalize();
            if (xaxis != null) 
            {
                v = new BrareRio.Geometry.Vector3d(xaxis.X, xaxis.Y, xaxis.Z);
            }

            // Alignment curves are evaluated by untrimmed station, other curves by station. The
            // same mode is used for mapping and for evaluating the reference point.
            Curve3d.EvaluationMode m = refAxis is AlignmentCurve3d ? Curve3d.EvaluationMode.UntrimmedStation : Curve3d.EvaluationMode.Station;

            Double? localStation = InfraCurveFactory.mapToReferenceAxis(refAxis, axis, station, v, m);

            if (!localStation.HasValue)
            {
                Application.Instance.logWarning($"Cannot define local distance at {station}");
                return (null, null);
            }
            else
            {
                BrareRio.Geometry.Xform sEvl = new BrareRio.Geometry.Xform();
                axis.eval(station, sEvl);

                BrareRio.Geometry.Xform lclEvl = new BrareRio.Geometry.Xform();
                refAxis.eval(localStation.Value, lclEvl, m);

                BrareRio.Geometry.Vector3d dist = lclEvl.origin() - sEvl.origin();
                // Transforming by the inverse of the main axis frame turns the world-space offset
                // into section-local components.
                BrareRio.Geometry.Vector3d ldist = dist.transform(sEvl.inverse());
                XYZ xyz = InfraCurveFactory.ToRvt(ldist);

                Double u = xyz.X;
                Double curveU = xyz.Y;
                Double curveV = xyz.Z;

                return (curveU, curveV);
            }
        }

        /// <summary>
        /// Builds a cache key such as "A1-7-U" from the axis id, definition id and offset
        /// direction.
        /// </summary>
        private static string getDependentAxisOffsetKey(DependentAxisDefinition definition, DependentAxisDefinition.OffsetDirection direction)
        {
            return $"{definition.AxisId}-{definition.Id}-{direction}";
        }
        
        /// <summary>
        /// Returns only the CurveReference parameters, first ordered by signed distance of their
        /// reference curves from the main axis at the station, then adjusted so each field's
        /// dependent nodes come right after it. Parameters whose axis cannot be resolved or mapped
        /// go to the end. Other parameter types are dropped.
        /// </summary>
        public List<bh.SectionParameter> OrderParametersReferencedAxis(List<bh.SectionParameter> parameters,
                                                                       Double? station = null,
                                                                       int componentId = 0)
        {
            var related = parameters.Where(p => p.type == bh.ParameterVariation.CurveReference).ToList();
            if (!related.Any())
            {
                return related;
            }

            // compute station vector of section 

            Curve3d axis = m_axisGeometry[m_axis.uid];
            // With no station given, the section is taken at the start of the axis domain. The
            // indexer relies on the constructor or ResetAxis having stored the main axis entry.
            Double s = station ?? axis.domain().start();
            Transform sect = InfraCurveFactory.getDerivativesAtStation(axis, s);

            // compute distance of station to each graph function 

            List<bh.SectionParameter> prevFields = new List<bh.SectionParameter>();
            List<Tuple<bh.SectionParameter, double>> fields = new List<Tuple<bh.SectionParameter, double>>();
            foreach (bh.SectionParameter param in related)
            {
                if (!m_relatedAxes.TryGetValue(param.axis_id, out var related_axis))
                {
                    Application.Instance.logWarning($"Cannot find related axis to Parameter {param.axis_id}. It cannot be correctly order wrt other refereced axes.");
                    prevFields.Add(param);
                    continue;
                }
                
                // Same lazy build-and-cache of the reference curve as in GetParameterAtStation.
                if (!m_axisGeometry.TryGetValue(related_axis.Id, out var curve))
                {
                    curve = related_axis.IsDependentAxis ? InfraCurveFactory.computeSofDependentCurve(m_axis,
                                                                 related_axis.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.U],
                                                                 related_axis.DependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.V], 
                                                                   axis, ParametrizationMode.UniformDistribution)
                                                         : InfraCurveFactory.computeSofGeoCurve(related_axis.Axis.geometry);
                    if (curve != null)
                    {
                        m_axisGeometry[related_axis.Id] = curve;
                    }
                }

                if(curve == null)
                {
                    Application.Instance.logWarning($"Cannot define geometry of related axis to Parameter {param.axis_id}. It cannot be correctly order wrt other refereced axes.");
                    prevFields.Add(param);
                    continue;
                }

                var mode = curve is AlignmentCurve3d ? Curve3d.EvaluationMode.UntrimmedStation : Curve3d.EvaluationMode.Station;

                Double? localS = InfraCurveFactory.mapToReferenceAxis(curve, axis, s, null, mode);
                if (!localS.HasValue)
                {
                    Application.Instance.logWarning($"Cannot map station to related axis to Parameter {param.axis_id}. It cannot be correctly order wrt other refereced axes.");
                    prevFields.Add(param);
                    continue;
                }

                Transform sv = InfraCurveFactory.getDerivativesAtStation(curve, localS.Value);

                // The unsigned distance between the reference point and the section origin.
                Double sSign = sv.Origin.DistanceTo(sect.Origin);

                // The sign is +1 when the section's Y basis points the same way as the vector from
                // the reference point to the section origin, else −1.
                Double pSign = GeomFunc.hasSameSense(sect.BasisY, sect.Origin - sv.Origin, 1e-11) ? 1.0 : -1.0;

                fields.Add(Tuple.Create<bh.SectionParameter, double>(param, sSign * pSign));
            }

            if (!fields.Any())
            {
                return related;
            }

            // re-order by distance 

            var ordered = fields.GroupBy(it => it.Item2 >= 0.0)
                                .Select(gp => gp.OrderBy(it => Math.Abs(it.Item2)))
                                .SelectMany(it => it.Select(gp => gp.Item1))
                                .Concat(prevFields)
                                .ToList();

            // re-order graph dependency - a parameter cannot be evaluated before another 

            if(!m_parameterFields.TryGetValue(componentId, out var fds) || !ordered.All(p => fds.ContainsKey(p.name)))
            {
                return ordered;
            }

            // Each pair holds a parameter and its current position. The list itself stays in
            // ordered's order, so index i always refers to ordered[i].
            var sortedOrder = ordered.Select((p, idx) => new SofPair<bh.SectionParameter, int>(p, idx)).ToList();

            for(int i = 0; i < ordered.Count; i++)
            {
                var param = ordered[i];
                var ff = fds[param.name];
                if(ff.DependentNodes.Any())
                {
                    // there are 2 possibilities:
                    // (1) there are some functions which are affected by this function, but are evaluated before.
                    //     these need to be moved up in 'fields' to the position of this function;

                    var fieldIdx = sortedOrder[i].Second;

                    // Earlier parameters whose field node index is among this field's dependent
                    // nodes.
                    var dependent = sortedOrder.Where(p => ff.DependentNodes.Contains(fds[p.First.name].Idx) 
                                                        && p.Second < fieldIdx).ToList();

                    if (dependent.Any())
                    {
                        // Later entries and the dependents are both shifted by fieldIdx + count,
                        // then everything is renumbered. The dependents land right after the
                        // current parameter, in their previous relative order. Example: A0, B1, C2
                        // with B at fieldIdx 1 and A dependent gives C 4, A 2, B 1, which
                        // renumbers to B, A, C.
                        sortedOrder.Where(p => p.Second > fieldIdx).ForEach(d => { d.Second += fieldIdx + dependent.Count; });
                        dependent.ForEach(d => { d.Second += fieldIdx + dependent.Count; });
                        int at = 0; 
                        foreach(var d in sortedOrder.OrderBy(p => p.Second))
                        {
                            d.Second = at++;
                        }
                    }
                }

                // (2) it has a function which it depends on, but is evaluated after.
                //     this cannot be corrected.
            }

            return sortedOrder.OrderBy(p => p.Second).Select(p => p.First).ToList();
        }

        /// <summary>
        /// The function is used to pre-compute importing to family editing or importing.
        /// At this point, the sizes of the element are not definitive since one does not knon
        /// the deformation state along the axis. Here, each parameter function is evaluated at different stations and. 
        /// Revit family document stores the max and min value for each parameter, but we need 
        /// the value of the parameter at each station. This is necessary when a section geometry provides only 
        /// the max computed explicitly (for example in Revit families, where set and get only provide the 
        /// bounding box of the element). 
        /// This function computes a field function where parameters functions are evaluated. 
        /// For each parameter field, the index of the section component which alters them is stored, 
        /// so the correct <see cref="FieldFunction"/> di applied at each configaration of the family.
        /// </summary>
        /// <param name="fam">the <see cref="FamilySymbol"/> to import</param>
        /// <param name="parameters">the section parameters of the family.</param>
        /// <param name="evaluator">the parameter evaluator of the axis.</param>
        /// <param name="fDoc">the family document, if the function is invoked in family editing.</param>
        /// <param name="computeAll">indicates that fields are computed for all parameters, not only for the referenced ones.</param>
        /// <returns>A tuple of data { field functions, profile extension }</returns>
        public static (Dictionary<string, FieldFunction>, double?) DefineParameterFields(FamilySymbol fam, 
                                                                                          List<bh.SectionParameter> parameters,
                                                                                          ParameterEvaluator evaluator,
                                                                                          Document fDoc = null,
                                                                                          bool computeAll = false)
        {
            var fields = new Dictionary<string, FieldFunction>();
            double? extLimit = null;
            if (fam == null)
            {
                return (fields, extLimit);
            }

            // True when the caller already has the family open. Only a document opened here is
            // closed in finally.
            Boolean wasInEditing = fDoc != null;

            try
            {
                FamilyDocumentManager famManager = new FamilyDocumentManager();

                if (!wasInEditing)
                {
                    // The family is opened for editing while the failure processor is in scope.
                    using (InfraApplicationFailureProcessor processor = new InfraApplicationFailureProcessor(fam.Document.Application))
                    {
                        fDoc = famManager.editFamily(fam.Document, fam.Family);
                    }
                }

                if (fDoc == null)
                {
                    return (fields, extLimit);
                }

                FamilyManager famFM = fDoc.FamilyManager;

                using (InfraImportTransaction mFamilyTransaction = new InfraImportTransaction(fDoc, "SetParameterValues"))
                {
                    mFamilyTransaction.Start();

                    // The symbol's parameter values are applied first, so the perturbations start
                    // from the section as configured.
                    ParameterEvaluator.setParameterValuesInFamily(fDoc, fam, 0, parameters);

                    extLimit = ParameterEvaluator.getProfileExtension(fDoc);

                    // Sorting by element id keeps the curve order stable between profile rebuilds.
                    // getParameterField compares nodes pairwise by position, so that order
                    // matters.
                    var profile = InfraExtension.collectAssociateCurves(fDoc).OrderBy(cv => cv.Id).ToList();

                    if (!profile.Any())
                    {
                        return (fields, extLimit);
                    }

                    var section = InfraExtension.defineSectionFromProfile(profile.Select(cv => cv.GeometryCurve.Clone()).ToList());
                                 
                    // By default only curve-reference parameters get fields; computeAll extends
                    // this to every parameter.
                    List<bh.SectionParameter> tocompute = computeAll ? parameters : parameters.Where(p => p.type == bh.ParameterVariation.CurveReference).ToList();

                    foreach (bh.SectionParameter param in tocompute)
                    {
                        FamilyParameter fmParam = famFM.get_Parameter(param.name);
                        // Parameters stored as element ids or with number unit type are skipped;
                        // only length-like values are perturbed.
                        if (fmParam != null && fmParam.StorageType != StorageType.ElementId
                                            && fmParam.Definition.UnitType != UnitType.UT_Number)
                        {
                            // A previous perturbation may have invalidated the curves, in which
                            // case they are collected again.
                            if (profile.Any(cv => !cv.IsValidObject))
                            {
                                profile = InfraExtension.collectAssociateCurves(fDoc).OrderBy(cv => cv.Id).ToList();
                            }
                            FieldFunction field = ParameterEvaluator.getParameterField(famFM, fmParam, param.name, section, profile);
                            
                            if (field != null)
                            {
                                fields[param.name] = field;
                            }
                        }
                    }

                    // Rolling back discards the parameter changes made in the family document. On
                    // the early return above, the transaction is left to its disposal.
                    mFamilyTransaction.RollBack();
                }
            }
            catch (Exception exc)
            {
                // Any failure is logged, and the fields gathered so far are still returned.
                Application.Instance.logError("Error defining parameter fields: " + exc.Message + "\n" + exc.StackTrace);
            }
            finally
            {
                if (!wasInEditing && fDoc != null)
                {
                    fDoc.Close(false);
                }
            }

            return (fields, extLimit);
        }

        /// <summary>
        /// The function sets the parameter to a varied value in the current family type. The 2 section profiles are compared and the 
        /// function of the parameter is set. 
        /// </summary>
        /// <param name="fm">the <see cref="FamilyManager"/> of the family document</param>
        /// <param name="p">the <see cref="FamilyParameter"/> in the family</param>
        /// <param name="name">the name of the parameter</param>
        /// <param name="section">the <see cref="ElevationSection"/> with original parameter value</param>
        /// <param name="profile">the list of the curves of the profile</param>
        /// <returns>the new parameter field</returns>
        private static FieldFunction getParameterField(FamilyManager fm, FamilyParameter p, String name, 
                                                       ElevationSection section, List<AssociatedCurve> profile)
        {
            // Without a current type a new one named after the parameter is created, since values
            // can only be read and set on a type.
            if (fm.CurrentType == null)
            {
                FamilyType fmType = fm.NewType(name);
                fm.CurrentType = fmType;
            }

            // get current type/mapped value 
            Double? val = fm.CurrentType.AsDouble(p);
            if (!val.HasValue)
            {
                return null;
            }

            // define new variation to compare 
            double epsValue = BrareRio.Utils.Math.isEqual(val.Value, 0.0, c_tol) ? 0.1 : val.Value * 0.1;
            fm.Set(p, val.Value + epsValue);

            // update curves because with setting a value in the parameter they might have changed

            if (profile.First().HasGeometricSource)
            {
                profile = InfraExtension.collectAssociateCurves(profile.First().Document).OrderBy(cv => cv.Id).ToList();
            }
            else if (profile.Any(cv => !cv.IsValidObject))
            {
                Application.Instance.logWarning($"Parameter {name} in FamilyType {fm.CurrentType.Name} could not be evaluated at {(BrareRio.Utils.Units.ft2m(val.Value + epsValue))}.");
                fm.Set(p, val.Value);
                return null;
            }

            var newSect = InfraExtension.defineSectionFromProfile(profile.Select(cv => cv.GeometryCurve.Clone()).ToList());
            // The original value is restored right after the perturbed section has been captured.
            fm.Set(p, val.Value);

            var secNodes = section.getNodes();
            var newNodes = newSect.getNodes();
            if (secNodes == null || newNodes == null)
            {
                return null;
            }
            
            // Nodes are paired by index, so both sections must list their nodes in the same order.
            // diff holds every node that moved beyond the tolerance.
            var diff = secNodes.Zip(newNodes, (m, n) => new { m, n }).Where(it => !it.n.IsEqual(it.m, c_tol)).ToList();

            // The preferred node is the first moved node whose Y, Z or total distance from the
            // section origin equals the parameter value, i.e. the node this parameter positions.
            // Example: with val 0.5 and the origin at Y 0, a moved node at Y 0.5 matches.
            var affectedNode = diff.FirstOrDefault(it => BrareRio.Utils.Math.isEqual(Math.Abs(it.m.Y - section.Origin.Y), val.Value, c_tol)
                                     || BrareRio.Utils.Math.isEqual(Math.Abs(it.m.Z - section.Origin.Z), val.Value, c_tol)
                                     || BrareRio.Utils.Math.isEqual((it.m - section.Origin).GetLength(), val.Value, c_tol));

            if (affectedNode == null)
            {
                // second try - maybe I did not identify the origin...
                var pair = secNodes.Zip(newNodes, (m, n) => new { m, n }).Incremental((it0, it1) => new { it0, it1 })
                                   .Where(it => !it.it0.n.IsEqual(it.it0.m, c_tol) || !it.it1.n.IsEqual(it.it1.m, c_tol))
                                   .FirstOrDefault(it => BrareRio.Utils.Math.isEqual(Math.Abs(it.it0.m.Y - it.it1.m.Y), val.Value, c_tol)
                                                      || BrareRio.Utils.Math.isEqual(Math.Abs(it.it0.m.Z - it.it1.m.Z), val.Value, c_tol)
                                                      || BrareRio.Utils.Math.isEqual((it.it0.m - it.it1.m).GetLength(), val.Value, c_tol));

                affectedNode = pair != null ? (pair.it0.n.IsEqual(pair.it0.m, c_tol) ? pair.it1 : pair.it0) : null;
            }

            if(affectedNode == null)
            {
                // no difference found, returerns first element
                affectedNode = diff.FirstOrDefault();

                // if there are to nodes in the difference list, remove all 
                if(diff.Count > 1)
                {
                    diff.Clear();
                }
            }

            if(affectedNode == null)
            {
                return null;
            }
            
            // y means height = profile width || z means width = profile height
            var uv = new UV(affectedNode.n.Y - affectedNode.m.Y, affectedNode.n.Z - affectedNode.m.Z);
            
            // for each negative value I should rotate uv: default rotates 45 degrees, negative -45
            if(Math.Sign(val.Value) < 0)
            {
                // Negative parameter values flip the direction, so the stored sign matches an
                // increase in magnitude.
                uv = -uv;
            }
            
            // A displacement that matches the perturbation along one component is treated as
            // purely along that component. Otherwise it is normalized, and the line below reduces
            // it to signs. Example: eps 0.2 and displacement (0.2, 0.05) give (1, 0); displacement
            // (0.1, 0.1) gives (1, 1).
            if (BrareRio.Utils.Math.isEqual(Math.Abs(uv.U), epsValue, c_tol))
            {
                uv = new UV(uv.U, 0);
            }
            else if (BrareRio.Utils.Math.isEqual(Math.Abs(uv.V), epsValue, c_tol))
            {
                uv = new UV(0, uv.V);
            }
            else
            {
                uv = uv.Normalize();
            }
            uv = new UV(Math.Abs(uv.U) > 0 ? Math.Sign(uv.U) : 0, Math.Abs(uv.V) > 0 ? Math.Sign(uv.V) : 0);


            // The position of the affected original node in the node list becomes the field's Idx.
            // OrderParametersReferencedAxis matches this against other fields' DependentNodes.
            int idx = secNodes.IndexOf(affectedNode.m);

            // save nodes positions to disambiguate overlapping nodes among parameter fields
            var info = new FieldFunction()
            {
                Idx = idx,
                Nodes = secNodes,
                Parameter = val.Value,
                // store also UV of variation to help identifying overlapping nodes among parameter fields.
                UV = uv,
                DependentNodes = diff.Select(nd => secNodes.IndexOf(nd.m)).ToList()
            };
            
            return info;
        }

        /// <summary>
        /// Approximates the profile's reach as half the larger side of its oriented bounding box in
        /// Y and Z. Example: a 2 × 1 profile gives 1.0. Returns null when there are no curves or no
        /// section can be built.
        /// </summary>
        public static double? getProfileExtension(Document famDoc)
        {
            ElevationSection revitSect = null;

            // Only curves not owned by a view, i.e. with no owner or an invalid owner id, are
            // taken, sorted by element id.
            var profile = BrareRio.Revit.Common.collectCurveElements(famDoc)
                                               .Where(it => it.OwnerViewId == null || it.OwnerViewId.IntegerValue == ElementId.InvalidElementId.IntegerValue)
                                               .Select(it => new { id = it.Id, e = it })
                                               .OrderBy(cv => cv.id.IntegerValue).ToList();
            if (!profile.Any())
            {
                return null; 
            }

            revitSect = InfraExtension.defineSectionFromProfile(profile.Select(cv => cv.e.GeometryCurve.Clone()).ToList());
            
            if (revitSect == null)
            {
                return null; 
            }

            // profile extension for upper bound of pms functions - only approx 
            var bbox = revitSect.Curves.getOrientedBoundingBox(Transform.Identity);
            return Math.Max(bbox.dimensionY(), bbox.dimensionZ()) * 0.5;
        }
        /// <summary>
        /// Makes the symbol's type current in the family document, finding or creating it by name.
        /// It then writes each double-valued parameter that carries a value, setting it only when
        /// it differs by more than 1e-8. Always returns true.
        /// </summary>
        private static Boolean setParameterValuesInFamily(Document fDoc, FamilySymbol fam, double s, List<bh.SectionParameter> parameters)
        {
            if (fDoc.FamilyManager.CurrentType == null || fDoc.FamilyManager.CurrentType.Name != fam.Name)
            {
                FamilyType fmType = InfraExtension.getFamilyType(fDoc.FamilyManager, fam);
                if (fmType == null)
                {
                    fmType = fDoc.FamilyManager.NewType(fam.Name);
                }
                fDoc.FamilyManager.CurrentType = fmType;
            }

            FamilyManager famMng = fDoc.FamilyManager;

            foreach (bh.SectionParameter param in parameters)
            {
                FamilyParameter fmParam = famMng.get_Parameter(param.name);

                if (fmParam != null && fmParam.StorageType == StorageType.Double)
                {
                    Double? fieldValue = param.value;

                    if (fieldValue.HasValue)
                    {
                        if (!BrareRio.Utils.Math.isEqual(famMng.CurrentType.AsDouble(fmParam).Value, fieldValue.Value, 1.0e-8))
                        {
                            famMng.Set(fmParam, fieldValue.Value);
                        }
                    }
                }
            }

            return true;
        }
    }
}
