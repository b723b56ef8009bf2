/*
 * Builds the railing dialog. It sorts the given families by their number of adaptive points into
 * panel and post groups and converts each group to symbols. It fills a RailingData with both lists
 * and default selections, then binds that data as the DataContext and passes it to RailingContent.
 * getData copies the panel and post parameter tables into their FamilyParameters and returns the
 * same RailingData instance.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra.Dialogs {
    /// <summary>
    /// Interaction logic for RailingWindow.xaml
    /// </summary>
    public partial class RailingWindow : InfraWindowBase {
        private RailingData m_data;

        public RailingWindow(List<Family> families) : base() {
            Initialize();

            // A family with 4 adaptive points becomes a panel and one with exactly 1 becomes a
            // post. A family with 0 points lands in neither list.
            var panel_families = (from fm in families
                                 where AdaptiveComponentFamilyUtils.GetNumberOfAdaptivePoints(fm) > 1
                                 select fm).ToList();
            var post_families = (from fm in families
                                 where AdaptiveComponentFamilyUtils.GetNumberOfAdaptivePoints(fm) == 1
                                 select fm).ToList();

            var panel_symbols = panel_families.getFamilySymbols();
            var post_symbols = post_families.getFamilySymbols();

            // The Layout from the RailingData constructor is replaced by one with justification
            // visible. Find returns null when the named family is absent, so that selection starts
            // empty rather than falling back to the first symbol.
            m_data = new RailingData() {
                            Layout = new BrareRio.Revit.Reinforcement.Dialogs.RebarLayoutProperties.RebarLayoutItem() {JustificationVisibility=System.Windows.Visibility.Visible },
                            Panel = new FamilyInteractionData() {
                                FamilyLabel = "Railing Panel:",
                                FamiliesSource = new System.Collections.ObjectModel.ObservableCollection<FamilySymbol>(panel_symbols),
                                SelectedFamily = panel_symbols.Find(fm => fm.Family.Name == "BrareRio_Railing_simple_Panel")
                            },
                            Post = new FamilyInteractionData() {
                                FamilyLabel = "Railing Post:",
                                FamiliesSource = new System.Collections.ObjectModel.ObservableCollection<FamilySymbol>(post_symbols),
                                SelectedFamily = post_symbols.Find(fm => fm.Family.Name == "BrareRio_Railing_simple_Post")
                            }
            };

            this.DataContext = m_data;
            RailingContent.Data = m_data;
        }

        protected override void DelegateInitializeComponent() => InitializeComponent();

        public RailingData getData() {
            // Each dictionary is cleared before it is refilled, so names no longer in the table do
            // not remain. A repeated name keeps the later row's value.
            m_data.Panel.FamilyParameters.Clear();
            foreach (var data in RailingContent.PanelFamily.paramTable.Data.Items) {
                m_data.Panel.FamilyParameters[data.ParamName] = data.ParamValue;
            }
            m_data.Post.FamilyParameters.Clear();
            foreach (var data in RailingContent.PostFamily.paramTable.Data.Items) {
                m_data.Post.FamilyParameters[data.ParamName] = data.ParamValue;
            }
            return m_data;
        }
    }
}
