/*
 * Provides a WPF table for editing cross-section parameter rows, plus a serializable holder for
 * the table's content and its raw section parameter. When the grid auto-generates columns, the
 * control customizes them: Variable and AxisId become combo boxes fed from AxisVariables and
 * RealtedAxisIds, and VariationType gets filtered choices and a selection-changed hook. Each row's
 * VariationType decides which one of its Variable, Value or AxisId cells stays black and
 * focusable; the others are grayed. The public fields are read while columns are generated, so
 * they must be set before the grid builds its columns.
 */
using brarerio.model.bridge;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using BrareRio.Revit.Alignment.GeometryModels;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class CrossSectionTableControl : GenericTableControl<CrossSectionTableContent>
    {
        #region public members

        /// <summary>
        /// When null, OnAutoGeneratingColumn stops right after the base call, so none of the column
        /// widths, combo boxes or handlers below are applied.
        /// </summary>
        public List<Variable> AxisVariables = null;

        public List<ReferencedAxisId> RealtedAxisIds;

        /// <summary>
        /// When true, the AxisId cell is grayed even for rows whose variation type is OTHER_AXIS.
        /// </summary>
        public bool IsDependentComponent = false;

        /// <summary>
        /// Variation types listed here are removed from the VariationType combo box choices.
        /// </summary>
        public HashSet<ParameterVariation> InvalidVariationTypes = new HashSet<ParameterVariation>();

        /// <summary>
        /// Keyed by property name; only the entry for Variable is looked up, to render the combo
        /// box items.
        /// </summary>
        public Dictionary<string, IValueConverter> CustomConverters = new Dictionary<string, IValueConverter>();

        #endregion
        public CrossSectionTableControl() 
            : base()
        {
            // Rows are fixed by the data: the user cannot add, delete or resize them here.
            TableContent.CanUserAddRows = false;
            TableContent.CanUserDeleteRows = false;
            TableContent.CanUserResizeColumns = false;

            // Removes a locally set height so the grid falls back to its style or default sizing.
            TableContent.ClearValue(FrameworkElement.HeightProperty);

            GenericTableTransferParametersManager.Instance.SetupTransferParametersOption<CrossSectionTableContent>(this);
        }

        /// <summary>
        /// Left empty, so the paste command does nothing in this table.
        /// </summary>
        protected override void Paste_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// The argument is not forwarded; the base update always runs with its default, and is
        /// skipped while m_isUpdating is set.
        /// </summary>
        protected override void Update(PropertyChangedEventArgs args = null)
        {
            if (m_isUpdating)
                return;
            base.Update();
        }

        internal void UpdateAvailability()
        {
            DataGrid dg = TableContent;

            if (dg == null && Data != null)
                return;

            // Finds a row's cell by matching the column's SortMemberPath to the property name;
            // returns null when the row has no generated container, e.g. when it is virtualized
            // out of view.
            Func<CrossSectionTableContent, string, DataGridCell> Get = (item, columnName) =>
            {
                DataGridRow row = dg.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (row == null)
                    return null;
                DataGridColumn col = dg.Columns.FirstOrDefault(it => (string)it.SortMemberPath == columnName);
                if (col == null)
                    return null;
                // The cell content's visual parent is the DataGridCell that holds it.
                DataGridCell cell = col.GetCellContent(row).Parent as DataGridCell;

                return cell;
            };

            // Disabling only grays the cell and removes focus; the bound value stays editable
            // through code.
            Action<DataGridCell, bool> SetCondition = (cell, enable) =>
             {
                 if (cell == null)
                     return;
                 if (enable)
                 {
                     cell.Foreground = Brushes.Black;
                     cell.Focusable = true;
                 }
                 else
                 {
                     cell.Foreground = Brushes.Gray;
                     cell.Focusable = false;
                 }
             };

            // Example: a row with FIXED_VALUE gets a black Value cell and gray Variable and AxisId
            // cells.
            foreach (var item in Data.Content)
            {
                DataGridCell varCell = Get(item, "Variable");
                DataGridCell valCell = Get(item, "Value");
                DataGridCell axisIdCell = Get(item, "AxisId");
                SetCondition(varCell, item.VariationType == ParameterVariation.AXIS_VARIATION);
                SetCondition(valCell, item.VariationType == ParameterVariation.FIXED_VALUE);
                SetCondition(axisIdCell, item.VariationType == ParameterVariation.OTHER_AXIS && IsDependentComponent == false);
            }
        }

        protected override void OnAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            base.OnAutoGeneratingColumn(sender, e);

            if (AxisVariables == null)
                return;

            // The Parameter and Value columns only get fixed widths and keep their generated
            // column type.
            if (e.PropertyName == nameof(CrossSectionTableContent.Parameter))
            {
                e.Column.Width = 160.0;
                return;
            }

            if (e.PropertyName == nameof(CrossSectionTableContent.Value))
            {
                e.Column.Width = 100.0;
                return;
            }

            if (e.PropertyName == nameof(CrossSectionTableContent.Variable))
            {
                // The header uses the property's title when one is defined, else the property
                // name.
                var title = (e.PropertyDescriptor as PropertyDescriptor).GetPropertyTitle() ?? e.PropertyName;
                DataGridComboBoxColumn newCol = new DataGridComboBoxColumn();
                newCol.Header = title;
                newCol.Width = 60;
                newCol.ItemsSource = AxisVariables;
                newCol.SelectedItemBinding = new Binding(nameof(CrossSectionTableContent.Variable))
                { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode = BindingMode.TwoWay };

                IValueConverter outConverter;
                // With a converter, a TextBlock bound to the whole item through the converter
                // renders items in both the editing and display combo boxes; without one, items
                // show their name.
                if (CustomConverters.Any() && CustomConverters.TryGetValue(nameof(CrossSectionTableContent.Variable), out outConverter))
                {
                    // FindResource throws when the resource is missing, so this style must exist
                    // in the control's resources.
                    newCol.EditingElementStyle = FindResource("TooTipErrorComboBox") as Style;

                    Binding b = new Binding();
                    b.Converter = outConverter;
                    FrameworkElementFactory fefDisplay = new FrameworkElementFactory(typeof(TextBlock));
                    fefDisplay.SetBinding(TextBlock.TextProperty, b);
                    DataTemplate dt = new DataTemplate { VisualTree = fefDisplay };
                    Style s = new Style(typeof(ComboBox), newCol.EditingElementStyle);
                    s.Setters.Add(new Setter(ComboBox.ItemTemplateProperty, dt));
                    newCol.EditingElementStyle = s;

                    // The display style is built on the existing ElementStyle so the same item
                    // template applies outside edit mode.
                    Style s2 = new Style(typeof(ComboBox), newCol.ElementStyle);
                    s2.Setters.Add(new Setter(ComboBox.ItemTemplateProperty, dt));
                    newCol.ElementStyle = s2;
                }
                else
                {
                    newCol.DisplayMemberPath = nameof(IVariable.name);
                }
                e.Column = newCol;
                return;
            }

            if (e.PropertyName == nameof(CrossSectionTableContent.VariationType))
            {
                // The enum property auto-generates a combo box column, which this cast relies on.
                DataGridComboBoxColumn col = e.Column as DataGridComboBoxColumn;
                Style newStyle = new Style(typeof(ComboBox), col.EditingElementStyle);
                // Hooking the editing combo box refreshes cell availability as soon as the
                // selection changes, before the edit is committed.
                newStyle.Setters.Add(new EventSetter(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(OnVariationTypeChanged)));
                col.EditingElementStyle = newStyle;
                col.Width = 100.0;
                if (InvalidVariationTypes.Any())
                {
                    List<ParameterVariation> variations = new List<ParameterVariation>();
                    // Filters the generated enum values, keeping their order.
                    foreach (ParameterVariation item in col.ItemsSource)
                    {
                        if (InvalidVariationTypes.Contains(item))
                            continue;
                        variations.Add(item);
                    }
                    col.ItemsSource = variations;
                }
                return;
            }

            // The AxisId column is customized only when related axis ids are supplied.
            if (RealtedAxisIds == null)
                return;

            if (e.PropertyName == nameof(CrossSectionTableContent.AxisId))
            {
                var title = (e.PropertyDescriptor as PropertyDescriptor).GetPropertyTitle() ?? e.PropertyName;
                DataGridComboBoxColumn newCol = new DataGridComboBoxColumn();
                newCol.ItemsSource = RealtedAxisIds;
                newCol.SelectedItemBinding = new Binding(nameof(CrossSectionTableContent.AxisId))
                { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Mode = BindingMode.TwoWay };
                newCol.DisplayMemberPath = nameof(ReferencedAxisId.DisplayName);
                newCol.Header = title;
                newCol.Width = 60;
                e.Column = newCol;
                return;
            }
        }

        private void OnVariationTypeChanged(object sender, SelectionChangedEventArgs e)
        {

            // Needs both an added and a removed item, so the first selection when the editor
            // opens, which has nothing removed, is ignored.
            if (sender == null || e.AddedItems.Count <= 0 || e.RemovedItems.Count <= 0)
                return;
            if (e.AddedItems[0] == e.RemovedItems[0])
                return;
            ComboBox cb = e.Source as ComboBox;
            if (cb == null)
                return;
            // The editing combo box sits directly in the cell, so its Parent is the cell itself.
            DataGridCell cell = cb.Parent as DataGridCell;
            if (cell == null || !cell.IsEditing)
                return;
            DataGridRow row = cell.findParent<DataGridRow>();
            if (row != null)
                UpdateAvailability(row, (ParameterVariation)cb.SelectedItem);
        }

        /// <summary>
        /// Same rules as the all-rows overload, but for one realized row and with the variation
        /// type given by the caller rather than read from the item.
        /// </summary>
        internal void UpdateAvailability(DataGridRow row, ParameterVariation current)
        {
            DataGrid dg = TableContent;

            if (dg == null && Data != null)
                return;

            Func<string, DataGridCell> Get = (columnName) =>
            {
                DataGridColumn col = dg.Columns.FirstOrDefault(it => (string)it.SortMemberPath == columnName);
                if (col == null)
                    return null;
                // Cell content can be null for a column not yet generated in this row, hence the
                // null-conditional.
                DataGridCell cell = col.GetCellContent(row)?.Parent as DataGridCell;

                return cell;
            };

            Action<DataGridCell, bool> SetCondition = (cell, enable) =>
            {
                if (cell == null)
                    return;
                if (enable)
                {
                    cell.Foreground = Brushes.Black;
                    cell.Focusable = true;
                }
                else
                {
                    cell.Foreground = Brushes.Gray;
                    cell.Focusable = false;
                }
            };

            DataGridCell varCell = Get("Variable");
            DataGridCell valCell = Get("Value");
            DataGridCell axisIdCell = Get("AxisId");
            SetCondition(varCell, current == ParameterVariation.AXIS_VARIATION);
            SetCondition(valCell, current == ParameterVariation.FIXED_VALUE);
            SetCondition(axisIdCell, current == ParameterVariation.OTHER_AXIS && IsDependentComponent == false);
        }
    }

    [Serializable]
    public class CrossSectionTableData : AxisComponentData<CrossSectionTableContent, SectionParameter>
    {
        /// <summary>
        /// Key string, exposed as a public constant for code that stores or looks up this data.
        /// </summary>
        public static readonly string Sof_Key = "BRARERIO_HORIZONTAL_ALIGNMENT_DATA";

        #region public methods
        /// <summary>
        /// Returns the instance last stored by SetRaw, or the default when none was set.
        /// </summary>
        public override SectionParameter RawData() => m_raw;

        public void SetRaw(SectionParameter raw)
        {
            m_raw = raw;
        }

        #endregion

        /// <summary>
        /// Internal, so instances are created only within this assembly.
        /// </summary>
        internal CrossSectionTableData() : base() { }

    }

}
