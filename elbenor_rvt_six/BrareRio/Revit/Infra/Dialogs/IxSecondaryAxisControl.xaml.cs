using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaction logic for IxSecondaryAxisControl.xaml
    /// </summary>
    public partial class IxSecondaryAxisControl : UserControl
    {
        /// <summary>
        /// Set by the Data setter or a constructor; most handlers check it for null, but
        /// OnRemoveItem and OnItemLostFocus go through Data without a check.
        /// </summary>
        private IxSecondaryAxisData m_data;
        private RelayCommand m_offsetCommand;

        /// <summary>
        /// Retrieves or Sets the IxSecondaryAxisData
        /// </summary>
        public IxSecondaryAxisData Data
        {
            get { return m_data;}
            set
            {
                m_data = value;
                DataContext = m_data;
                // The first axis is shown in the dependent axis control by default; with no axes
                // that control gets null.
                IxDependentAxes.Data = m_data.Axes.Any() ? m_data.Axes.FirstOrDefault() : null;
                ModelView.Data = m_data.ModelPreview;
                // Hands the cached add command to the data so the dependent axis control can
                // trigger adding an axis. Assigning a new Data object rewires it, because the
                // command is cached on this control.
                m_data.AxisOffsetCommand = ExecuteOffsetCommand;
            }
        }

        /// <summary>
        /// Default constructor, inits underlying data.
        /// </summary>
        public IxSecondaryAxisControl()
        {
            InitializeComponent();
            // Without data passed in, the control starts on an empty data set so bindings always
            // have a DataContext.
            m_data = new IxSecondaryAxisData();

            DataContext = m_data;
        }

        /// <summary>
        /// Custom constructor. Inits control with data structure
        /// </summary>
        /// <param name="dat">Data to use in the control</param>
        public IxSecondaryAxisControl(IxSecondaryAxisData dat)
        {
            InitializeComponent();
            // Unlike the Data setter, this does not fill IxDependentAxes or ModelView and does not
            // wire AxisOffsetCommand.
            m_data = dat;
            
            DataContext = m_data;        
        }
        #region Event handling
        /// <summary>
        /// Event Handling. Removes a secondary axis from the list of axes.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments.</param>
        private void OnRemoveItem(object sender, RoutedEventArgs e)
        {
            DependencyObject current = sender as DependencyObject;
            // Walks up the visual tree from the clicked button to the ComboBoxItem container of
            // the row; it stops quietly if no such ancestor exists.
            while (!(current is ComboBoxItem))
            {
                if (current == null)
                {
                    return;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            ComboBoxItem cBoxItem = current as ComboBoxItem;
            // Only rows that hold an axis can be removed, so the "+" entry row is skipped.
            if (!(cBoxItem.Content is DependentAxisData data))
            {
                return ;
            }

            Data.Axes.Remove(data);
            // Index 0 is the input row of the CompositeCollection, so axis i sits at index i + 1.
            // With axes left, the first axis (index 1) is selected; with none, the input row is.
            Data.SelectedDependentAxisIndex = (Data.Axes.Any()) ? 1 : 0;
            Data.SelectedDependentAxisItem = Data.Axes.FirstOrDefault();
           
        }
        /// <summary>
        /// Event Handling. Triggers when selection of the combobox changes.
        /// </summary>
        /// <param name="sender">Combobox</param>
        /// <param name="e">Event arguments.</param>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender == null || e == null || m_data == null)
            {
                return;
            }

            //no axes are available
            if (!m_data.Axes.Any())
            {
                // With no axes the dependent axis control is emptied, but the preview is still
                // refreshed so removed geometry disappears.
                IxDependentAxes.Data = null;
                ModelView.updateVisualization(Data);
                return;
            }

            //However, due to the the kind of binding, a dependentAxisData is chosen even the combobox is not clicked.
            //This is done so that some elements are displayed, even though the user might not have carried out
            // a selection of dependent axis yet.
            ComboBoxItem selectedItem = (sender as ComboBox).SelectedItem as ComboBoxItem;
            // The selected ComboBoxItem holding a FrameworkElement is the input row; selection
            // falls back to the first axis so something is still displayed.
            if (selectedItem != null && selectedItem.Content is FrameworkElement)
            {
                //still fallback is necessary.
                m_data.SelectedDependentAxisItem = m_data.Axes.First();
            }
            //selection is identical with display -> no action necessary.
            if (m_data.GetCurrentAxis() == null || Data == null || IxDependentAxes.Data == m_data.GetCurrentAxis())
            {
                return;
            }
            //selection changed.

            IxDependentAxes.Data = m_data.GetCurrentAxis();
            
            ModelView.updateVisualization(Data);
        }
        /// <summary>
        /// Event handling. Triggers when the context menu item is clicked and makes the item's textbox editable.
        /// </summary>
        /// <param name="sender">Menu item.</param>
        /// <param name="e">Event arguments.</param>
        private void OnMouseClick(object sender, RoutedEventArgs e)
        {
            // Rename is run from a row's context menu, so the row panel is found through the
            // menu's PlacementTarget.
            if (sender == null || !(sender is MenuItem))
            {
                return;
            }

            MenuItem item = sender as MenuItem;

            if (!(item.Parent is ContextMenu))
            {
                return;
            }

            DockPanel panel = (item.Parent as ContextMenu).PlacementTarget as DockPanel;

            if (panel == null)
            {
                return;
            }

            IEnumerable<TextBox> textBoxes = panel.Children.OfType<TextBox>();

            if (!textBoxes.Any())
            {
                return;
            }
            TextBox textBox = textBoxes.First();
            // The name box is read-only and unfocusable by default. Rename opens it here, and
            // OnItemLostFocus locks it again.
            textBox.IsReadOnly = false;            
            textBox.Focusable = true;
            textBox.Focus();
        }
        /// <summary>
        /// Event Handling. Triggers when a textbox loses focus.
        /// </summary>
        /// <param name="sender">Textbox losing focus.</param>
        /// <param name="e">Event arguments.</param>
        private void OnItemLostFocus(object sender, RoutedEventArgs e)
        {
            if (sender == null || !(sender is TextBox))
            {
                return;
            }
            TextBox textBox = (TextBox)sender;
            // Lock the box again so the next rename must go through the context menu.
            textBox.IsReadOnly = true;
            textBox.Focusable = false;
            //if there is an error, the textbox is reset to its origin value and all errors are removed.
            //This is done to guarantee that all mandatory fields are populated. If this reset wouldn happen, the control wouldn't allow to 
            //change the corresponding combo box value.
            if(Validation.GetErrors(textBox).Any())
            {
                DependentAxisData data = textBox.DataContext as DependentAxisData;
                // Writing the stored Id back and clearing the error undoes an invalid rename. A
                // row left in error would block changing the combo box value.
                textBox.Text = data.Id;
                Validation.ClearInvalid(textBox.GetBindingExpression(TextBox.TextProperty));
            }

            //selects the combobox item associated with the text in the textbox (if that exists).
            string current = textBox.Text;
            IEnumerable<DependentAxisData> axes = Data.Axes.Where( it => it.Id == current);
            if (axes.Any())
            {   
                 // The +1 skips the input row at index 0.
                 VariableBox.SelectedIndex = Data.Axes.IndexOf(axes.First()) + 1 ;
            }
        }
        /// <summary>
        /// Event Handling. Triggers when the combobox dropdown closes. It is necessary to clear the Text in the model in order
        /// to avoid validation errors.
        /// </summary>
        /// <param name="sender">Combobox item.</param>
        /// <param name="e">Event arguments.</param>
        private void OnDropDownClosed(object sender, EventArgs e)
        {

            if (m_data == null)
            {
                return;
            }
            // Clearing the typed text on close keeps an unfinished name from holding a validation
            // error in the input row.
            m_data.NewVariableText = string.Empty;

        }
        /// <summary>
        /// Event Handling. Adds an item to the list of dependent axes.
        /// </summary>
        /// <param name="sender">Source.</param>
        /// <param name="e">Event arguments.</param>
        private void OnAddItem(object sender, RoutedEventArgs e)
        {
            //Check for validation errors.
            if (m_data == null || newVariableTextBox == null)
            {
                return;
            }
            if (Validation.GetErrors(newVariableTextBox).Any())
            {
                return;
            }
            string currentVariable = m_data.NewVariableText;
            if (string.IsNullOrWhiteSpace(currentVariable))
            {
                // Pushing the empty text to the source runs the validation rules, so the user sees
                // why nothing was added.
                newVariableTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                
                return ;
            }

            
            IEnumerable<DependentAxisData> itemsWithSameId = m_data.Axes.Where(it => it.Id == currentVariable);
            int idFirstItemIndex = (itemsWithSameId.Any())? m_data.Axes.IndexOf(itemsWithSameId.First()) : -1;
            // Duplicate names are ignored quietly; the validation rule reports them as an error
            // while the name is typed.
            if (idFirstItemIndex >= 0)
            {
                return;
            }

            DependentAxisData newItem = new DependentAxisData()
            {
                Id = currentVariable,
                Parent = m_data.ParentAxis
            };
            // Each new axis gets one U and one V table row per default station. Without default
            // stations it gets two rows: one with a default station and one at the last station.
            if (m_data.DefaultStations != null && m_data.DefaultStations.Any())
            {
                foreach (double station in m_data.DefaultStations)
                {
                    newItem.VariableU.Parameters.Content.Add(new AxisVariableTableContent() { Station = station });
                    newItem.VariableV.Parameters.Content.Add(new AxisVariableTableContent() { Station = station });

                }
            }
            else
            {
                newItem.VariableU.Parameters.Content.Add(new AxisVariableTableContent());
                newItem.VariableU.Parameters.Content.Add(new AxisVariableTableContent() { Station = m_data.getLastStation() });
                newItem.VariableV.Parameters.Content.Add(new AxisVariableTableContent());
                newItem.VariableV.Parameters.Content.Add(new AxisVariableTableContent() { Station = m_data.getLastStation() });
            }
            
            m_data.Axes.Add(newItem);
            // After the add, Count equals the combo index of the new last axis because of the
            // input row at index 0. For example, 3 axes means index 3.
            idFirstItemIndex = m_data.Axes.Count;
            m_data.SelectedDependentAxisIndex = idFirstItemIndex;
            Data.SelectedDependentAxisItem = Data.Axes.Last();
            m_data.NewVariableText = string.Empty;
            if (VariableBox.IsDropDownOpen)
            {
                VariableBox.IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// Retrieves the RelayCommand to run. It passes it over to the general data structure.
        /// This is done to let the dependent axis control execute the command.
        /// It ignores the command argument, since the function of the add button doesn't rely on it.
        /// </summary>
        public RelayCommand ExecuteOffsetCommand
        {
            get
            {
                // Created once and reused. The argument is ignored, and passing null sender and
                // args is fine because OnAddItem does not read them.
                return m_offsetCommand ?? (m_offsetCommand = new RelayCommand(args => OnAddItem(null, null), none => true));
            }
        }
        #endregion
    }
}
