using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Analysis.Import;

namespace BrareRio.Revit.Reinforcement
{
    /// <summary>
    /// The quads of the structural areas linked to some Revit elements, with their required
    /// reinforcement for one design case.
    /// </summary>
    public class StructuralPlateSystem
    {
        private static readonly PlateRfcType[] s_layers = { PlateRfcType.aso, PlateRfcType.asoq, PlateRfcType.asu, PlateRfcType.asuq };

        private readonly List<KeyValuePair<CdbQuad, CdbQuadRFC>> m_quads = new List<KeyValuePair<CdbQuad, CdbQuadRFC>>();

        /// <summary>
        /// Takes the quads with results of design case dc from the system, which has read its
        /// structural areas and the results of dc.
        /// </summary>
        public static StructuralPlateSystem newFromSystem(SystemCdb system, int dc, List<Element> elements)
        {
            var plates = new StructuralPlateSystem();
            foreach (Element element in elements)
            {
                foreach (CdbStructuralRegion sre in system.structuralRegionsByGuid(element.UniqueId))
                {
                    for (int nr = sre.FirstQuad; nr <= sre.LastQuad; nr++)
                    {
                        CdbQuad quad = system.quadByInr(nr);
                        CdbQuadRFC rfc = system.quadReinforcement(dc, nr);
                        if (quad != null && rfc != null)
                            plates.m_quads.Add(new KeyValuePair<CdbQuad, CdbQuadRFC>(quad, rfc));
                    }
                }
            }
            return plates;
        }

        public bool HasResults { get { return m_quads.Count > 0; } }

        /// <summary>
        /// The largest reinforcement of each layer over the quads.
        /// </summary>
        public QuadRFC getMaximunReinforcement()
        {
            var maxAs = new QuadRFC();
            foreach (PlateRfcType layer in s_layers)
                maxAs[layer] = m_quads.Max(quad => quad.Value[layer]);
            return maxAs;
        }

        /// <summary>
        /// The volume of each layer's reinforcement: its value (an area per width) times the quad's
        /// area, summed over the quads.
        /// </summary>
        public QuadRFC reinforcementVolume()
        {
            var volume = new QuadRFC();
            foreach (PlateRfcType layer in s_layers)
                volume[layer] = m_quads.Sum(quad => quad.Value[layer] * quad.Key.Area);
            return volume;
        }
    }
}
