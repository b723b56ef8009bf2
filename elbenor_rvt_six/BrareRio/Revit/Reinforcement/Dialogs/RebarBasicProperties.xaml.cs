/*
 * Holds the bar type and extra offset chosen in a WPF rebar dialog, using a serializable data item
 * that the control binds to as its DataContext. The item loads the document's rebar bar types
 * sorted by bar diameter and stores only an index into that list. The list and the project units
 * are rebuilt from the active Revit document whenever they are missing, for example after copying
 * or deserialization. Callers read the result through getData and can swap in a stored item with
 * setData.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BrareRio.Revit.Reinforcement.Dialogs
{
    /// <summary>
    /// Interaction logic for RebarBasicProperties.xaml
    /// </summary>
    public partial class RebarBasicProperties : UserControl
    {
        /// <summary>
        /// Only the index, offset and First/Last flags are serialized, because units and bar types
        /// are document objects.
        /// </summary>
        [Serializable]
        public class RebarBasicPropertiesItem
        {
            int m_selectedRebarTypeIndex;
            double m_offset;
            [NonSerialized]
            Units m_units;
            [NonSerialized]
            List<RebarBarType> m_rebarTypes;

            public int SelectedRebarTypeIndex
            {
                get
                {
                    // An index outside the loaded list reads as 0, and so does any index while the
                    // list is not loaded. For example, index 5 with three bar types returns 0.
                    if(m_selectedRebarTypeIndex >= 0 &&
                       m_rebarTypes != null &&
                       m_selectedRebarTypeIndex < m_rebarTypes.Count)
                        return m_selectedRebarTypeIndex;

                    return 0;
                }
                set
                {
                    m_selectedRebarTypeIndex = value;
                }
            }


            /// <summary>
            /// Needs an open Revit document, because it reads the document's units and bar types
            /// straight away.
            /// </summary>
            public RebarBasicPropertiesItem()
            {
                m_units = BrareRio.Application.Instance.RevitDocument.GetUnits();
                SelectedRebarTypeIndex = 0;
                m_offset = 0.0;
                First = true;
                Last = true;
                m_rebarTypes = findRebarTypes();
            }
            /// <summary>
            /// Copies the units, selected index, offset and First/Last. The bar type list reloads
            /// when it is first accessed.
            /// </summary>
            public RebarBasicPropertiesItem(RebarBasicPropertiesItem other)
            {
                m_units = other.m_units;
                m_selectedRebarTypeIndex = other.m_selectedRebarTypeIndex;
                m_offset = other.m_offset;
                First = other.First;
                Last = other.Last;
            }
            /// <summary>
            /// Text shown in the project's length units. A value that fails to parse leaves the
            /// offset as it was.
            /// </summary>
            public string Offset
            {
                get
                {
                    // m_offset is held in Revit's internal length units and formatted with the
                    // project's length settings.
                    return UnitFormatUtils.Format(getUnits(), UnitType.UT_Length, m_offset, true, true);
                }
                set
                {
                    if (UnitFormatUtils.TryParse(getUnits(), UnitType.UT_Length, value, out double offset))
                        m_offset = offset;
                }
            }

            private List<RebarBarType> findRebarTypes()
            {
                List<RebarBarType> barTypes = new List<RebarBarType>();

                var barTypeCollector = new FilteredElementCollector(BrareRio.Application.Instance.RevitDocument);
                barTypeCollector
                         .OfClass(typeof(RebarBarType))
                         .WhereElementIsElementType();

                foreach (RebarBarType bar in barTypeCollector)
                {
                    if (bar == null) continue;

                    barTypes.Add(bar);
                }

                if(barTypes.Any())
                {
                    // Sorting makes index 0 the bar type with the smallest diameter, which is the
                    // one a fresh item selects.
                    barTypes = barTypes.OrderBy(bar => bar.BarDiameter).ToList();
                }
                return barTypes;
            }
            public RebarBarType SelectedRebarType
            {
                get
                {
                    // Both this getter and RebarTypeSource refill the list, so either one can be
                    // the first access.
                    if (m_rebarTypes == null)
                        m_rebarTypes = findRebarTypes();

                    // A document with no bar types yields null, so callers must handle the case
                    // where nothing is selected.
                    if (!m_rebarTypes.Any()) return null;

                    // The list is loaded before the index is read, so the bounds check in
                    // SelectedRebarTypeIndex sees the real count.
                    return m_rebarTypes[SelectedRebarTypeIndex];
                }
            }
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

            public double AdditionalOffset
            {
                get
                {
                    // Raw value in internal units, unlike the formatted Offset string.
                    return m_offset;
                }
            }

            public bool First { get; set; }
            public bool Last { get; set; }
            
            public Autodesk.Revit.DB.Units getUnits()
            {
                // Units are cached on first use and are null after deserialization, so this call
                // refills them from the current document.
                if (m_units == null)
                    m_units = BrareRio.Application.Instance.RevitDocument.GetUnits();

                return m_units;
            }
        }

        RebarBasicPropertiesItem m_data;

        public RebarBasicProperties()
        {
            InitializeComponent();
            m_data = new RebarBasicPropertiesItem();
            // The item is the binding source, so edits in the control land directly in m_data.
            this.DataContext = m_data;
        }
        public RebarBasicPropertiesItem getData()
        {
            return m_data;
        }
        public void setData(RebarBasicPropertiesItem data)
        {
            m_data = data;
            // Replacing the DataContext rebinds the control to the new item, and the previous item
            // stops receiving edits.
            this.DataContext = m_data;
        }
    }
}
