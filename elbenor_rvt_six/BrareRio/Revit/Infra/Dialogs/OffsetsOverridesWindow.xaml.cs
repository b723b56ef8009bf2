namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Asks whether the selected beams override the offsets of their span, and with which offsets.
    /// </summary>
    public partial class OffsetsOverridesWindow : InfraWindowBase
    {
        /// <summary>
        /// The offsets shown in the window and whether they override the span's.
        /// </summary>
        public class OffsetsOverridesItem
        {
            public OffsetsOverridesItem(LinearOffsetsData offsets)
            {
                OffsetsData = offsets;
                Overrides = true;
            }

            public bool Overrides { get; set; }

            public LinearOffsetsData OffsetsData { get; set; }
        }

        private readonly OffsetsOverridesItem m_data;

        public OffsetsOverridesWindow(OffsetsOverridesItem data)
        {
            m_data = data;
            Initialize();
            DataContext = m_data;
            OffsetsItem.Data = m_data.OffsetsData;
        }

        protected override void DelegateInitializeComponent()
        {
            InitializeComponent();
        }

        public OffsetsOverridesItem getData()
        {
            return m_data;
        }
    }
}
