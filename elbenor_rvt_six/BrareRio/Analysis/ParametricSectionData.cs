/*
 * Holds a family, an axis section and a list of quadrant codes as one plain data record.
 */
using Autodesk.Revit.DB;

namespace BrareRio.Analysis
{
    public class ParametricSectionData
    {
        public Family ParametricFamily;
        public AxisSection CS { get; set; }
        public enum Quadrant { I = 0, II = 1, III = 2, IV = 4 }
        public System.Collections.Generic.List<Quadrant> Code { get; set; }
    }
}
