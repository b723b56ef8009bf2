using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using BrareRio.Analysis.Import;
using BrareRio.DB;
using BrareRio.DBUtils;
using static BrareRio.Analysis.Import.ProcessManager;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Exports the components of an axis to the analysis database the axis was written to: their
    /// materials, cross sections (with the section's shape curves as axes) and structural lines.
    ///
    /// Records (numbers little-endian, strings length-prefixed UTF-8):
    /// - (MaterialSystem.c_materialKwh, material number): Revit material name, material definition.
    /// - (c_sectionKwh, section number): material number, section key, section definition.
    /// - (CadbExtractor.c_axisKwh, curve code): each shape curve of a section, as an axis.
    /// - (c_structuralLineKwh, line number): unique id of the component's element, first and last
    ///   beam number (0: no beams yet), line definition, element type (Export.ElementType).
    /// - (c_nodeKwh, node number): the station (metres) on the line's axis of the placement a
    ///   line starts or ends at; the line definition names its nodes.
    /// - (c_systemInfoKwh, 0): written with the exporting application's name when missing.
    /// </summary>
    internal class CabdExportEngine : TaskReporter
    {
        /// <summary>
        /// What the export reads: the document, the exported axis, the analysis database's path,
        /// the components tied to the axis and the axes they may reference.
        /// </summary>
        public class CabdExportData
        {
            public Document Document { get; set; }

            public brarerio.model.bridge.Axis Axis { get; set; }

            public string CdbPath { get; set; }

            public List<RelatedComponent> Components { get; set; }

            public List<ReferencedAxis> RelatedAxes { get; set; }
        }

        /// <summary>
        /// Numbers are written with this culture, so the decimal separator does not follow the
        /// machine's locale.
        /// </summary>
        public static readonly CultureInfo CulturalInfo = CultureInfo.InvariantCulture;

        public const int c_sectionKwh = 2;
        public const int c_systemInfoKwh = 10;
        public const int c_structuralLineKwh = SystemCdb.c_structuralLineKwh;
        public const int c_nodeKwh = 23;

        private readonly CabdExportData m_data;
        private readonly Dictionary<int, ExportableMaterial> m_materials = new Dictionary<int, ExportableMaterial>();
        private readonly Dictionary<string, ExportableParametricSection> m_sections = new Dictionary<string, ExportableParametricSection>();
        private readonly List<Tuple<ExportableComponent, ExportableParametricSection, RelatedComponent>> m_components = new List<Tuple<ExportableComponent, ExportableParametricSection, RelatedComponent>>();

        public CabdExportEngine(CabdExportData data)
        {
            m_data = data;
        }

        /// <summary>
        /// Builds each component with its section and material. A component that cannot be built,
        /// has no section or no material is left out with a warning. False only when aborted.
        /// </summary>
        public bool processData()
        {
            var items = (m_data.Components ?? new List<RelatedComponent>()).Where(it => it != null).ToList();
            Log?.log(TaskType.ProcessData, $"{items.Count} components to export");
            for (int i = 0; i < items.Count; i++)
            {
                if (Abort)
                    return false;
                updateProgress(TaskType.ProcessData, items.Count, i);

                var item = items[i];
                var component = createComponent(item);
                if (component == null || !component.processData())
                {
                    Log?.log(TaskType.ProcessData, $"Component {item.Definition.Id} cannot be processed", ProcessLogger.Level.Warning);
                    continue;
                }

                var exportable = new ExportableComponent(m_data.Document, component);
                var section = m_sections.ContainsKey(exportable.GetSectionKey()) ? null : exportable.DefineSectionFromProfile();
                if (!addComponent(exportable, section, item))
                    Log?.log(TaskType.ProcessData, $"Component {item.Definition.Id} has no section or no material", ProcessLogger.Level.Warning);
            }
            updateProgress(TaskType.ProcessData, 100);
            return !Abort;
        }

        /// <summary>
        /// Writes the materials, shape curves, sections and structural lines to the analysis
        /// database. False when it cannot be opened or the export is aborted.
        /// </summary>
        public bool ExportModel()
        {
            using (var cdb = new FileCdb())
            {
                CdbError error = cdb.open(m_data.CdbPath);
                if (error != CdbError.NONE)
                {
                    Log?.log(TaskType.ExportData, $"Cannot open {m_data.CdbPath}: {error}", ProcessLogger.Level.Error);
                    return false;
                }

                if (!cdb.hasSystemInfoData() && !writeRecord(cdb, c_systemInfoKwh, 0, w => w.Write(Analysis.StructuralHelper.s_AppID)))
                    return false;

                foreach (var material in m_materials)
                {
                    string name = m_data.Document.GetElement(new ElementId(material.Key))?.Name ?? string.Empty;
                    if (!writeRecord(cdb, MaterialSystem.c_materialKwh, material.Value.Kwl, w => { w.Write(name); w.Write(material.Value.GetBrarerioDefinition()); }))
                        return false;
                }
                updateProgress(TaskType.ExportData, 20);

                if (!writeShapeCurves(cdb))
                    return false;

                foreach (var section in m_sections)
                {
                    if (!writeRecord(cdb, c_sectionKwh, section.Value.Kwl, w =>
                    {
                        w.Write(section.Value.Material.Kwl);
                        w.Write(section.Key);
                        w.Write(section.Value.GetBrarerioDefinition());
                    }))
                        return false;
                }
                updateProgress(TaskType.ExportData, 50);

                var nodes = new Dictionary<string, int>();
                int node(brarerio.model.bridge.Axis axis, brarerio.model.bridge.Placement placement)
                {
                    if (placement == null)
                        return 0;
                    string key = axis.uid + "|" + placement.uid;
                    if (!nodes.TryGetValue(key, out int number))
                    {
                        nodes[key] = number = nodes.Count + 1;
                        writeRecord(cdb, c_nodeKwh, number, w => w.Write(Utils.Units.ft2m(placement.station)));
                    }
                    return number;
                }

                for (int i = 0; i < m_components.Count; i++)
                {
                    if (Abort)
                        return false;
                    var exportable = m_components[i].Item1;
                    var section = m_components[i].Item2;
                    var item = m_components[i].Item3;
                    var axis = item.Definition.Segment.Axis;
                    if (!cdb.exists(CadbExtractor.c_axisKwh, axis.id))
                        Log?.log(TaskType.ExportData, $"The axis of component {item.Definition.Id} is not in the analysis database", ProcessLogger.Level.Warning);

                    int line = i + 1;
                    string definition = exportable.GetBrarerioDefinition(line, section.Kwl, node(axis, exportable.PlacementAtStart), node(axis, exportable.PlacementAtEnd));
                    if (!writeRecord(cdb, c_structuralLineKwh, line, w =>
                    {
                        w.Write(item.Instance?.UniqueId ?? string.Empty);
                        w.Write(0);
                        w.Write(0);
                        w.Write(definition);
                        w.Write((int)Analysis.Export.ElementType.Beam_NoEcc);
                    }))
                        return false;
                    updateProgress(TaskType.ExportData, 50 + 50 * (i + 1) / m_components.Count);
                }
                updateProgress(TaskType.ExportData, 100);
            }
            return !Abort;
        }

        private StructuralComponent createComponent(RelatedComponent item)
        {
            var doc = m_data.Document;
            var op = new ParametricModelGenerationOptions
            {
                CombineElements = true,
                UpdateElements = false,
                CrossSectionMode = CabdModel.ParametricCrossSectionMode.ReferencePoints,
                Material = doc.getElement<Material>(new ElementId(item.Definition.MaterialId)),
                Name = item.Definition.Id,
                ProfilePath = item.LoadableFamily,
                ProfileTypeName = item.Profile?.Name,
                ProfileFamilySource = item.Profile,
                ComponentDocument = doc,
                ComponentSource = item.Instance,
                Converter = SystemConverter.create(doc, XYZ.BasisZ, CabdModel.getCoordinateSystem(doc))
            };

            var component = StructuralComponent.CreateComponent(item.Definition, op, m_data.RelatedAxes);
            if (component == null)
                return null;
            component.Log = Log;
            component.Fields = item.ParameterFields;
            component.ProfileExtension = item.Extension;
            return component;
        }

        /// <summary>
        /// Adds the component to the export with its section. Components of one key share a
        /// section: the section given is taken only for a new key. Materials and sections are
        /// numbered from 1 in the order they are first met. False, and the component left out,
        /// when the section of a new key is empty or the component has no material.
        /// </summary>
        internal bool addComponent(ExportableComponent exportable, ExportableParametricSection section, RelatedComponent item)
        {
            string key = exportable.GetSectionKey();
            if (!m_sections.TryGetValue(key, out var shared))
                shared = defineSection(key, exportable, section);
            if (shared == null)
                return false;
            m_components.Add(Tuple.Create(exportable, shared, item));
            return true;
        }

        private ExportableParametricSection defineSection(string key, ExportableComponent exportable, ExportableParametricSection section)
        {
            var material = m_data.Document.getElement<Material>(new ElementId(exportable.MaterialId));
            if (material == null || section == null || section.ShapeCurvesCount == 0)
                return null;

            if (!m_materials.TryGetValue(exportable.MaterialId, out var exportableMaterial))
            {
                exportableMaterial = new ExportableMaterial(material) { Kwl = m_materials.Count + 1 };
                m_materials[exportable.MaterialId] = exportableMaterial;
            }
            section.Material = exportableMaterial;
            section.Kwl = m_sections.Count + 1;
            m_sections[key] = section;
            return section;
        }

        /// <summary>
        /// Each shape curve gets a code not yet used by an axis of the database ("S" and three base
        /// 36 digits) and is written as an axis under it; the section definitions refer to it.
        /// </summary>
        private bool writeShapeCurves(FileCdb cdb)
        {
            int next = 0;
            foreach (var section in m_sections.Values)
            {
                for (int loop = 0; loop < section.ShapeCurvesCount; loop++)
                {
                    for (int i = 0; i < section.GetShapeLoopCount(loop); i++)
                    {
                        if (Abort)
                            return false;
                        int code = 0;
                        while (code == 0 && next < 36 * 36 * 36)
                        {
                            code = InfraExtension.encodeAxisId("S" + toBase36(next++));
                            if (cdb.exists(CadbExtractor.c_axisKwh, code))
                                code = 0;
                        }
                        if (code == 0)
                        {
                            Log?.log(TaskType.GenerateGeometry, "No code is left for the shape curves", ProcessLogger.Level.Error);
                            return false;
                        }
                        section.SetShapeCurveKwl(i, code, loop);
                        var error = (CdbError)section.GetExportableShapeCurve(i, loop).writeCdb(cdb.getIndex(), CadbExtractor.c_axisKwh, code);
                        if (error != CdbError.NONE)
                        {
                            Log?.log(TaskType.GenerateGeometry, $"Cannot write shape curve {code}: {error}", ProcessLogger.Level.Error);
                            return false;
                        }
                    }
                }
            }
            updateProgress(TaskType.GenerateGeometry, 100);
            return true;
        }

        private static string toBase36(int n)
        {
            const string digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            return new string(new[] { digits[n / (36 * 36) % 36], digits[n / 36 % 36], digits[n % 36] });
        }

        /// <summary>
        /// False, with the error logged, when the record cannot be written.
        /// </summary>
        private unsafe bool writeRecord(ICdb cdb, int kwh, int kwl, Action<BinaryWriter> write)
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream, Encoding.UTF8))
                    write(writer);
                data = stream.ToArray();
            }
            CdbError error;
            fixed (byte* pData = data)
            {
                error = cdb.write(kwh, kwl, pData, (ulong)data.Length, CdbReadWriteMode.Default);
            }
            if (error != CdbError.NONE)
                Log?.log(TaskType.ExportData, $"Cannot write record {kwh}/{kwl}: {error}", ProcessLogger.Level.Error);
            return error == CdbError.NONE;
        }
    }
}
