/*
 * Revit external commands that edit a beams system on spans, disconnect a beams system or single
 * beams from it, and override beam offsets. Each command resolves beams to their spans by grouping
 * the beams' beam-in-span data by span id. It then matches those ids against every span record in
 * the document, and the first matched span's element becomes m_element. The select overrides fill
 * m_relatedElements and m_element, and the preprocess and run overrides return Cancelled when
 * m_relatedElements is null. The contextual variants take the current Revit selection instead of
 * asking the user to pick.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Bond;
using BrareRio;
using BrareRio.DBUtils;
using BrareRio.Revit;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Infra;
using BrareRio.Revit.Infra.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.Manual)]
    public class EditBeamsSystem: CrerateBeamsSystem
    {
        /// <summary>
        /// Selected beams keyed by span id, each paired with its beam-in-span definition.
        /// EditBeamsSystem.select fills it, and DisconnectBeams.run reads it to know which beams to
        /// drop from each span.
        /// </summary>
        protected Dictionary<string, List<Tuple<Element, BeamInSpanDefinition>>> m_beams;

        protected override string getSelectionId()
        {
            // The same id string is returned by DisconnectBeamsSystem.
            return "BeamsSystem_SiX";
        }

        protected override void setUpGirderSystem()
        {
            // With no girder system built there is nothing to hand the span records to.
            if (m_girderSystem == null)
                return;

            // The spans resolved by select are passed to the girder system as its existing
            // instances.
            if (m_relatedElements != null && m_relatedElements.Any())
                m_girderSystem.SetExistingInstances(m_relatedElements);
        }

        protected virtual List<Element> SelectTargetElements() => CrerateBeamsSystem.SelectBeamsInSpan(m_UIDocument);

        protected override Result select(ref string message)
        {
            List<Element> elements = SelectTargetElements();

            // Picking nothing, or the picker returning null, ends the command as Cancelled.
            if (elements == null || !elements.Any())
                return Result.Cancelled;

            // Example: beams b1 and b2 whose data names span "S1", and b3 on "S2", give {"S1":
            // [(b1,d1), (b2,d2)], "S2": [(b3,d3)]}.
            this.m_beams = elements.Select(e => Tuple.Create(e, GirderSystem.ReadBeamInSpanData(e)))
                .GroupBy(it => it.Item2.SpanId).ToDictionary(it => it.Key, it => it.ToList());

            List<String> spanIds = this.m_beams.Select(it => it.Key).ToList();

            var spans = GirderSystem.GetAllSpans(m_revitDocument);
            m_relatedElements = new List<RelatedSpanItem>();
            // A span id with no matching span record in the document is skipped without a message.
            // Only if none match does the command cancel.
            foreach (string id in spanIds)
            {
                var item = spans.FirstOrDefault(sp => sp.Definition.Id == id);
                if (item != null)
                    m_relatedElements.Add(item);
            }
            if (!m_relatedElements.Any())
                return Result.Cancelled;

            // The first matched span supplies the element that the later steps read their data
            // from.
            this.m_element = m_relatedElements.First().Element;
            return Result.Succeeded;
        }   
    }

    [Transaction(TransactionMode.Manual)]
    public class ContextualEditBeamsSystem : EditBeamsSystem
    {
        protected override List<Element> SelectTargetElements()
        {
            var ids = m_UIDocument.Selection.GetElementIds();

            // Only a single preselected element that passes the beam-in-span filter is used. Two
            // or more selected elements, or one that fails the filter, fall through to interactive
            // picking.
            if (ids.Count == 1)
            {
                var filter = new CrerateBeamsSystem.BeamInSpanSelectionFilter();

                Element element = m_UIDocument.Document.getElement(ids.First());

                if (filter.AllowElement(element))
                    return new List<Element>() { element };
            }

            return base.SelectTargetElements();
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class DisconnectBeamsSystem : CrerateBeamsSystem
    {
        protected override ChangeType getChangeType()
        {
            // Flags combined to describe this change as a disconnect of a girder-system component.
            return ChangeType.Component | ChangeType.Disconnect | ChangeType.GirderSystem;
        }

        protected override string getSelectionId()
        {
            return "BeamsSystem_SiX";
        }

        protected override Result preprocess(ref string message)
        {
            // This requires select to have resolved the spans.
            if (m_relatedElements == null)
                return Result.Cancelled;

            // The beams-system data is read from the first span's element only. Its segment axis
            // and the whole definition become the axis and component data used by the base
            // command.
            BeamsSystemDefinition beamsSytem = GirderSystem.ReadBeamsSytemData(m_element);
            if (beamsSytem == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_GIRDER_SYSTEM_ERROR_NO_DATA");
                return Result.Cancelled;
            }
            m_axisData = beamsSytem.Segment.Axis;
            m_componentData = beamsSytem;
            return Result.Succeeded;
        }

        protected override Result run(ref string message)
        {
            if (m_relatedElements == null)
                return Result.Cancelled;

            // The existing beams are collected once, keyed by span id, before any data is removed.
            Dictionary<string, List<Tuple<FamilyInstance, BeamInSpanDefinition>>> references = GirderSystem.CollectExistingBeams(m_revitDocument);

            foreach (var item in m_relatedElements)
            {
                // The span element loses its girder-system, span and beams-system entries, and its
                // ApplicationDataId is set to InvalidId.
                InfraElementDictionaryAccess dictAccess = new InfraElementDictionaryAccess(item.Element);
                dictAccess.removeFromDictionary(GirderSystemSerializableDefinition.Sof_Key);
                dictAccess.removeFromDictionary(SpanDefinition.Sof_Key);
                dictAccess.removeFromDictionary(BeamsSystemSerializableDefinition.Sof_Key);
                item.Element.ApplicationDataId = AxisModeler.InvalidId;

                List<Tuple<FamilyInstance, BeamInSpanDefinition>> fis;
                // Every beam the collection lists under this span also loses its beam-in-span
                // data. A span with no listed beams only loses its own entries.
                if (references.TryGetValue(item.Definition.Id, out fis))
                {
                    foreach (var fi in fis)
                        GirderSystem.RemoveBeamInSpanData(fi.Item1);
                }
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// The empty override means no finalize step runs after run.
        /// </summary>
        protected override void finalize() { }
    }

    [Transaction(TransactionMode.Manual)]
    public class BeamsSystemOffsettsOverride : EditBeamsSystem
    {
        protected override Result preprocess(ref string message)
        {
            if (m_relatedElements == null)
                return Result.Cancelled;

            // The girder-system data is read from the first span's element, and its axis drives
            // the whole rebuild.
            GirderSystemDefinition girderSytem = GirderSystem.ReadGirderSytemData(m_element);
            if (girderSytem == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_GIRDER_SYSTEM_ERROR_NO_DATA");
                return Result.Cancelled;
            }
            m_axisData = girderSytem.Segment.Axis;
            // Only a valid axis id triggers a refresh. The refreshed axis from
            // checkCurrentAxisData replaces m_axisData, and the locations, spans and segment are
            // then updated from it.
            if (m_axisData.uid != AxisModeler.InvalidId)
            {
                m_axisData = checkCurrentAxisData(m_axisData);
                girderSytem.Locations.UpdateFromAxis(m_axisData);
                girderSytem.Spans?.ForEach(sp => sp.UpdateFromAxis(m_axisData));
                girderSytem.Segment.UpdateFromAxis(m_axisData);
            }
            // Every span must lie on that same axis. A single span on another axis cancels the
            // command with a message.
            if (m_relatedElements.Any(re => re.Definition.AxisId != m_axisData.uid))
            {
                message += InfraResources.Instance.Provider.GetString("SIX_GIRDER_SYSTEM_ERROR_DIFFERENT_AXIS");
                return Result.Cancelled;
            }

            // When a dependent axis exists, it is rebound to the refreshed main axis before it is
            // checked. The result is kept for the component data below.
            m_isDependentAxis = girderSytem.DependentAxis != null;
            if (m_isDependentAxis)
            {
                girderSytem.DependentAxis.Axis = m_axisData;
                girderSytem.DependentAxis = checkCurrentAxisData(girderSytem.DependentAxis);
                m_dependentAxis = girderSytem.DependentAxis;
            }

            // Families are collected once and reused to look up each girder system's symbol.
            List<Family> families = m_revitDocument.collectElements<Family>();
            Dictionary<String, GirderSystemReferences> girdersReferences = new Dictionary<string, GirderSystemReferences>();
            // Spans are grouped by girder system, so references are computed once per system. For
            // example, spans A and B on G1 and C on G2 give two computations. Each group's girder
            // data comes from its first span's element.
            foreach (var items in m_relatedElements.GroupBy(it => it.Definition.GirderSystemId))
            {
                items.ForEach(re => re.Definition.UpdateFromAxis(m_axisData));
                GirderSystemDefinition girderSytemData = GirderSystem.ReadGirderSytemData(items.First().Element);
                if (girderSytemData != null)
                {
                    girderSytemData.Segment.UpdateFromAxis(m_axisData);
                    girderSytemData.Locations.UpdateFromAxis(m_axisData);
                    girderSytemData.Spans?.ForEach(sp => sp.UpdateFromAxis(m_axisData));
                    var symbol = girderSytemData.setFamilySymbol(families);
                    if (symbol == null)
                    {
                        message += InfraResources.Instance.Provider.GetString("SIX_BEAMS_SYSTEM_ERROR_NO_FAMILY");
                        return Result.Cancelled;
                    }

                    var girderReferences = computeGirderReferences(girderSytemData, symbol);
                    if (girderReferences == null)
                    {
                        message += InfraResources.Instance.Provider.GetString("SIX_BEAMS_SYSTEM_ERROR_GIRDER_REFERENCES");
                        return Result.Cancelled;
                    }

                    // References are stored under the Id read from the data. A group whose first
                    // element has no girder-system data gets no entry and does not cancel.
                    girdersReferences[girderSytemData.Id] = girderReferences;
                }

            }

            this.m_relatedAxisIds = searchRelatedAxis();

            // The component data comes from the first span that has a beams system; none having
            // one cancels the command.
            this.m_componentData = m_relatedElements.FirstOrDefault(re => re.BeamsSystem != null)?.BeamsSystem;
            if (this.m_componentData == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_GIRDER_SYSTEM_ERROR_NO_DATA");
                return Result.Cancelled;
            }
            this.m_componentData.Segment.UpdateFromAxis(m_axisData);
            if (m_isDependentAxis)
                this.m_componentData.DependentAxis = this.m_dependentAxis;

            // The girder system is built from the first span's girder data and the per-system
            // references. Its spans are the definitions of all resolved spans.
            this.m_girderSystem = new GirderSystem(girderSytem, girdersReferences, m_relatedAxisIds, this.m_revitDocument)
            {
                Spans = m_relatedElements.Select(re => re.Definition).ToList()
            };

            // A false result from PreprocessData cancels the command.
            if (!this.m_girderSystem.PreprocessData())
                return Result.Cancelled;

            if (m_relatedElements != null && m_relatedElements.Any())
                m_girderSystem.SetExistingInstances(m_relatedElements);

            return Result.Succeeded;
        }

        private void setOverrides(OffsetsOverridesWindow.OffsetsOverridesItem offsetts, List<Element> elements)
        {

            // All chosen beams are updated in one transaction that is committed here. A later
            // Cancelled result from select does not undo these writes.
            using (var trans = new InfraImportTransaction(m_revitDocument, "SetOffsettsOverrides"))
            {
                trans.Start();

                foreach (var element in elements)
                {
                    var dictAccess = new InfraElementDictionaryAccess(element);

                    // Turning overrides off removes any stored offsets. Turning them on writes the
                    // dialog's offsets to every chosen beam.
                    if (!offsetts.Overrides)
                    {
                        dictAccess.removeFromDictionary(LinearOffsetsData.Sof_Key);
                    }
                    else
                    {
                        dictAccess.serializeToDictionary(LinearOffsetsData.Sof_Key, offsetts.OffsetsData);
                    }
                }
                trans.Commit();
            }
        }

        protected override Result select(ref string message)
        {
            // The order is: pick beams, ask for offsets, write them, and only then resolve the
            // spans for the rebuild.
            List<Element> elements = getBeamsInSpan();


            if (elements == null || !elements.Any())
                return Result.Cancelled;

            var offsetts = getOffsetsOverrideData(elements);
            if (offsetts == null)
                return Result.Cancelled;

            setOverrides(offsetts, elements);
            
            // GroupBy keys give each span id once, in order of first appearance.
            List<String> spanIds = elements.Select(e => GirderSystem.ReadBeamInSpanData(e))
                .GroupBy(it => it.SpanId).Select(it => it.Key).ToList();


            var spans = GirderSystem.GetAllSpans(m_revitDocument);
            m_relatedElements = new List<RelatedSpanItem>();
            foreach (string id in spanIds)
            {
                var item = spans.FirstOrDefault(sp => sp.Definition.Id == id);
                if (item != null)
                    m_relatedElements.Add(item);
            }
            // Beams whose spans all lack a span record cancel the command after their overrides
            // have been written.
            if (!m_relatedElements.Any())
                return Result.Cancelled;

            this.m_element = m_relatedElements.First().Element;
            return Result.Succeeded;
        }

        protected virtual List<Element> getBeamsInSpan() => CrerateBeamsSystem.SelectBeamsInSpan(m_UIDocument);

        private OffsetsOverridesWindow.OffsetsOverridesItem getOffsetsOverrideData(List<Element> elements)
        {
            LinearOffsetsData offsets = null;
            // The first beam that already stores an override supplies the dialog's values. For
            // example, with beams [a, b, c] where only b stores offsets, b's offsets are shown.
            foreach (var it in elements)
            {
                var dictAccess = new InfraElementDictionaryAccess(it);
                dictAccess.deserializeFromDictionary(LinearOffsetsData.Sof_Key, out offsets);
                if (offsets != null)
                    break;
            }

            OffsetsOverridesWindow.OffsetsOverridesItem data = null;
            // When no beam stores an override, the dialog opens with the first beam's own offsets
            // and with overrides switched off.
            if (offsets == null)
            {
                offsets = GirderSystem.ReadBeamInSpanData(elements.First()).OffsetsData;
                data = new OffsetsOverridesWindow.OffsetsOverridesItem(offsets) { Overrides = false };
            }
            else
            {
                data = new OffsetsOverridesWindow.OffsetsOverridesItem(offsets);
            }

            var win = new OffsetsOverridesWindow(data);
            // The dialog is owned by the Revit window before being shown modally.
            WindowHandle.setRevitAsOwner(win);

            bool? result = win.ShowDialog();
            // Closing the dialog without a true result returns null, which makes select cancel.
            if (!result.HasValue || !result.Value)
                return null;

            return win.getData();
        }

    }

    [Transaction(TransactionMode.Manual)]
    public class ContextualBeamsSystemOffsettsOverride : BeamsSystemOffsettsOverride
    {
        protected override List<Element> getBeamsInSpan()
        {
            var ids = m_UIDocument.Selection.GetElementIds();

            // With nothing preselected, null is returned and select cancels. There is no fallback
            // to interactive picking.
            if (ids == null || !ids.Any())
                return null;

            CrerateBeamsSystem.BeamInSpanSelectionFilter filter = new CrerateBeamsSystem.BeamInSpanSelectionFilter();

            // Selected elements that fail the beam-in-span filter are dropped. An empty result
            // also makes select cancel.
            var elements = ids.Select(id => {
                    Element element = m_revitDocument.getElement(id);
                    if (!filter.AllowElement(element))
                        return null;
                    return element;
                }).Where(it => it != null).ToList();

            return elements;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class DisconnectBeams : EditBeamsSystem
    {
        /// <summary>
        /// This takes the same data as DisconnectBeamsSystem.preprocess: the first span's
        /// beams-system axis and definition.
        /// </summary>
        protected override Result preprocess(ref string message)
        {
            if (m_relatedElements == null)
                return Result.Cancelled;

            BeamsSystemDefinition beamsSytem = GirderSystem.ReadBeamsSytemData(m_element);
            if (beamsSytem == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_GIRDER_SYSTEM_ERROR_NO_DATA");
                return Result.Cancelled;
            }
            m_axisData = beamsSytem.Segment.Axis;
            m_componentData = beamsSytem;
            return Result.Succeeded;
        }

        protected override Result run(ref string message)
        {
            // m_beams comes from EditBeamsSystem.select. Without it there is nothing to drop.
            if (m_relatedElements == null || m_beams == null)
                return Result.Cancelled;

            // The collection is taken before any beam data is removed, so it still lists the
            // dropped beams. That is why the check below compares element ids.
            Dictionary<string, List<Tuple<FamilyInstance, BeamInSpanDefinition>>> references = GirderSystem.CollectExistingBeams(m_revitDocument);

            // Span references are removed for the selected beams of all spans in a single call.
            GirderSystem.RemoveReferencesToSpanElement(
                m_beams.SelectMany(@set => @set.Value.Select(bm => bm.Item1 as FamilyInstance)).ToList());

            foreach (var item in m_relatedElements)
            {
                List<Tuple<Element, BeamInSpanDefinition>> drop;
                if (m_beams.TryGetValue(item.Definition.Id, out drop))
                {
                    List<BeamInSpanDefinition> beams;
                    // A span whose beams system has no list under its id gets a new list, stored
                    // back so that the additions below are kept.
                    if (!item.BeamsSystem.Beams.TryGetValue(item.Definition.Id, out beams))
                    {
                        beams = new List<BeamInSpanDefinition>();
                        item.BeamsSystem.Beams[item.Definition.Id] = beams;
                    }

                    foreach (var tuple in drop)
                    {
                        // Beams are matched by Index. For example, dropping a beam with Index 1
                        // clears Create on the stored definition with Index 1, or adds this beam's
                        // definition with Create false if none exists.
                        BeamInSpanDefinition existDef = beams.FirstOrDefault(d => d.Index == tuple.Item2.Index);

                        if (existDef == null)
                        {
                            tuple.Item2.Create = false;
                            beams.Add(tuple.Item2);
                        }
                        else
                            existDef.Create = false;

                        GirderSystem.RemoveBeamInSpanData(tuple.Item1);
                    }

                    // The updated beams system is written back to the span element only after all
                    // of its dropped beams are flagged.
                    GirderSystem.SetBeamsSytemData(item.BeamsSystem, item.Element);

                    // A span element is deleted only when no beam definition in its beams system
                    // still has Create set and no other beam of the span remains in the model; the
                    // flags were just cleared for the dropped beams, so a span keeps its element
                    // while any other beam remains.
                    List<Tuple<FamilyInstance, BeamInSpanDefinition>> existing;
                    bool othersRemain = references.TryGetValue(item.Definition.Id, out existing)
                        && existing.Any(fi => !drop.Any(d => d.Item1.Id.Equals(fi.Item1.Id)));
                    // Example: span S holds beams 0, 1 and 2 with Create set. Dropping beam 1
                    // clears only its flag, so S is kept. Dropping all three clears every flag,
                    // and the collected beams of S are all dropped ones, so S's element is
                    // deleted.
                    if (!beams.Any(d => d.Create) && !othersRemain)
                        m_revitDocument.Delete(item.Element.Id);
                }
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// The empty override means no finalize step runs after run.
        /// </summary>
        protected override void finalize() { }
    }
}
