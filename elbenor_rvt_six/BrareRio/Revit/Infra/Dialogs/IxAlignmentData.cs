/*
 * Groups the horizontal, vertical, placement and preview data of one axis and assembles them into
 * an AxisGeometry. RawData copies the horizontal and vertical raw views into the single m_raw
 * object and sets the plan-view geometry type. It also sets a start elevation taken from the
 * horizontal data's coordinate system and makes sure a polycurve exists.
 */
using brarerio.model.bridge;
using BrareRio.DB;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class IxAlignmentData
    {
        public static readonly string Sof_Key = "BRARERIO_AXISCREATOR_DATA";

        internal IxAlignmentData()
        {
            m_raw = new AxisGeometry
            {
                geometry_type = GeometryType.ixbridge_plan_view,
                global_coord_sys = InfraCurveFactory.ModelCoordinateSystem
            };

            Horizontal = new HorizontalAlignmentData();
            Vertical = new VerticalAlignmentData();
            Placements = new PlacementsInAxisData();
            ModelPreview = new ModelInteractionData();
        }

        public AxisCategory Category { get; set; } = AxisCategory.Main;

        public HorizontalAlignmentData Horizontal { get; set; }

        public VerticalAlignmentData Vertical { get; set; }

        public PlacementsInAxisData Placements { get; set; }

        public ModelInteractionData ModelPreview { get; set; }

        /// <summary>
        /// The getter tolerates a null m_raw; the setter writes into it.
        /// </summary>
        public brarerio.model.geometry.PolyCurve Geometry
        {
            get { return m_raw?.curve; }
            set { m_raw.curve = value; }
        }

        public bool Constrained { get; set; }

        AxisGeometry m_raw;

        public AxisGeometry RawData()
        {
            m_raw.plan_view = Horizontal.RawData();
            m_raw.elevation_view = Vertical.RawData();
            m_raw.geometry_type = GeometryType.ixbridge_plan_view;
            // The start elevation follows the horizontal table's coordinate system choice and
            // overrides whatever the vertical data returned.
            m_raw.elevation_view.start_elevation = getStartElevation(Horizontal.SelectedCoordinateSystem);
            // Ensures callers always get a non-null curve, even when none was set.
            if(m_raw.curve == null)
            {
                m_raw.curve = new brarerio.model.geometry.PolyCurve();
            }
            return m_raw;
        }

        /// <summary>
        /// Model coordinates and family documents give 0.0. Otherwise the transformation's origin
        /// is scaled by Units.FT_2_M_FAC, as in HorizontalAlignmentData, and the Z of the inverse
        /// transformation's origin is returned.
        /// </summary>
        internal static double getStartElevation(CoordinateSystemType csys)
        {
            if (csys == CoordinateSystemType.model || Application.Instance.RevitDocument.IsFamilyDocument)
                return 0.0;

            var trans = csys == CoordinateSystemType.project
                ? BrareRio.DBUtils.DocumentHelper.getProjectCoordinatesTransformation(Application.Instance.RevitDocument)
                : BrareRio.DBUtils.DocumentHelper.getSharedCoordinatesTransformation(Application.Instance.RevitDocument);
            trans.Origin = trans.Origin / Utils.Units.FT_2_M_FAC;

            return trans.Inverse.Origin.Z;
        }
    }
}
