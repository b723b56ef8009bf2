/*
 * Dialog that reuses the rebar properties control but collapses everything in its main grid except
 * the bar type label and combo box, so only a bar type is chosen. The control's data item is bound
 * as DataContext and returned by getData.
 */
using System.Windows;

namespace BrareRio.Revit.Reinforcement.Dialogs
{
    /// <summary>
    /// Interaction logic for LongitudinalRebarWindow.xaml
    /// </summary>
    public partial class LongitudinalRebarWindow : Window
    {
        private RebarBasicProperties.RebarBasicPropertiesItem m_data;

        public bool IsClosed { get; set; }

        public LongitudinalRebarWindow()
        {
            this.IsClosed = false;
            InitializeComponent();
            m_data = RebarProperties.getData();
            DataContext = m_data;


            // Re-showing the two bar-type elements must come after this loop, which collapses
            // everything in the grid.
            foreach (UIElement element in this.RebarProperties.MainGrid.Children)
            {
                element.Visibility = Visibility.Collapsed;
            }
            RebarProperties.ComboBox_BarTypes.Visibility = Visibility.Visible;
            RebarProperties.Label_BarTypes.Visibility = Visibility.Visible;


            System.Windows.Media.ImageSource source = ResourceHelper.GetEmbeddedPng(GetType().Assembly, "BrareRio.Images.brarerio_16.png");
            Icon = source;
        }

        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.IsClosed = true;
        }

        public RebarBasicProperties.RebarBasicPropertiesItem getData()
        {
            return m_data;
        }


        private void OnButtonOKClick(object sender, RoutedEventArgs e)
        {
            // On a window opened with ShowDialog, setting DialogResult also closes it.
            DialogResult = true;
        }

        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
            return;
        }
    }
}
