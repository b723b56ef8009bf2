/*
 * Reads reinforcement, design-case and load-case data from a cdb database file and sorts or totals
 * it for Revit elements. The constructor derives the project's own cdb path from the document's
 * main system path, and defineSystemType compares candidate files against it. setSelectedCdb
 * stores the path that the read methods use. Each read method opens that file anew in a using
 * block, checks for an open error and for system info data, and reads only when the file index is
 * positive. Failures show a message and return empty lists or null outputs rather than throwing.
 * Footing figures come from private helpers that fold per-point values into per-layer
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Autodesk.Revit.DB;
using BrareRio.Analysis.Import;
using BrareRio.DB;
using BrareRio.Revit.Dialogs;

namespace BrareRio.Revit.Reinforcement
{
    /// <summary>
    /// Holds one Revit document and one selected cdb path. Call setSelectedCdb before the read
    /// methods: m_cdbPath starts null, File.Exists(null) is false, so every read would return its
    /// empty result.
    /// </summary>
    public class CdbSelectionManager
    {
        /// <summary>
        /// The values are distinct bit flags, but defineSystemType returns exactly one of them, and
        /// externSystem is never returned by this class.
        /// </summary>
        public enum selectionType
        {
            noSelection = 0x0000,
            projectSystem = 0x0001,
            subSystem = 0x0002,
            externSystem = 0x0004,
            invalidFile = 0x0008,
        };

        /// <summary>
        /// Used only to build CdbSelectionData in getRelatedSystems.
        /// </summary>
        private Document m_revitDocument = null;
        /// <summary>
        /// Full path of the project's own cdb file. defineSystemType compares it against candidates
        /// by exact string equality.
        /// </summary>
        private String m_mainSystem;

        /// <summary>
        /// Path read by every data method; set only through setSelectedCdb or direct assignment,
        /// with no validation at either point.
        /// </summary>
        public String m_cdbPath;

        /// <summary>
        /// Only getRelatedSystems checks this flag; the read methods depend on m_cdbPath alone.
        /// </summary>
        public bool m_isDocumentValid;

        public CdbSelectionManager(Document revitDoc)
        {
            m_revitDocument = revitDoc;

            String mainCad = BrareRio.Application.Instance.MainSystemPathName(revitDoc);
            // When the main system path is invalid, the manager stays usable but reports no
            // related systems and has no project cdb to match.
            if (BrareRio.Application.IsInvalidPathName(mainCad))
            {
                m_isDocumentValid = false;
                m_mainSystem = "";
                Common.showWarningMsg("Project not saved", "Cdb Selection Manager", "No related BrareRio databases were found", "");
            }
            else
            {
                // ChangeExtension swaps or appends the extension and adds the dot itself, so a
                // main path such as C:\p\model.xyz becomes C:\p\model.cdb.
                m_mainSystem = Path.ChangeExtension(mainCad, "cdb");
                m_isDocumentValid = true;
            }
        }

        /// <summary>
        /// Returns an empty list for an invalid document without building CdbSelectionData;
        /// otherwise returns that object's list as it stands.
        /// </summary>
        public List<String> getRelatedSystems()
        {
            if (!m_isDocumentValid)
                return new List<String>();

            CdbSelectionData relatedSystems = new CdbSelectionData(m_revitDocument);
            return relatedSystems.RelatedSystems;
        }

        /// <summary>
        /// The order of checks matters: a missing file is invalidFile even if its path equals the
        /// main one. Any existing file that is not an exact match is classed as subSystem.
        /// </summary>
        public selectionType defineSystemType(String cdbPath)
        {
            if (!File.Exists(cdbPath))
                return selectionType.invalidFile;

            // String == is ordinal and case-sensitive, so the same file written with different
            // casing or as a relative path counts as subSystem.
            if (cdbPath == m_mainSystem)
                return selectionType.projectSystem;

            return selectionType.subSystem;
        }

        /// <summary>
        /// Stores the path only. Whether the file exists is checked again each time a read method
        /// runs.
        /// </summary>
        public void setSelectedCdb(String cdbPath)
        {
            m_cdbPath = cdbPath;
        }

        /// <summary>
        /// Collects the design case numbers stored under every element code in the selected file,
        /// without duplicates.
        /// </summary>
        public List<int> getDesignCases()
        {
            List<int> dcs = new List<int>();

            if (!File.Exists(m_cdbPath))
                return dcs;

            // The using block disposes the FileCdb on every return, including the early error
            // returns below.
            using (FileCdb fileCdb = new FileCdb())
            {
                // open reports failure through a CdbError code instead of an exception. The
                // message shows both the code and its text, and the method then returns an empty
                // list.
                CdbError result = fileCdb.open(m_cdbPath);
                if (result != CdbError.None)
                {
                    Common.showErrorMsg("Cannot Open cdb file.", "CDB Manager", string.Format("Error = {0}\n{1}", result, Common.getCdbErrorMessage(result)), "");
                    return dcs;
                }

                // The index is shown in the no-data message, and data is read only when it is
                // positive.
                int icd = fileCdb.getIndex();
                if (!CdbHelper.hasSystemInfoData(fileCdb))
                {
                    Common.showErrorMsg(string.Format("No data found in cdb file. \nicd = {0}", icd), "CDB Manager", "", "");
                    return dcs;
                }

                // An index of zero or less falls through to the empty list without showing any
                // message.
                if(icd > 0)
                {
                    SystemCdb systemCdb = new SystemCdb(fileCdb);

                    // The results are keyed by element code, so the same design case can appear
                    // under several codes.
                    Dictionary<SystemCdb.ElementCode, List<int>> results = systemCdb.readDesignCases();
                    foreach(KeyValuePair<SystemCdb.ElementCode, List<int>> it in results)
                    {
                        dcs.AddRange(it.Value);
                    }

                    // Distinct keeps the first occurrence in order: {beam:[1,2], quad:[2,3]} gives
                    // [1,2,3].
                    return dcs.Distinct().ToList();
                }

                return dcs;
            }
        }

        /// <summary>
        /// Follows the same open and validation sequence as getDesignCases and returns whatever
        /// readLoadCases yields, or an empty list on any failure.
        /// </summary>
        public List<CdbLoadCase> getLoadCases()
        {
            List<CdbLoadCase> listLoadCases = new List<CdbLoadCase>();

            if (!File.Exists(m_cdbPath))
                return listLoadCases;

            using (FileCdb fileCdb = new FileCdb())
            {
                CdbError result = fileCdb.open(m_cdbPath);
                if (result != CdbError.None)
                {
                    Common.showErrorMsg("Cannot Open cdb file.", "CDB Manager", string.Format("Error = {0}\n{1}", result, Common.getCdbErrorMessage(result)), "");
                    return listLoadCases;
                }

                int icd = fileCdb.getIndex();
                if (!CdbHelper.hasSystemInfoData(fileCdb))
                {
                    Common.showErrorMsg(string.Format("No data found in cdb file. \nicd = {0}", icd), "CDB Manager", "", "");
                    return listLoadCases;
                }

                if (icd > 0)
                {
                    SystemCdb systemCdb = new SystemCdb(fileCdb);
                    listLoadCases = systemCdb.readLoadCases();
                }

                return listLoadCases;
            }
        }

        /// <summary>
        /// Returns null on every failure path, including a non-positive index, so callers must
        /// check for null before using the result.
        /// </summary>
        public CdbQuadRFC getMaximunReinforcement(int dc)
        {
            List<int> dcs = new List<int>();

            if (!File.Exists(m_cdbPath))
                return null;

            using (FileCdb fileCdb = new FileCdb())
            {
                CdbError result = fileCdb.open(m_cdbPath);
                if (result != CdbError.None)
                {
                    Common.showErrorMsg("Cannot Open cdb file.", "CDB Manager", string.Format("Error = {0}\n{1}", result, Common.getCdbErrorMessage(result)), "");
                    return null;
                }

                int icd = fileCdb.getIndex();
                if (!CdbHelper.hasSystemInfoData(fileCdb))
                {
                    Common.showErrorMsg(string.Format("No data found in cdb file. \nicd = {0}", icd), "CDB Manager", "", "");
                    return null;
                }

                if (icd > 0)
                {
                    SystemCdb systemCdb = new SystemCdb(fileCdb);

                    CdbQuadRFC maxAs = systemCdb.readMaximunReinforcementQuad(dc);                   

                    return maxAs;
                }

                return null;
            }
        }

        /// <summary>
        /// Both outputs are set to null first, so every early return leaves them defined. They are
        /// filled only when the design case has plate results for the given elements.
        /// </summary>
        public void getRefereceReinforcement(int dc, List<Element> elements, out QuadRFC maxRfc, out QuadRFC volRfc)
        {
            maxRfc = null;
            volRfc = null;

            List<int> dcs = new List<int>();

            if (!File.Exists(m_cdbPath))
                return;

            using (FileCdb fileCdb = new FileCdb())
            {
                CdbError result = fileCdb.open(m_cdbPath);
                if (result != CdbError.None)
                {
                    Common.showErrorMsg("Cannot Open cdb file.", "CDB Manager", string.Format("Error = {0}\n{1}", result, Common.getCdbErrorMessage(result)), "");
                    return;
                }

                int icd = fileCdb.getIndex();
                if (!CdbHelper.hasSystemInfoData(fileCdb))
                {
                    Common.showErrorMsg(string.Format("No data found in cdb file. \nicd = {0}", icd), "CDB Manager", "", "");
                    return;
                }

                if (icd > 0)
                {
                    SystemCdb system = new SystemCdb(fileCdb);
                    // Quad properties are switched off and the system is scoped to structural
                    // areas before any lookups.
                    system.includeQuadProperties(false);
                    system.initSystem(SystemCdb.ModelItems.StructuralAreas);

                    // Results are loaded only when at least one element's UniqueId matches a
                    // structural region. Otherwise both outputs stay null.
                    if (elements.Any(elem => system.hasStructuralRegion(elem.UniqueId)))
                    {
                        // Superposition results are initialised, then reinforcement results for
                        // design case dc are loaded. The && skips getResults when initResults
                        // returns false.
                        bool all = system.initResults(CdbLoadCase.LoadCaseType.Superposition);
                        all = all && system.getResults(SystemCdb.CdbResults.Reinforcement, 0, dc);
                        // The plate system is built from the loaded results and limited to the
                        // given elements. HasResults gates both outputs together.
                        StructuralPlateSystem results = StructuralPlateSystem.newFromSystem(system, dc, elements);
                        if (results.HasResults)
                        {
                            maxRfc = results.getMaximunReinforcement();
                            volRfc = results.reinforcementVolume();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits the elements by Revit category: structural framing goes to the beam output and
        /// structural columns to the column output. Elements of any other category go into neither.
        /// </summary>
        public void getMaxReinforcementLinearElements(int dc, List<Element> elements, out Dictionary<BarType, Dictionary<int, double>> maxRfcBeam,
            out Dictionary<BarType, Dictionary<int, double>> maxRfcCol)
        {
            maxRfcBeam = null;
            maxRfcCol = null;

            List<int> dcs = new List<int>();

            if (!File.Exists(m_cdbPath))
                return;

            using (FileCdb fileCdb = new FileCdb())
            {
                CdbError result = fileCdb.open(m_cdbPath);
                if (result != CdbError.None)
                {
                    Common.showErrorMsg("Cannot Open cdb file.", "CDB Manager", string.Format("Error = {0}\n{1}", result, Common.getCdbErrorMessage(result)), "");
                    return;
                }

                int icd = fileCdb.getIndex();
                if (!CdbHelper.hasSystemInfoData(fileCdb))
                {
                    Common.showErrorMsg(string.Format("No data found in cdb file. \nicd = {0}", icd), "CDB Manager", "", "");
                    return;
                }

                if (icd > 0)
                {
                    SystemCdb system = new SystemCdb(fileCdb);
                    system.initSystem(SystemCdb.ModelItems.StructuralLines);

                    // As with plates, results are loaded only when at least one element matches a
                    // structural line by UniqueId.
                    if (elements.Any(elem => system.hasStructuralLine(elem.UniqueId)))
                    {
                        bool all = system.initResults(CdbLoadCase.LoadCaseType.Superposition);
                        all = all && system.getResults(SystemCdb.CdbResults.Reinforcement, 0, dc);
                        // The category is matched by comparing the category id's integer value
                        // with the BuiltInCategory value.
                        StructuralLineSystem beamResults = StructuralLineSystem.newFromSystem(system, dc, elements.Where(elem => elem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming).ToList());
                        if (beamResults.HasResults)
                        {
                            // Each output is filled on its own, so maxRfcBeam can be set while
                            // maxRfcCol stays null, or the reverse.
                            maxRfcBeam = beamResults.getMaximunReinforcement();
                        }

                        StructuralLineSystem columnsResults = StructuralLineSystem.newFromSystem(system, dc, elements.Where(elem => elem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralColumns).ToList());
                        if (columnsResults.HasResults)
                        {
                            maxRfcCol = columnsResults.getMaximunReinforcement();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits surface elements by whether the cdb holds plate reinforcement for them. A missing
        /// file, empty input, open failure, missing info data or a non-positive index all leave
        /// both lists empty, rather than putting everything in noResults.
        /// </summary>
        public void surfaceElementsWithReinforcement(int dc, List<Element> AllElements, out List<Element> withResults, out List<Element> noResults)
        {
            withResults = new List<Element>();
            noResults = new List<Element>();

            List<int> dcs = new List<int>();

            if (!File.Exists(m_cdbPath) || AllElements.Count==0)
                return;

            using (FileCdb fileCdb = new FileCdb())
            {
                CdbError result = fileCdb.open(m_cdbPath);
                if (result != CdbError.None)
                {
                    Common.showErrorMsg("Cannot Open cdb file.", "CDB Manager", string.Format("Error = {0}\n{1}", result, Common.getCdbErrorMessage(result)), "");
                    return;
                }

                int icd = fileCdb.getIndex();
                if (!CdbHelper.hasSystemInfoData(fileCdb))
                {
                    Common.showErrorMsg(string.Format("No data found in cdb file. \nicd = {0}", icd), "CDB Manager", "", "");
                    return;
                }

                if (icd > 0)
                {
                    SystemCdb system = new SystemCdb(fileCdb);
                    system.initSystem(SystemCdb.ModelItems.StructuralAreas);
                    system.includeQuadProperties(false);

                    bool all = system.initResults(CdbLoadCase.LoadCaseType.Superposition);
                    all = all && system.getResults(SystemCdb.CdbResults.Reinforcement, 0, dc);


                    // When design case dc has no quad reinforcement at all, noResults is set to
                    // the caller's own list object rather than a copy.
                    if (!system.quadReinforcementExists(dc))
                    {
                        noResults = AllElements;
                        return;
                    }

                    // An element with no structural region goes to noResults. An element with one
                    // or more regions goes to withResults exactly once.
                    foreach (Element it in AllElements)
                    {
                        List<CdbStructuralRegion> elem = system.structuralRegionsByGuid(it.UniqueId);

                        if (elem == null || elem.Count == 0)
                        {
                            noResults.Add(it);
                            continue;
                        }

                        // Only the first region is visited: its quad range and first quad are
                        // queried, then the element is added and the loop breaks, however many
                        // regions it has.
                        foreach (CdbStructuralRegion itSRE in elem)
                        {
                            SofPair<int, int> quadsInSre = system.quadsInsideSRE(itSRE.Id);
                            CdbQuad quadIrr = system.quadByInr(quadsInSre.First);
                            withResults.Add(it);
                            break;
                        }

                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Does the same split for linear elements using structural lines. The early-return cases
        /// match surfaceElementsWithReinforcement.
        /// </summary>
        public void linearElementsWithReinforcement(int dc, List<Element> AllElements, out List<Element> withResults, out List<Element> noResults)
        {
            withResults = new List<Element>();
            noResults = new List<Element>();

            List<int> dcs = new List<int>();

            if (!File.Exists(m_cdbPath) || AllElements.Count == 0)
                return;

            using (FileCdb fileCdb = new FileCdb())
            {
                CdbError result = fileCdb.open(m_cdbPath);
                if (result != CdbError.None)
                {
                    Common.showErrorMsg("Cannot Open cdb file.", "CDB Manager", string.Format("Error = {0}\n{1}", result, Common.getCdbErrorMessage(result)), "");
                    return;
                }

                int icd = fileCdb.getIndex();
                if (!CdbHelper.hasSystemInfoData(fileCdb))
                {
                    Common.showErrorMsg(string.Format("No data found in cdb file. \nicd = {0}", icd), "CDB Manager", "", "");
                    return;
                }

                if (icd > 0)
                {
                    SystemCdb system = new SystemCdb(fileCdb);
                    system.initSystem(SystemCdb.ModelItems.StructuralLines);

                    bool all = system.initResults(CdbLoadCase.LoadCaseType.Superposition);
                    all = all && system.getResults(SystemCdb.CdbResults.Reinforcement, 0, dc);

                    // Everything goes to noResults only when dc is missing under both the beam and
                    // the dslns element codes. If either code has it, elements are checked one by
                    // one.
                    if (!system.hasDesignCase(dc, SystemCdb.ElementCode.beam) && !system.hasDesignCase(dc, SystemCdb.ElementCode.dslns))
                    {
                        noResults = AllElements;
                        return;
                    }

                    foreach (Element it in AllElements)
                    {
                        List<CdbStructuralLine> elem = system.structuralLineByGuid(it.UniqueId);

                        if (elem == null || elem.Count == 0)
                        {
                            noResults.Add(it);
                            continue;
                        }

                        // Because of the break, an element is added once whenever its list of
                        // lines is non-empty.
                        foreach (CdbStructuralLine itSRE in elem)
                        {
                            withResults.Add(it);
                            break;
                        }

                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Sorts point elements by their footing reinforcement flag. No design case is involved,
        /// and no results are loaded.
        /// </summary>
        public void punctualElementsWithReinforcement(List<Element> AllElements, out List<Element> withResults, out List<Element> noResults)
        {
            withResults = new List<Element>();
            noResults = new List<Element>();

            List<int> dcs = new List<int>();

            if (!File.Exists(m_cdbPath) || AllElements.Count == 0)
                return;

            using (FileCdb fileCdb = new FileCdb())
            {
                CdbError result = fileCdb.open(m_cdbPath);
                if (result != CdbError.None)
                {
                    Common.showErrorMsg("Cannot Open cdb file.", "CDB Manager", string.Format("Error = {0}\n{1}", result, Common.getCdbErrorMessage(result)), "");
                    return;
                }

                int icd = fileCdb.getIndex();
                if (!CdbHelper.hasSystemInfoData(fileCdb))
                {
                    Common.showErrorMsg(string.Format("No data found in cdb file. \nicd = {0}", icd), "CDB Manager", "", "");
                    return;
                }

                if (icd > 0)
                {
                    SystemCdb system = new SystemCdb(fileCdb);
                    system.initSystem(SystemCdb.ModelItems.StructuralNodes);
                    system.includeQuadProperties(false);

                    // A system without nodes sends the caller's whole list to noResults.
                    bool hasNodes = system.hasNodes();
                    if (!hasNodes)
                    {
                        noResults = AllElements;
                        return;
                    }

                    foreach (Element it in AllElements)
                    {
                        CdbStructuralPoint itSpt = system.structuralPointByGuid(it.UniqueId);

                        if (itSpt == null)
                        {
                            noResults.Add(it);
                            continue;
                        }

                        // There are three outcomes: no structural point or a point without footing
                        // reinforcement goes to noResults, and a point with it goes to
                        // withResults.
                        if (itSpt.HasFootingReinforcement)
                        {
                            withResults.Add(it);
                        }
                        else
                        {
                            noResults.Add(it);

                        }

                    }
                    return;
                }
            }
        }

        /// <summary>
        /// All three outputs stay null unless the file reads and the system has nodes. The three
        /// helpers then each look the points up again by UniqueId in the same system.
        /// </summary>
        public void getReferenceReinforcement(List<Element> elements, out Dictionary<PlateRfcType, double> maxRfcFoot,
            out Dictionary<PlateRfcType, double> totalRfcFoot, out Dictionary<CdbSptFootRfc.FootingReinforcementType, double> sleeveRfc)
        {
            maxRfcFoot = null;
            totalRfcFoot = null;
            sleeveRfc = null;

            if (!File.Exists(m_cdbPath))
                return;

            using (FileCdb fileCdb = new FileCdb())
            {
                CdbError result = fileCdb.open(m_cdbPath);
                if (result != CdbError.None)
                {
                    Common.showErrorMsg("Cannot Open cdb file.", "CDB Manager", string.Format("Error = {0}\n{1}", result, Common.getCdbErrorMessage(result)), "");
                    return;
                }

                int icd = fileCdb.getIndex();
                if (!CdbHelper.hasSystemInfoData(fileCdb))
                {
                    Common.showErrorMsg(string.Format("No data found in cdb file. \nicd = {0}", icd), "CDB Manager", "", "");
                    return;
                }

                if (icd > 0)
                {
                    SystemCdb system = new SystemCdb(fileCdb);
                    system.initSystem(SystemCdb.ModelItems.StructuralNodes);

                    system.includeQuadProperties(false);

                    bool hasNodes = system.hasNodes();


                    if (hasNodes)
                    {
                        maxRfcFoot = getMaximumReinforcementPunctual(system, elements);
                        totalRfcFoot = getTotalReinforcementPunctual(system, elements);
                        sleeveRfc = getMaximumSleeveReinforcementPunctual(system, elements);
                    }
                }
            }
        }

        /// <summary>
        /// Each sleeve direction starts at negative infinity, so the first real value wins. Sleeve
        /// records that are null are skipped.
        /// </summary>
        private Dictionary<CdbSptFootRfc.FootingReinforcementType, double> getMaximumSleeveReinforcementPunctual(SystemCdb system, List<Element> elements)
        {
            Dictionary<CdbSptFootRfc.FootingReinforcementType, double> maxAs = new Dictionary<CdbSptFootRfc.FootingReinforcementType, double>();
            maxAs[CdbSptFootRfc.FootingReinforcementType.SleeveHorizontalXdir] = double.NegativeInfinity;
            maxAs[CdbSptFootRfc.FootingReinforcementType.SleeveHorizontalYdir] = double.NegativeInfinity;
            maxAs[CdbSptFootRfc.FootingReinforcementType.SleeveVerticalXdir] = double.NegativeInfinity;
            maxAs[CdbSptFootRfc.FootingReinforcementType.SleeveVerticalYdir] = double.NegativeInfinity;

            foreach (Element it in elements)
            {
                CdbStructuralPoint itSpt = system.structuralPointByGuid(it.UniqueId);

                if (itSpt != null)
                {
                    if (itSpt.HasFootingReinforcement)
                    {
                        CdbSptFootRfc rfcHoriXDir = itSpt.getFootingReinforcement(CdbSptFootRfc.FootingReinforcementType.SleeveHorizontalXdir);
                        if (rfcHoriXDir != null)
                        {
                            // The largest entry of this point's As list is compared with the
                            // running maximum. Max over an empty list throws
                            // InvalidOperationException.
                            maxAs[CdbSptFootRfc.FootingReinforcementType.SleeveHorizontalXdir] = Math.Max(rfcHoriXDir.getAs().Max(), maxAs[CdbSptFootRfc.FootingReinforcementType.SleeveHorizontalXdir]);
                        }
                        CdbSptFootRfc rfcHoriYDir = itSpt.getFootingReinforcement(CdbSptFootRfc.FootingReinforcementType.SleeveHorizontalYdir);
                        if (rfcHoriYDir != null)
                        {
                            maxAs[CdbSptFootRfc.FootingReinforcementType.SleeveHorizontalYdir] = Math.Max(rfcHoriYDir.getAs().Max(), maxAs[CdbSptFootRfc.FootingReinforcementType.SleeveHorizontalYdir]);
                        }
                        CdbSptFootRfc rfcVerXDir = itSpt.getFootingReinforcement(CdbSptFootRfc.FootingReinforcementType.SleeveVerticalXdir);
                        if (rfcVerXDir != null)
                        {
                            maxAs[CdbSptFootRfc.FootingReinforcementType.SleeveVerticalXdir] = Math.Max(rfcVerXDir.getAs().Max(), maxAs[CdbSptFootRfc.FootingReinforcementType.SleeveVerticalXdir]);
                        }
                        CdbSptFootRfc rfcVerYDir = itSpt.getFootingReinforcement(CdbSptFootRfc.FootingReinforcementType.SleeveVerticalYdir);
                        if (rfcVerYDir != null)
                        {
                            maxAs[CdbSptFootRfc.FootingReinforcementType.SleeveVerticalYdir] = Math.Max(rfcVerYDir.getAs().Max(), maxAs[CdbSptFootRfc.FootingReinforcementType.SleeveVerticalYdir]);
                        }
                    }
                }
            }

            // Directions that no point supplied stay at negative infinity and are dropped, so the
            // dictionary holds only keys that were found. For example, points with horizontal X
            // lists [2.0, 3.5] and [4.1] give 4.1, and an absent vertical Y key.
            var filtered = maxAs.Where(it => !double.IsInfinity(it.Value));


            return filtered.ToDictionary(it => it.Key, it => it.Value);
        }

        /// <summary>
        /// Takes the per-layer maximum over all points that have footing reinforcement, using the
        /// same layer-to-record mapping as toFootingReinforcement. There is no null check here, so
        /// each such point must return all four upper and lower records.
        /// </summary>
        private Dictionary<PlateRfcType, double> getMaximumReinforcementPunctual(SystemCdb system, List<Element> elements)
        {
            Dictionary<PlateRfcType, double> maxAs = new Dictionary<PlateRfcType, double>();
            maxAs[PlateRfcType.aso] = double.NegativeInfinity;
            maxAs[PlateRfcType.asoq] = double.NegativeInfinity;
            maxAs[PlateRfcType.asu] = double.NegativeInfinity;
            maxAs[PlateRfcType.asuq] = double.NegativeInfinity;

            foreach (Element it in elements)
            {
                CdbStructuralPoint itSpt = system.structuralPointByGuid(it.UniqueId);

                if (itSpt != null)
                {
                    if (itSpt.HasFootingReinforcement)
                    {
                        CdbSptFootRfc rfcUpperYDir = itSpt.getFootingReinforcement(CdbSptFootRfc.FootingReinforcementType.UpperYdir);
                        maxAs[PlateRfcType.aso] = Math.Max(rfcUpperYDir.getAs().Max(), maxAs[PlateRfcType.aso]);

                        CdbSptFootRfc rfcUpperXDir = itSpt.getFootingReinforcement(CdbSptFootRfc.FootingReinforcementType.UpperXdir);
                        maxAs[PlateRfcType.asoq] = Math.Max(rfcUpperXDir.getAs().Max(), maxAs[PlateRfcType.asoq]);

                        CdbSptFootRfc rfcLowerYDir = itSpt.getFootingReinforcement(CdbSptFootRfc.FootingReinforcementType.LowerYdir);
                        maxAs[PlateRfcType.asu] = Math.Max(rfcLowerYDir.getAs().Max(), maxAs[PlateRfcType.asu]);

                        CdbSptFootRfc rfcLowerXDir = itSpt.getFootingReinforcement(CdbSptFootRfc.FootingReinforcementType.LowerXdir);
                        maxAs[PlateRfcType.asuq] = Math.Max(rfcLowerXDir.getAs().Max(), maxAs[PlateRfcType.asuq]);
                    }
                }
            }

            // Layers that no point supplied remain at negative infinity and are removed, as in the
            // sleeve helper.
            var filtered = maxAs.Where(it => !double.IsInfinity(it.Value));


            return filtered.ToDictionary(it => it.Key, it => it.Value);
        }

        /// <summary>
        /// For each footing layer, integrates the As distribution across one footing dimension with
        /// the trapezoid rule, multiplies by the other dimension, and sums over all points. Every
        /// layer starts at zero, so all four keys are always returned.
        /// </summary>
        private Dictionary<PlateRfcType, double> getTotalReinforcementPunctual(SystemCdb system, List<Element> elements)
        {
            Dictionary<PlateRfcType, double> totalAs = new Dictionary<PlateRfcType, double>();
            totalAs[PlateRfcType.aso] = 0;
            totalAs[PlateRfcType.asoq] = 0;
            totalAs[PlateRfcType.asu] = 0;
            totalAs[PlateRfcType.asuq] = 0;

            // Looping over a copy of the keys lets the body update totalAs[plate] without
            // enumerating the dictionary it changes.
            List<PlateRfcType> plates = totalAs.Keys.ToList();

            foreach (Element it in elements)
            {
                CdbStructuralPoint itSpt = system.structuralPointByGuid(it.UniqueId);

                if (itSpt != null)
                {
                    // Both the footing definition, which supplies Bx and By, and the reinforcement
                    // are needed.
                    if (itSpt.HasFootingDenition && itSpt.HasFootingReinforcement)
                    {
                        foreach (PlateRfcType plate in plates)
                        {
                            CdbSptFootRfc itRfc = itSpt.getFootingReinforcement(toFootingReinforcement(plate));
                            List<double> listAs = itRfc.getAs();

                            double maxDimX, maxDimY;
                            // The q layers use X-direction records, distributed along Bx and
                            // spread over By. The other layers swap the two dimensions.
                            if (plate == PlateRfcType.asuq || plate == PlateRfcType.asoq)
                            {
                                maxDimX = itSpt.FootingDenition.Bx;
                                maxDimY = itSpt.FootingDenition.By;
                            }
                            else
                            {
                                maxDimX = itSpt.FootingDenition.By;
                                maxDimY = itSpt.FootingDenition.Bx;
                            }

                            // The width is split into Nas equal strips, each holding one As value
                            // at its centre.
                            int nasX = itRfc.Nas;
                            double deltaX = maxDimX / nasX;

                            double areaAs = 0.0;

                            // A single value is treated as uniform: with Bx 2.0 and As 5, areaAs
                            // is 10 before being multiplied by the other dimension.
                            if (nasX == 1)
                            {
                                areaAs = maxDimX * listAs.First();
                            }
                            else
                            {
                                // A zero is added at each end of the returned list so the
                                // distribution falls to zero at both footing edges. The list then
                                // has Nas + 2 entries.
                                listAs.Insert(0, 0);
                                listAs.Add(0.0);

                                // Stations are 0, then each strip centre, then the full width,
                                // matching the padded list. With width 3 and Nas 3 this gives 0,
                                // 0.5, 1.5, 2.5 and 3.
                                List<double> locationAs = new List<double>(nasX + 2);
                                locationAs.Add(0.0);
                                locationAs.Add(deltaX * 0.5);
                                for (int i = 2; i <= nasX; ++i)
                                {
                                    locationAs.Add(locationAs[i - 1] + deltaX);
                                }
                                locationAs.Add(maxDimX);

                                double prevLoc = locationAs.First();
                                double prevAs = listAs.First();

                                for (int i = 1; i < listAs.Count; ++i)
                                {
                                    double currLoc = locationAs[i];
                                    double currAs = listAs[i];

                                    // Summing (prev + curr) × step for As [0,2,4,2,0] at those
                                    // stations gives 1 + 6 + 6 + 1 = 14.
                                    areaAs += (prevAs + currAs) * (currLoc - prevLoc);

                                    prevAs = currAs;
                                    prevLoc = currLoc;
                                }

                                // One halving after the loop completes the trapezoid rule: 14
                                // becomes 7.
                                areaAs *= 0.5;
                            }

                            // Multiplying by the other footing dimension turns the per-width
                            // figure into a total, so 7 with a dimension of 2 adds 14.
                            totalAs[plate] += (areaAs * maxDimY);
                        }
                    }
                }
            }

            return totalAs;
        }

        /// <summary>
        /// Maps each of the four upper and lower footing records to a plate layer. Sleeve types and
        /// any other value throw ArgumentOutOfRangeException.
        /// </summary>
        private PlateRfcType toPlateRfcType(CdbSptFootRfc.FootingReinforcementType footingRfc)
        {
            switch (footingRfc)
            {
                case CdbSptFootRfc.FootingReinforcementType.LowerXdir:
                    return PlateRfcType.asu;
                case CdbSptFootRfc.FootingReinforcementType.LowerYdir:
                    return PlateRfcType.asuq;
                case CdbSptFootRfc.FootingReinforcementType.UpperXdir:
                    return PlateRfcType.aso;
                case CdbSptFootRfc.FootingReinforcementType.UpperYdir:
                    return PlateRfcType.asoq;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// getTotalReinforcementPunctual uses this to pick the record for each layer: a q layer
        /// maps to an X-direction record and a plain layer to a Y-direction record. Any other value
        /// throws.
        /// </summary>
        private CdbSptFootRfc.FootingReinforcementType toFootingReinforcement(PlateRfcType plateRfc)
        {
            switch (plateRfc)
            {
                case PlateRfcType.asu:
                    return CdbSptFootRfc.FootingReinforcementType.LowerYdir;
                case PlateRfcType.asuq:
                    return CdbSptFootRfc.FootingReinforcementType.LowerXdir;
                case PlateRfcType.aso:
                    return CdbSptFootRfc.FootingReinforcementType.UpperYdir;
                case PlateRfcType.asoq:
                    return CdbSptFootRfc.FootingReinforcementType.UpperXdir;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
