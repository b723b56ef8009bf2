/*
 * Holds the family symbols a dialog lists, the label shown before them and the chosen symbol; each
 * setter stores the value and then raises a change notification under the property's own name, so
 * bound controls refresh.
 */
using System;
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// The families a dialog offers, the label shown before them and the one chosen.
    /// </summary>
    [Serializable]
    public class FamilySelectionData : DataNotifyPropertyBase
    {
        protected ObservableCollection<FamilySymbol> m_families;

        protected string m_familyLabel;

        private FamilySymbol m_selectedFamily;

        public ObservableCollection<FamilySymbol> FamiliesSource
        {
            get { return m_families; }
            set { m_families = value; OnPropertyChanged(nameof(FamiliesSource)); }
        }

        public string FamilyLabel
        {
            get { return m_familyLabel; }
            set { m_familyLabel = value; OnPropertyChanged(nameof(FamilyLabel)); }
        }

        public FamilySymbol SelectedFamily
        {
            get { return m_selectedFamily; }
            // No check ties the value to FamiliesSource; null or any symbol is stored and
            // notified.
            set { m_selectedFamily = value; OnPropertyChanged(nameof(SelectedFamily)); }
        }
    }
}
