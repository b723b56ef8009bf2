/*
 * Wraps a LandXmlImportData in a LandXmlImportItem, which serves as the window's binding context.
 * The same data object is also handed to the LandXmlReader control. Either caller-supplied data is
 * used as is, or an empty default set is created.
 */
using BrareRio.Geometry;
using System.Collections.ObjectModel;
using System.Windows;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaktionslogik für LandXmlImportWindow.xaml
    /// </summary>
    public partial class LandXmlImportWindow : InfraWindowBase
    {
        private LandXmlImportItem m_data;

        public LandXmlImportWindow(LandXmlImportData source = null)
        {
            // With a source, the item holds that same instance, not a copy, so edits made in the
            // dialog land in the caller's object.
            m_data = source == null ? new LandXmlImportItem() : new LandXmlImportItem(source);
            Initialize();
            DataContext = m_data;
            // The bindings and the reader control share one LandXmlImportData, so changes from
            // either side are seen by both.
            this.LandXmlReader.Data = m_data.LandXmlData;
        }

        protected override void DelegateInitializeComponent()
        {
            InitializeComponent();
        }

        public LandXmlImportItem getData()
        {
            // Returns the same item used as DataContext, so the caller gets whatever the bindings
            // and reader wrote into it.
            return m_data;
        }

        public class LandXmlImportItem
        {
            public LandXmlImportItem()
            {
                // Defaults for a fresh import: an empty alignment list, updating allowed, existing
                // elements not updated.
                LandXmlData = new LandXmlImportData()
                {
                    Alignments = new ObservableCollection<LandXmlAlignmentNode>(),
                    CanUpdate = true,
                    UpdateExisting = false
                };
            }

            public LandXmlImportItem(LandXmlImportData other)
            {
                LandXmlData = other;
            }

            public LandXmlImportData LandXmlData { get; set; }
        }
    }
}
