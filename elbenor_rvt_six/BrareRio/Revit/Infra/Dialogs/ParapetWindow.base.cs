/*
 * Builds the parapet dialog and returns what the user chose in it. The constructor turns the given
 * families into symbols, picks a default profile and fills a ParapetData with those symbols and
 * with materials from MaterialSystem. It binds that data both as the window's DataContext and to
 * ParapetContent. getData copies the rows of the parameter table into the data and returns the
 * same instance, so it reflects the table at the moment it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using Autodesk.Revit.DB;
using BrareRio.Analysis.Import;

namespace BrareRio.Revit.Infra.Dialogs {
    /// <summary>
    /// Interaction logic for ParapetWindow.xaml
    /// </summary>
    public partial class ParapetWindow : InfraWindowBase {

        private ParapetData m_data;
        private Autodesk.Revit.DB.Document m_revitDocument;

        public ParapetWindow(List<Family> families) {
            Initialize();
            var symbols = families.getFamilySymbols();
            // If the list is empty, the application's document is used instead. getValidMaterials
            // reads this field, so it must be set before m_data is built.
            m_revitDocument = families.FirstOrDefault()?.Document ?? Application.Instance.RevitDocument;
            // The default selection is the symbol whose family is named BrareRio_Parapet_Profile, else the first symbol.
            var index = symbols.FindIndex(fm => fm.Family.Name == "BrareRio_Parapet_Profile");

            // With no symbols at all, FirstOrDefault leaves SelectedFamily null.
            m_data = new ParapetData() { FamilyLabel= "Parapet Profile:",
                                         FamiliesSource = new System.Collections.ObjectModel.ObservableCollection<FamilySymbol>(symbols),
                                         SelectedFamily = index >= 0 ? symbols[index] : symbols.FirstOrDefault(),
                                         Materials = getValidMaterials()
                                       }
            ;
            DataContext = m_data;
            ParapetContent.Data = m_data;
        }

        private System.Collections.ObjectModel.ObservableCollection<Tuple<int, Material>> getValidMaterials() {
            var materialSys = new MaterialSystem(m_revitDocument, false);
            var validMaterials = new System.Collections.ObjectModel.ObservableCollection<Tuple<int,Material>>(
                                    materialSys.getStructuralMaterials().Select(it => Tuple.Create(it.Id.IntegerValue, it)));
            // Index 0 is a (-1, null) entry, so the list offers an empty choice ahead of the real
            // materials, which are keyed by their element id.
            validMaterials.Insert(0, Tuple.Create(-1, (Material)null));
            return validMaterials;
        }

        protected override void DelegateInitializeComponent() => InitializeComponent();

        public ParapetData getData() {
            // Clearing first drops names that are no longer in the table. If two rows share a
            // name, the later row's value wins.
            m_data.FamilyParameters.Clear();
            foreach (var data in ParapetContent.Fammily.paramTable.Data.Items) {
                m_data.FamilyParameters[data.ParamName] = data.ParamValue;
            }
            return m_data;
        }
    }
}
