using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using BrareRio.Analysis;
using BrareRio.Revit.Infra.Dialogs;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Places a parapet along the picked deck edges: the parapet profile chosen in the dialog is
    /// set at each section of the deck and lofted into one family, placed in the model.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class PlaceParapets : AdaptiveComponentOnEdge<Parapet.ParapetLocation>
    {
        /// <summary>
        /// The parapet profiles: adaptive families of three placement points (one on the edge, one
        /// at the far end of each deck edge meeting there), with the default profiles loaded.
        /// </summary>
        protected override List<Family> getAdaptiveFamilies()
        {
            var families = m_revitDocument.getAdaptiveFamilies(3);
            var defaults = InfraExtension.getParapetFamilyName();
            if (defaults != null)
                families.AddRange(AxisComponentCreator.getDefaultFamilies(m_revitDocument, families, defaults) ?? new List<Family>());
            return families;
        }

        /// <summary>
        /// With the construction point, the parapet's inner point is set at the offset from the
        /// edge; without it at the far end of the deck edge.
        /// </summary>
        protected override FamilyInteractionData getFamilyData(List<Family> families)
        {
            var dlg = new ParapetWindow(families);
            WindowHandle.setRevitAsOwner(dlg);
            if (dlg.ShowDialog() != true)
                return null;

            var data = dlg.getData();
            m_interpolationDistance = data.InterpolationDistance;
            m_offset = data.UseConstructionPoint ? data.OffsetValue : (double?)null;
            return data;
        }

        protected override AdaptiveComponentOnCurve<Parapet.ParapetLocation> createComponent(List<AxisSection> sections, List<Tuple<string, string>> components)
        {
            return new Parapet(m_curve, components[0], sections, m_offset, m_material);
        }

        protected override string getComponentName() => "Parapet";
    }
}
