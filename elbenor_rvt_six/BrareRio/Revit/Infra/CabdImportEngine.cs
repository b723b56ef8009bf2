using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using BrareRio.Analysis;
using BrareRio.Analysis.Import;
using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.Revit.Infra.Dialogs;
using static BrareRio.Analysis.Import.ProcessManager;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Builds the structural model of an analysis database in the document: each axis that carries
    /// structural lines, with its placements, and each structural line in the mode the options
    /// give: a direct shape of its solid (or of its wire frame) along its axis in the category and
    /// material the mapping gives its element type and material, or an adaptive family placed in
    /// the document. The records read are those CabdExportEngine writes: sections (their outer and
    /// inner polygons), nodes (stations) and structural lines (their definition and element type),
    /// and the axes as CdbAxisReader reads them. An element without a mapping is skipped and the
    /// log says so.
    /// </summary>
    internal class CabdImportEngine : TaskReporter
    {
        private class StructuralLine
        {
            public int Id;
            public string Guid;
            public int StartNode;
            public int EndNode;
            public string Axis;
            public int Section;
            public int Type;
        }

        private static readonly Regex s_line = new Regex(@"SLN\s+(\d+)\s+NPA\s+(\d+)\s+NPE\s+(\d+)\s+REF\s+'([^']*)'\s+SNO\s+(\d+)");
        private static readonly Regex s_polygon = new Regex(@"POLY\s+\w+\s+MNO\s+(\d+)");
        private static readonly Regex s_vertex = new Regex(@"VERT\s+'[^']*'\s+Y\s+(\S+)\s+Z\s+(\S+)");

        private readonly Autodesk.Revit.ApplicationServices.Application m_app;
        private readonly Document m_document;
        private readonly CabdModel.ImportOptions m_options;
        private readonly CabdModel.MappingSet m_mapping;

        private readonly Dictionary<int, Tuple<int, List<List<UV>>>> m_sections = new Dictionary<int, Tuple<int, List<List<UV>>>>();
        private readonly Dictionary<int, double> m_nodes = new Dictionary<int, double>();
        private readonly List<StructuralLine> m_lines = new List<StructuralLine>();
        private readonly Dictionary<string, CdbAxisReader.AxisSourceData> m_axisSources = new Dictionary<string, CdbAxisReader.AxisSourceData>();
        private readonly List<Tuple<StructuralAxis, brarerio.model.bridge.Axis>> m_axes = new List<Tuple<StructuralAxis, brarerio.model.bridge.Axis>>();
        private readonly Dictionary<StructuralAxis, List<Tuple<StructuralCurve, List<GeometryObject>>>> m_geometry = new Dictionary<StructuralAxis, List<Tuple<StructuralCurve, List<GeometryObject>>>>();
        private readonly Dictionary<StructuralAxis, List<string>> m_families = new Dictionary<StructuralAxis, List<string>>();
        private readonly Dictionary<int, string> m_guids = new Dictionary<int, string>();

        public CabdImportEngine(Autodesk.Revit.ApplicationServices.Application app, Document document, CabdModel.ImportOptions options, CabdModel.MappingSet mapping)
        {
            m_app = app;
            m_document = document;
            m_options = options;
            m_mapping = mapping;
        }

        /// <summary>
        /// Reads the analysis database and defines the axes and the structural curves of the
        /// elements that have a mapping. False when the database cannot be opened, has no system
        /// data or no axis can be read from it.
        /// </summary>
        public bool processData()
        {
            string source = m_options.SourceFile;
            using (var cdb = new FileCdb())
            {
                var error = File.Exists(source) ? cdb.open(source) : CdbError.FILE_ERROR;
                if (error != CdbError.NONE)
                {
                    Log?.log(TaskType.ProcessData, $"{InfraResources.Instance.Provider.GetString("SIX_ERROR_CDB_IMPORT_CANNOT_OPEN_CDB")} {source}: {error}", ProcessLogger.Level.Error);
                    return false;
                }
                if (!cdb.hasSystemInfoData())
                {
                    Log?.log(TaskType.ProcessData, $"{InfraResources.Instance.Provider.GetString("SIX_ERROR_CDB_IMPORT_NO_SYSTEM_DATA_CDB")} {source}", ProcessLogger.Level.Error);
                    return false;
                }
                CdbRawDataHelper.readRecords(cdb, CabdExportEngine.c_sectionKwh, (kwl, reader) =>
                {
                    int material = reader.ReadInt32();
                    reader.ReadString();
                    m_sections[kwl] = Tuple.Create(material, readPolygons(reader.ReadString()));
                });
                CdbRawDataHelper.readRecords(cdb, CabdExportEngine.c_nodeKwh, (kwl, reader) => m_nodes[kwl] = Utils.Units.m2ft(reader.ReadDouble()));
                CdbRawDataHelper.readRecords(cdb, CabdExportEngine.c_structuralLineKwh, (kwl, reader) =>
                {
                    string guid = reader.ReadString();
                    reader.ReadInt32();
                    reader.ReadInt32();
                    var match = s_line.Match(reader.ReadString());
                    int type = reader.ReadInt32();
                    if (!match.Success)
                    {
                        Log?.log(TaskType.ProcessData, $"Element {kwl} skipped: it has no definition", ProcessLogger.Level.Warning);
                        return;
                    }
                    int number(int group) => int.Parse(match.Groups[group].Value);
                    m_lines.Add(new StructuralLine { Id = kwl, Guid = guid, StartNode = number(2), EndNode = number(3), Axis = match.Groups[4].Value, Section = number(5), Type = type });
                });
                CdbRawDataHelper.readRecords(cdb, CadbExtractor.c_axisKwh, (kwl, reader) =>
                {
                    var axis = CadbExtractor.readAxis(reader);
                    m_axisSources[axis.uid] = new CdbAxisReader.AxisSourceData { Id = axis.uid, Curve = axis.axis_curve, Placements = axis.placements, Variables = axis.variables };
                });
            }
            Log?.log(TaskType.ProcessData, $"{m_lines.Count} structural lines, {m_sections.Count} sections, {m_axisSources.Count} axes read");
            updateProgress(TaskType.ProcessData, 30);

            string message = string.Empty;
            var axisReader = new CdbAxisReader(source, m_document);
            if (!axisReader.ParseSource(ref message))
            {
                Log?.log(TaskType.ProcessData, message, ProcessLogger.Level.Error);
                return false;
            }

            foreach (var group in m_lines.GroupBy(line => line.Axis))
            {
                if (Abort)
                    return false;
                if (!m_axisSources.TryGetValue(group.Key, out var axisSource))
                {
                    foreach (var line in group)
                        Log?.log(TaskType.ProcessData, $"Element {line.Id} skipped: its axis {group.Key} is not in the database", ProcessLogger.Level.Warning);
                    continue;
                }
                var importData = new CdbAxisImportData { SelectedAlignment = axisSource, SelectedPosition = AlignmentPosition.Internal };
                var axis = axisReader.CreateAxis(importData).Item1;
                var alignment = axis == null ? null : InfraCurveFactory.computeSofGeoCurve(axis.geometry);
                if (alignment == null)
                {
                    Log?.log(TaskType.ProcessData, $"Axis {group.Key} cannot be defined", ProcessLogger.Level.Error);
                    continue;
                }
                var curves = group.SelectMany(line => defineStructuralCurves(line, alignment)).ToList();
                if (curves.Any())
                    m_axes.Add(Tuple.Create(StructuralAxis.createStructuralAxis(group.Key, curves, axis: axis), axis));
            }
            updateProgress(TaskType.ProcessData, 100);
            return !Abort;
        }

        /// <summary>
        /// The geometry of the structural elements of each axis in the chosen mode: their solids,
        /// their wire frames, or the adaptive families written for them (one for each element, in
        /// the chosen cross section mode). An axis whose curve cannot be defined is left out.
        /// </summary>
        public bool generateGeometry()
        {
            foreach (var axis in m_axes.Select(it => it.Item1))
            {
                if (Abort)
                    return false;
                if (!axis.IsValid)
                {
                    Log?.log(TaskType.GenerateGeometry, $"Axis {axis.Id} has no valid curve", ProcessLogger.Level.Error);
                    continue;
                }
                if (m_options.Mode == CabdModel.ModelImportMode.ParametricModel)
                {
                    var parametric = axis.Elements.Select(cv => new CabdModel.ParametricModelImportOptions
                    {
                        CrossSectionMode = m_options.CrossSectionMode,
                        Material = m_document.getElement<Material>(new ElementId(cv.MaterialId))
                    }).ToList();
                    m_families[axis] = axis.createAdaptiveGeometry(m_app, parametric, abort: () => Abort) ?? new List<string>();
                    Log?.log(TaskType.GenerateGeometry, $"{m_families[axis].Count} adaptive families written for axis {axis.Id}");
                    continue;
                }
                List<Tuple<StructuralCurve, List<GeometryObject>>> geometry;
                if (m_options.Mode == CabdModel.ModelImportMode.WireFrame)
                    geometry = axis.Elements.Zip(axis.createWireFrameGeometry() ?? new List<List<GeometryObject>>(), Tuple.Create).ToList();
                else
                    geometry = axis.createSolidGeometry(axis.Elements.Select(cv => new SolidOptions(new ElementId(cv.MaterialId), ElementId.InvalidElementId)).ToList())
                        ?? new List<Tuple<StructuralCurve, List<GeometryObject>>>();
                foreach (var cv in axis.Elements.Where(cv => geometry.All(g => g.Item1 != cv)))
                    Log?.log(TaskType.GenerateGeometry, $"Element {cv.Id} skipped: no geometry can be made", ProcessLogger.Level.Warning);
                m_geometry[axis] = geometry;
            }
            updateProgress(TaskType.GenerateGeometry, 100);
            return !Abort;
        }

        /// <summary>
        /// Creates each axis with its chosen placements, and each structural element as a direct
        /// shape of its mapped category holding its solids (or wire frame) and its sections, or as
        /// an instance of its adaptive family, as the component generation places its families.
        /// </summary>
        public bool createElements()
        {
            foreach (var item in m_axes.Where(it => m_geometry.ContainsKey(it.Item1) || m_families.ContainsKey(it.Item1)))
            {
                if (Abort)
                    return false;
                var axis = item.Item1;
                string name = item.Item2.id.decodeAxisId();
                foreach (var placement in item.Item2.placements)
                    axis.addPlacement(placement, XYZ.BasisZ);
                axis.createAxisCurve(m_document);
                axis.createPlacements(m_document, importItems: m_mapping.ImportPlacements);
                Log?.log(TaskType.CreateElements, $"Axis {name} created");

                if (m_families.TryGetValue(axis, out var families))
                {
                    // Each family written is loaded and placed, as the component generation places its own.
                    foreach (string family in families)
                        if (InfraExtension.createParametricAdaptiveComponent(m_document, family) != null)
                            Log?.log(TaskType.CreateElements, $"Adaptive family {Path.GetFileNameWithoutExtension(family)} placed on axis {name}");
                    continue;
                }
                foreach (var element in m_geometry[axis])
                {
                    var cv = element.Item1;
                    var shape = DirectShape.CreateElement(m_document, new ElementId(m_mapping.ElementCategories[(int)cv.ElmentType]));
                    shape.ApplicationId = StructuralHelper.s_AppID;
                    shape.ApplicationDataId = m_guids[cv.SlnId];
                    shape.SetName($"SLN {cv.SlnId}");
                    shape.SetShape(element.Item2);
                    var profiles = new SerializableProfileSet();
                    profiles.Set.Add(cv.Sections.Select(cs => SerializableProfile.create(cs)).ToList());
                    profiles.Set.AddRange(cv.InnerLoops.Select(loop => loop.Select(cs => SerializableProfile.create(cs, true)).ToList()));
                    new InfraElementDictionaryAccess(shape).serializeToDictionary(SerializableProfileSet.Key, profiles);
                    Log?.log(TaskType.CreateElements, $"Element {cv.Id} created on axis {name}");
                }
            }
            updateProgress(TaskType.CreateElements, 100);
            return !Abort;
        }

        /// <summary>
        /// One structural curve for each polygon of the line's section, with sections at its start
        /// and end node and at most the interpolation distance apart between; the axis makes the
        /// inner polygons openings of the outer one. None when the line has no category or material
        /// mapping, no nodes or no section.
        /// </summary>
        private List<StructuralCurve> defineStructuralCurves(StructuralLine line, BrareRio.Geometry.Curve3d alignment)
        {
            var curves = new List<StructuralCurve>();
            string skipped = $"Element {line.Id} skipped:";
            if (!m_mapping.ElementCategories.ContainsKey(line.Type))
            {
                Log?.log(TaskType.ProcessData, $"{skipped} no category mapping for element type {line.Type}", ProcessLogger.Level.Warning);
                return curves;
            }
            if (!m_sections.TryGetValue(line.Section, out var section) || !section.Item2.Any())
            {
                Log?.log(TaskType.ProcessData, $"{skipped} section {line.Section} is not in the database", ProcessLogger.Level.Warning);
                return curves;
            }
            if (!m_mapping.Materials.TryGetValue(section.Item1, out int material) || m_document.getElement<Material>(new ElementId(material)) == null)
            {
                Log?.log(TaskType.ProcessData, $"{skipped} no material mapping for material {section.Item1}", ProcessLogger.Level.Warning);
                return curves;
            }
            if (!m_nodes.TryGetValue(line.StartNode, out double s0) || !m_nodes.TryGetValue(line.EndNode, out double s1))
            {
                Log?.log(TaskType.ProcessData, $"{skipped} its nodes are not in the database", ProcessLogger.Level.Warning);
                return curves;
            }

            int count = Math.Max(1, (int)Math.Ceiling(Math.Abs(s1 - s0) / StructuralComponent.s_DefaultInterpolationDistance));
            var frames = Enumerable.Range(0, count + 1)
                .Select(i => s0 + (s1 - s0) * i / count)
                .Select(s => Tuple.Create(s, InfraCurveFactory.getDerivativesAtStation(alignment, s)))
                .ToList();
            foreach (var polygon in section.Item2)
            {
                // The section's Y and Z are the negated local coordinates of its vertices.
                var points = polygon.Select(uv => new XYZ(0, Utils.Units.m2ft(-uv.U), Utils.Units.m2ft(-uv.V))).ToList();
                var sections = frames.Select(f => AxisSection.CreateSection(f.Item2.Origin, XYZ.BasisZ, f.Item2.BasisX, points, false, f.Item1)).ToList();
                if (sections.Any(cs => cs == null))
                    continue;
                curves.Add(new StructuralCurve(sections, line.Id, line.Type, material, line.Axis));
            }
            m_guids[line.Id] = line.Guid;
            return curves;
        }

        /// <summary>
        /// The polygons of a section definition, the outer one (with the section's material) first,
        /// each as its vertices' Y and Z.
        /// </summary>
        private static List<List<UV>> readPolygons(string definition)
        {
            var polygons = new List<List<UV>>();
            List<UV> current = null;
            foreach (string row in definition.Split('\n'))
            {
                var polygon = s_polygon.Match(row);
                if (polygon.Success)
                {
                    current = new List<UV>();
                    if (int.Parse(polygon.Groups[1].Value) > 0)
                        polygons.Insert(0, current);
                    else
                        polygons.Add(current);
                    continue;
                }
                var vertex = s_vertex.Match(row);
                if (vertex.Success && current != null)
                    current.Add(new UV(double.Parse(vertex.Groups[1].Value, CabdExportEngine.CulturalInfo), double.Parse(vertex.Groups[2].Value, CabdExportEngine.CulturalInfo)));
            }
            return polygons.Where(p => p.Count > 2).ToList();
        }
    }
}
