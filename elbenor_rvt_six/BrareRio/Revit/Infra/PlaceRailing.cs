using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.Revit.Infra.Dialogs;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Places a railing along the picked edges: panels laid out by the dialog's rule between end
    /// posts, generated into one family placed in the model.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class PlaceRailing : AdaptiveComponentOnEdge<Railing.RailingLocation>
    {
        private RailingData m_data;

        /// <summary>
        /// The railing families: panels (two placement points) and posts (one), with the default
        /// railing families loaded.
        /// </summary>
        protected override List<Family> getAdaptiveFamilies()
        {
            var families = m_revitDocument.getAdaptiveFamilies(2, (n, maxN) => n >= 1 && n <= maxN);
            var defaults = InfraExtension.getRailingFamilyNames();
            if (defaults != null)
                families.AddRange(AxisComponentCreator.getDefaultFamilies(m_revitDocument, families, defaults) ?? new List<Family>());
            return families;
        }

        /// <summary>
        /// The panel is the component's family; the post is added after it in select.
        /// </summary>
        protected override FamilyInteractionData getFamilyData(List<Family> families)
        {
            var dlg = new RailingWindow(families);
            WindowHandle.setRevitAsOwner(dlg);
            if (dlg.ShowDialog() != true)
                return null;

            m_data = dlg.getData();
            m_interpolationDistance = m_data.InterpolationDistance;
            return m_data.Panel;
        }

        protected override Result select(ref string message)
        {
            var ret = base.select(ref message);
            if (ret == Result.Succeeded && m_data.Post.SelectedFamily != null)
                m_componentFamilies.Add(new AdaptiveFamily { Family = m_data.Post.SelectedFamily, Parameters = m_data.Post.FamilyParameters });
            return ret;
        }

        protected override AdaptiveComponentOnCurve<Railing.RailingLocation> createComponent(List<AxisSection> sections, List<Tuple<string, string>> components)
        {
            return new Railing(m_curve, m_edgs, components[0], components.Count > 1 ? components[1] : null, sections,
                m_data.Layout.toDistributionRule(), m_data.OffsetValue, m_data.IndentValue, m_data.UseRepeater, m_data.HostReference);
        }

        protected override string getComponentName() => "Railing";
    }
}
