/*
 * Turns an area reinforcement system into individual rebars that respect openings in its host. The
 * constructor fixes a mode from whether openings were passed and whether boundary checking with a
 * positive area limit was asked for, and recreateAreaReinforcement then either converts the system
 * directly or splits it. Splitting works inside sub-transactions that delete openings, read bars
 * or model curves from the regenerated document and roll back. Only the final delete of the system
 * and the new rebars stay in the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;
using BrareRio.Utils;
using a = Autodesk.Revit.DB;
using s = Autodesk.Revit.DB.Structure;

namespace BrareRio.Revit.Reinforcement
{
    public class ReinforcementOpeningManager
   {
        /// <summary>
        /// Flags combine, so a manager with both openings and boundary checking holds 3.
        /// </summary>
        [Flags] private enum Mode {
            None   = 0,
            Openings = 1,      // consider openings
            Boundary = 1 << 1 // consider boundary
        }

        #region Fields
        private Document m_revitDocument;
        private IEnumerable<Element> m_openings;
        private a.Structure.AreaReinforcement m_areaRfc;
        private Mode m_mode;

        /// <summary>
        /// Upper limit for the area of an interior loop; the default PositiveInfinity lets every
        /// interior loop count as valid.
        /// </summary>
        private double m_minArea;
        #endregion


        #region Constructors

        public ReinforcementOpeningManager(Document revitDoc, 
            a.Structure.AreaReinforcement areaRfc, IEnumerable<Element> openings, bool checkBound, double minArea = double.PositiveInfinity)
        {
            m_revitDocument = revitDoc;
            m_areaRfc = areaRfc;
            m_openings = openings;
            m_minArea = minArea;
            m_mode = defineMode(checkBound);
        }

        private Mode defineMode(bool checkBound)
        {
            Mode mode = Mode.None;

            if (m_openings.Any())
                mode |= Mode.Openings; // |= or

            // Boundary is set only when checkBound is true and the limit is above zero, so a limit
            // of 0 turns boundary checking off.
            if (checkBound && BrareRio.Utils.Math.isGreater(m_minArea, 0))
                mode |= Mode.Boundary;

            return mode;
        }
        
        #endregion

        public Result recreateAreaReinforcement()
        {
            if (m_areaRfc == null)
            {
                return Result.Failed;
            }

            // Without anything to split around, RemoveAreaReinforcementSystem turns the system's
            // bars into individual rebars in one step.
            if (m_mode == Mode.None || // no opening requered
                m_mode == Mode.Openings && !m_openings.Any() //no openings specified only check boundary
                ) // no openings were found
            {
                a.Structure.AreaReinforcement.RemoveAreaReinforcementSystem(m_revitDocument, m_areaRfc);
            }
            else
            {
                createRebarWithoutOppenings();
            }
            return Result.Succeeded;
        }

        private void createRebarWithoutOppenings()
        {
            ElementId hostId = m_areaRfc.GetHostId();
            Element host = m_revitDocument.getElement(m_areaRfc.GetHostId());
            IEnumerable<Element> modelCrvelements = new List<Element>();

            // Boundary curves are gathered before the openings are merged in, so both sets feed
            // one extraction.
            if (m_mode.HasFlag(Mode.Boundary))
                modelCrvelements = extractOpeningsCretedByCurves(host);

            // No openings and no qualifying boundary curves means there is nothing to split
            // around, so the plain conversion is used.
            if (!m_openings.Any() && !modelCrvelements.Any()) // may rebars don't need split, and don't need boundary check
            {
                a.Structure.AreaReinforcement.RemoveAreaReinforcementSystem(m_revitDocument, m_areaRfc);
                return;
            }

            // Extract the available areas
            List<RevitRebar> areaReinforcements = extractBarsFromSystem(modelCrvelements.Concat(m_openings));
            // Remove the AreaReinforcementSystem
            m_revitDocument.Delete(m_areaRfc.Id);
            // Apply rebars
            areaReinforcements.ForEach(bar => bar.createRebarInHost(host));
        }

        /// <summary>
        /// Deleting the openings and regenerating makes the system's bars cover the whole area.
        /// Each bar is copied into a RevitRebar before the rollback restores the openings.
        /// </summary>
        private List<RevitRebar> extractBarsFromSystem(IEnumerable<Element> openings)
        {
            List<RevitRebar> areaReinforcements = new List<RevitRebar>();

            using (var t = new SubTransaction(m_revitDocument))
            {
                t.Start();
                // Delete all opening for extract all bars
                foreach (Element ele in openings)
                    m_revitDocument.Delete(ele.Id);
                m_revitDocument.Regenerate();

                foreach (a.ElementId rebarId in m_areaRfc.GetRebarInSystemIds())
                {
                    RebarInSystem rebarInSys = m_revitDocument.getElement<RebarInSystem>(rebarId);
                    if (rebarInSys == null)
                        continue;

                    RevitRebar reinforcement = new RevitRebar(rebarInSys);
                    // Spacing is copied only for bars laid out as a set and only when the measured
                    // layer spacing is non-zero.
                    if (rebarInSys.LayoutRule != RebarLayoutRule.Single)
                    {
                        double spacing = ReinforcementHelper.getLayerSpacing(rebarInSys, m_areaRfc);
                        if (!BrareRio.Utils.Math.isZero(spacing))
                            reinforcement.setSpacing(spacing);
                    }
                    areaReinforcements.Add(reinforcement);
                }
                // Rollback undoes the opening deletions; the copied bar data survives in the
                // returned list.
                t.RollBack();
            }
            return areaReinforcements;
        }

        /// <summary>
        /// The passed openings are removed only for the lookup and restored by the rollback, so
        /// later steps still see them.
        /// </summary>
        private IEnumerable<Element> extractOpeningsCretedByCurves(Element host)
        {
            IEnumerable<Element> newOpenings;
            using (var t = new SubTransaction(m_revitDocument))
            {
                t.Start();
                // Delete Openings
                foreach (Element ele in m_openings)
                    m_revitDocument.Delete(ele.Id);
                m_revitDocument.Regenerate();

                // Get ModelCurve
                newOpenings = getInteriorModelCurves(host);
                t.RollBack();
            }
            return newOpenings;
        }

        /// <summary>
        /// Only floors and walls are handled; any other host throws ArgumentException. A model
        /// curve is kept when it matches a curve of a valid interior loop on the host's analytical
        /// surface.
        /// </summary>
        private List<ModelCurve> getInteriorModelCurves(Element tElem)
        {
            List<ModelCurve> mdlcurves;
            if (tElem is Floor)
            {
                mdlcurves = GeometryHelper.getFloorBoundaryModelCurves(tElem as Floor);
            }
            else if (tElem is Wall)
            {
                mdlcurves = getWallBoundaryModelCurves(tElem as Wall);
            }
            else
                throw new ArgumentException();

            AnalyticalModelSurface analyticalModelSurface = tElem.GetAnalyticalModel() as AnalyticalModelSurface;
            IList<CurveLoop> interiorLoops = analyticalModelSurface.GetLoops(s.AnalyticalLoopType.FaceInterior);
            // The area filter runs only when a finite limit was given.
            IEnumerable<CurveLoop> validLoops = (!double.IsPositiveInfinity(m_minArea)) ?
                interiorLoops.Where(lp => isValidLoop(lp)) : interiorLoops;
            IEnumerable<ModelCurve> newBoundaries = mdlcurves.Where(mc =>
                validLoops.Any(lp => contains(lp, mc.GeometryCurve)));

            return newBoundaries.ToList();
        }

        /// <summary>
        /// Deleting a wall also deletes its dependents, and Delete returns all their ids. The model
        /// curves among them are collected after the rollback restores them; a null wall throws.
        /// </summary>
        public static List<ModelCurve> getWallBoundaryModelCurves(Wall wall)
        {
            if (wall == null)
                throw new ArgumentNullException();

            Document doc = wall.Document;
            ICollection<a.ElementId> ids = null;

            using (var t = new SubTransaction(doc))
            {
                t.Start();

                ids = doc.Delete(wall.Id);

                t.RollBack();
            }

            var mdlcurves = new List<ModelCurve>();
            foreach (var id in ids)
            {
                var mdlcurv = doc.getElement<a.ModelCurve>(id);
                if (mdlcurv != null)
                {
                    mdlcurves.Add(mdlcurv);
                }
            }

            return mdlcurves;
        }

        private bool isValidLoop(CurveLoop cloop)
        {
            IList<XYZ> polygon = CurveGeometryHelper.toPolygon(cloop.ToList());
            XYZ normal = GeometryHelper.calculateSurfaceNormal(polygon);
            // The absolute value makes loop orientation irrelevant; with a limit of 0.5, a loop of
            // area 0.4 qualifies and one of 0.6 does not.
            double area = System.Math.Abs(GeometryHelper.calculateSignedAreaOf3DPlanarPolygon(polygon, normal));
            return area <= m_minArea;
        }

        private bool contains(CurveLoop cloop, a.Curve tCurve)
        {
            bool bContains = false;
            // Only midpoints at normalized parameter 0.5 are compared, within IsAlmostEqualTo
            // tolerance, so a curve matches a loop curve whose midpoint coincides even if its ends
            // differ.
            XYZ mid = tCurve.Evaluate(0.5, true);
            //Test for containing mid
            foreach (var bcrv in cloop)
            {
                if (bcrv.Evaluate(0.5, true).IsAlmostEqualTo(mid))
                {
                    bContains = true;
                    break;
                }
            }
            return bContains;
        }
    }
}
