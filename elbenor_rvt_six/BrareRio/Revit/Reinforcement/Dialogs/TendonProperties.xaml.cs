/*
 * Holds the tendon dialog settings in a WPF user control bound to a TendonPropertiesItem. The item
 * records the chosen bar type, whether a single bar or a set is placed, and whether a tendon or
 * plain rebar is created. Each of these pairs is stored as one bool, with a read-only
 * complementary property for the opposite choice. The item loads the current document's
 * RebarBarType element types sorted by diameter and resolves the selected index to a type, falling
 * back to the first type when the index is out of range. The item raises no change notifications,
 * so values changed in code after binding are not pushed to the controls.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Xaml;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;

namespace BrareRio.Revit.Reinforcement.Dialogs
{
    /// <summary>
    /// Interaction logic for TendonProperties.xaml
    /// </summary>
    public partial class TendonProperties : UserControl
    {
        private TendonPropertiesItem m_data;
        public TendonProperties()
        {
            InitializeComponent();
            // A default item, which setData replaces when a caller supplies stored settings.
            m_data = new TendonPropertiesItem();
            DataContext = m_data;
        }

        public TendonPropertiesItem getData()
        {
            return m_data;
        }

        /// <summary>
        /// Rebinds to the given item without copying it, so the control edits that object in place.
        /// </summary>
        public void setData(TendonPropertiesItem data)
        {
            m_data = data;
            DataContext = m_data;
        }

        /// <summary>
        /// Serializable, but the bar type list is excluded, so the list is fetched again on first
        /// access after deserialization or copying.
        /// </summary>
        [Serializable]
        public class TendonPropertiesItem
        {
            public TendonPropertiesItem()
            {
                SelectedRebarTypeIndex = 0;
                // By default a single tendon is created.
                this.Single = true;
                this.CreateTendon = true;
                m_rebarTypes = findRebarTypes();
            }

            /// <summary>
            /// Copies the arrangement, kind and bar type index; the list is reloaded on first use.
            /// </summary>
            public TendonPropertiesItem(TendonPropertiesItem other)
            {
                m_selectedRebarTypeIndex = other.m_selectedRebarTypeIndex;
                Single = other.Single;
                CreateTendon = other.CreateTendon;
            }

            /// <summary>
            /// Collects every non-null RebarBarType element type of the current document, sorted by
            /// BarDiameter from smallest up, or returns an empty list if there are none.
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
            /// Returns null when the document has no bar types, and an out-of-range index resolves
            /// to the smallest bar type.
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
            public bool Single
            {
                get
                {
                    return m_single;
                }
                set
                {
                    m_single = value;
                }
            }
            /// <summary>
            /// Read-only complement of Single, for binding the opposite choice. It has no setter,
            /// so only Single carries the value back.
            /// </summary>
            public bool Set
            {
                get
                {
                    return !m_single;
                }
            }

            public bool CreateTendon
            {
                get
                {
                    return m_tendon;
                }
                set
                {
                    m_tendon = value;
                }
            }
            /// <summary>
            /// Read-only complement of CreateTendon. It has no setter, so only CreateTendon carries
            /// the choice back.
            /// </summary>
            public bool CreateRebar
            {
                get
                {
                    return !m_tendon;
                }
            }

            /// <summary>
            /// Returns 0 while the list is not loaded yet, as right after the copy constructor, and
            /// whenever the stored index lies outside the list. The raw index is kept, so it
            /// applies again once a long enough list is loaded.
            /// </summary>
            public int SelectedRebarTypeIndex
            {
                get
                {
                    if (m_selectedRebarTypeIndex >= 0 && m_rebarTypes != null && m_selectedRebarTypeIndex < m_rebarTypes.Count)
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

            int m_selectedRebarTypeIndex;
            [NonSerialized()]
            List<RebarBarType> m_rebarTypes;
            private bool m_single;
            private bool m_tendon;
        }
    }
}
