/*
 * Places one grid detail annotation per axis placement in an unfolded section view, and holds the
 * geometry types that GeometryProjector works with. createPlacementGrids asks
 * getPlacementLocations for the placements sorted by station. Each location has its absolute
 * station as X and the axis elevation at that station as Z. All locations are raised to the
 * highest elevation, shifted by the plan-view start station, and mirrored along X when
 * ReverseStations is set. Each resulting instance gets name, station and size parameters.
 * getHeigth sizes the grid depth from the Y span of the curves in Geo, and GridDetailFamily must
 * be non-null before any grid is created.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SOF = BrareRio;
using BrareRio.Geometry;
using SM = brarerio.model.geometry;
using BrareRio.Revit.Geometry;
using BrareRio.DBUtils;
using BrareRio.Utils;
using BrareRio.Revit.ExtensionMethods;
using DBU = BrareRio.DBUtils;
using SMB = brarerio.model.bridge;
using BrareRio.Revit.Infra.Dialogs;

namespace BrareRio.Revit.Infra
{
    public partial class GeometryProjector : TaskReporter
    {
        #region *** Data Structures ***
        public class ExtendedSolid
        {
            public Solid   Solid;
            public double  Volume;
        }
        public class ElementGeometry
        {
            public int     Id;
            public GeometryElement Geometry;
            public List<ExtendedSolid> Solids;
        }
        private struct VtbSegment
        {
            public SMB.VerticalCurveType CurveType;
            public BrareRio.Revit.Interval Intrvl;
            public double[] Height;
            public bool isCurved;
            public double Radius;
            public double Length;
        }
        private class VerticalGeometry
        {
            public List<InfraCurveFactory.PointInCurve>            Points;
            public List<InfraCurveFactory.PointInCurve>            Tangential;
            public IGeoCurve                                       Curve;
            public AlignmentCurve3d                                Alignment;
            public List<VtbSegment>                                Segments;
        }
        private class Counter
        {
            public int K;
            public int T;
        }
        private class ExtendedEdge
        {
            public Edge                    Edg;
            public Curve                   Curve;
        }
        private class PlacementLocation
        {
            public double Station;
            public XYZ Point;
            public SMB.Placement Placement;
        }
        #endregion

        #region *** public members ***
        public enum ProjectionType
        {
            Cut         = 0x0000,
            FarClip     = 0x0001,
            FaceVariance = 0x0002
        }

        /// <summary>
        /// type of projection
        /// </summary>
        public enum ProjectionMethod
        {
            SurfaceIntersection           = 0x0000,
            SolidSubstraction             = 0x0001,
            CurveBasedSolidIntersection   = 0x0002
        }
        #endregion

        /// <summary>
        /// Base annotation size, 5 converted by Units.m2ft. Markers sit 1.5 times this above the
        /// placements, labels are 1.5 times it, grid height is twice it, and grid depth adds three
        /// times it.
        /// </summary>
        private static readonly double s_annotationOffset = BrareRio.Utils.Units.m2ft(5.0);
        #region  +++++ static members ++++
        /// <summary>
        /// Mixes BuiltInCategory constants with three raw negative integer ids.
        /// </summary>
        private static List<ElementId> s_sectionModelCategorires = new List<ElementId>{    new ElementId(BuiltInCategory.OST_DetailComponents),
                                                                                            new ElementId(BuiltInCategory.OST_GenericAnnotation),
                                                                                            new ElementId(-2005028),
                                                                                            new ElementId(BuiltInCategory.OST_Dimensions),
                                                                                            new ElementId(BuiltInCategory.OST_SpotCoordinates),
                                                                                            new ElementId(BuiltInCategory.OST_SpotElevations),
                                                                                            new ElementId(-2000265),
                                                                                            new ElementId(BuiltInCategory.OST_TextNotes),
                                                                                            new ElementId(-2000550),
                                                                                            new ElementId(BuiltInCategory.OST_Lines),
                                                                                    };
        #endregion

        #region *** private ***
        private void createPlacementGrids(SMB.Axis axis, View view, bool startStationIncrement, SupplementaryAxisDefinition data = null)
        {
            // Only views looking along -Y are supported, because markers are laid out with station
            // on X and elevation on Z. Any other direction logs and returns before anything is
            // created.
            var bwd = -XYZ.BasisY;
            if (!view.ViewDirection.isParallel(bwd, c_tol))
            {
                log_mod("Error: view direction does not match with default settings.");
                return;
            }
            List<PlacementLocation> pLocs = getPlacementLocations(axis);
            if (pLocs == null)
            {
                log_mod("PlacementGrids: cannot create reference geometry.");
                return;
            }
            // Every marker gets the same Z, the highest placement elevation, so the grid heads
            // form one row.
            double maxZ = pLocs.Max(pl => pl.Point.Z);
            pLocs.ForEach(pl => pl.Point = new XYZ(pl.Point.X, pl.Point.Y, maxZ));
            
            double startStation = axis.geometry.plan_view.station;
            double factor = 3.0;
            // Raises markers by 1.5 annotation offsets and shifts them left by the plan-view start
            // station. A placement at station s lands at X = s - start; for example, start 10 and
            // station 30 give X 20.
            Transform translation = Transform.CreateTranslation(XYZ.BasisZ * s_annotationOffset * 1.5 - XYZ.BasisX * startStation);
            double gridDepth;
            FamilySymbol fSymbol;
            Autodesk.Revit.DB.Units unit;
            // Mirrors X about the axis length. reverse negates X and is then shifted by the summed
            // plan-view curve lengths, and it is applied after translation, so X = shift - (s -
            // start). With shift 100, start 10 and station 30 the marker lands at X 80. The list
            // is reversed so that creation still runs in ascending view X.
            if (ReverseStations)
            {
                Transform reverse = Transform.Identity;
                reverse.BasisX = -XYZ.BasisX;
                reverse.BasisY = XYZ.BasisY;
                reverse.BasisZ = XYZ.BasisZ;
                var shift = axis.geometry.plan_view.curves.Sum(cv => cv.length);
                reverse = Transform.CreateTranslation(XYZ.BasisX*shift).Multiply(reverse);
                translation = reverse.Multiply(translation);
                pLocs.Reverse();
            }
            if (GridDetailFamily == null)
            {
                log_mod("Error: Cannot get annotation families for placements grids.");
                return;
            }
            // Depth is the Y span of the projected curves plus three annotation offsets, or 100
            // when Geo is null; getHeigth itself also returns 100 when no bound curve exists.
            gridDepth = (Geo != null) ? getHeigth() + s_annotationOffset * factor : 100.0;
            fSymbol = InfraExtension.getFamilySymbol(GridDetailFamily, true);
            unit = m_revitDocument.GetUnits();
            foreach (var pl in pLocs)
            {
                // Instances are created at the origin so that Location.Move, which shifts by a
                // vector, puts them exactly at markerPos. A failed move deletes the instance, and
                // the loop goes on with the next placement.
                FamilyInstance grid = m_revitDocument.Create.NewFamilyInstance(XYZ.Zero, fSymbol, view);
                if (grid == null)
                {
                    log_mod(string.Format("PlacementGrids: Cannot create detail item for family {0}.", fSymbol.Name));
                    continue;
                }
                var ploc = pl.Point;
                XYZ markerPos = translation.OfPoint(ploc);
                if (!grid.Location.Move(markerPos))
                {
                    m_revitDocument.Delete(grid.Id);
                    log_mod(string.Format("PlacementGrids: Cannot set location for symbol {0}.", fSymbol.Name));
                    continue;
                }
                // Without supplementary data the StationKm parameter gets 0 and the raw station is
                // written. With startStationIncrement and data, defineStationMembers derives both
                // values from StationingBeginning and the placement station.
                int counter      = (data != null) ? data.StationingBeginning : 0;
                double asStation = pl.Placement.station;
                if (startStationIncrement && data != null)
                {
                    var sCount = InfraExtension.defineStationMembers(data.StationingBeginning, pl.Placement.station, unit);
                    counter   = sCount.Item1;
                    asStation = sCount.Item2;
                }
                ShopDrawingParameters.SetParameter(grid, ShopDrawingParameterNames.Grid_Name,        pl.Placement.id);
                ShopDrawingParameters.SetParameter(grid, ShopDrawingParameterNames.Grid_StationM,    asStation);
                ShopDrawingParameters.SetParameter(grid, ShopDrawingParameterNames.Grid_StationKm,   counter);
                ShopDrawingParameters.SetParameter(grid, ShopDrawingParameterNames.Grid_LabelHeight, s_annotationOffset*1.5);
                ShopDrawingParameters.SetParameter(grid, ShopDrawingParameterNames.Grid_Height,      s_annotationOffset*2);
                ShopDrawingParameters.SetParameter(grid, ShopDrawingParameterNames.Grid_Depth,       gridDepth);
            }
        }

        /// <summary>
        /// Returns the Y span of the end points of every bound projected curve, or 100 when no
        /// entry holds any bound curves.
        /// </summary>
        private double getHeigth()
        {
            // The box is seeded with the start point of the first bound curve found, so its extent
            // comes only from curve end points. Unbound curves are skipped throughout.
            BoundingBoxXYZ bbx = new BoundingBoxXYZ();
            var kvp            = Geo.FirstOrDefault(it => it.Value.Item1.Any(crvs => crvs.Any(cv => cv.IsBound)));
            // FirstOrDefault yields a default pair with a null Value when no entry holds a bound
            // curve.
            if (kvp.Value == null)
            {
                return 100.0;
            }
            XYZ left           = kvp.Value.Item1.First(crvs => crvs.Any(cv => cv.IsBound)).First(cv => cv.IsBound).GetEndPoint(0);
            bbx.Max            = left;
            bbx.Min            = left;
            foreach(var item in Geo)
            {
                var target = item.Value.Item1;
                foreach(var crvs in target)
                {
                    foreach(var cv in crvs)
                    {
                        if(cv.IsBound)
                        {
                            bbx.insert(cv.GetEndPoint(0), true);
                            bbx.insert(cv.GetEndPoint(1), true);
                        }
                    }
                }
            }
            return bbx.Max.Y - bbx.Min.Y;
        }

        private List<PlacementLocation> getPlacementLocations(SMB.Axis axis)
        {
            // Sorted ascending by station; placements with equal stations keep their input order.
            var orderedPl = axis.placements.OrderBy(pl => pl.station);
            // cannot apply without any placements
            if (!orderedPl.Any())
            {
                return null;
            }
            double zeroReference = axis.geometry.plan_view.station;
            Curve3d xyAxis = InfraCurveFactory.computeSofGeoCurve(axis.geometry);
            // get the corresponding point in the target axis
            List<PlacementLocation> plLoc = new List<PlacementLocation>();
            foreach(var placement in orderedPl)
            {
                // Only the Z of the frame origin is used, as the axis elevation at that station. X
                // is the absolute station, and Y stays 0 for the -Y view.
                var tr                  = InfraCurveFactory.getDerivativesAtStation(xyAxis, placement.station, false);
                // Station is stored relative to the plan-view start, but Point keeps the absolute
                // station; createPlacementGrids removes the start through its translation.
                plLoc.Add(new PlacementLocation()
                                    {
                                        Station   = placement.station - zeroReference,
                                        Placement = placement,
                                        Point     = new XYZ(placement.station, 0, tr.Origin.Z)
                });
            }
            return plLoc;
        }

        /// <summary>
        /// Resolves the grid detail family by the name InfraExtension supplies, looking it up among
        /// the document's view-based families.
        /// </summary>
        private Family getGridDetailFamily()
        {
            string name = InfraExtension.getGridDetailName();
            return InfraExtension.getViewBasedFamily(m_revitDocument, name);
        }
        #endregion
    }
}
