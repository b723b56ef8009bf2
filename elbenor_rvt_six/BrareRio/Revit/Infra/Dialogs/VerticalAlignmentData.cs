/*
 * Holds the elevation view edited by the vertical alignment dialog. RawData rebuilds its points
 * from the parameter table rows, and updateElevation writes the start elevation straight into the
 * stored view.
 */
using System;

using BrareRio.Geometry;
using BrareRio.Utils;
using BrareRio.Revit;
using static BrareRio.Revit.Reinforcement.Dialogs.RebarLayoutProperties;

using brarerio.model.bridge;

namespace BrareRio.Revit.Infra.Dialogs {
    [Serializable]
    public class VerticalAlignmentData : AxisComponentData<VerticalAlignmentTableContent, ElevationView> {
        internal VerticalAlignmentData() { }

        public override brarerio.model.bridge.ElevationView RawData() {
            // Clearing first makes each call replace the points instead of appending to them.
            m_raw.points.Clear();
            Parameters.Content.ForEach(it => m_raw.points.Add(it.RawData()));
            return m_raw;
        }

        public void updateElevation(double h) {
            m_raw.start_elevation = h;
        }

        public static readonly string Sof_Key = @"BRARERIO_VERTICAL_ALIGNMENT_DATA";
    }
}
