/*
 * Code-behind for the railing editor. The Data setter hands the railing's panel, post and layout
 * parts to the child controls, and a tab switch refreshes the preview of the chosen family tab
 * while clearing the other one.
 */
using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaction logic for RailingControl.xaml
    /// </summary>
    public partial class RailingControl : UserControl
  {
        private RailingData m_data;

    public RailingData Data
    {
      get { return m_data; }
      // Needs a non-null value, because its Panel, Post and Layout are read at once.
      set {
            m_data = value;
            DataContext = m_data;
            PanelFamily.Data = m_data.Panel;
            PostFamily.Data = m_data.Post;
            LayoutProperties.setData(m_data.Layout);
      }
    }

        public RailingControl()
    {
      InitializeComponent();

      // Default data gives the bindings a context before Data is assigned.
      m_data = new RailingData();
            DataContext = m_data;

            if (Registry.isExperimentalModeEnabled("Software\\BrareRio\\SiX")) {
                HostReferenceCheckBox.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void OnTabChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reads the first newly selected item; a selection that is not a TabItem is ignored.
            TabItem added = e.AddedItems[0] as TabItem;
            if(added == null)
      {
        return;
      }

            FamilyControl other;
            FamilyControl current;

            switch (added.Name) {
                case "PanelTab":
                    current = PanelFamily;
                    other = PostFamily;
                    break;
                case "PostTab":
                    current = PostFamily;
                    other = PanelFamily;
                    break;
                case "ConfigTab":
                    return;//---------- RETURN ------------
        default:
          return;//---------- RETURN ------------
            }

      if (current == null || current.PreviewGrid == null)
      {
        return;//---------- RETURN ------------
      }

      // Clears the hidden family's preview before the visible family rebuilds its content.
      other.clearCurrentPreview();
      current.updateContent();
    }
  }
}
