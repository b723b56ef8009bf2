using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BrareRio.DB;
using BrareRio.Revit;

namespace BrareRio.Analysis.Import
{
    /// <summary>
    /// The analysis model and its results as an analysis database (Cdb) holds them: load cases,
    /// structural points, lines and areas linked to Revit elements by their unique ids, the quads of
    /// the areas, and the required reinforcement of each design case.
    ///
    /// Records (numbers little-endian, strings length-prefixed UTF-8):
    /// - (c_loadCaseKwh, load case number): type, title.
    /// - (c_structuralPointKwh, id): guid; whether a footing follows; if so Bx, By; the count of
    ///   footing layers, then each layer's type, the count of its values, the values.
    /// - (c_structuralLineKwh, id): guid, first and last beam element number.
    /// - (c_structuralAreaKwh, id): guid, first and last quad number.
    /// - (c_quadKwh, quad number): area, thickness.
    /// - (c_designKwh + ElementCode, design case): the count of entries, then for a quad its number
    ///   and the aso, asoq, asu, asuq values; for a beam or dslns its element number, bar type,
    ///   layer and value.
    /// </summary>
    public class SystemCdb
    {
        /// <summary>
        /// The kinds of elements the analysis keeps design results for.
        /// </summary>
        public enum ElementCode
        {
            quad = 1,
            beam = 2,
            dslns = 3
        }

        /// <summary>
        /// The parts of the model initSystem reads.
        /// </summary>
        public enum ModelItems
        {
            StructuralNodes,
            StructuralLines,
            StructuralAreas
        }

        public enum CdbResults
        {
            Reinforcement
        }

        public const int c_loadCaseKwh = 12;
        public const int c_structuralPointKwh = 20;
        public const int c_structuralLineKwh = 21;
        public const int c_structuralAreaKwh = 22;
        public const int c_quadKwh = 30;
        public const int c_designKwh = 40;

        private readonly ICdb m_cdb;
        private bool m_includeQuadProperties = true;
        private readonly List<CdbStructuralPoint> m_points = new List<CdbStructuralPoint>();
        private readonly List<CdbStructuralLine> m_lines = new List<CdbStructuralLine>();
        private readonly List<CdbStructuralRegion> m_regions = new List<CdbStructuralRegion>();
        private readonly Dictionary<int, CdbQuad> m_quads = new Dictionary<int, CdbQuad>();
        private List<CdbLoadCase> m_resultCases = new List<CdbLoadCase>();
        private readonly Dictionary<int, Dictionary<int, CdbQuadRFC>> m_quadRfc = new Dictionary<int, Dictionary<int, CdbQuadRFC>>();
        private readonly Dictionary<int, List<CdbBeamRFC>> m_beamRfc = new Dictionary<int, List<CdbBeamRFC>>();

        public SystemCdb(ICdb cdb)
        {
            m_cdb = cdb;
        }

        /// <summary>
        /// The design cases each kind of element has results for, ascending; kinds without any are
        /// left out.
        /// </summary>
        public Dictionary<ElementCode, List<int>> readDesignCases()
        {
            var designCases = new Dictionary<ElementCode, List<int>>();
            foreach (ElementCode code in new[] { ElementCode.quad, ElementCode.beam, ElementCode.dslns })
            {
                var kwls = new HashSet<int>();
                m_cdb.getKeysForKwh(c_designKwh + (int)code, kwls);
                if (kwls.Count > 0)
                    designCases[code] = kwls.OrderBy(kwl => kwl).ToList();
            }
            return designCases;
        }

        public bool hasDesignCase(int dc, ElementCode code)
        {
            return m_cdb.exists(c_designKwh + (int)code, dc);
        }

        /// <summary>
        /// Every load case, in the order of their numbers.
        /// </summary>
        public List<CdbLoadCase> readLoadCases()
        {
            return readRecords(c_loadCaseKwh, (kwl, reader) => new CdbLoadCase
            {
                Number = kwl,
                Type = (CdbLoadCase.LoadCaseType)reader.ReadInt32(),
                Title = reader.ReadString()
            });
        }

        /// <summary>
        /// The largest reinforcement of each layer over all quads of the design case, or null when
        /// it has no quad results.
        /// </summary>
        public CdbQuadRFC readMaximunReinforcementQuad(int dc)
        {
            List<CdbQuadRFC> quads = readQuadReinforcement(dc);
            if (quads.Count == 0)
                return null;
            var maxAs = new CdbQuadRFC();
            foreach (PlateRfcType type in new[] { PlateRfcType.aso, PlateRfcType.asoq, PlateRfcType.asu, PlateRfcType.asuq })
                maxAs[type] = quads.Max(quad => quad[type]);
            return maxAs;
        }

        /// <summary>
        /// Whether initSystem reads the properties of the quads (their thickness) or only what
        /// the reinforcement needs.
        /// </summary>
        public void includeQuadProperties(bool include)
        {
            m_includeQuadProperties = include;
        }

        /// <summary>
        /// Reads the items of the model; structural areas come with their quads.
        /// </summary>
        public void initSystem(ModelItems items)
        {
            switch (items)
            {
                case ModelItems.StructuralNodes:
                    m_points.Clear();
                    m_points.AddRange(readRecords(c_structuralPointKwh, readStructuralPoint));
                    break;
                case ModelItems.StructuralLines:
                    m_lines.Clear();
                    m_lines.AddRange(readRecords(c_structuralLineKwh, (kwl, reader) => new CdbStructuralLine
                    {
                        Id = kwl,
                        Guid = reader.ReadString(),
                        FirstBeam = reader.ReadInt32(),
                        LastBeam = reader.ReadInt32()
                    }));
                    break;
                case ModelItems.StructuralAreas:
                    m_regions.Clear();
                    m_regions.AddRange(readRecords(c_structuralAreaKwh, (kwl, reader) => new CdbStructuralRegion
                    {
                        Id = kwl,
                        Guid = reader.ReadString(),
                        FirstQuad = reader.ReadInt32(),
                        LastQuad = reader.ReadInt32()
                    }));
                    m_quads.Clear();
                    foreach (CdbQuad quad in readRecords(c_quadKwh, (kwl, reader) => new CdbQuad
                    {
                        Nr = kwl,
                        Area = reader.ReadDouble(),
                        Thickness = m_includeQuadProperties ? reader.ReadDouble() : 0.0
                    }))
                        m_quads[quad.Nr] = quad;
                    break;
            }
        }

        /// <summary>
        /// Takes the load cases of the type as the cases results are read for; false when there is
        /// none.
        /// </summary>
        public bool initResults(CdbLoadCase.LoadCaseType type)
        {
            m_resultCases = readLoadCases().Where(lc => lc.Type == type).ToList();
            return m_resultCases.Count > 0;
        }

        /// <summary>
        /// Reads the results of design case dc, which must be one of the cases initResults took;
        /// false when it has none. Reinforcement is kept per design case, so lc (the load case of
        /// load case results) is 0 for it.
        /// </summary>
        public bool getResults(CdbResults results, int lc, int dc)
        {
            if (!m_resultCases.Any(it => it.Number == dc))
                return false;
            m_quadRfc[dc] = readQuadReinforcement(dc).ToDictionary(rfc => rfc.Nr);
            m_beamRfc[dc] = readRecord(c_designKwh + (int)ElementCode.beam, dc, reader => readEntries(reader, () => new CdbBeamRFC
            {
                Nr = reader.ReadInt32(),
                Type = (BarType)reader.ReadInt32(),
                Layer = reader.ReadInt32(),
                As = reader.ReadDouble()
            })) ?? new List<CdbBeamRFC>();
            return m_quadRfc[dc].Count > 0 || m_beamRfc[dc].Count > 0;
        }

        /// <summary>
        /// Whether getResults found quad reinforcement for the design case.
        /// </summary>
        public bool quadReinforcementExists(int dc)
        {
            Dictionary<int, CdbQuadRFC> quads;
            return m_quadRfc.TryGetValue(dc, out quads) && quads.Count > 0;
        }

        /// <summary>
        /// The reinforcement getResults read for the quad, or null.
        /// </summary>
        public CdbQuadRFC quadReinforcement(int dc, int nr)
        {
            Dictionary<int, CdbQuadRFC> quads;
            CdbQuadRFC rfc;
            return m_quadRfc.TryGetValue(dc, out quads) && quads.TryGetValue(nr, out rfc) ? rfc : null;
        }

        /// <summary>
        /// The beam reinforcement getResults read for the design case.
        /// </summary>
        public List<CdbBeamRFC> beamReinforcement(int dc)
        {
            List<CdbBeamRFC> beams;
            return m_beamRfc.TryGetValue(dc, out beams) ? beams : new List<CdbBeamRFC>();
        }

        public bool hasStructuralRegion(string guid)
        {
            return m_regions.Any(sre => sre.Guid == guid);
        }

        public List<CdbStructuralRegion> structuralRegionsByGuid(string guid)
        {
            return m_regions.Where(sre => sre.Guid == guid).ToList();
        }

        /// <summary>
        /// The first and last number of the quads of the structural area, or null for an unknown
        /// area.
        /// </summary>
        public SofPair<int, int> quadsInsideSRE(int id)
        {
            CdbStructuralRegion sre = m_regions.FirstOrDefault(it => it.Id == id);
            return sre == null ? null : new SofPair<int, int>(sre.FirstQuad, sre.LastQuad);
        }

        /// <summary>
        /// Null for an unknown quad.
        /// </summary>
        public CdbQuad quadByInr(int nr)
        {
            CdbQuad quad;
            return m_quads.TryGetValue(nr, out quad) ? quad : null;
        }

        public bool hasStructuralLine(string guid)
        {
            return m_lines.Any(sln => sln.Guid == guid);
        }

        public List<CdbStructuralLine> structuralLineByGuid(string guid)
        {
            return m_lines.Where(sln => sln.Guid == guid).ToList();
        }

        public bool hasNodes()
        {
            return m_points.Count > 0;
        }

        /// <summary>
        /// Null when no structural point is linked to the element.
        /// </summary>
        public CdbStructuralPoint structuralPointByGuid(string guid)
        {
            return m_points.FirstOrDefault(spt => spt.Guid == guid);
        }

        public bool hasStructuralLines()
        {
            var kwls = new HashSet<int>();
            m_cdb.getKeysForKwh(c_structuralLineKwh, kwls);
            return kwls.Count > 0;
        }

        public bool hasStructuralAreas()
        {
            var kwls = new HashSet<int>();
            m_cdb.getKeysForKwh(c_structuralAreaKwh, kwls);
            return kwls.Count > 0;
        }

        /// <summary>
        /// The placements of each axis of the Cdb (records as CadbExtractor reads them), by the
        /// axis's id.
        /// </summary>
        public Dictionary<string, List<CdbPlacement>> getPlacements()
        {
            var placements = new Dictionary<string, List<CdbPlacement>>();
            CdbRawDataHelper.readRecords(m_cdb, CadbExtractor.c_axisKwh, (kwl, reader) =>
            {
                var axis = CadbExtractor.readAxis(reader);
                placements[axis.uid] = axis.placements.Select(pl => new CdbPlacement { Id = pl.id, Station = pl.station }).ToList();
            });
            return placements;
        }

        private List<CdbQuadRFC> readQuadReinforcement(int dc)
        {
            return readRecord(c_designKwh + (int)ElementCode.quad, dc, reader => readEntries(reader, () =>
            {
                var rfc = new CdbQuadRFC { Nr = reader.ReadInt32() };
                rfc[PlateRfcType.aso] = reader.ReadDouble();
                rfc[PlateRfcType.asoq] = reader.ReadDouble();
                rfc[PlateRfcType.asu] = reader.ReadDouble();
                rfc[PlateRfcType.asuq] = reader.ReadDouble();
                return rfc;
            })) ?? new List<CdbQuadRFC>();
        }

        private static CdbStructuralPoint readStructuralPoint(int kwl, BinaryReader reader)
        {
            var spt = new CdbStructuralPoint { Id = kwl, Guid = reader.ReadString() };
            if (reader.ReadBoolean())
                spt.FootingDenition = new CdbSptFootDef { Bx = reader.ReadDouble(), By = reader.ReadDouble() };
            foreach (CdbSptFootRfc rfc in readEntries(reader, () =>
            {
                var type = (CdbSptFootRfc.FootingReinforcementType)reader.ReadInt32();
                return new CdbSptFootRfc(type, readEntries(reader, reader.ReadDouble));
            }))
                spt.addFootingReinforcement(rfc);
            return spt;
        }

        /// <summary>
        /// A count, then that many entries.
        /// </summary>
        private static List<T> readEntries<T>(BinaryReader reader, System.Func<T> readEntry)
        {
            var entries = new List<T>();
            for (int count = reader.ReadInt32(); count > 0; count--)
                entries.Add(readEntry());
            return entries;
        }

        /// <summary>
        /// Every record of the high key, in low-key order.
        /// </summary>
        private List<T> readRecords<T>(int kwh, System.Func<int, BinaryReader, T> read)
        {
            var records = new List<T>();
            CdbRawDataHelper.readRecords(m_cdb, kwh, (kwl, reader) => records.Add(read(kwl, reader)));
            return records;
        }

        /// <summary>
        /// The record read, or the default when the Cdb has none under the key.
        /// </summary>
        private T readRecord<T>(int kwh, int kwl, System.Func<BinaryReader, T> read)
        {
            byte[] data = CdbRawDataHelper.readRawDataFromCDB(m_cdb, kwh, kwl);
            if (data == null)
                return default(T);
            using (var reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
            {
                return read(reader);
            }
        }
    }
}
