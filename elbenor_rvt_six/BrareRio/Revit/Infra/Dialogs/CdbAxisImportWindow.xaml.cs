/*
 * Shows a dialog for importing axes. A CdbAxisImportImportItem wraps either the caller's
 * CdbAxisImportData or a fresh default and is bound as the DataContext. Its data object is also
 * handed to the CdbAxisReader control, so the bindings and the reader share one instance.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    ///     Interaktionslogik für CdbAxisImportWindow.xaml
    /// </summary>
    public partial class CdbAxisImportWindow : InfraWindowBase
    {
        #region private members

        private CdbAxisImportImportItem m_data;

        #endregion

        /// <summary>
        ///     Constructor
        /// </summary>
        public CdbAxisImportWindow(CdbAxisImportData source = null)
        {
            // A passed-in source is kept by reference, so changes made through the dialog or the
            // reader appear in the caller's object.
            m_data = source == null ? new CdbAxisImportImportItem() : new CdbAxisImportImportItem(source);
            Initialize();
            DataContext = m_data;
            CdbAxisReader.Data = m_data.CdbData;
        }

        /// <summary>
        ///     Implementierung der abstrakten Methode Initialize Component
        /// </summary>
        protected override void DelegateInitializeComponent()
        {
            InitializeComponent();
        }

        public CdbAxisImportImportItem getData()
        {
            return m_data;
        }

        public class CdbAxisImportImportItem
        {
            public CdbAxisImportData CdbData { get; set; }

            public CdbAxisImportImportItem()
            {
                // The default starts with an empty alignment collection and with CanUpdate on,
                // unlike the axis-from-curve default, while UpdateExisting stays off.
                CdbData = new CdbAxisImportData
                {
                    Alignments = new ObservableCollection<CdbAxisReader.AxisSourceData>(),
                    CanUpdate = true,
                    UpdateExisting = false,
                };
            }

            public CdbAxisImportImportItem(CdbAxisImportData other)
            {
                CdbData = other;
            }
        }
    }
}
