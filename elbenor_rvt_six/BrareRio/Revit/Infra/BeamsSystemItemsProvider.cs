using System;
using System.Collections.Generic;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// The angular variables a beams system adds to its axis: the angle of a beam against the
    /// section at its start or end, measured in the section's XY plane or in its XZ plane.
    /// </summary>
    public class BeamsSystemItemsProvider
    {
        [Flags]
        public enum AngleAtEnd
        {
            Start = 1,
            End = 2,
            XY = 4,
            XZ = 8,
            StartXY = Start | XY,
            StartXZ = Start | XZ,
            EndXY = End | XY,
            EndXZ = End | XZ
        }

        private static BeamsSystemItemsProvider s_instance;

        public static BeamsSystemItemsProvider Instance => s_instance ?? (s_instance = new BeamsSystemItemsProvider());

        /// <summary>
        /// The name of the axis variable of each angle.
        /// </summary>
        public Dictionary<AngleAtEnd, string> AngularVariableId { get; }

        /// <summary>
        /// The angle that an axis variable of the given name holds.
        /// </summary>
        public Dictionary<string, AngleAtEnd> AngularVariableType { get; }

        /// <summary>
        /// The text shown for each angle.
        /// </summary>
        public Dictionary<AngleAtEnd, string> AngularVariableLabel { get; }

        private BeamsSystemItemsProvider()
        {
            AngularVariableId = new Dictionary<AngleAtEnd, string>
            {
                { AngleAtEnd.StartXY, "BEAM_ANGLE_START_XY" },
                { AngleAtEnd.StartXZ, "BEAM_ANGLE_START_XZ" },
                { AngleAtEnd.EndXY, "BEAM_ANGLE_END_XY" },
                { AngleAtEnd.EndXZ, "BEAM_ANGLE_END_XZ" }
            };
            AngularVariableLabel = new Dictionary<AngleAtEnd, string>
            {
                { AngleAtEnd.StartXY, "Angle at start (XY)" },
                { AngleAtEnd.StartXZ, "Angle at start (XZ)" },
                { AngleAtEnd.EndXY, "Angle at end (XY)" },
                { AngleAtEnd.EndXZ, "Angle at end (XZ)" }
            };
            AngularVariableType = new Dictionary<string, AngleAtEnd>();
            foreach (var item in AngularVariableId)
                AngularVariableType.Add(item.Value, item.Key);
        }
    }
}
