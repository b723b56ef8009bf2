/*
 * Coordinates the alignment, variables and dependent-axes editors, each of which has its own model
 * preview control. Selecting an outer tab picks a view mode for that editor's preview and gives it
 * the preview taken from the other two editors, which are cleared first. Variables and dependent
 * axes also get default stations from the current placements, and dependent axes get the parent
 * alignment's raw geometry and placements. Inner alignment and dependent-axis tab names are
 * handled in the same handler, but they only switch mode flags and redraw.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BrareRio.Utils;

namespace BrareRio.Revit.Infra.Dialogs
{
   public partial class IxAxisControl : UserControl
   {
      private AxisCreatorData m_data;
      public AxisCreatorData Data
      {
         get { return m_data; }
         set {
            m_data = value;
            DataContext = m_data;
            AlignmentDefinition.Data = m_data.Alignment;
            VariablesDefinition.Data = m_data.Variables;
            DependentAxesDefinition.Data = m_data.DependentAxes;
         }
      }

        public IxAxisControl()
        {
            InitializeComponent();
            m_data = new AxisCreatorData(null);
            DataContext = m_data;
        }

        public IxAxisControl(AxisCreatorData dat)
        {
            InitializeComponent();
            Data = dat;
        }

        private void OnTabChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0) return;
            TabItem selected = e.AddedItems[0] as TabItem;
            if (selected == null) return;

            // The base flag for every mode built below comes from the alignment preview alone:
            // Curve3D when it is in 3D mode, else Curve2D.
            var mode = AlignmentDefinition.ModelView.Data.Mode3D ? ModelInteractionData.Mode.Curve3D : ModelInteractionData.Mode.Curve2D;

            #region viewmode closures
            // Keeps the current mode if it has none of the OffsetU, OffsetV or Variables flags.
            // Otherwise it rebuilds the mode from the inner tab, so Curve2D|Variables with the
            // vertical tab selected becomes Curve2D|Elevation.
            ModelInteractionData.Mode alignmentTabViewMode()
            {
                if (!AlignmentDefinition.ModelView.Data.ViewMode.HasFlag(ModelInteractionData.Mode.OffsetU)
                 && !AlignmentDefinition.ModelView.Data.ViewMode.HasFlag(ModelInteractionData.Mode.OffsetV)
                 && !AlignmentDefinition.ModelView.Data.ViewMode.HasFlag(ModelInteractionData.Mode.Variables)) return AlignmentDefinition.ModelView.Data.ViewMode;

                var innertab = (AlignmentDefinition.AlignmentTabControl.SelectedItem as TabItem)?.Name;
                // No selected inner tab falls back to plan view.
                if (string.IsNullOrEmpty(innertab) || innertab.Equals("HorizontalAlignmentTab")) return mode | ModelInteractionData.Mode.PlanView;
                if (innertab.Equals("VerticalAlignmentTab")) return mode | ModelInteractionData.Mode.Elevation;
                if (innertab.Equals("PlacementsInAxisTab")) return mode | ModelInteractionData.Mode.Placements;

                // default
                return AlignmentDefinition.ModelView.Data.ViewMode;
            }
            // Keeps an existing OffsetU or OffsetV mode. Otherwise it follows the inner tab, and
            // OffsetU is used when no inner tab is selected.
            ModelInteractionData.Mode dependentAxisViewMode()
            {
                if (DependentAxesDefinition.ModelView.Data.ViewMode.HasFlag(ModelInteractionData.Mode.OffsetU)
                || DependentAxesDefinition.ModelView.Data.ViewMode.HasFlag(ModelInteractionData.Mode.OffsetV)) return DependentAxesDefinition.ModelView.Data.ViewMode;

                var innertab = (DependentAxesDefinition.IxDependentAxes.MainTabControl.SelectedItem as TabItem)?.Name;
                if (string.IsNullOrEmpty(innertab) || innertab.Equals("DependentAxisUTab")) return mode | ModelInteractionData.Mode.OffsetU;
                if (innertab.Equals("DependentAxisVTab")) return mode | ModelInteractionData.Mode.OffsetV;

                return DependentAxesDefinition.ModelView.Data.ViewMode;
            }
            ModelInteractionData.Mode variablesTabViewMode()
            {
                // A mode left over from another tab, for example Curve3D|PlanView, becomes
                // Curve3D|Variables.
                if (VariablesDefinition.ModelView.Data.ViewMode.HasFlag(ModelInteractionData.Mode.Variables)) return VariablesDefinition.ModelView.Data.ViewMode;
                else return mode | ModelInteractionData.Mode.Variables;
            }
            // Placement stations sorted and extended to the horizontal alignment's first and last
            // stations, e.g. placements {20, 80} on stations 0..100 give {0, 20, 80, 100}. An
            // empty placement list gives just the first and last stations.
            System.Collections.Generic.List<double> getVarStations()
            {
                var list = AlignmentDefinition.Data.Placements.Parameters.Content.Select(v=>v.Station)
                    .OrderBy(st => st)
                    .ToList();
                var stations = InfraCurveFactory.getStastions(AlignmentDefinition.Data.Horizontal.RawData());
                // Math here is the one from BrareRio.Utils, not System.Math. After this step the
                // list has at least one entry, so Last() on the next line is defined.
                if (list.Count == 0 || Math.isGreater(list.First(), stations.First())) list.Insert(0, stations.First());
                if (Math.isLess(list.Last(), stations.Last())) list.Add(stations.Last());
                return list;
            }
            #endregion

            // Each case that breaks out of the switch assigns ctrl, and every other case returns
            // before ctrl is used.
            ModelPreviewControl ctrl;
            // Holds the previews of the two editors that are not selected.
            var clearTabs = new System.Collections.Generic.List<ModelPreviewControl>();
            string name = selected.Name;
            switch (name)
            {
                case "AlignmentTab":
                    // The mode is set before the redraw so that the preview is drawn in the new
                    // mode.
                    AlignmentDefinition.ModelView.Data.ViewMode = alignmentTabViewMode();
                    #region clear other tabs
                    clearTabs.AddRange(new System.Collections.Generic.List<ModelPreviewControl> { VariablesDefinition.ModelView,
                     DependentAxesDefinition.ModelView });
                    ctrl = AlignmentDefinition.ModelView;
                    ctrl.updateVisualization();
                    #endregion
                    break;
                case "VariablesTab":
                    VariablesDefinition.ModelView.Data.ViewMode = variablesTabViewMode();
                    #region clear other tabs
                    clearTabs.AddRange(new System.Collections.Generic.List<ModelPreviewControl> { AlignmentDefinition.ModelView,
                     DependentAxesDefinition.ModelView });
                    ctrl = VariablesDefinition.ModelView;
                    ctrl.updateVisualization(VariablesDefinition.Data);
                    // Recomputed each time the tab opens, so placement edits made in the alignment
                    // tab show up here.
                    VariablesDefinition.Data.DefaultStations = getVarStations();
                    #endregion
                    break;
                case "DependentAxesTab":
                    DependentAxesDefinition.ModelView.Data.ViewMode = dependentAxisViewMode();
                    #region clear other tabs
                    clearTabs.AddRange(new System.Collections.Generic.List<ModelPreviewControl> { AlignmentDefinition.ModelView,
                     VariablesDefinition.ModelView });
                    ctrl = DependentAxesDefinition.ModelView;
                    ctrl.updateVisualization(DependentAxesDefinition.Data);
                    DependentAxesDefinition.Data.DefaultStations = getVarStations();
                    // The dependent axes receive the parent alignment's raw data as it stands when
                    // this tab is shown.
                    DependentAxesDefinition.Data.ParentAxis.geometry = AlignmentDefinition.Data.RawData();
                    DependentAxesDefinition.Data.ParentAxis.placements = AlignmentDefinition.Data.Placements.RawData();
                    #endregion
                    break;
                // Inner-tab cases return before the transfer block below, so the previews of the
                // other editors are not touched.
                case "DependentAxisUTab":
                    DependentAxesDefinition.ModelView.Data.ViewMode = mode | ModelInteractionData.Mode.OffsetU;
                    DependentAxesDefinition.ModelView.updateVisualization(DependentAxesDefinition.Data);
                    return;
                case "DependentAxisVTab":
                    DependentAxesDefinition.ModelView.Data.ViewMode = mode | ModelInteractionData.Mode.OffsetV;
                    DependentAxesDefinition.ModelView.updateVisualization(DependentAxesDefinition.Data);
                    return;
                case "HorizontalAlignmentTab":
                    AlignmentDefinition.ModelView.Data.ViewMode = mode | ModelInteractionData.Mode.PlanView;
                    AlignmentDefinition.ModelView.updateVisualization();
                    return;
                case "VerticalAlignmentTab":
                    AlignmentDefinition.ModelView.Data.ViewMode = mode | ModelInteractionData.Mode.Elevation;
                    AlignmentDefinition.ModelView.updateVisualization();
                    return;
                case "PlacementsInAxisTab":
                    AlignmentDefinition.ModelView.Data.ViewMode = mode | ModelInteractionData.Mode.Placements;
                    AlignmentDefinition.ModelView.updateVisualization();
                    return;
                // Any other tab name is ignored.
                default:
                    return;
            }

            #region clear all but the selected model control
            // Without a PreviewGrid on the selected control, nothing is cleared or moved.
            if (null == ctrl || null == ctrl.PreviewGrid) return;
            clearTabs.ForEach(it => it.clearAllObjects());
            // Select is lazy and FirstOrDefault stops at the first non-null result. Switching to
            // variables with clearTabs {alignment, dependent axes} therefore never calls release
            // on the dependent axes if the alignment preview returns one. The result is null when
            // neither control releases a preview.
            var preview = clearTabs.Select(it=>it.releaseCurrentPreview()).FirstOrDefault(it=>it != null);
            ctrl.updateModelPreview(preview);
            ctrl.updateVisualization();
            // A synchronous no-op Invoke at Render priority waits until queued dispatcher work at
            // that priority or higher has run, so rendering of the moved preview is processed
            // before the handler returns.
            preview?.Dispatcher.Invoke(() => {}, System.Windows.Threading.DispatcherPriority.Render);
            #endregion

        }
   }
}
