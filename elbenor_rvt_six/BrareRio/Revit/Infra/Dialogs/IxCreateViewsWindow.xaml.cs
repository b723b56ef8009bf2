/*
 * Builds a dialog that collects view-creation settings in an IxViewCreatorData, optionally seeded
 * from an existing ShopDrawingCreatorData. The constructor loads the source before calling
 * Initialize and setting the binding, then hands the same data object to ViewCreator. getData
 * returns the wrapper, and the wrapper's RawData passes the call on to the wrapped data's RawData.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis.Import;
using BrareRio.Revit.Dialogs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaktionslogik für IxCreateViewsWindow.xaml
    /// </summary>
    public partial class IxCreateViewsWindow : InfraWindowBase
    {
        private Autodesk.Revit.UI.UIDocument m_UIDocument;
        private IxViewCreatorItem m_data;

        public IxCreateViewsWindow(Autodesk.Revit.UI.UIDocument uiDoc, ShopDrawingCreatorData source = null)
        {
            m_UIDocument = uiDoc;
            m_data = new IxViewCreatorItem();
            // A null source leaves the values created by the parameterless IxViewCreatorData
            // constructor.
            if (source != null) m_data.IxViewCreator.load(source);
            Initialize();
            this.DataContext = m_data;
            // ViewCreator receives the same instance that the wrapper holds, so edits made through
            // it show up in getData's result.
            ViewCreator.Data = m_data.IxViewCreator;
        }

        protected override void DelegateInitializeComponent()
        {
            InitializeComponent();
        }

        public IxCreateViewsWindow.IxViewCreatorItem getData()
        {
            return m_data;            
        }

        public class IxViewCreatorItem
        {
            /// <summary>
            /// Captures the complete factory data
            /// </summary>
            public IxViewCreatorData IxViewCreator { get; set; }

            public IxViewCreatorItem()
            {
                IxViewCreator = new IxViewCreatorData();
            }

            /// <summary>
            /// Shares the given data object instead of creating a new one.
            /// </summary>
            public IxViewCreatorItem(IxViewCreatorData other)
            {
                IxViewCreator = other;
            }

            public ShopDrawingStationing RawData()
            {
                return this.IxViewCreator.RawData();
            }
        }
    }
}
