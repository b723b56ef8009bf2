/*
 * Shows a dialog that edits one AxisFromCurveData object. The object is wrapped in an
 * AxisFromCurveItem that serves as the DataContext, and the same data is handed to the
 * AxisConfigurator control, so both work on one instance.
 */
using System.Windows;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    ///     Interaktionslogik für AxisFromCurveWindow.xaml
    /// </summary>
    public partial class AxisFromCurveWindow : InfraWindowBase
    {
        #region private members

        private AxisFromCurveItem m_data;

        #endregion

        /// <summary>
        ///     Constructor
        /// </summary>
        public AxisFromCurveWindow(AxisFromCurveData source = null)
        {
            // A passed-in source is wrapped, not copied, so edits made in the dialog change the
            // caller's object.
            m_data = source == null ? new AxisFromCurveItem() : new AxisFromCurveItem(source);
            Initialize();
            DataContext = m_data;
            AxisConfigurator.Data = m_data.AxisFromCurve;
        }

        /// <summary>
        ///     Implementierung der abstrakten Methode Initialize Component
        /// </summary>
        protected override void DelegateInitializeComponent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the live wrapper, so it holds whatever was edited in the dialog.
        /// </summary>
        public AxisFromCurveItem getData()
        {
            return m_data;
        }

        public class AxisFromCurveItem
        {
            public AxisFromCurveData AxisFromCurve { get; set; }

            public AxisFromCurveItem()
            {
                // Defaults used when nothing is passed: both update flags are off and the mode
                // starts at horizontal projection.
                AxisFromCurve = new AxisFromCurveData
                {
                    CanUpdate = false,
                    UpdateExisting = false,
                    SelectedMode = ParametrizationMode.HorizontalProjection
                };
            }

            public AxisFromCurveItem(AxisFromCurveData other)
            {
                AxisFromCurve = other;
            }
        }
    }
}
