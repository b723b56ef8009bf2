using Autodesk.Revit.UI;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Asks for the settings of an unfolded section. The window hides itself while the user picks
    /// elements, so it is closed only once IsClosed says so.
    /// </summary>
    public partial class UnfoldedSectionWindow : InfraWindowBase
    {
        /// <summary>
        /// The settings shown in the window.
        /// </summary>
        public class UnfoldedSectionItem
        {
            public UnfoldedSectionData UnfoldedSection { get; set; }
        }

        private readonly UnfoldedSectionItem m_data;

        /// <summary>
        /// Without default data the window starts from the defaults of a whole alignment.
        /// </summary>
        public UnfoldedSectionWindow(UIDocument uiDocument, UnfoldedSectionData defaultData)
        {
            m_data = new UnfoldedSectionItem { UnfoldedSection = defaultData ?? new UnfoldedSectionData() };
            Initialize();
            DataContext = m_data;
            UnfoldedSection.Data = m_data.UnfoldedSection;
            Closed += (s, e) => IsClosed = true;
        }

        public bool IsClosed { get; private set; }

        protected override void DelegateInitializeComponent()
        {
            InitializeComponent();
        }

        public UnfoldedSectionItem getData()
        {
            return m_data;
        }
    }
}
