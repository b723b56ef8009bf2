using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Geometry;
using BrareRio.Revit.Geometry;
using BridgeModel = brarerio.model.bridge;
using SectionVariable = BrareRio.Analysis.SectionLocation;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Engine to place items along an axis using computed stations
    /// </summary>
    public abstract class StationElementEngine
    {
        /// <summary>
        /// The method to get the curve that defines the location of the axes
        /// </summary>
        /// <returns></returns>
        protected virtual Curve3d GetAxis()
        {
            // compute the curve once and return it
            if (m_alignment == null)
                m_alignment = InfraCurveFactory.computeSofGeoCurve(m_axisData.geometry);
            // The curve is cached in m_alignment; clearing that field forces it to be recomputed
            // from m_axisData.
            return m_alignment;
        }

        /// <summary>
        /// Identity by default; derived engines override it to move stations between the main axis
        /// and a dependent one.
        /// </summary>
        protected virtual double mapToDependentAxis(double s)
        {
            return s;
        }

        protected virtual double mapFromDependentAxis(double s)
        {
            return s;
        }

        /// <summary>
        /// Get the transformations that determine the placement of the form items along the axis
        /// </summary>
        /// <param name="ordered">The list of ordered stations</param>
        /// <returns></returns>
        protected List<Autodesk.Revit.DB.Transform> getCorrdinateSystemsAtPlacement(List<BridgeModel.Placement> ordered)
        {
            // no items, return empty transformation list
            if (!ordered.Any())
                return new List<Autodesk.Revit.DB.Transform>();

            // copy the ordered list of stations, mapped to the dependent axis
            List<BridgeModel.Placement> deepCopy = ordered
                .Select(it => new BridgeModel.Placement
                {
                    id = it.id,
                    station = mapToDependentAxis(it.station),
                    type = it.type,
                    uid = it.uid,
                    default_orientation = Orientation,
                    // just take the user values (if any) since we are computing the coordinate system now
                    layout_direction = ApplyRotations ? it.layout_direction : null,
                    local_xform = !ApplyRotations ?
                        new BridgeModel.PlacementLocalXform { x = null, y = null, z = null } :
                        it.local_xform
                })
                .ToList();

            // get the corresponding coordinate systems
            // Custom rotations have been passed in the list of station defenition 
            var transforms = InfraCurveFactory.getPlacementCoordinateSystem(Axis, deepCopy);

            return transforms;
        }

        protected virtual List<SectionVariable> generateInterpolatedSections(Interval intrl = null)
        {
            if (intrl == null)
                intrl = Interval.create(Axis.domain());

            // compute the stations
            var stations = intrl.subdivide(Layout);
            // A null result means the layout could not subdivide the interval; this is logged and
            // an empty list returned, the same result as for no stations.
            if (stations == null)
            {
                Application.Instance.logError("Six: Cannot define interpolated stations.");
                return new List<SectionVariable>();
            }

            if (!stations.Any())
                return new List<SectionVariable>();

            // get the corresponding cross sectionary systems
            // no rotation cause its just for reference..
            var systems = InfraCurveFactory.getDerivativesAtStations(Axis, stations, false);
            var sections = new List<SectionVariable>();
            // Zip pairs each derivative system with its station by position, so both lists must
            // keep the same order.
            foreach (var it in systems.Zip(stations, (sys, p) => new { sys, p }))
            {
                var (baseSystem, deformedSystem) = ShopDrawingEngine.defineCoordinateSystem(it.p, it.sys,
                    null, m_placementStations, CrossSectionTransformationMode.Shear, Orientation, ApplyRotations);

                // The section is right-oriented only when Orientation is Right, and the base and
                // deformed systems are kept together.
                SectionVariable section = SectionVariable.CreateSection(baseSystem,
                    Orientation == BridgeModel.PlacementOrientation.Right, it.p,
                    new DeformationMatrix { BaseSystem = baseSystem, DeformedSystem = deformedSystem });

                sections.Add(section);
            }

            return sections;
        }

        protected abstract bool getApplyRotations();

        protected abstract DistributionRule getLayout();

        #region members
        protected bool m_initialized;

        protected Document m_revitDocument;
        protected BridgeModel.Axis m_axisData;
        protected Curve3d m_alignment;
        protected List<CurveStation> m_placementStations;
        protected FamilySymbol m_Family;
        /// <summary>
        /// Tolerances used by derived engines.
        /// </summary>
        protected const double c_tol = 1.0E-4;
        protected const double c_rad_eps = 1.0E-6;
        #endregion members

        #region properties
        protected Curve3d Axis => GetAxis();

        /// <summary>
        /// The symbol is activated on first access because placement requires an active family
        /// symbol.
        /// </summary>
        protected FamilySymbol Symbol
        {
            get
            {
                if (m_Family == null)
                    return null;
                if(!m_Family.IsActive)
                    m_Family.Activate();
                return m_Family;
            }
        }

        protected BridgeModel.PlacementOrientation Orientation
        {
            get
            {
                // The orientation of the first placement applies to the whole axis; with no axis
                // data or no placements, Right is used.
                var orientation = m_axisData?.placements.FirstOrDefault()?.default_orientation;
                if (orientation.HasValue)
                    return orientation.Value;
                return BridgeModel.PlacementOrientation.Right;
            }
        }
        
        protected bool ApplyRotations => getApplyRotations();

        protected DistributionRule Layout => getLayout();
        #endregion properties
    }
}
