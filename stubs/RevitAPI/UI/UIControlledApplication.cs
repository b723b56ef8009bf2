// Stand-in for the Revit API: the host as an add-in sees it while starting; it records the ribbon
// tabs and panels that are created.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public class UIControlledApplication
    {
        private const string c_addInsTab = "Add-Ins";
        private readonly List<KeyValuePair<string, RibbonPanel>> m_panels = new List<KeyValuePair<string, RibbonPanel>>();
        private readonly List<string> m_tabs = new List<string> { c_addInsTab };

        public UIControlledApplication(ControlledApplication application) { ControlledApplication = application; }

        public ControlledApplication ControlledApplication { get; }

        /// <summary>
        /// Never raised in this stub, unlike Revit, which raises it over and over while the host is
        /// idle.
        /// </summary>
        public event EventHandler<IdlingEventArgs> Idling;

        /// <summary>Raised when the host's active view changes.</summary>
        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        {
            add => ControlledApplication.m_viewActivated += value;
            remove => ControlledApplication.m_viewActivated -= value;
        }

        public IList<string> RibbonTabNames => m_tabs.AsReadOnly();

        public void CreateRibbonTab(string tabName)
        {
            if (string.IsNullOrEmpty(tabName) || m_tabs.Contains(tabName))
                throw new ArgumentException("The tab name is empty or already in use.", nameof(tabName));
            m_tabs.Add(tabName);
        }

        public RibbonPanel CreateRibbonPanel(Tab tab, string panelName) => CreateRibbonPanel(c_addInsTab, panelName);

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!m_tabs.Contains(tabName))
                throw new ArgumentException("No tab named " + tabName + ".", nameof(tabName));
            // Panel names are not checked here; Revit throws when the tab already holds a panel of
            // that name.
            var panel = new RibbonPanel(panelName);
            m_panels.Add(new KeyValuePair<string, RibbonPanel>(tabName, panel));
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(Tab tab) => GetRibbonPanels(c_addInsTab);

        public List<RibbonPanel> GetRibbonPanels(string tabName) => m_panels.Where(p => p.Key == tabName).Select(p => p.Value).ToList();
    }
}
