/*
 * Opens an existing tendon, meaning a free-form rebar marked as a tendon, in a tendon editor. The
 * rebar comes from the current selection, or from an interactive pick limited by the same test
 * when nothing is selected. TendonEditor then maps the rebar and, only if that succeeds, activates
 * the editor.
 */
using System.Collections.Generic;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using BrareRio.DBUtils;
using static BrareRio.ExternalCommandBase;
using BrareRio.Revit.Reinforcement;



namespace BrareRio.Revit.Infra
{
	[Transaction(TransactionMode.Manual)]
	[HelpResource("https://docs.vendor.example/documentation/2020/en/bridge_modeler/cmdref/create/tendon.html", "en", overridePath: true
		 , type: HelpResourceAttribute.HelpResourceType.Verried)]
	[HelpResource("https://docs.vendor.example/documentation/2020/de/bridge_modeler/cmdref/create/tendon.html", "de", overridePath: false
		 , type: HelpResourceAttribute.HelpResourceType.Verried)]
	internal class EditTendonCmd : SixCommandBase
	{
		private Document m_revitDocument;
		private UIDocument m_UIDocument;
		private Rebar m_element;

		protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
		{
			m_UIDocument = cmdData.Application.ActiveUIDocument;
			m_revitDocument = m_UIDocument.Document;

			// A null result covers both the case with no valid element and a cancelled pick, so
			// both give the same no-selection message.
			m_element = filterElements(m_UIDocument.Selection.GetElementIds());
			if (m_element == null)
			{
				message += InfraResources.Instance.Provider.GetString("SIX_ERROR_TENDON_NO_SELECTION");
				return Result.Failed;
			}

			TendonEditor editor = new TendonEditor(cmdData.Application.Application, m_element);

			if (!editor.mapToFamilyEditor())
			{
				message += InfraResources.Instance.Provider.GetString("SIX_ERROR_TENDON_CANNOT_MAP");
				return Result.Failed;
			}

			editor.activateEditor();

			return Result.Succeeded;
		}

		private Rebar filterElements(ICollection<ElementId> selectedElementIds)
		{
			// An empty selection switches to picking; a non-empty one never prompts, even if none
			// of its elements qualifies.
			if (selectedElementIds.Count == 0)
			{
				return selectElement();
			}

			List<Element> selectedElements = new List<Element>();
			// The first element that passes the tendon test wins; any further selected elements
			// are ignored.
			foreach (var itemId in selectedElementIds)
			{
				var tmpElem = m_revitDocument.getElement(itemId);

				if (tmpElem != null && TendonSelectionFilter.isValidElement(tmpElem))
				{
					return tmpElem as Rebar;
				}
			}

			return null;
		}

		private Rebar selectElement()
		{
			var filter = new TendonSelectionFilter();

			Reference reference = null;

			try
			{
				reference = m_UIDocument.Selection.PickObject(ObjectType.Element, filter,
					InfraResources.Instance.Provider.GetString("SIX_TENDON_SELECT"));
			}
			catch (System.Exception exception)
			{
				// A cancelled pick returns null instead of propagating, so the command reports no
				// selection.
				if (exception is Autodesk.Revit.Exceptions.OperationCanceledException)
				{
					return null;
				}
			}

			var elem = m_revitDocument.getElement(reference);

			return elem as Rebar;
		}

		public class TendonSelectionFilter : ISelectionFilter
		{
			public bool AllowElement(Element elem)
			{
				bool allow = false;
				allow = isValidElement(elem);

				return allow;
			}

			public bool AllowReference(Reference r, XYZ p)
			{
				return true;
			}

			/// <summary>
			/// A tendon here must be a Rebar, must be free-form and must pass the isTendon check,
			/// so shape-driven rebar is rejected.
			/// </summary>
			public static bool isValidElement(Element tmpElem)
			{
				return tmpElem != null
					&& tmpElem is Rebar
					&& (tmpElem as Rebar).IsRebarFreeForm()
					&& tmpElem.isTendon();
			}
		}
	}
}
