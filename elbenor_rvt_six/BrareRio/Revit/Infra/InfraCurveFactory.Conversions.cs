/*
 * Converts axis and curve data between unit scales and between forms. Duplicate deep-copies a
 * single line, arc or NURBS curve. ToAxisDefinition builds a fresh Axis from a plan and elevation
 * definition, multiplying every length by 3.280839895013123 and adding placements at the start and
 * end stations. FromMeters and ToMeters both go through Scale, which picks the plan/elevation path
 * or the polycurve path from hasAlignmentData. ExtractGeometryCurve tries several element sources
 * in a fixed order and passes most results through CreateAsGeoCurve. The only shared state is the
 * readonly fields built from the identity transform.
 */
namespace BrareRio.Revit.Infra
{
    using Autodesk.Revit.DB;
    using brarerio.model.bridge;
    using brarerio.model.geometry;
    using BrareRio.DBUtils;
    using BrareRio.Geometry;
    using BrareRio.Revit.Geometry;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Arc = brarerio.model.geometry.Arc;
    using Line = brarerio.model.geometry.Line;
    using Point3d = brarerio.model.geometry.Point3d;
    using PolyCurve = brarerio.model.geometry.PolyCurve;

    public static partial class InfraCurveFactory
    {
        /// <summary>
        /// Holds a station value together with the Revit point and tangent at that station.
        /// </summary>
        public class PointInCurve
        {
            public double Station;
            public XYZ Point;
            public XYZ Tangent;
        }
        
        /// <summary>
        /// This function creates a deep copy of the input curve.
        /// </summary>
        /// <returns>The newly created instance of the <see cref="AnyCurve"/> class.</returns>
        public static AnyCurve Duplicate(AnyCurve geometry)
        {
            // Each branch of the switch below assigns copy a new AnyCurve, and only the member
            // that matches the branch is set on it.
            AnyCurve copy = null;
            CurveKind kind;
            // getKind picks the branch. Each branch then sets kind to its own constant, so the
            // copy is tagged with the branch that built it.
            switch (kind = getKind(geometry))
            {
                case CurveKind.LINE:
                Line dBCurve = geometry.line;
                Point3d from = dBCurve.from;
                Point3d to = dBCurve.to;
                kind = CurveKind.LINE;
                // New Point3d objects are built from the coordinates, so changing the copy's
                // endpoints does not change the source line.
                Point3d point3d = new Point3d() { x = from.x, y = from.y, z = from.z };
                Point3d point3d1 = new Point3d() { x = to.x, y = to.y, z = to.z };
                AnyCurve lineCopy = new AnyCurve();
                lineCopy.line = new Line() { kind = kind, from = point3d, to = point3d1 };
                copy = lineCopy;
                break;

                case CurveKind.ARC:
                Arc dBArc = geometry.arc;
                Point3d point3d2 = dBArc.from;
                Point3d point3d3 = dBArc.to;
                Point3d third_point = dBArc.third_point;
                kind = CurveKind.ARC;
                // The arc is defined by from, to and third_point, so all three are rebuilt from
                // their coordinates.
                Point3d point3d4 = new Point3d() { x = point3d2.x, y = point3d2.y, z = point3d2.z };
                Point3d point3d5 = new Point3d() { x = point3d3.x, y = point3d3.y, z = point3d3.z };
                Point3d point3d6 = new Point3d() { x = third_point.x, y = third_point.y, z = third_point.z };
                AnyCurve arcCopy = new AnyCurve();
                arcCopy.arc = new Arc() { kind = kind, from = point3d4, to = point3d5, third_point = point3d6 };
                copy = arcCopy;
                break;

                // Any kind other than LINE or ARC is read from geometry.nurbs, and the copy is
                // tagged NURBS.
                default:
                NurbsCurve dBNurb = geometry.nurbs;
                kind = CurveKind.NURBS;
                var degree = dBNurb.degree;
                List<Point3d> control_points = dBNurb.control_points;
                List<double> knots = dBNurb.knots;
                List<double> weights = dBNurb.weights;
                AnyCurve nurbsCopy = new AnyCurve();
                // The three lists are new List instances, so adding or removing items in the copy
                // leaves the source lists unchanged. A null source list makes the List constructor
                // throw.
                nurbsCopy.nurbs = new NurbsCurve() { kind = kind, degree = degree, control_points = new List<Point3d>(control_points), knots = new List<double>(knots), weights = new List<double>(weights) };
                copy = nurbsCopy;
                break;
            }
            return copy;
        }

        /// <summary>
        /// Builds a new Axis from axisGeometry, multiplying every length by the fixed factor in
        /// toInternal and keeping curve kinds as they are. md becomes the default orientation of
        /// both placements. rvtDoc is used only to name the axis.
        /// </summary>
        public static Axis ToAxisDefinition(this AxisGeometry axisGeometry, PlacementOrientation md = PlacementOrientation.RIGHT, Document rvtDoc = null)
        {
            double toInternal(double i)
            {
                // Example: a length of 10 becomes 32.80839895013123.
                return 3.280839895013123 * i;
            }
            Axis axi = new Axis();
            Axis axis = axi;
            // A new uid is drawn on every call, so two calls on the same input give axes with
            // different uids.
            axi.uid = Guid.NewGuid().ToString();
            axi.geometry = new AxisGeometry();
            axis = axi;
            axis.geometry.geometry_type = GeometryType.PLAN_ELEVATION;
            axis.geometry.plan_view = new PlanView() { curves = new List<PlanViewCurve>() };
            axis.geometry.plan_view.station = toInternal(axisGeometry.plan_view.station);
            // With the factor passed in, GetOrigin multiplies both the origin point and the
            // direction components.
            axis.geometry.plan_view.origin = GetOrigin(axisGeometry, 3.280839895013123);
            // Walks the source plan curves in order and appends one converted curve for each, so
            // the sequence and count are kept.
            using (List<PlanViewCurve>.Enumerator hb = axisGeometry.plan_view.curves.GetEnumerator())
            {
                while (hb.MoveNext())
                {
                    PlanViewCurve current = hb.Current;
                    List<PlanViewCurve> planViewCurves = axis.geometry.plan_view.curves;
                    PlanViewCurve planViewCurve = new PlanViewCurve();
                    planViewCurve.kind = current.kind;
                    planViewCurve.length = toInternal(current.length);
                    PlanViewCurve planViewCurve1 = planViewCurve;
                    // A missing start radius stays null and is never scaled. A present one is
                    // scaled, so 250 becomes about 820.21.
                    Nullable<double> nullable = current.start_radius;
                    if (!nullable.HasValue)
                    {
                        nullable = new Nullable<double>();
                    }
                    else
                    {
                        nullable = current.start_radius;
                        nullable = new Nullable<double>(toInternal(nullable.Value));
                    }
                    planViewCurve1.start_radius = nullable;
                    // The end radius follows the same null-keeping rule as the start radius.
                    nullable = current.end_radius;
                    PlanViewCurve planViewCurve2 = planViewCurve1;
                    if (!nullable.HasValue)
                    {
                        nullable = new Nullable<double>();
                    }
                    else
                    {
                        nullable = current.end_radius;
                        nullable = new Nullable<double>(toInternal(nullable.Value));
                    }
                    planViewCurve2.end_radius = nullable;
                    planViewCurves.Add(planViewCurve);
                }
            }
            axis.geometry.elevation_view = new ElevationView() { points = new List<ElevationViewPoint>() };
            axis.geometry.elevation_view.start_elevation = toInternal(axisGeometry.elevation_view.start_elevation);
            // Elevation points are copied in order. Station and height are always scaled, and
            // radius is scaled only when it has a value.
            using (List<ElevationViewPoint>.Enumerator enumerator = axisGeometry.elevation_view.points.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ElevationViewPoint current1 = enumerator.Current;
                    List<ElevationViewPoint> elevationViewPoints = axis.geometry.elevation_view.points;
                    ElevationViewPoint elevationViewPoint = new ElevationViewPoint()
                    {
                        station = toInternal(current1.station),
                        height = toInternal(current1.height)
                    };
                    Nullable<double> nullable1 = current1.radius;
                    if (!nullable1.HasValue)
                    {
                        nullable1 = new Nullable<double>();
                    }
                    else
                    {
                        nullable1 = current1.radius;
                        nullable1 = new Nullable<double>(toInternal(nullable1.Value));
                    }
                    elevationViewPoint.radius = nullable1;
                    elevationViewPoints.Add(elevationViewPoint);
                }
            }
            // Add is called on the placements list that a new Axis carries, so that list must
            // already exist.
            List<Placement> placements = axis.placements;
            // Placement "0" sits at the scaled start station of the plan view.
            Placement placement = new Placement() { id = "0", uid = Guid.NewGuid().ToString(), station = axis.geometry.plan_view.station, type = brarerio.model.bridge.Type.START, default_orientation = md };
            placements.Add(placement);
            // Placement "1" sits at the start station plus the summed scaled curve lengths.
            // Example: start 100 with lengths 50 and 30 gives 180. With no curves the sum is 0, so
            // both placements share the start station.
            axis.placements.Add(new Placement() { id = "1", station = axis.geometry.plan_view.station + axis.geometry.plan_view.curves.Sum((PlanViewCurve cv) => cv.length), type = brarerio.model.bridge.Type.START, uid = Guid.NewGuid().ToString(), default_orientation = md });
            // When rvtDoc is null, the name comes from the application's current document.
            axis.id = InfraExtension.encodeAxisId(InfraExtension.getNewAxisName(rvtDoc ?? BrareRio.Application.Instance.RevitDocument));
            axis.variables = new List<Variable>();
            // The coordinate system and polycurve are left empty, so this axis is described only
            // by its plan and elevation views.
            axis.geometry.global_coord_sys = new CoordinateSystem();
            axis.geometry.curve = new PolyCurve() { curves = new List<AnyCurve>() };
            return axis;
        }

        /// <summary>
        /// The tolerance is the short-curve tolerance widened by c_appx.
        /// </summary>
        public static readonly double NearPointsTolerance = GeomFunc.ShortCurveTolerance + c_appx;
        public static readonly Transform CoordinateSystem = Transform.Identity;
        /// <summary>
        /// This initializer reads CoordinateSystem, which is declared just above it, so that field
        /// is already set here. Moving this field above it would make this initializer read null.
        /// Since the transform is the identity, the origin is zero and the axes are unit X and unit
        /// Z. BasisY is not stored.
        /// </summary>
        public static readonly CoordinateSystem ModelCoordinateSystem = new CoordinateSystem()
        {
            origin = new Point3d()
            {
                x = CoordinateSystem.Origin.X,
                y = CoordinateSystem.Origin.Y,
                z = CoordinateSystem.Origin.Z
            },
            x = new Vector3()
            {
                x = CoordinateSystem.BasisX.X,
                y = CoordinateSystem.BasisX.Y,
                z = CoordinateSystem.BasisX.Z
            },
            z = new Vector3()
            {
                x = CoordinateSystem.BasisZ.X,
                y = CoordinateSystem.BasisZ.Y,
                z = CoordinateSystem.BasisZ.Z
            }
        };

        /// <summary>
        /// Takes the start point and the normalized first derivative at parameter 0, then drops z
        /// from both and renormalizes the direction. Example: derivative (3,0,4) becomes
        /// (0.6,0,0.8), then (0.6,0), then (1,0).
        /// </summary>
        public static PlanViewOrigin GetOrigin(BrareRio.Geometry.Curve3d geometry)
        {
            BrareRio.Geometry.Point3d point3d = geometry.startPoint();
            Vector3d vector3d = geometry.getFirstDerivAtParam(0.0).normalize();
            Vector2d vector2d = (new Vector2d(vector3d.x(), vector3d.y())).normalize();
            PlanViewOrigin planViewOrigin = new PlanViewOrigin() { direction = new brarerio.model.geometry.Vector2() { x = vector2d.x(), y = vector2d.y() }, point = new Point2() { x = point3d.x(), y = point3d.y() } };
            return planViewOrigin;
        }

        /// <summary>
        /// Multiplies both the point and the direction components by fk. Example: fk 2 turns
        /// direction (1,0) into (2,0). The default fk of 1 just rebuilds the same values.
        /// </summary>
        public static PlanViewOrigin GetOrigin(AxisGeometry geometry, double fk = 1)
        {
            Point2 point = geometry.plan_view.origin.point;
            brarerio.model.geometry.Vector2 vector2 = geometry.plan_view.origin.direction;
            Vector2 vector3 = new Vector2()
            {
                x = vector2.x * fk,
                y = vector2.y * fk
            };
            PlanViewOrigin planViewOrigin = new PlanViewOrigin() { direction = vector3, point = new Point2() { x = point.x * fk, y = point.y * fk } };
            return planViewOrigin;
        }

        /// <summary>
        /// Elevation is taken as the z of the curve's start point only.
        /// </summary>
        public static double GetElevation(BrareRio.Geometry.Curve3d geometry)
        {
            BrareRio.Geometry.Point3d point3d = geometry.startPoint();
            return point3d.z();
        }

        /// <summary>
        /// Multiplies every length by 3.280839895013123, the same factor that ToAxisDefinition
        /// applies.
        /// </summary>
        public static Axis FromMeters(Axis axis)
        {
            return InfraCurveFactory.Scale(axis, 3.280839895013123);
        }

        /// <summary>
        /// Multiplies by Utils.Units.FT_2_M_FAC through the same Scale path as FromMeters.
        /// </summary>
        public static Axis ToMeters(Axis axis)
        {
            return InfraCurveFactory.Scale(axis, Utils.Units.FT_2_M_FAC);
        }

        /// <summary>
        /// Returns a new Axis with id and uid kept. Geometry, placement stations and length-typed
        /// variable values are multiplied by sk. The secondary_axis entries go into a new list and
        /// are not scaled.
        /// </summary>
        public static Axis Scale(Axis axis, double sk)
        {
            // With alignment data in the plan view, the plan and elevation views are scaled.
            // Otherwise the polycurve is scaled, using the plan station, or 0 when there is no
            // plan view.
            AxisGeometry axisGeometry = (hasAlignmentData(axis.geometry.plan_view) ? Scale(axis.geometry.plan_view, axis.geometry.elevation_view, sk) : Scale(axis.geometry.curve, (axis.geometry.plan_view != null ? axis.geometry.plan_view.station : 0), sk));
            // Only station is multiplied. local_xform x, y and z are copied unscaled, along with
            // the ids, type and orientations.
            List<Placement> list = axis.placements.Select((Placement pl) => new Placement()
            {
                id = pl.id,
                uid = pl.uid,
                type = pl.type,
                station = pl.station * sk,
                default_orientation = pl.default_orientation,
                layout_direction = pl.layout_direction,
                local_xform = new PlacementLocalXform()
                {
                    x = pl.local_xform.x,
                    y = pl.local_xform.y,
                    z = pl.local_xform.z
                }
            }).ToList();
            // Each progression point's station is always scaled, but its value is scaled only for
            // a length unit. Example: value 2 with sk 3 becomes 6 for a length and stays 2
            // otherwise. Inclination is not changed.
            List<Variable> list1 = axis.variables.Select((Variable v) => new Variable()
            {
                formula = v.formula,
                name = v.name,
                unit = v.unit,
                points = v.points.Select((VariableProgression pt) => new VariableProgression()
                {
                    station = pt.station * sk,
                    value = (v.unit.getUnitType() != UnitType.UT_Length ? pt.value : pt.value * sk),
                    inclination = pt.inclination,
                    progression = pt.progression
                }).ToList()
            }).ToList();
            Axis axi = new Axis() { id = axis.id, uid = axis.uid, secondary_axis = new List<SecondaryAxis>(axis.secondary_axis), geometry = axisGeometry, placements = list, variables = list1 };
            return axi;
        }

        /// <summary>
        /// This function creates a new instance of the <see cref="AxisGeometry"/> class based on the specified input plan view and elevation view data and scales it with a specified factor.
        /// </summary>
        /// <param name="hdata">The plan view containing the horizontal information of an axis.</param>
        /// <param name="vdata">The elevation view data containing the vertical information of an axis.</param>
        /// <param name="sk">The scaling factor</param>
        /// <returns>The newly created instance</returns>
        private static AxisGeometry Scale(PlanView hdata, ElevationView vdata, double sk)
        {
            // Station, height and any radius are multiplied by sk. A null radius stays null.
            Func<ElevationViewPoint, ElevationViewPoint> func1 = (ElevationViewPoint p) => new ElevationViewPoint()
            {
                station = p.station * sk,
                height = p.height * sk,
                radius = (p.radius.HasValue ? new double?(p.radius.Value * sk) : null)
            };
            ElevationView elevationView = new ElevationView() { start_elevation = vdata.start_elevation * sk, points = vdata.points.Select<ElevationViewPoint, ElevationViewPoint>(func1).ToList() };
            // Length and any radii are multiplied by sk, and the curve kind is copied.
            Func<PlanViewCurve, PlanViewCurve> func2 = (PlanViewCurve c) => new PlanViewCurve()
            {
                kind = c.kind,
                length = c.length * sk,
                start_radius = (c.start_radius.HasValue ? new double?(c.start_radius.Value * sk) : null),
                end_radius = (c.end_radius.HasValue ? new double?(c.end_radius.Value * sk) : null)
            };
            // The origin direction is multiplied by sk along with the origin point, in the same
            // way as GetOrigin with a factor.
            PlanView planView = new PlanView() { curves = hdata.curves.Select<PlanViewCurve, PlanViewCurve>(func2).ToList(), station = hdata.station * sk, origin = new PlanViewOrigin()
            {
                point = new Point2() { x = hdata.origin.point.x * sk, y = hdata.origin.point.y * sk },
                direction = new brarerio.model.geometry.Vector2() { x = hdata.origin.direction.x * sk, y = hdata.origin.direction.y * sk }
            } };
            // The polycurve and coordinate system are left empty, so the result is described by
            // its two views.
            AxisGeometry axisGeometry = new AxisGeometry() { geometry_type = GeometryType.PLAN_ELEVATION, curve = new PolyCurve(), global_coord_sys = new CoordinateSystem(), elevation_view = elevationView, plan_view = planView };
            return axisGeometry;
        }

        private static AxisGeometry Scale(PolyCurve geometry, double station, double sk)
        {
            // Line and arc points are scaled on all three axes. For NURBS curves, the control
            // points and the knots (the stations) are scaled; the weights are copied as they are.
            Func<AnyCurve, AnyCurve> func = delegate (AnyCurve c)
            {
                // A kind other than LINE or ARC takes the NURBS branch and is read from c.nurbs.
                switch (getKind(c))
                {
                    case CurveKind.LINE:
                        Line line = c.line;
                        return new AnyCurve
                        {
                            line = new Line
                            {
                                kind = CurveKind.LINE,
                                from = new Point3d() { x = line.from.x * sk, y = line.from.y * sk, z = line.from.z * sk },
                                to = new Point3d() { x = line.to.x * sk, y = line.to.y * sk, z = line.to.z * sk }
                            }
                        };

                    case CurveKind.ARC:
                        Arc arc = c.arc;
                        return new AnyCurve
                        {
                            arc = new Arc
                            {
                                kind = CurveKind.ARC,
                                from = new Point3d() { x = arc.from.x * sk, y = arc.from.y * sk, z = arc.from.z * sk },
                                to = new Point3d() { x = arc.to.x * sk, y = arc.to.y * sk, z = arc.to.z * sk },
                                third_point = new Point3d() { x = arc.third_point.x * sk, y = arc.third_point.y * sk, z = arc.third_point.z * sk }
                            }
                        };

                    default:
                        NurbsCurve nurbs = c.nurbs;
                        return new AnyCurve
                        {
                            nurbs = new NurbsCurve
                            {
                                kind = CurveKind.NURBS,
                                degree = nurbs.degree,
                                control_points = nurbs.control_points.Select((Point3d p) => new Point3d() { x = p.x * sk, y = p.y * sk, z = p.z * sk }).ToList(),
                                knots = nurbs.knots.Select(k => k * sk).ToList(),
                                weights = new List<double>(nurbs.weights)
                            }
                        };
                }
            };
            // The plan view holds only the scaled station, so this geometry is described by its
            // curve alone.
            AxisGeometry axisGeometry = new AxisGeometry
            {
                geometry_type = GeometryType.PLAN_ELEVATION,
                global_coord_sys = new CoordinateSystem(),
                elevation_view = new ElevationView(),
                plan_view = new PlanView() { station = station * sk }
            };
            // The polycurve kind is kept, and the curves are scaled in their original order.
            axisGeometry.curve = new PolyCurve
            {
                kind = geometry.kind,
                curves = geometry.curves.Select(func).ToList()
            };
            return axisGeometry;
        }

        /// <summary>
        /// Keeps x and y and sets z to 0, placing the point in the plan.
        /// </summary>
        internal static BrareRio.Geometry.Point3d ProjectToPlan(BrareRio.Geometry.Point3d pt)
        {
            return new BrareRio.Geometry.Point3d(pt.x(), pt.y(), 0);
        }

        /// <summary>
        /// The vector is flattened the same way, and it is not renormalized afterwards.
        /// </summary>
        internal static BrareRio.Geometry.Vector3d ProjectToPlan(BrareRio.Geometry.Vector3d vec)
        {
            return new BrareRio.Geometry.Vector3d(vec.x(), vec.y(), 0);
        }

        /// <summary>
        /// Maps station s to x and the point's height to y, with z set to 0. Example: point
        /// (5,7,12) at s 40 gives (40,12,0).
        /// </summary>
        internal static BrareRio.Geometry.Point3d ToElevationPoint(BrareRio.Geometry.Point3d pt, double s)
        {
            return new BrareRio.Geometry.Point3d(s, pt.z(), 0);
        }

        /// <summary>
        /// True only when points is non-null and holds at least one entry.
        /// </summary>
        internal static bool hasGeometricData(this BridgeCurveData data)
        {
            List<Point3d> points = data.points;
            return points != null ? points.Any() : false;
        }

        /// <summary>
        /// Tries the sources in order: a native axis DirectShape, a dependent-axis DirectShape, the
        /// referenced curve or edge, a CurveElement, and then the element's collected geometry. It
        /// returns (null, null) when axis data is unreadable, when the collected geometry does not
        /// give exactly one curve, or when no geo curve results.
        /// </summary>
        public static (Curve3d crvSof, IGeoCurve geoSof) ExtractGeometryCurve(Element source, Reference rfElem, ParametrizationMode paramMode = ParametrizationMode.UniformDistribution)
        {
            IGeoCurve geoSof;
            GeometryObject geometryObjectFromReference = source.GetGeometryObjectFromReference(rfElem);
            DirectShape directShape = source as DirectShape;
            // Both the application id and the data id must match for the element to be read as an
            // axis.
            if (directShape != null && directShape.ApplicationId == BrareRio.Analysis.StructuralHelper.s_AppID && directShape.ApplicationDataId == AxisFactory.GeoID)
            {
                Axis axis = AxisModeler.readAxisData(directShape);
                if (axis == null)
                {
                    return (null, null);
                }
                // The axis is moved to the shape's actual location before its curve is computed,
                // so the curve follows where the shape is placed.
                AxisModeler.setActualLocation(axis, directShape);
                Curve3d curve3d = computeSofGeoCurve(axis.geometry);
                // This branch goes on to the shared tail, where the returned Curve3d is rebuilt
                // from geoSof.
                geoSof = toGeoCurve(curve3d, true, c_eps, c_appx, false);
            }
            else if (directShape != null && directShape.ApplicationDataId == AxisFactory.DependentAxisGeoID)
            {
                DependentAxisDefinition dependentAxisDefinition = AxisModeler.readDependentAxisData(source, null);
                if (dependentAxisDefinition == null)
                {
                    return (null, null);
                }
                // When no related axis is found, the axis already stored in the definition is
                // used.
                Tuple<DirectShape, Axis> relatedAxis = AxisModeler.getRelatedAxis(dependentAxisDefinition.AxisId, source.Document);
                if (relatedAxis != null)
                {
                    dependentAxisDefinition.Axis = relatedAxis.Item2;
                }
                Curve3d curve3d1 = computeSofDependentCurve(dependentAxisDefinition.Axis, dependentAxisDefinition.Offsets[DependentAxisDefinition.OffsetDirection.U], dependentAxisDefinition.Offsets[DependentAxisDefinition.OffsetDirection.V], null, paramMode);
                geoSof = toGeoCurve(curve3d1, true, c_eps, c_appx, false);
                // This branch returns right away and skips the shared CreateAsGeoCurve tail.
                return (curve3d1, geoSof);
            }
            else if (geometryObjectFromReference is Autodesk.Revit.DB.Curve || geometryObjectFromReference is Autodesk.Revit.DB.Edge)
            {
                if (geometryObjectFromReference is Autodesk.Revit.DB.Curve)
                {
                    // The curve is cloned, so the geo curve wraps its own copy rather than the
                    // element's geometry.
                    geoSof = RvtCurve.create(((Autodesk.Revit.DB.Curve)geometryObjectFromReference).Clone());
                }
                else
                {
                    geoSof = RvtCurve.create(((Autodesk.Revit.DB.Edge)geometryObjectFromReference).AsCurve().Clone());
                }
                // Curves of a family instance are moved by its total transform so that they follow
                // the instance's placement.
                if (source is FamilyInstance)
                {
                    geoSof = (RvtCurve)geoSof.createTransformed(((FamilyInstance)source).GetTotalTransform());
                }
            }
            else if (source is CurveElement)
            {
                CurveElement curveElement = (CurveElement)source;
                geoSof = RvtCurve.create(curveElement.GeometryCurve.Clone());
            }
            else
            {
                // The collector converts symbol geometry to instance coordinates, and fine detail
                // is requested, so the collected curves follow the instance's placement.
                CurveCollector curveCollector = new CurveCollector(false);
                curveCollector.setConvertFromSymbolToInstanceCoordinates(true);
                Options options = new Options()
                {
                    ComputeReferences = false,
                    DetailLevel = ViewDetailLevel.Fine
                };
                IEnumerable<GeometryObject> geometryObjects = curveCollector.collectGeometryObjects(source.get_Geometry(options));
                Func<GeometryObject, Autodesk.Revit.DB.Curve> func = (GeometryObject it) => it as Autodesk.Revit.DB.Curve;
                // The collector returns curves only. The element is accepted only when exactly one
                // curve is collected.
                List<Autodesk.Revit.DB.Curve> list = geometryObjects.Select<GeometryObject, Autodesk.Revit.DB.Curve>(func).ToList();
                if (list.Count != 1)
                {
                    return (null, null);
                }
                geoSof = RvtCurve.create(list.First<Autodesk.Revit.DB.Curve>().Clone());
            }
            if (geoSof == null)
            {
                return (null, null);
            }
            // Shared tail: the geo curve is turned into a Curve3d with the requested
            // parametrization, and the result is cast to Curve3d.
            Curve3d curve3d2 = (Curve3d)CreateAsGeoCurve(geoSof, paramMode, 0);
            return (curve3d2, geoSof);
        }
    }
}
