/*
 * Draws a bridge axis's vertical alignment (its elevation profile) into a Revit elevation view and
 * annotates each alignment point with a detail family instance and a tag.
 * getVerticalAlignmentGeometry turns the sorted elevation points into a chain of lines and arcs, a
 * parallel list of station-interval segments, and two point lists of equal length.
 * createVerticalAlignmentAnnotations checks the view, shifts the geometry by the start station
 * (and mirrors it when ReverseStations is set), creates detail curves, then places and
 * parametrizes one annotation per point. The two family getters resolve the view-based families by
 * name through InfraExtension.
 */
namespace BrareRio.Revit.Infra
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BrareRio.DBUtils;
    using BrareRio.Geometry;
    using BrareRio.Revit.Geometry;
    using Rvt = Autodesk.Revit.DB;
    using brarerio.model.bridge;
    using Autodesk.Revit.Creation;

    public partial class GeometryProjector : TaskReporter
    {
        /// <summary>
        /// Works in three phases: it validates the view and builds the geometry, draws detail
        /// curves, and then places one annotation and one tag per vertical alignment point. Any
        /// early return leaves whatever was already created in the document. When
        /// startStationIncrement is set and data is non-null, stations are split into km and m
        /// labels; otherwise the km label is data.StationingBeginning (0 when data is null) and m
        /// is the raw station.
        /// </summary>
        private void createVerticalAlignmentAnnotations(brarerio.model.bridge.Axis axis, Rvt.View view, bool startStationIncrement, SupplementaryAxisDefinition data = null)
        {
            // The profile is built in the XZ plane, so the view must look along the Y axis;
            // parallelism allows either sign within c_tol.
            Rvt.XYZ direction = Rvt.XYZ.BasisY.Negate();
            if (!GeometryHelper.isParallel(view.ViewDirection, direction, c_tol))
            {
                log_mod("Error: view direction does not match with default settings.");
                return; // all created annotations would be in arbitrary wrong positions!
            }
            // Null here means fewer than two elevation points, no drawable curve, or a count
            // mismatch between the two point lists.
            VerticalGeometry vg = getVerticalAlignmentGeometry(axis);
            if (vg == null)
            {
                log_mod("VerticalAlignment: cannot create reference geometry.");
                return;
            }
            double station = axis.geometry.plan_view.station;
            // Moves profile X from station to distance from the axis start and lifts everything by
            // s_annotationOffset; e.g. start station 1200 and a point at X 1250 map to X 50.
            Rvt.Transform xForm = Rvt.Transform.CreateTranslation(Rvt.XYZ.BasisZ * s_annotationOffset - Rvt.XYZ.BasisX * station);
            // Tag heads use the same station shift but sit 1.5 times the annotation offset above
            // the profile, so they lie above the detail items.
            Rvt.Transform taggOffset = Rvt.Transform.CreateTranslation(Rvt.XYZ.BasisZ * s_annotationOffset * 1.5 - Rvt.XYZ.BasisX * station);

            // Mirrors the drawing so stations run right to left, and reverses the three lists so
            // that index order follows the drawn direction.
            if (ReverseStations)
            {
                Rvt.Transform mirror = Rvt.Transform.Identity;
                mirror.BasisX = -Rvt.XYZ.BasisX;
                mirror.BasisY = Rvt.XYZ.BasisY;
                mirror.BasisZ = Rvt.XYZ.BasisZ;
                // Total plan length of the axis, used to shift the mirrored X back into the
                // positive range.
                double offset = axis.geometry.plan_view.curves.Sum(cv => cv.length);
                // mirror maps x to offset - x; it is applied after xForm, so e.g. length 300,
                // start 1200, station 1250 gives 50 and then 250.
                mirror = Rvt.Transform.CreateTranslation(Rvt.XYZ.BasisX * offset).Multiply(mirror);
                xForm = mirror.Multiply(xForm);
                taggOffset = mirror.Multiply(taggOffset);
                // Points and Tangential are reversed together, so the same index still refers to
                // the same alignment point in both lists.
                vg.Points.Reverse();
				vg.Tangential.Reverse();
                vg.Segments.Reverse();
            }

            List<Rvt.DetailCurve> details = new List<Rvt.DetailCurve>();
            // A piecewise curve is drawn as one detail curve per part; any other curve is
            // transformed and converted to a single Revit curve.
            if (vg.Curve is CurveByParts)
            {
                ((CurveByParts)vg.Curve).Curves.ForEach(cv =>
                {
                    details.Add(m_revitDocument.Create.NewDetailCurve(view, cv.CreateTransformed(xForm)));
                });
            }
            else
            {
                details.Add(m_revitDocument.Create.NewDetailCurve(view, vg.Curve.createTransformed(xForm).toCurve()));
            }

            // The detail curves still provide the geometry in the view; a non-null
            // InvisibleGraphicsStyle only hides their lines.
            if (InvisibleGraphicsStyle != null)
            {
                foreach (Rvt.DetailCurve dc in details)
                    dc.LineStyle = InvisibleGraphicsStyle;
            }
            // Returning here leaves the detail curves already created in the view.
            if (VerticalAlignmentDetail == null || VerticalAlignmentTag == null)
            {
                log_mod("Error: Cannot get annotation families for vertical alignment.");
                return;
            }

            // create detail annotations and tags for vertical aligment:
            Rvt.FamilySymbol symbol = VerticalAlignmentDetail.getFamilySymbol(c_verticalAlignment_annotation_typeName, true);
            // The tag type that every created tag is switched to.
            Rvt.FamilySymbol ghostSymbol = VerticalAlignmentTag.getFamilySymbol(true);
            // The first and last points use their own annotation types (the _0 and _1 names), and
            // every point in between uses the shared symbol; with a single point, index 0 wins.
            Func<int, Rvt.FamilySymbol> getVerticalAlignmentSymbol = (idx) =>
            {
                if (idx == 0)
                    return VerticalAlignmentDetail.getFamilySymbol(c_verticalAlignment_annotation_typeName_0, true);
                if (idx == vg.Points.Count - 1)
                    return VerticalAlignmentDetail.getFamilySymbol(c_verticalAlignment_annotation_typeName_1, true);
                return symbol;
            };
            Rvt.Units units = m_revitDocument.GetUnits();
            // Loops over Points but reads Tangential by the same index;
            // getVerticalAlignmentGeometry only returns geometry when both lists have the same
            // count.
            for (int ii = 0; ii < vg.Points.Count; ii++)
            {
                Rvt.FamilySymbol alignmentSymbol = getVerticalAlignmentSymbol(ii);
                if (alignmentSymbol == null)
                {
                    log_mod(string.Format("VerticalAlignment: Cannot find family Symbol for item {0}.", ii));
                    continue;
                }
                // The instance is placed at the origin, so the relative Move below puts it exactly
                // at the transformed point.
                Rvt.FamilyInstance instance = m_revitDocument.Create.NewFamilyInstance(Rvt.XYZ.Zero, alignmentSymbol, view);
                if (instance == null)
                {
                    log_mod("VerticalAlignment: Cannot create detail item for family " + symbol.Name + ".");
                    continue;
                }
                InfraCurveFactory.PointInCurve vAlignmentPoint = vg.Tangential[ii];
                Rvt.XYZ p0 = vAlignmentPoint.Point;
                Rvt.XYZ point = xForm.OfPoint(p0);
                // Location.Move translates by the given vector; starting from the origin, that
                // vector is the target position itself.
                bool moveSuccess = instance.Location.Move(point);
                if (!moveSuccess)
                {
                    // A failed move would leave an annotation at the origin, so the instance is
                    // deleted before skipping this point.
                    m_revitDocument.Delete(instance.Id);
                    log_mod("VerticalAlignment: Cannot set location for symbol " + symbol.Name + ".");
                    continue;
                }
                // create tag
                Rvt.XYZ nameTagPosition = taggOffset.OfPoint(p0);
                // The tag is created with a leader; its head is then pinned above the point while
                // the free leader end stays on the annotated point.
                Rvt.IndependentTag tag = Rvt.IndependentTag.Create(m_revitDocument, view.Id, new Rvt.Reference(instance), true, Rvt.TagMode.TM_ADDBY_CATEGORY, Rvt.TagOrientation.Horizontal, nameTagPosition);
                if (tag != null)
                {
                    tag.ChangeTypeId(ghostSymbol.Id);
                    tag.TagHeadPosition = nameTagPosition;
                    tag.LeaderEndCondition = Rvt.LeaderEndCondition.Free;
                    tag.LeaderEnd = point;
                }
                // Neighbour indices clamp at both ends, so the first and last points use
                // themselves as their outer neighbour, which gives zero arrow length and zero
                // station distance on that side.
                int indexBeg = ii == 0 ? ii : ii - 1;
                int indexEnd = ii == vg.Points.Count - 1 ? ii : ii + 1;
                InfraCurveFactory.PointInCurve previousPoint = vg.Tangential[indexBeg];
                InfraCurveFactory.PointInCurve nextPoint = vg.Tangential[indexEnd];
                
                (int, double) kmLabels = (startStationIncrement && data != null) ?
                                            data.StationingBeginning.defineStationMembers(vg.Points[ii].Station, units) :
                                            ((data != null) ? data.StationingBeginning : 0, vg.Points[ii].Station);
                // km comes from the tuple's first item and m from its second, whichever branch
                // produced them.
                int km = kmLabels.Item1;
                double m = kmLabels.Item2;

                // set parameters
                ShopDrawingParameters.SetParameter(instance, ShopDrawingParameterNames.VerticalAilgnment_ArrowLength_L, p0.DistanceTo(previousPoint.Point));
                // Arrow lengths are 3D distances between the untransformed tangential points, so
                // neither the shift nor the mirror changes them.
                ShopDrawingParameters.SetParameter(instance, ShopDrawingParameterNames.VerticalAilgnment_ArrowLength_R, p0.DistanceTo(nextPoint.Point));
				// The slope is the tangent of the angle, measured about the view direction, from
				// +X to the transformed neighbour vector. OfVector ignores translation and keeps
				// only the mirror. E.g. (10,0,1) gives angle atan(0.1) and slope 0.1; (-10,0,1)
				// gives pi-atan(0.1) and slope -0.1.
				ShopDrawingParameters.SetParameter(instance, ShopDrawingParameterNames.VerticalAilgnment_Inclination_L, Math.Tan(Rvt.XYZ.BasisX.AngleOnPlaneTo(xForm.OfVector(previousPoint.Point - p0), direction)));
                ShopDrawingParameters.SetParameter(instance, ShopDrawingParameterNames.VerticalAilgnment_Inclination_R, Math.Tan(Rvt.XYZ.BasisX.AngleOnPlaneTo(xForm.OfVector(nextPoint.Point - p0), direction)));
				// Station distances come from the Points list at the clamped neighbour indices and
				// are taken as absolute values, so they stay positive after the reversal.
				ShopDrawingParameters.SetParameter(instance, ShopDrawingParameterNames.VerticalAilgnment_StationDistance_L, Math.Abs(vg.Points[ii].Station - vg.Points[indexBeg].Station));
                ShopDrawingParameters.SetParameter(instance, ShopDrawingParameterNames.VerticalAilgnment_StationDistance_R, Math.Abs(vg.Points[indexEnd].Station - vg.Points[ii].Station));
                ShopDrawingParameters.SetParameter(instance, ShopDrawingParameterNames.VerticalAilgnment_VerticalStationM, m);
                ShopDrawingParameters.SetParameter(instance, ShopDrawingParameterNames.VerticalAilgnment_VerticalStationKm, km);
                // Distance between the Tangential point and the Points entry that share this
                // index.
                ShopDrawingParameters.SetParameter(instance, ShopDrawingParameterNames.VerticalAilgnment_ExternalDistance, p0.DistanceTo(vg.Points[ii].Point));
                // The height is read from the untransformed point, so the annotation offset does
                // not affect the label.
                ShopDrawingParameters.SetParameter(instance, ShopDrawingParameterNames.VerticalAilgnment_VerticalIntersectionHeight, p0.Z);
                // Segment intervals stay in original station units even after the reversal, so
                // containment is tested against the point's own station; the first curved match
                // supplies the radius.
                List<VtbSegment> vtbSegment = vg.Segments.Where(s => s.Intrvl.contains(vAlignmentPoint.Station) && s.isCurved).ToList();
                if (vtbSegment.Any())
                {
                    VtbSegment rrvtSegment = vtbSegment.First();
                    ShopDrawingParameters.SetParameter(instance, ShopDrawingParameterNames.VerticalAilgnment_RadiusVertical, rrvtSegment.Radius);
                    int segIdx = vg.Segments.IndexOf(rrvtSegment);
                    // Curved segments at the very start or end of the segment list get a radius
                    // but no vertical length.
                    if (segIdx != 0 && segIdx != vg.Segments.Count - 1)
                    {
                        // Symmetric curves store their full length (twice the half length), so
                        // half is reported, e.g. Length 40 gives 20. Asymmetric segments already
                        // store one side's secant length.
                        ShopDrawingParameters.SetParameter(instance, ShopDrawingParameterNames.VerticalAilgnment_VerticalLength, rrvtSegment.CurveType != VerticalCurveType.ASYMETRIC ? rrvtSegment.Length * 0.5 : rrvtSegment.Length);
                    }
                }
            }
        }
        /// <summary>
        /// Looks up the view-based annotation family by the name that InfraExtension supplies.
        /// </summary>
        private Rvt.Family getVerticalAlignmentAnnotationFamily()
        {
            string name = InfraExtension.getVerticalAlignmentDetailName();
            return m_revitDocument.getViewBasedFamily(name);
        }
        /// <summary>
        /// Same lookup as the annotation family, for the tag family.
        /// </summary>
        private Rvt.Family getVerticalAlignmentTagFamily()
        {
            string name = InfraExtension.getVerticalAlignmentTagName();
            return m_revitDocument.getViewBasedFamily(name);
        }
        /// <summary>
        /// Builds a chain of lines and arcs in the XZ plane, with X as station and Z as height.
        /// Alongside it goes a list of VtbSegment records with station intervals, radii and
        /// lengths. It also evaluates the alignment curve at each elevation point (Points) and at
        /// each tangential point from the VTB records (Tangential).
        /// </summary>
        private VerticalGeometry getVerticalAlignmentGeometry(brarerio.model.bridge.Axis axis)
        {
            ElevationView elevationView = axis.geometry.elevation_view;
            // At least two elevation points are needed to form a segment.
            if (elevationView.points.Count < 2)
            {
                return null;
            }
            double station_base = axis.geometry.plan_view.station;
            // Points of the elevation curve start at x = 0; their x plus the start station is the station.
            Rvt.XYZ atStation(Point3d curvePoint) => new Rvt.XYZ(curvePoint.x() + station_base, curvePoint.y(), curvePoint.z());
            // This curve is evaluated at absolute stations; every point it returns is shifted by
            // atStation before being stored.
            AlignmentCurve3d cCurve = InfraCurveFactory.computeSofGeoCurve(elevationView, station_base, true);
            CurveByParts geomCurve = Revit.Geometry.CurveByParts.create();
            List<VtbSegment> segments = new List<VtbSegment>();
            List<InfraCurveFactory.PointInCurve> tangential = new List<InfraCurveFactory.PointInCurve>();
            // Points are sorted by station, so a later point is never behind an earlier one.
            List<ElevationViewPoint> points = elevationView.points.OrderBy(pt => pt.station).ToList();

            ElevationViewPoint previous = null;
            for (int jj = 0; jj < points.Count; jj++)
            {
                var point = points[jj];
                Point3d pt = new Point3d();
                Vector3d tangent = new Vector3d();
                // Points where evaluation fails are left out of tangential, which can later cause
                // the count check to reject the geometry.
                if (cCurve.eval(point.station, pt, tangent))
                {
                    tangential.Add(new InfraCurveFactory.PointInCurve()
                    {
                        Station = point.station,
                        Point = atStation(pt),
                        Tangent = new Rvt.XYZ(tangent.x(), tangent.y(), tangent.z())
                    });
                }

                // The first point only seeds previous, and the last point never builds a segment
                // here; the closing straight after the loop reaches it.
                bool isLast = jj == points.Count - 1;
                if (previous == null || isLast)
                {
                    previous = point;
                    continue;
                }
                // A point at the same station as the previous one adds nothing and does not
                // replace previous.
                if (BrareRio.Utils.Math.isEqual(Math.Abs(point.station - previous.station), 0, c_tol))
                {
                    continue;
                }

                // Safe because the last point has already continued above, so jj + 1 is in range.
                ElevationViewPoint nextPoint = points[jj + 1];
                double r = point.radius ?? 0;
                // A point with zero radius is a plain grade break, unless it is asymmetric, which
                // uses secant lengths instead of a radius.
                if (BrareRio.Utils.Math.isEqual(r, 0, c_tol) && point.type != VerticalCurveType.ASYMETRIC)
                {
                    double x_prev = geomCurve.Curves.Any() ? geomCurve.getEndPoint(1).X : previous.station;
                    double z_prev = geomCurve.Curves.Any() ? geomCurve.getEndPoint(1).Z : previous.height;
                    Rvt.XYZ pt1 = new Rvt.XYZ(x_prev, 0, z_prev);
                    Rvt.XYZ pt2 = new Rvt.XYZ(point.station, 0, point.height);
                    // Each new piece starts at the end of the current chain, so the pieces stay
                    // connected; lines shorter than Revit's short-curve tolerance are skipped.
                    if (pt1.DistanceTo(pt2) <= Revit.Geometry.GeomFunc.ShortCurveTolerance)
                    {
                        continue;
                    }
                    Rvt.Line line = Rvt.Line.CreateBound(pt1, pt2);
                    geomCurve.append(line);
                    segments.Add(new VtbSegment()
                    {
                        Height = new[] { z_prev, point.height },
                        Intrvl = Revit.Interval.create(x_prev, point.station),
                        isCurved = false,
                        Radius = 0,
                        Length = Math.Abs(point.station - x_prev)
                    });
                }
                else
                {
                    switch (point.type)
                    {
                        // A vertex with a parabolic curve: an incoming straight up to the start
                        // tangent point and an arc to the end tangent point. The outgoing straight
                        // is not appended here, and the next piece starts from the arc end.
                        case VerticalCurveType.PARABOLIC:
                            {
                                // A next point at the same station would make slopeOut divide by
                                // zero.
                                if (BrareRio.Utils.Math.isEqual(Math.Abs(point.station - nextPoint.station), 0, c_tol))
                                {
                                    continue;
                                }
                                double startX = geomCurve.Curves.Any() ? geomCurve.getEndPoint(1).X : previous.station;
                                double startZ = geomCurve.Curves.Any() ? geomCurve.getEndPoint(1).Z : previous.height;
                                // The grade in is measured from the chain end, which lies on the
                                // incoming grade line.
                                double slopeIn = (point.height - startZ) / (point.station - startX);
                                double slopeOut = (nextPoint.height - point.height) / (nextPoint.station - point.station);
                                // Flips the sign of r so that r and the grade change share a sign,
                                // which keeps halfLength positive for crest and sag curves alike.
                                if (r * (slopeIn - slopeOut) < 0)
                                {
                                    r *= -1;
                                }
                                // Half of the curve length R times the grade change; e.g. r 1000,
                                // slopeIn 0.02, slopeOut -0.01 gives 0.5*1000*0.03 = 15.
                                double halfLength = 0.5 * r * (slopeIn - slopeOut);
                                Rvt.Line lineIn = Rvt.Line.CreateBound(new Rvt.XYZ(startX, 0, startZ), new Rvt.XYZ(point.station - halfLength, 0, point.height - slopeIn * halfLength));
                                Rvt.Line lineOut = Rvt.Line.CreateBound(new Rvt.XYZ(point.station + halfLength, 0, point.height + slopeOut * halfLength), new Rvt.XYZ(nextPoint.station, 0, nextPoint.height));
                                // The vertex offset of a parabola is R times the grade change
                                // squared over 8; with the numbers above, 1000/8*0.0009 = 0.1125
                                // below the vertex.
                                double apexHeight = point.height - (r / 8.0) * Math.Pow(slopeOut - slopeIn, 2);
                                // A three-point arc through both tangent points and the point at
                                // the vertex station stands in for the parabola.
                                Rvt.Arc arc = Rvt.Arc.Create(lineIn.GetEndPoint(1), lineOut.GetEndPoint(0), new Rvt.XYZ(point.station, 0, apexHeight));
                                // lineOut is not appended; only its start point is used, as the
                                // arc end.
                                geomCurve.append(lineIn);
                                geomCurve.append(arc);
                                segments.Add(new VtbSegment()
                                {
                                    CurveType = VerticalCurveType.PARABOLIC,
                                    Height = new[] { startZ, lineIn.GetEndPoint(1).Z },
                                    Intrvl = Revit.Interval.create(startX, point.station - halfLength),
                                    isCurved = false,
                                    Radius = 0,
                                    Length = Math.Abs(point.station - halfLength - startX)
                                });
                                // The curved segment spans the vertex station plus or minus
                                // halfLength, with length 2*halfLength and a positive radius.
                                segments.Add(new VtbSegment()
                                {
                                    CurveType = VerticalCurveType.PARABOLIC,
                                    Height = new[] { lineIn.GetEndPoint(1).Z, point.height },
                                    Intrvl = Revit.Interval.create(point.station - halfLength, point.station + halfLength),
                                    isCurved = true,
                                    Radius = Math.Abs(r),
                                    Length = Math.Abs(2 * halfLength)
                                });
                            }
                            break;
                        // A vertex with a circular curve: a fillet of the given radius between the
                        // grade lines from the chain end to the vertex and from the vertex to the
                        // next point.
                        case VerticalCurveType.CIRCULAR:
                            {
                                if (BrareRio.Utils.Math.isEqual(Math.Abs(point.station - nextPoint.station), 0, c_tol))
                                {
                                    continue;
                                }
                                double startX = geomCurve.Curves.Any() ? geomCurve.getEndPoint(1).X : previous.station;
                                double startZ = geomCurve.Curves.Any() ? geomCurve.getEndPoint(1).Z : previous.height;
                                Rvt.XYZ pt1 = new Rvt.XYZ(startX, 0, startZ);
                                Rvt.XYZ pt2 = new Rvt.XYZ(point.station, 0, point.height);
                                Rvt.XYZ pt3 = new Rvt.XYZ(nextPoint.station, 0, nextPoint.height);
                                // The first returned curve ends at the arc start, and the second
                                // is the arc, going by how both are appended and used below.
                                List<Rvt.Curve> arcRes = Revit.Geometry.GeomFunc.filletArc(Rvt.Line.CreateBound(pt1, pt2), Rvt.Line.CreateBound(pt2, pt3), Math.Abs(r), null, c_tol);
                                // If the fillet cannot be built, the point is skipped and previous
                                // is kept.
                                if (arcRes == null)
                                {
                                    BrareRio.Application.Instance.logError("Cannot compute fillet Arc for vertical alignment");
                                    continue;
                                }

                                // Half the arc's chord is used as the half length along the
                                // station, so the interval is the vertex station plus or minus
                                // this value.
                                double secondLength = 0.5 * arcRes[1].GetEndPoint(0).DistanceTo(arcRes[1].GetEndPoint(1));
                                geomCurve.append(arcRes[0]);
                                geomCurve.append(arcRes[1]);
                                segments.Add(new VtbSegment()
                                {
                                    CurveType = VerticalCurveType.CIRCULAR,
                                    Height = new[] { startZ, arcRes[0].GetEndPoint(1).Z },
                                    Intrvl = Revit.Interval.create(startX, point.station - secondLength),
                                    isCurved = false,
                                    Radius = 0,
                                    Length = Math.Abs(point.station - secondLength - startX)
                                });
                                segments.Add(new VtbSegment()
                                {
                                    CurveType = VerticalCurveType.CIRCULAR,
                                    Height = new[] { arcRes[0].GetEndPoint(1).Z, point.height },
                                    Intrvl = Revit.Interval.create(point.station - secondLength, point.station + secondLength),
                                    isCurved = true,
                                    Radius = Math.Abs(r),
                                    Length = Math.Abs(2 * secondLength)
                                });
                            }
                            break;
                        // A vertex with an asymmetric curve: two arcs of different radii, with
                        // lengths set by the left and right secant lengths instead of a single
                        // radius.
                        case VerticalCurveType.ASYMETRIC:
                            {
                                if (BrareRio.Utils.Math.isEqual(Math.Abs(point.station - nextPoint.station), 0, c_tol))
                                {
                                    continue;
                                }
                                double secantLeft = point.secant_length_to_left ?? 0;
                                double secantRight = point.secant_length_to_right ?? 0;
                                // Both secant lengths must be non-zero; otherwise the point is
                                // skipped without drawing anything.
                                if (BrareRio.Utils.Math.isEqual(secantLeft, 0, c_tol) || BrareRio.Utils.Math.isEqual(secantRight, 0, c_tol))
                                {
                                    continue;
                                }
                                double startX = geomCurve.Curves.Any() ? geomCurve.getEndPoint(1).X : previous.station;
                                double startZ = geomCurve.Curves.Any() ? geomCurve.getEndPoint(1).Z : previous.height;
                                double slopeIn = (point.height - startZ) / (point.station - startX);
                                double slopeOut = (nextPoint.height - point.height) / (nextPoint.station - point.station);
                                // ratio is the left secant's share of the total secant length,
                                // e.g. 20 and 30 give 0.4.
                                double ratio = secantLeft / (secantLeft + secantRight);
                                // Left radius is sL*(sL+sR)/(|grade change|*sR); with 20, 30 and
                                // 0.04 it is 50*0.4/(0.04*0.6) = 833.33. The right radius works
                                // the same way and gives 50*0.6/(0.04*0.4) = 1875.
                                double radiusLeft = (secantLeft + secantRight) * ratio / (Math.Abs(slopeOut - slopeIn) * (1 - ratio));
                                double radiusRight = (secantLeft + secantRight) * (1 - ratio) / (Math.Abs(slopeOut - slopeIn) * ratio);
                                Rvt.Line lineIn = Rvt.Line.CreateBound(new Rvt.XYZ(startX, 0, startZ), new Rvt.XYZ(point.station - secantLeft, 0, point.height - slopeIn * secantLeft));
                                Rvt.Line lineOut = Rvt.Line.CreateBound(new Rvt.XYZ(point.station + secantRight, 0, point.height + slopeOut * secantRight), new Rvt.XYZ(nextPoint.station, 0, nextPoint.height));
                                Point3d _ptR = new Point3d();
                                Vector3d _ptTan1 = new Vector3d();
                                // Samples the alignment curve halfway along each side and at the
                                // vertex station; these give the arcs' interior points and their
                                // shared end.
                                cCurve.eval(point.station - (0.50 * secantLeft), _ptR, _ptTan1);
                                Point3d _ptR2 = new Point3d();
                                Vector3d _ptTan2 = new Vector3d();
                                cCurve.eval(point.station, _ptR2, _ptTan2);
                                Point3d _ptR3 = new Point3d();
                                Vector3d _ptTan3 = new Vector3d();
                                cCurve.eval(point.station + (0.50 * secantRight), _ptR3, _ptTan3);
                                // Arc.Create takes two end points and a point on the arc. arc1
                                // ends, and arc2 starts, at the curve point at the vertex station.
                                Rvt.Arc arc1 = Rvt.Arc.Create(lineIn.GetEndPoint(1), atStation(_ptR2), atStation(_ptR));
                                Rvt.Arc arc2 = Rvt.Arc.Create(atStation(_ptR2), lineOut.GetEndPoint(0), atStation(_ptR3));
                                geomCurve.append(lineIn);
                                geomCurve.append(arc1);
                                geomCurve.append(arc2);
                                // Three segments are stored: the lead-in straight and one curved
                                // segment per side, with lengths equal to the secants.
                                segments.Add(new VtbSegment()
                                {
                                    CurveType = VerticalCurveType.ASYMETRIC,
                                    Height = new[] { startZ, lineIn.GetEndPoint(1).Z },
                                    Intrvl = Revit.Interval.create(startX, point.station - secantLeft),
                                    isCurved = false,
                                    Radius = 0,
                                    Length = Math.Abs(point.station - secantLeft - startX)
                                });
                                segments.Add(new VtbSegment()
                                {
                                    CurveType = VerticalCurveType.ASYMETRIC,
                                    Height = new[] { arc1.GetEndPoint(0).Z, arc1.GetEndPoint(1).Z },
                                    Intrvl = Revit.Interval.create(point.station - secantLeft, point.station),
                                    isCurved = true,
                                    Radius = radiusLeft,
                                    Length = secantLeft
                                });
                                segments.Add(new VtbSegment()
                                {
                                    CurveType = VerticalCurveType.ASYMETRIC,
                                    Height = new[] { arc2.GetEndPoint(0).Z, arc2.GetEndPoint(1).Z },
                                    Intrvl = Revit.Interval.create(point.station, point.station + secantRight),
                                    isCurved = true,
                                    Radius = radiusRight,
                                    Length = secantRight
                                });
                            }
                            break;
                        default:
                            break;
                    }
                }
                // Only points that reached this line become the new previous; points skipped by
                // continue do not.
                previous = point;
            }
            // Closes the chain with a straight from its end, or from the first point if nothing
            // was appended, to the last point.
            ElevationViewPoint lastPoint = points.Last();
            Rvt.XYZ start = geomCurve.Count == 0 ? new Rvt.XYZ(points.First().station, 0, points.First().height) : geomCurve.Curves.Last().GetEndPoint(1);
            double finalLength = lastPoint.station - start.X;
            // The closing straight is added only when it covers a non-zero station distance.
            if (!BrareRio.Utils.Math.isEqual(finalLength, 0, c_tol))
            {
                Rvt.Line line = Rvt.Line.CreateBound(new Rvt.XYZ(start.X, 0, start.Z), new Rvt.XYZ(lastPoint.station, 0, lastPoint.height));
                geomCurve.append(line);
                segments.Add(new VtbSegment()
                {
                    Height = new[] { start.Z, lastPoint.height },
                    Intrvl = Revit.Interval.create(start.X, lastPoint.station),
                    isCurved = false,
                    Radius = 0,
                    Length = Math.Abs(lastPoint.station - start.X)
                });
            }
            // No pieces at all means nothing can be drawn, so the caller gets null.
            if (geomCurve.Count == 0)
                return null;
            List<InfraCurveFactory.PointInCurve> vAlignmentPoints = new List<InfraCurveFactory.PointInCurve>();
            // The tangential points come from the VTB records as 2D points, with x as the station
            // and y as the height.
            foreach (Point2d point in AlignmentCurve3d.getVtbTangentialPoints(cCurve.getVtbRecords()))
            {
                Point3d pt2 = new Point3d(point.x(), 0, point.y());
                double circle_station = point.x();
                Vector3d pointTangent = new Vector3d();
                if (cCurve.eval(circle_station, pt2, pointTangent))
                {
                    // Points whose stations fall within NearPointsTolerance plus c_tol of a point
                    // already added are skipped, so each station appears once.
                    if (vAlignmentPoints.Any(t => BrareRio.Utils.Math.isEqual(t.Station, circle_station, InfraCurveFactory.NearPointsTolerance + c_tol)))
                        continue;
                    vAlignmentPoints.Add(new InfraCurveFactory.PointInCurve() { Station = circle_station, Point = new Rvt.XYZ(point.x(), 0, point.y()), Tangent = new Rvt.XYZ(pointTangent.x(), pointTangent.y(), pointTangent.z()) });
                }
            }
            // These points have to be the same as in points (actual stationings)
            if (tangential.Count != vAlignmentPoints.Count)
            {
                // Returning null here protects the caller, which reads both lists with the same
                // index.
                return null;
            }

            // Points holds the curve evaluated at the elevation points, and Tangential holds the
            // deduplicated VTB tangential points.
            VerticalGeometry vg = new VerticalGeometry()
            {
                Points = tangential,
                Tangential = vAlignmentPoints,
                Curve = geomCurve,
                Alignment = cCurve,
                Segments = segments
            };
            
            return vg;
        }
    }
}
