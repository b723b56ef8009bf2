using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Shows the contextual panel while exactly one element is selected, the element its edit
    /// commands act on, and hides it otherwise.
    /// </summary>
    public sealed class ContextualPanelManager
    {
        private const string c_panelName = "SIX_CONTEXTUAL_PANEL";

        private static ContextualPanelManager s_instance;

        private UIControlledApplication m_application;

        public static ContextualPanelManager Instance => s_instance ?? (s_instance = new ContextualPanelManager());

        private ContextualPanelManager() { }

        public void Initiallize(UIControlledApplication application)
        {
            if (m_application != null)
                m_application.Idling -= onIdling;
            m_application = application;
            m_application.Idling += onIdling;
        }

        private void onIdling(object sender, IdlingEventArgs args)
        {
            // The panel exists once the ribbon is built, in whichever tab the start created.
            var panel = ExternalApplicationBase.s_createdRibbonTabNames
                .SelectMany(tab => tab == null ? m_application.GetRibbonPanels(Tab.AddIns) : m_application.GetRibbonPanels(tab))
                .FirstOrDefault(p => p.Name == c_panelName);
            if (panel == null)
                return;
            var uiDocument = (sender as UIApplication)?.ActiveUIDocument;
            panel.Visible = uiDocument != null && uiDocument.Selection.GetElementIds().Count == 1;
        }
    }
}
