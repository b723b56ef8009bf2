/*
 * Lets the girder-system edit command use the current selection. If exactly one element is
 * preselected and it passes the span filter for this command's selection id, it becomes the
 * target. Otherwise the interactive picking from EditGirderSystem runs.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using static BrareRio.Analysis.Import.CabdModel;
using BrareRio.Revit.Infra.Dialogs;

namespace BrareRio.Revit.Infra
{
	[TransactionAttribute(TransactionMode.Manual)]
	public class ContextualEditGirderSystem : EditGirderSystem
	{
		protected override Element getTargetElement()
		{
			ICollection<ElementId> preselecteds = m_UIDocument.Selection.GetElementIds();
			// When no element or several elements are preselected, the command goes straight to
			// the picking prompt.
			if (preselecteds.Count == 1)
			{
				EditGirderSystem.SpanSelectionFilter spanFilter = new EditGirderSystem.SpanSelectionFilter(getSelectionId());
				Element preselected = DBUtils.DocumentHelper.getElement(m_UIDocument.Document, preselecteds.First());
				if (spanFilter.AllowElement(preselected))
				{
					return preselected;
				}
			}
			return base.getTargetElement();
		}
	}
}
