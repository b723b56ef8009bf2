/*
 * Wraps a CrossBeamSystemDefinition for a dialog. The axis and rotation setters write straight
 * into the wrapped definition and raise change notifications. The layout and the selected family
 * are kept apart and are written back only when Raw() is called. load() swaps in a caller's
 * definition, rebuilds the axis and family sources, and selects the stored axes and family, or
 * else the first entry of each list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;

using Autodesk;
using Autodesk.Revit.DB;

using brarerio.model.bridge;
using BrareRio.Geometry;
using BrareRio.Utils;

using BrareRio.Revit.ExtensionMethods;
using static BrareRio.Revit.Reinforcement.Dialogs.RebarLayoutProperties;

namespace BrareRio.Revit.Infra.Dialogs {
    public class CrossBeamData : FamilyInteractionData {
        private CrossBeamSystemDefinition m_raw;
        private ReferencedAxis m_StartAxis;
        private ReferencedAxis m_EndAxis;

        internal CrossBeamData() {
            m_raw = new CrossBeamSystemDefinition();
            Layout = new RebarLayoutItem(m_raw.Layout, true);
        }

        public RebarLayoutItem Layout { get; set; }        
        public ReferencedAxis StartAxis {
            get { return m_StartAxis; }
            set {
                m_StartAxis = value;
                // A null axis leaves the stored id as it was, so clearing the selection does not
                // clear the definition.
                if (m_StartAxis != null)
                    m_raw.StartAxisId = m_StartAxis.Id;
                OnPropertyChanged(@"StartAxis"); 
            }
        }
        public ReferencedAxis EndAxis {
            get { return m_EndAxis; }
            set {
                m_EndAxis = value;
                if (m_EndAxis != null)
                    m_raw.EndAxisId = m_EndAxis.Id;
                OnPropertyChanged(@"EndAxis");
            }
        }
        private ObservableCollection<ReferencedAxis> m_axisSource = new ObservableCollection<ReferencedAxis>();
        public ObservableCollection<ReferencedAxis> AxisSource {
            get { return m_axisSource; }
            set { 
                m_axisSource = value; 
                OnPropertyChanged(@"AxisSource");
            }
        }
        public bool ApplyRotations {
            get { return m_raw.ApplyRotations; }
            set {
                m_raw.ApplyRotations = value; 
                OnPropertyChanged(@"ApplyRotations");
            }
        }

        public void load(CrossBeamSystemDefinition data, 
                         List<ReferencedAxis> dependentAxes, 
                         List<FamilySymbol> families ) { 
            // A null definition leaves everything unchanged, including the default definition made
            // by the constructor.
            if( data == null)
                return;
            // From here on, the setters and Raw() modify the caller's instance itself.
            m_raw = data;
            this.AxisSource = new ObservableCollection<ReferencedAxis>(dependentAxes);
            // With an empty axis list both lookups give null, and the setter then keeps the
            // stored id.
            this.StartAxis = AxisSource.FirstOrDefault(ra => ra.Id == data.StartAxisId) ?? AxisSource.FirstOrDefault();
            this.EndAxis = AxisSource.FirstOrDefault(ra => ra.Id == data.EndAxisId) ?? AxisSource.FirstOrDefault();

            this.FamiliesSource = new ObservableCollection<FamilySymbol>(families);
            this.FamilyLabel = InfraResources.Instance.Provider.GetString(@"SIX_CROSSBEAM_FAMILY");
            // If the stored symbol is not found, the first family is used; with an empty list
            // SelectedFamily becomes null.
            this.SelectedFamily = InfraExtension.getFamilySymbol(data.SymbolId, data.SymbolName, data.FamilyName, families)
                               ?? families.FirstOrDefault();
            // The layout is rebuilt from the new definition, because the constructor's layout
            // wrapped the discarded default.
            this.Layout = new RebarLayoutItem(m_raw.Layout, true);
        }

        public CrossBeamSystemDefinition Raw() {
            m_raw.Layout = this.Layout.toDistributionRule();
            m_raw.FamilyName = this.SelectedFamily?.FamilyName;
            m_raw.SymbolName = this.SelectedFamily?.Name;
            // Without a selected family the id is stored as -1 and both names as null.
            m_raw.SymbolId = this.SelectedFamily?.Id.IntegerValue ?? -1;
            return m_raw;
        }
    }
}
