/*
 * View model for a truss element dialog that wraps a TrussElementDefinition. The placement and
 * rotation setters write through to that definition and raise property-change notifications for
 * binding. load swaps in the caller's definition and chooses placements and a family from the
 * supplied lists. Raw writes the selected family's names and id back and returns that same
 * definition object.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using brarerio.model.bridge;
using BrareRio.Revit.ExtensionMethods;

namespace BrareRio.Revit.Infra.Dialogs
{
     public class TrussData : FamilyInteractionData
    {
        /// <summary>
        /// Definition the setters write through to; after load it is the caller's own object, so
        /// dialog edits change that object.
        /// </summary>
        private TrussElementDefinition m_raw;
        private Placement m_StartPlacement;
        private Placement m_EndPlacement;
        private ObservableCollection<Placement> m_placements = new ObservableCollection<Placement>();

        internal TrussData()
        {
            m_raw = new TrussElementDefinition();
            m_placements = new ObservableCollection<Placement>();
        }

        public Placement StartPlacement
        {
            get => m_StartPlacement;
            set
            {
                m_StartPlacement = value;
                // A null selection is stored but leaves the definition's start placement as it
                // was.
                if (m_StartPlacement != null)
                {
                    // Updates the definition's existing StartPlacement from the selection rather
                    // than assigning a new reference.
                    m_raw.StartPlacement.UpdateFrom(m_StartPlacement);
                }
                OnPropertyChanged(nameof(StartPlacement));
            }
        }

        public Placement EndPlacement
        {
            get => m_EndPlacement;
            set
            {
                m_EndPlacement = value;
                if (m_EndPlacement != null)
                {
                    m_raw.EndPlacement.UpdateFrom(m_EndPlacement);
                }
                OnPropertyChanged(nameof(EndPlacement));
            }
        }

        public ObservableCollection<Placement> Placements
        {
            get => m_placements;
            set
            {
                m_placements = value;
                OnPropertyChanged(nameof(Placements));
            }
        }

        public bool ApplyRotations
        {
            get => m_raw.ApplyRotations;
            set
            {
                m_raw.ApplyRotations = value;
                OnPropertyChanged(nameof(ApplyRotations));
            }
        }

        public TrussElementDefinition Raw()
        {
            m_raw.FamilyName = SelectedFamily?.FamilyName;
            m_raw.SymbolName = SelectedFamily?.Name;
            // With no selected family, SymbolId becomes -1 and both names become null.
            m_raw.SymbolId = SelectedFamily?.Id.IntegerValue ?? -1;
            return m_raw;               
        }

        public void load(TrussElementDefinition other, List<Placement> placements, List<FamilySymbol> families)
        {
            // A null definition leaves all current state untouched.
            if (other == null)
            {
                return;
            }

            // Must be assigned before the placement setters below run, because they update this
            // definition's start and end placements.
            m_raw = other;
            Placements = new ObservableCollection<Placement>(placements);
            // Matches by id against the stored start placement; if nothing matches, the first
            // placement is used and written back into the definition, or null for an empty list.
            StartPlacement = Placements?.FirstOrDefault(p => p.HasEqualId(m_raw.StartPlacement)) ?? placements.FirstOrDefault();
            // Uses the same rule as the start, so when neither id matches, both ends default to
            // the same first placement.
            EndPlacement = Placements?.FirstOrDefault(p => p.HasEqualId(m_raw.EndPlacement)) ?? placements.FirstOrDefault();

            FamiliesSource = new ObservableCollection<FamilySymbol>(families);
            FamilyLabel = InfraResources.Instance.Provider.GetString("SIX_TRUSS_FAMILY");
            // Finds the family by the stored id and names; otherwise selects the first family, or
            // null when the list is empty.
            SelectedFamily = InfraExtension.getFamilySymbol(other.SymbolId, other.SymbolName, other.FamilyName, families) ?? families.FirstOrDefault();
        }
    }
}
