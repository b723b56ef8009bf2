/*
 * Records whether rebar on a surface follows the U or the V parametric direction, with a fixed Key
 * string that names this setting.
 */
using System;

namespace BrareRio.Revit.Reinforcement
{
    [Serializable]
    public class RebarSurfaceOrientation
    {
        public ParametricDirection Directiuon { get; set; }

        private static readonly string c_RebarSurfaceOrientation_key = "SOF_REBARSURFACE_ORIENTATION";

        public static string Key
        {
            get
            {
                return c_RebarSurfaceOrientation_key;
            }
        }

        /// <summary>
        /// The values are pinned at 0 and 1, so a stored number maps back to U or V.
        /// </summary>
        public enum ParametricDirection
        {
            U = 0,

            V = 1,
        }
    }

}
