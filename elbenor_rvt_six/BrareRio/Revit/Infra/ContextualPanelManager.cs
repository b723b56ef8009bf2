using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Shows each button of the contextual panel while the selection is of its command's kind, and
    /// the panel while one of its buttons is shown.
    /// </summary>
    public sealed class ContextualPanelManager
    {
        private const string c_panelName = "SIX_CONTEXTUAL_PANEL";
        private const string c_offsetsButton = "SIX_CONTEXTUAL_OFFSETS_OVERRIDES";
        private const string c_accuracyButton = "SIX_CONTEXTUAL_PANEL_ACCURACY_OVERRIDES";

        /// <summary>
        /// The selection filters the contextual commands take their one preselected element with, by
        /// the name of their button.
        /// </summary>
        private static readonly Dictionary<string, Func<ISelectionFilter>> s_commandFilters = new Dictionary<string, Func<ISelectionFilter>>
        {
            { "SIX_CONTEXTUAL_EDIT_AXIS", () => new AxisModeler.AxisSelectionFilter() },
            { "SIX_CONTEXTUAL_EDIT_COMPONENT", () => new EditComponent.ComponentSelectionFilter(true) },
            { "SIX_CONTEXTUAL_EDIT_GIRDER_SYSTEM", () => new EditGirderSystem.SpanSelectionFilter() },
            { "SIX_CONTEXTUAL_EDIT_BEAMS_SYSTEM", () => new CrerateBeamsSystem.BeamInSpanSelectionFilter() },
            { "SIX_CONTEXTUAL_EDIT_COMPONENTARRAY", () => new EditComponentArray.ComponentArraySelectionFilter() },
            { "SIX_CONTEXTUAL_EDIT_SUBSTRUCTURE", () => new EditSubstructureCmd.SubstructureSelectionFilter() },
        };

        private static ContextualPanelManager s_instance;

        private UIControlledApplication m_application;
        private RibbonPanel m_panel;

        public static ContextualPanelManager Instance => s_instance ?? (s_instance = new ContextualPanelManager());

        private ContextualPanelManager() { }

        public void Initiallize(UIControlledApplication application)
        {
            if (m_application != null)
                m_application.Idling -= onIdling;
            m_application = application;
            m_panel = null;
            m_application.Idling += onIdling;
        }

        /// <summary>
        /// Whether the button of this name is shown for the selected elements: the offsets overrides
        /// take beams of a beams system (one or several), every other command one element its filter
        /// accepts; the accuracy overrides are stored on an element that one of the others takes.
        /// </summary>
        internal static bool isShownFor(string buttonName, IList<Element> selected)
        {
            if (buttonName == c_offsetsButton)
                return selected.Any() && selected.All(new CrerateBeamsSystem.BeamInSpanSelectionFilter().AllowElement);
            if (selected.Count != 1)
                return false;
            if (buttonName == c_accuracyButton)
                return s_commandFilters.Keys.Any(name => isShownFor(name, selected));
            return s_commandFilters.TryGetValue(buttonName, out var filter) && filter().AllowElement(selected[0]);
        }

        private void onIdling(object sender, IdlingEventArgs args)
        {
            // The panel exists once the ribbon is built, in whichever tab the start created; it is
            // kept once found.
            if (m_panel == null)
                m_panel = ExternalApplicationBase.s_createdRibbonTabNames
                    .SelectMany(tab => tab == null ? m_application.GetRibbonPanels(Tab.AddIns) : m_application.GetRibbonPanels(tab))
                    .FirstOrDefault(p => p.Name == c_panelName);
            if (m_panel == null)
                return;
            var uiDocument = (sender as UIApplication)?.ActiveUIDocument;
            var selected = uiDocument == null ? new List<Element>()
                : uiDocument.Selection.GetElementIds().Select(id => uiDocument.Document.GetElement(id)).ToList();
            var items = m_panel.GetItems();
            foreach (var item in items)
                item.Visible = isShownFor(item.Name, selected);
            m_panel.Visible = items.Any(item => item.Visible);
        }
    }
}
