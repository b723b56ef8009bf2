/*
 * Backs a Revit dialog that previews beams placed in girder-system spans. The preview control
 * limits which parameter variations its table accepts, shows angular variables by label through
 * the converter, and tilts 3D views. IxBeamsSpansData holds the dialog state: load groups span
 * definitions by girder system into labelled SpanItem rows, then builds a beam list for each span,
 * either new or merged with saved definitions. RawSpans and RawBeams turn that state back into
 * plain definitions. load reads ModelPreview.GirderReferences and ModelPreview.Offsets, so both
 * should be set before it is called.
 */
using BrareRio.Revit;
using brarerio.model.bridge;
using System;
using Type = System.Type;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class BeamsInSpanPreviewControl : CrossSectionControl
    {
        public BeamsInSpanPreviewControl() : base()
        {
            // Fix is marked invalid for this control's parameter table, and the "Variable" column
            // is routed through the converter below, so angular variables show a label instead of
            // their name.
            this.paramTable.InvalidVariationTypes.Add(brarerio.model.bridge.ParameterVariation.Fix);

            this.paramTable.CustomConverters["Variable"] = new BeamsSystemVariableToStringConverter();
        }

        protected override void setupPreview(Autodesk.Revit.DB.View view)
        {
            // Only 3D views are reoriented, to look along (1, 1, -1), which points diagonally
            // downward across the model.
            if (view is Autodesk.Revit.DB.View3D v3d)
            {
                v3d.OrientTo(new Autodesk.Revit.DB.XYZ(1, 1, -1));
            }
        }
    }

    public class BeamsSystemVariableToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and any value that is not a Variable pass through unchanged.
            if (value == null || !(value is Variable))
                return value;

            var vari = (Variable)value;

            BeamsSystemItemsProvider.AngleAtEnd cty;
            // A name missing from the provider's angular type map is shown as the raw name; a
            // known name maps to its type and then to that type's label.
            if (!BeamsSystemItemsProvider.Instance.AngularVariableType.TryGetValue(vari.name, out cty))
                return vari.name;
            return BeamsSystemItemsProvider.Instance.AngularVariableLabel[cty];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // No reverse mapping: a label is returned as is and is not turned back into a
            // Variable.
            return value;
        }
    }

    public class BeamsSystemInteractionData : GirderSystemInteractionData
    {
        internal BeamsSystemInteractionData() : base()
        {
            // Offsets starts null; CreateBeams4item copies whatever is stored here into every beam
            // definition.
            Offsets = null;
        }

        public LinearOffsetsData Offsets { get; set; }
    }

    public class IxBeamsSpansData : DataNotifyPropertyBase
    {
        public static readonly string Sof_Key = "BRARERIO_BEAMS_SPANS_CREATOR_DATA";

        Autodesk.Revit.DB.Units m_units;
        public Axis Axis { get; set; }

        public BeamsSystemInteractionData ModelPreview { get; set; } = new BeamsSystemInteractionData()
        {
            ViewMode = ModelInteractionData.Mode.Curve3D | ModelInteractionData.Mode.Placements
        };

        private System.Collections.ObjectModel.ObservableCollection<BeamInSpanItem> m_beamItems = new System.Collections.ObjectModel.ObservableCollection<BeamInSpanItem>();
        /// <summary>
        /// Keyed by span Id, with one beam list per span; load clears and rebuilds it.
        /// </summary>
        public Dictionary<string, List<BeamInSpanItem>> BeamsCollection { get; set; } = new Dictionary<string, List<BeamInSpanItem>>();

        private System.Collections.ObjectModel.ObservableCollection<SpanItem> m_spanItems = new System.Collections.ObjectModel.ObservableCollection<SpanItem>();


        internal IxBeamsSpansData() : base()
        {
            // Units are read when the object is built; getUnits reads them again only if they are
            // still null.
            m_units = BrareRio.Application.Instance.RevitDocument.GetUnits();
            Axis = new Axis()
            {
                uid = AxisModeler.InvalidId,
            };
        }

        public System.Collections.ObjectModel.ObservableCollection<BeamInSpanItem> BeamItems
        {
            get { return m_beamItems; }
            set
            {
                m_beamItems = value;
                OnPropertyChanged("BeamItems");
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<SpanItem> Spans
        {
            get { return m_spanItems; }
            set
            {
                m_spanItems = value;
                OnPropertyChanged("Spans");
            }
        }

        public List<SpanDefinition> RawSpans()
        {
            return m_spanItems.Select(sp => sp.RawData()).ToList();
        }


        public Dictionary<string, List<BeamInSpanDefinition>> RawBeams()
        {
            // Keys are kept; each span's items are turned back into definitions through RawData.
            return BeamsCollection.ToDictionary(bm => bm.Key, bm => bm.Value.Select(it => it.RawData()).ToList());
        }

        private Autodesk.Revit.DB.Units getUnits()
        {
            if (m_units == null)
            {
                m_units = BrareRio.Application.Instance.RevitDocument.GetUnits();
            }
            return m_units;
        }


        public void load(Axis source, List<SpanDefinition> spans, Dictionary<string, List<BeamInSpanDefinition>> beams = null)
        {
            bool isGeometryBased = InfraCurveFactory.isGeometryBased(source.geometry);
            {
                Axis = source;

                Spans.Clear();
                int i = 0;
                var trans = InfraResources.Instance.Provider;
                string gilabel = trans.GetString("SIX_GIRDER_SYSTEM_GIRDER_LABEL", "GirderSystem");
                // Groups are ordered by girder system id. Each group is labelled with the
                // translated girder label plus either the referenced system's name or the group's
                // position. For example, a second group with no named reference gets "<label> 1".
                foreach (var gi in spans.GroupBy(sp => sp.GirderSystemId).OrderBy(it => it.Key))
                {
                    string gilnr = i.ToString();
                    GirderSystemReferences gs;
                    if (ModelPreview.GirderReferences.TryGetValue(gi.Key, out gs) && !string.IsNullOrEmpty(gs.System.Name))
                    {
                        gilnr = gs.System.Name;
                    }
                    
                    foreach (var sp in gi)
                    {
                        Spans.Add(new SpanItem(sp, $"{gilabel} {gilnr}"));
                    }
                    // i counts groups, not spans, so every span in a group shares one label.
                    ++i;
                }


                BeamsCollection.Clear();
                // Without saved beams, each span gets a default list. With saved beams, only keys
                // that match a current span are rebuilt, saved entries for vanished spans are
                // dropped, and spans with no saved entry get no list.
                if (beams == null)
                {
                    foreach (var sp in Spans)
                    {
                        BeamsCollection[sp.Id] = CreateBeams4item(sp, ModelPreview.GirderReferences, ModelPreview.Offsets);
                    }
                }
                else
                {
                    foreach (var bm in beams)
                    {
                        var sp = Spans.FirstOrDefault(s => s.Id == bm.Key);
                        if (sp != null)
                        {
                            BeamsCollection[bm.Key] = CreateBeams4item(sp, ModelPreview.GirderReferences, ModelPreview.Offsets, bm.Value);
                        }
                    }
                }
            }
        }

        internal static List<BeamInSpanItem> CreateBeams4item(SpanItem item, Dictionary<string, GirderSystemReferences> references, LinearOffsetsData offsets, List<BeamInSpanDefinition> existing = null)
        {
            List<BeamInSpanItem> items = new List<BeamInSpanItem>();
            GirderSystemReferences ref4span;
            GirderReferenceDefinition refDefFrom;
            GirderReferenceDefinition refDefTo;
            // If the girder system or either end placement has no reference, the span gets an
            // empty list.
            if (!references.TryGetValue(item.GirderSystemId, out ref4span) || !ref4span.TryGetValue(item.PlacementAtStart.Guid, out refDefFrom) || !ref4span.TryGetValue(item.PlacementAtEnd.Guid, out refDefTo))
            {
                return items;
            }
            var dfr = Interval.create(refDefFrom.Geometry.domain());
            var dsr = Interval.create(refDefTo.Geometry.domain());
            // The shorter of the start and end girder domains is subdivided by the span's Layout,
            // and each resulting interval becomes one beam.
            var girderDomainInterval = dfr.length() < dsr.length() ? dfr : dsr;//shortest domain is relevant
            var splitIvs = girderDomainInterval.subdivide(item.Layout);
            for (int i = 0; i < splitIvs.Count; ++i)
            {
                // A saved definition is matched only by index and supplies only its Create flag.
                // Indices with no saved match default to export. For example, if saved indices are
                // 0 and 1 and the layout now yields three intervals, beam 2 exports.
                var bex = existing != null ? existing.FirstOrDefault(it => it.Index == i) : null;
                var crt = bex != null ? bex.Create : true;
                var def = new BeamInSpanDefinition()
                {
                    AxisId = item.AxisId,
                    AxisLabel = item.Axis,
                    Index = i,
                    OffsetsData = offsets,
                    SpanId = item.Id,
                    SpanLabel = item.Name,
                };
                items.Add(new BeamInSpanItem(def) { Export = crt }); 
            }

            return items;
        }
    }
}
