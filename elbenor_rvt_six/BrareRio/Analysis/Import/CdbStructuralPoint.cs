using System.Collections.Generic;

namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// A structural point of the analysis model, linked to the Revit element with the unique id
    /// Guid, with the footing under it and the footing's reinforcement, when there are.
    /// </summary>
    public class CdbStructuralPoint
    {
        private readonly Dictionary<CdbSptFootRfc.FootingReinforcementType, CdbSptFootRfc> m_footingRfc =
            new Dictionary<CdbSptFootRfc.FootingReinforcementType, CdbSptFootRfc>();

        public int Id { get; set; }

        public string Guid { get; set; }

        /// <summary>
        /// Null when the point has no footing.
        /// </summary>
        public CdbSptFootDef FootingDenition { get; set; }

        public bool HasFootingDenition { get { return FootingDenition != null; } }

        public bool HasFootingReinforcement { get { return m_footingRfc.Count > 0; } }

        public void addFootingReinforcement(CdbSptFootRfc rfc)
        {
            m_footingRfc[rfc.Type] = rfc;
        }

        /// <summary>
        /// Null when the footing has no reinforcement of that layer.
        /// </summary>
        public CdbSptFootRfc getFootingReinforcement(CdbSptFootRfc.FootingReinforcementType type)
        {
            CdbSptFootRfc rfc;
            return m_footingRfc.TryGetValue(type, out rfc) ? rfc : null;
        }
    }
}
