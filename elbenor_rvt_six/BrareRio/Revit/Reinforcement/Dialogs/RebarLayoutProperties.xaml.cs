/*
 * Edits one rebar distribution rule in a WPF dialog: the layout rule, the justification, a spacing
 * distance and a bar count, all held in a serializable item that the control binds to. The item
 * can start from defaults, from another item or from a geometry DistributionRule, and
 * toDistributionRule writes its state back into a new rule. Property-change events keep the
 * spacing and quantity fields in step with the chosen rule. IDataErrorInfo flags a count below 2
 * or a spacing that is not above zero. When the layout combo box changes selection, the control
 * switches UseQuantity, which also refreshes UseSpacing.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrareRio.Revit.Reinforcement.Dialogs
{
    /// <summary>
    /// Interaction logic for RebarLayoutProperties.xaml
    /// </summary>
    public partial class RebarLayoutProperties : UserControl
    {
        /// <summary>
        /// The change event and the units are left out of serialization, and getUnits restores the
        /// units from the active document when they are needed.
        /// </summary>
        [Serializable]
        public class RebarLayoutItem : INotifyPropertyChanged, IDataErrorInfo
        {
            double m_distance;
            int m_quantity;
            Visibility m_justificationVisibility;

            [field: NonSerialized]
            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(String info)
            {
                // Skipped when nothing is subscribed, such as before the control binds.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
            }

            [NonSerialized]
            Units m_units;


            public bool m_useQuantity;
            public bool UseQuantity
            {
                get
                {
                    return m_useQuantity;
                }

                set
                {
                    m_useQuantity = value;
                    NotifyPropertyChanged("UseQuantity");
                    // UseSpacing has no setter of its own, so its change is raised here, where the
                    // quantity mode switches.
                    NotifyPropertyChanged("UseSpacing");
                }
            }
            public bool UseSpacing
            {
                get
                {
                    // Derived from the layout rule rather than from m_useQuantity: spacing applies
                    // unless the rule is FixedNumber or None.
                    return SelectedLayoutRule != SpacingRuleLayout.FixedNumber &&
                        SelectedLayoutRule != SpacingRuleLayout.None;
                }
            }
            /// <summary>
            /// Rule choices for the item; SelectedLayoutRule accepts only values found in this
            /// list.
            /// </summary>
            public ObservableCollection<SpacingRuleLayout> SpacingRuleItems { get; set; } =
                new ObservableCollection<SpacingRuleLayout>()
                {
                    SpacingRuleLayout.MaximumSpacing,
                    SpacingRuleLayout.MinimumSpacing,
                    SpacingRuleLayout.FixedDistance,
                    SpacingRuleLayout.FixedNumber
                };
            public ObservableCollection<SpacingRuleJustification> JustificationRuleItems { get; set; } =
                new ObservableCollection<SpacingRuleJustification>()
                {
                    SpacingRuleJustification.Beginning,
                    SpacingRuleJustification.Center,
                    SpacingRuleJustification.End
                };

            public RebarLayoutItem()
            {
                m_units = BrareRio.Application.Instance.RevitDocument.GetUnits();

                // The field initializers have already filled SpacingRuleItems at this point, which
                // the SelectedLayoutRule setter searches.
                SelectedLayoutRule = SpacingRuleLayout.MaximumSpacing;
                SelectedJustification = SpacingRuleJustification.Center;
                m_quantity = 2;
                // The default spacing is one metre stored in Revit's internal feet, about 3.2808.
                m_distance = UnitUtils.Convert(1.0, DisplayUnitType.DUT_METERS, DisplayUnitType.DUT_DECIMAL_FEET);
                UseQuantity = false;
                // Justification stays collapsed for a fresh item; only the DistributionRule
                // constructor makes it visible.
                m_justificationVisibility = Visibility.Collapsed;
            }
            public RebarLayoutItem(RebarLayoutItem other)
            {
                // The copy shares units with the source item but gets its own default choice
                // lists.
                SelectedLayoutRule = other.SelectedLayoutRule;
                SelectedJustification = other.SelectedJustification;
                m_quantity = other.m_quantity;
                m_distance = other.m_distance;
                m_units = other.m_units;
                m_useQuantity = other.m_useQuantity;
                m_justificationVisibility = other.m_justificationVisibility;
            }
            public RebarLayoutItem(BrareRio.Revit.Geometry.DistributionRule other, bool useSingle = true)
            {
                SelectedLayoutRule = other.LayoutRule;
                SelectedJustification = other.JustificationRule;
                m_quantity = other.NumberOfItems;
                m_distance = other.Distance;
                m_units = BrareRio.Application.Instance.RevitDocument.GetUnits();
                // Quantity mode is on only for a FixedNumber rule, matching what
                // ComboBox_SelectionChanged sets.
                m_useQuantity = other.LayoutRule == SpacingRuleLayout.FixedNumber;
                m_justificationVisibility = Visibility.Visible;

                // useSingle extends the layout choices with None.
                if(useSingle)
                {
                    SpacingRuleItems = new ObservableCollection<SpacingRuleLayout>()
                    {
                        SpacingRuleLayout.MaximumSpacing,
                        SpacingRuleLayout.MinimumSpacing,
                        SpacingRuleLayout.FixedDistance,
                        SpacingRuleLayout.FixedNumber,
                        SpacingRuleLayout.None
                    };
                }
            }
            public string Distance
            {
                get
                {
                    // Formatted in the project's length units from the internal value.
                    return UnitFormatUtils.Format(getUnits(), UnitType.UT_Length, m_distance, true, true);
                }
                set
                {
                    UnitFormatUtils.TryParse(getUnits(), UnitType.UT_Length, value, out m_distance);
                    // The notification fires whether or not parsing succeeds, so the binding
                    // re-reads the formatted value.
                    NotifyPropertyChanged("Distance");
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
                    // int.TryParse stores 0 when the text is not an integer, and 0 then fails the
                    // Quantity rule below; for example, "abc" becomes 0 and shows the error.
                    int.TryParse(value, out m_quantity);
                    NotifyPropertyChanged("Quantity");
                }
            }
            public Visibility JustificationVisibility
            {
                get
                {
                    return m_justificationVisibility;
                }
                set
                {
                    m_justificationVisibility = value;
                    NotifyPropertyChanged("JustificationVisibility");
                }
            }

            SpacingRuleLayout m_SelectedSpacingRule;
            SpacingRuleJustification m_SelectedJustification;

            public SpacingRuleLayout SelectedLayoutRule
            {
                get
                {
                    return m_SelectedSpacingRule;
                }

                set
                {
                    // A value absent from SpacingRuleItems becomes the enum's default value,
                    // because FirstOrDefault finds no match.
                    m_SelectedSpacingRule = SpacingRuleItems.FirstOrDefault(it => it == value);

                    NotifyPropertyChanged("SelectedSpacingRule");
                }
            }
            public SpacingRuleJustification SelectedJustification
            {
                get
                {
                    return m_SelectedJustification;
                }

                set
                {
                    // The same rule applies here against JustificationRuleItems.
                    m_SelectedJustification = JustificationRuleItems.FirstOrDefault(it => it == value);

                    NotifyPropertyChanged("SelectedJustification");
                }
            }

            /// <summary>
            /// Spacing and Number expose the raw stored values: feet for the spacing, and the count
            /// as last parsed.
            /// </summary>
            public double Spacing
            {
                get
                {
                    return m_distance;
                }
            }

            public int Number
            {
                get
                {
                    return m_quantity;
                }
            }

            public Autodesk.Revit.DB.Units getUnits()
            {
                // Null after deserialization or when the source item had none, and refilled here
                // from the current document.
                if (m_units == null)
                    m_units = BrareRio.Application.Instance.RevitDocument.GetUnits();

                return m_units;
            }
            /// <summary>
            /// Both the distance and the count are copied, whatever the layout rule.
            /// </summary>
            public BrareRio.Revit.Geometry.DistributionRule toDistributionRule()
            {
                BrareRio.Revit.Geometry.DistributionRule rule = new Geometry.DistributionRule
                {
                    Distance = m_distance,
                    JustificationRule = SelectedJustification,
                    LayoutRule = SelectedLayoutRule,
                    NumberOfItems = Number
                };

                return rule;
            }

            public string Error
            {
                // There is no item-level error; validation is done per property through the
                // indexer.
                get { return null; }
            }

            /// <summary>
            /// WPF queries this with a bound property name, and any name other than Quantity or
            /// Distance has no error (null).
            /// </summary>
            public string this[string name]
            {
                get
                {
                    string result = null;
                    if (name == "Quantity")
                    {
                        // Checks the stored integer, so an entry of "1" or of unparseable text
                        // fails because the quantity is below 2.
                        if (!Quantity_Validating(m_quantity))
                        {
                            result = "The given value is not valid. Quantity >= 2.";
                        }
                    }
                    else if (name == "Distance")
                    {
                        // Uses the stored internal value, so a zero or negative spacing is
                        // rejected.
                        if (!Spacing_Validating(m_distance))
                            result = "Invalid Spacing. Spacing > 0.0";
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
                return BrareRio.Utils.Math.isGreater(value, 0.0);
            }
        }
        RebarLayoutItem m_data;

        public RebarLayoutProperties()
        {
            InitializeComponent();
            m_data = new RebarLayoutItem();
            // The starting item needs an open Revit document for its units.
            this.DataContext = m_data;
        }
        public RebarLayoutProperties(RebarLayoutItem data)
        {
            InitializeComponent();
            m_data = data;
            // The given item itself becomes the binding source, not a copy, so edits show up in
            // it.
            this.DataContext = m_data;
        }

        public RebarLayoutItem getData()
        {
            return m_data;
        }
        public void setData(RebarLayoutItem data)
        {
            m_data = data;
            // Rebinds the control to another item, and the old one stops receiving edits.
            this.DataContext = m_data;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs after a layout selection and switches to quantity input only for FixedNumber;
            // the UseQuantity setter also refreshes UseSpacing.
            m_data.UseQuantity = m_data.SelectedLayoutRule == SpacingRuleLayout.FixedNumber;
        }
    }
}
