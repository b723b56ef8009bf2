/*
 * Holds and edits the settings for one direction of surface reinforcement. The WPF user control
 * binds to a SurfaceReinforcementPropertiesItem, which formats and parses length and angle text in
 * the active document's units. The item stores lengths and angles as plain doubles, loads the
 * document's rebar bar types sorted by diameter, and maps combo box indexes to Revit spacing
 * layout and justification enums. Picking the fourth layout switches the item from spacing entry
 * to quantity entry. The item's IDataErrorInfo indexer reports a bad quantity or spacing to the
 * bindings, and callers read the finished settings through getProperties.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Revit.Dialogs;
using BrareRio.Utils;
using Units = Autodesk.Revit.DB.Units;
using System;
using System.Xaml;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;

namespace BrareRio.Revit.Reinforcement.Dialogs
{
    /// <summary>
    /// Interaction logic for SurfaceReinforcementProperties.xaml
    /// </summary>
    public partial class SurfaceReinforcementProperties : UserControl
    {
        /// <summary>
        /// The current bound item. setData replaces it outright, so getProperties returns whichever
        /// instance was set last.
        /// </summary>
        private SurfaceReinforcementPropertiesItem m_data;

        public SurfaceReinforcementProperties()
        {
            InitializeComponent();

            m_data = new SurfaceReinforcementPropertiesItem();
            // Binds to a freshly created default item, which reads units and bar types from the
            // current document while it is being built.
            DataContext = m_data;
        }

        public SurfaceReinforcementPropertiesItem getProperties()
        {
            return m_data;
        }

        /// <summary>
        /// Swaps in an existing item and rebinds to it without making a copy, so edits made in the
        /// control land directly in the object that was passed in.
        /// </summary>
        public void setData(SurfaceReinforcementPropertiesItem data)
        {
            m_data = data;
            DataContext = m_data;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 3 is the layout that SelectedLayoutRule maps to FixedNumber, so choosing it
            // turns on quantity entry and any other choice turns on spacing entry. The UseQuantity
            // setter raises change events for both flags.
            m_data.UseQuantity = m_data.SelectedLayoutIndex == 3;
        }

        /// <summary>
        /// Settings for one reinforcement direction. It is serializable, but the units, the bar
        /// type list and the event are excluded, so a restored instance fetches units and bar types
        /// again from the current document when they are first needed.
        /// </summary>
        [Serializable]
        public class SurfaceReinforcementPropertiesItem : System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.IDataErrorInfo
        {
            public SurfaceReinforcementPropertiesItem()
            {
                // Units come from the application's current Revit document, and every length and
                // angle text below is formatted and parsed with them.
                m_units = BrareRio.Application.Instance.RevitDocument.GetUnits();

                // Layout 0 maps to MinimumSpacing and justification 1 maps to Center, following
                // the switches in SelectedLayoutRule and SelectedJustification.
                SelectedLayoutIndex = 0;
                SelectedJustificationIndex = 1;
                SelectedRebarTypeIndex = 0;
                m_quantity = 2;
                // One meter converted to decimal feet, about 3.2808. This puts m_distance in feet,
                // the same form as the values TryParse later writes into it.
                m_distance = UnitUtils.Convert(1.0, DisplayUnitType.DUT_METERS, DisplayUnitType.DUT_DECIMAL_FEET);
                m_angle = 0.0;
                m_offset = 0.0;
                WithCover = true;
                this.UseQuantity = false;
                // The bar type list is loaded here in the constructor, whereas the copy
                // constructor leaves it to be loaded on first access.
                m_rebarTypes = findRebarTypes();
            }
            /// <summary>
            /// Copies layout, justification, cover, bar type index, quantity, distance, units, angle,
            /// offset and the quantity flag only; the bar type list is not copied and is fetched
            /// again on first use of RebarTypeSource or SelectedRebarType.
            /// </summary>
            public SurfaceReinforcementPropertiesItem(SurfaceReinforcementPropertiesItem other)
            {
                SelectedLayoutIndex = other.SelectedLayoutIndex;
                SelectedJustificationIndex = other.SelectedJustificationIndex;
                WithCover = other.WithCover;
                m_selectedRebarTypeIndex = other.m_selectedRebarTypeIndex;
                m_quantity = other.m_quantity;
                m_distance = other.m_distance;
                m_units = other.m_units;
                m_angle = other.m_angle;
                m_offset = other.m_offset;
                m_useQuantity = other.m_useQuantity;
            }

            public int SelectedLayoutIndex { get; set; }
            public int SelectedJustificationIndex { get; set; }
            /// <summary>
            /// Returns the stored index only when it points into a loaded list, and 0 otherwise.
            /// For example, a stored 7 with five bar types gives 0, and any index gives 0 while the
            /// list is still unloaded, as it is after the copy constructor.
            /// </summary>
            public int SelectedRebarTypeIndex
            {
                get
                {
                    if (m_selectedRebarTypeIndex >= 0 &&  m_rebarTypes != null && m_selectedRebarTypeIndex < m_rebarTypes.Count)
                    {
                        return m_selectedRebarTypeIndex;
                    }
                    return 0;
                }
                set
                {
                    m_selectedRebarTypeIndex = value;
                }
            }
            public bool WithCover { get; set; }
            public string Distance
            {
                get
                {
                    // Shown as text in the document's length units, while the stored value itself
                    // stays in feet.
                    return UnitFormatUtils.Format(getUnits(), UnitType.UT_Length, m_distance, true, true);
                }
                set
                {
                    // TryParse writes its result straight into m_distance, so the field takes
                    // whatever value the out parameter receives, and the returned flag is not
                    // checked.
                    UnitFormatUtils.TryParse(getUnits(), UnitType.UT_Length, value, out m_distance);
                }
            }
            public string Offset
            {
                get
                {
                    return UnitFormatUtils.Format(getUnits(), UnitType.UT_Length, m_offset, true, true);
                }
                set
                {
                    // A text that does not parse leaves the offset as it was.
                    if (UnitFormatUtils.TryParse(getUnits(), UnitType.UT_Length, value, out double offset))
                        m_offset = offset;
                }

            }
            public string Quantity
            {
                get
                {
                    return m_quantity.ToString();
                }
                set
                {
                    // When the text is not an integer, int.TryParse sets m_quantity to 0, and the
                    // Quantity check in the indexer then reports the value as invalid.
                    int.TryParse(value, out m_quantity);
                }
            }
            public string Angle
            {
                get
                {
                    return UnitFormatUtils.Format(getUnits(), UnitType.UT_Angle, m_angle, true, true);
                }
                set
                {
                    // The angle is parsed in the document's angle units; an entry that fails
                    // leaves it as it was.
                    if (UnitFormatUtils.TryParse(getUnits(), UnitType.UT_Angle, value, out double angle))
                        m_angle = angle;
                }
            }
            public bool UseQuantity
            {
                get
                {
                    return m_useQuantity;
                }
                set
                {
                    // Both names are raised because UseSpacing is computed from this flag, and
                    // controls bound to it would otherwise keep showing the old state.
                    m_useQuantity = value;
                    NotifyPropertyChanged("UseQuantity");
                    NotifyPropertyChanged("UseSpacing");
                }
            }
            /// <summary>
            /// Mirror of UseQuantity. Writing it stores the negated value through UseQuantity, so
            /// the same two notifications are raised.
            /// </summary>
            public bool UseSpacing
            {
                get
                {
                    return !this.UseQuantity;
                }
                set
                {
                    this.UseQuantity = !value;
                }
            }

            /// <summary>
            /// Kept out of serialization so that subscribed handlers, such as WPF bindings, are not
            /// written along with the data.
            /// </summary>
            [field: NonSerialized]
            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(string info)
            {
                // The event is null when nothing has subscribed, so this check avoids invoking it
                // with no handlers.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
            }

            /// <summary>
            /// Gathers every non-null RebarBarType element type in the current document and sorts
            /// them by BarDiameter, smallest first. It returns an empty list when the document has
            /// none.
            /// </summary>
            private List<RebarBarType> findRebarTypes()
            {
                List<RebarBarType> types = new List<RebarBarType>();

                FilteredElementCollector collector = new FilteredElementCollector(BrareRio.Application.Instance.RevitDocument);
                collector.OfClass(typeof(RebarBarType)).WhereElementIsElementType();

                foreach (RebarBarType bar in collector)
                {
                    if (bar != null)
                    {
                        types.Add(bar);
                    }
                }

                if (types.Any())
                {
                    types = types.OrderBy(delegate(RebarBarType bar)
                    {
                        return bar.BarDiameter;
                    }).ToList();
                }

                return types;
            }
            /// <summary>
            /// Loads the list if needed and returns null when the document has no bar types.
            /// Otherwise it indexes through SelectedRebarTypeIndex, which falls back to the first,
            /// smallest bar type when the stored index is out of range.
            /// </summary>
            public RebarBarType SelectedRebarType
            {
                get
                {
                    if (m_rebarTypes == null) m_rebarTypes = findRebarTypes();
                    if (!m_rebarTypes.Any()) return null;
                    return m_rebarTypes[SelectedRebarTypeIndex];
                }
            }
            /// <summary>
            /// Items source for the bar type list. The getter loads on demand, so a copied or
            /// deserialized item still has bar types to show. After the setter replaces the list,
            /// the stored index is checked against the new count.
            /// </summary>
            public List<RebarBarType> RebarTypeSource
            {
                get
                {
                    if (m_rebarTypes == null)
                        m_rebarTypes = findRebarTypes();
                    return m_rebarTypes;
                }
                set
                {
                    m_rebarTypes = value;
                }
            }
            /// <summary>
            /// Maps the layout combo index, and any index outside 0 to 3 yields
            /// SpacingRuleLayout.None.
            /// </summary>
            public SpacingRuleLayout SelectedLayoutRule
            {
                get
                {
                    switch (SelectedLayoutIndex)
                    {
                        case 0:
                            return SpacingRuleLayout.MinimumSpacing;
                        case 1:
                            return SpacingRuleLayout.FixedDistance;
                        case 2:
                            return SpacingRuleLayout.MaximumSpacing;
                        case 3:
                            return SpacingRuleLayout.FixedNumber;
                        default:
                            return SpacingRuleLayout.None;
                    }
                }
            }
            /// <summary>
            /// Any index outside 0 to 2 yields Center, the same as the default selection.
            /// </summary>
            public SpacingRuleJustification SelectedJustification
            {
                get
                {
                    switch (SelectedJustificationIndex)
                    {
                        case 0:
                            return SpacingRuleJustification.Beginning;
                        case 1:
                            return SpacingRuleJustification.Center;
                        case 2:
                            return SpacingRuleJustification.End;
                        default:
                            return SpacingRuleJustification.Center;
                    }
                }
            }
            /// <summary>
            /// The spacing as stored by the constructor or the Distance setter, in feet.
            /// </summary>
            public double Spacing
            {
                get
                {
                    return m_distance;
                }
            }
            /// <summary>
            /// The rotation as TryParse stored it, in Revit's internal angle unit (radians), or 0
            /// by default.
            /// </summary>
            public double Rotation
            {
                get
                {
                    return m_angle;
                }
            }
            public double AdditionalOffset
            {
                get
                {
                    return m_offset;
                }
            }
            /// <summary>
            /// Quantity minus one for quantities of 2 or more, and 1 otherwise. For example, a
            /// quantity of 5 gives 4, and a quantity of 0 or 1 gives 1.
            /// </summary>
            public int Number
            {
                get
                {
                    if (m_quantity >= 2)
                    {
                        return m_quantity - 1;
                    }
                    return 1;
                }
            }
            /// <summary>
            /// Fetches the units again when needed, because m_units is not serialized and is null
            /// after deserialization.
            /// </summary>
            public Units getUnits()
            {
                if (m_units == null)
                {
                    m_units = BrareRio.Application.Instance.RevitDocument.GetUnits();
                }
                return m_units;
            }

            /// <summary>
            /// There is no object-level error; validation happens per property in the indexer
            /// below.
            /// </summary>
            public string Error
            {
                get
                {
                    return null;
                }
            }

            /// <summary>
            /// WPF asks this indexer about each bound property name, but only Quantity and Distance
            /// are checked, and they are checked against the stored numbers rather than the typed
            /// text. A null result means the value is valid.
            /// </summary>
            public string this[string name]
            {
                get
                {
                    string result = null;
                    if (name == "Quantity")
                    {
                        if (!this.Quantity_Validating(m_quantity))
                        {
                            result = "The given value is not valid. Quantity >= 2.";
                        }
                    }
                    else if (name == "Distance")
                    {
                        if (!this.Spacing_Validating(m_distance))
                        {
                            result = "Invalid Spacing. Spacing > 0.0";
                        }
                    }
                    return result;
                }
            }
            private bool Quantity_Validating(int value)
            {
                return value >= 2;
            }

            private bool Spacing_Validating(double value)
            {
                // Hands the greater-than-zero test to BrareRio.Utils.Math.isGreater.
                return BrareRio.Utils.Math.isGreater(value, 0.0);
            }

            /// <summary>
            /// Lengths and angles are stored in the numeric form produced by UnitFormatUtils, while
            /// the bound string properties format and parse them on each access.
            /// </summary>
            int m_selectedRebarTypeIndex;
            double m_distance;
            double m_angle;
            double m_offset;
            int m_quantity;
            [NonSerialized()]
            Units m_units;
            [NonSerialized()]
            List<RebarBarType> m_rebarTypes;
            /// <summary>
            /// Backing field for UseQuantity. Setting it directly raises no change notification.
            /// </summary>
            public bool m_useQuantity;
        }
    }
}
