using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Analysis.Import;

namespace BrareRio.Revit.Reinforcement
{
    /// <summary>
    /// The beam elements of the structural lines linked to some Revit elements, with their
    /// required reinforcement for one design case.
    /// </summary>
    public class StructuralLineSystem
    {
        private readonly List<CdbBeamRFC> m_beams = new List<CdbBeamRFC>();

        /// <summary>
        /// Takes the beam results of design case dc from the system, which has read its structural
        /// lines and the results of dc.
        /// </summary>
        public static StructuralLineSystem newFromSystem(SystemCdb system, int dc, List<Element> elements)
        {
            var lines = new StructuralLineSystem();
            List<CdbBeamRFC> results = system.beamReinforcement(dc);
            foreach (Element element in elements)
            {
                foreach (CdbStructuralLine sln in system.structuralLineByGuid(element.UniqueId))
                    lines.m_beams.AddRange(results.Where(rfc => rfc.Nr >= sln.FirstBeam && rfc.Nr <= sln.LastBeam));
            }
            return lines;
        }

        public bool HasResults { get { return m_beams.Count > 0; } }

        /// <summary>
        /// The largest reinforcement of each bar type and cross-section layer over the beams.
        /// </summary>
        public Dictionary<BarType, Dictionary<int, double>> getMaximunReinforcement()
        {
            return m_beams.GroupBy(rfc => rfc.Type).ToDictionary(
                byType => byType.Key,
                byType => byType.GroupBy(rfc => rfc.Layer).ToDictionary(byLayer => byLayer.Key, byLayer => byLayer.Max(rfc => rfc.As)));
        }
    }
}
