/*
 * Marks a rebar as a tendon inside one transaction. The rebar is taken from the current selection
 * or picked, and any Rebar is accepted. If it already counts as a tendon, nothing changes.
 * Otherwise a task dialog offers two choices: mark it directly, or move it to a duplicated bar
 * type that is marked as a tendon. Cancelling the dialog leaves the rebar unchanged, and the
 * transaction still commits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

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
	internal class MarkAsTendonCmd : SixCommandBase
	{
		private Document m_revitDocument;
		private UIDocument m_UIDocument;

		protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements)
		{
			m_UIDocument = revit.Application.ActiveUIDocument;
			m_revitDocument = m_UIDocument.Document;

			var tendon = filterElements(m_UIDocument.Selection.GetElementIds());
			if (tendon == null)
			{
				message += InfraResources.Instance.Provider.GetString("SIX_ERROR_TENDON_NO_REBAR");
				return Result.Failed;
			}

			// Marking and any bar type duplication happen inside this one transaction, so they are
			// committed together.
			using (Transaction trans = new InfraImportTransaction(m_revitDocument, "MarkAsTendonCmd"))
			{
				trans.Start();
				markAsTendon(tendon);
				trans.Commit();
			}

			return Result.Succeeded;
		}

		private void markAsTendon(Rebar tendon)
		{
			// An existing tendon skips the dialog entirely.
			bool isTendon = tendon.isTendon();

			if (isTendon)
			{
				return;
			}

			var taskResult = getTendonGenerationOptions();

			string name;

			switch (taskResult)
			{
				case TendonMarkOption.SetCurrent:

					// Marks through the rebar itself, without changing its type.
					tendon.markAsTendon();
					return;

				case TendonMarkOption.Duplicate:

					// If the current type cannot be resolved as a RebarBarType, nothing is
					// changed.
					var currenBarType = m_revitDocument.getElement<RebarBarType>(tendon.GetTypeId());

					if (currenBarType == null)
					{
						return;
					}

					// Example: a bar type named B16 gives B16__Tendon, because the format adds one
					// underscore and the suffix starts with another.
					name = string.Format("{0}_{1}", currenBarType.Name, "_Tendon");

					var barTypes = m_revitDocument.findRebarTypes();

					// An existing type with that name is reused, so marking a second rebar of the
					// same type shares one tendon type instead of duplicating again.
					if (!barTypes.Any(tp => tp.Name == name))
					{
						currenBarType = currenBarType.Duplicate(name) as RebarBarType;
						barTypes.Add(currenBarType);
					}
					else
					{
						currenBarType = barTypes.First(tp => tp.Name == name);
					}

					// The type is marked before the rebar is switched to it; a reused type is
					// marked again each time.
					currenBarType.markAsTendon();
					// Only this rebar changes type; other rebars of the original type keep it.
					tendon.ChangeTypeId(currenBarType.Id);
					return;
			}
		}

		private static TendonMarkOption getTendonGenerationOptions()
		{
			TaskDialog dialog = new TaskDialog("BrareRio: Mark as Tendon");
			dialog.MainIcon = TaskDialogIcon.TaskDialogIconInformation;
			// Fixed dialog id, separate from the displayed title.
			dialog.Id = "TENDON_SET_OPTION";
			dialog.TitleAutoPrefix = false;
			dialog.AllowCancellation = true;
			dialog.MainInstruction = "Select an action to set TendonType";
			dialog.MainContent = "Current Rebar BarType is not set as BrareRio Tendon. All Rebars with this BarType will be recognized as Tendon.";
			dialog.ExpandedContent = "A Rebar is recognized as BrareRio Tendon when its BarType has Parameter BrareRio_Tendon and its value is set as true.";
			dialog.CommonButtons = TaskDialogCommonButtons.Cancel;
			dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Set current BarType as BrareRio Tendon");
			dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Create new TendonType and assign it to Tendon");
			var taskResult = dialog.Show();

			// Each command link maps to an option; Cancel or closing the dialog yields None, which
			// has no case in markAsTendon and so changes nothing.
			var dlgResult = TendonMarkOption.None;
			switch (taskResult)
			{
				case TaskDialogResult.CommandLink1:
					dlgResult = TendonMarkOption.SetCurrent; break;
				case TaskDialogResult.CommandLink2:
					dlgResult = TendonMarkOption.Duplicate; break;
				default:
					dlgResult = TendonMarkOption.None; break;
			}

			return dlgResult;
		}

		private enum TendonMarkOption
		{
			None,
			SetCurrent,
			Duplicate
		}

		private Rebar filterElements(ICollection<ElementId> selectedElementIds)
		{
			// The selection takes precedence; only an empty selection starts an interactive pick.
			if (selectedElementIds.Count == 0)
			{
				return selectElement();
			}

			List<Element> selectedElements = new List<Element>();
			foreach (var itemId in selectedElementIds)
			{
				var tmpElem = m_revitDocument.getElement(itemId);

				// The first Rebar in the selection is used and the others are ignored.
				if (tmpElem != null && RebarSelectionFilter.isValidElement(tmpElem))
				{
					return tmpElem as Rebar;
				}
			}

			return null;
		}

		private Rebar selectElement()
		{
			var filter = new RebarSelectionFilter();

			Reference reference = null;

			try
			{
				reference = m_UIDocument.Selection.PickObject(ObjectType.Element, filter,
					InfraResources.Instance.Provider.GetString("SIX_ERROR_TENDON_REBAR_SELECT"));
			}
			catch (System.Exception exception)
			{
				// A cancelled pick returns null, and the command then reports that no rebar was
				// found.
				if (exception is Autodesk.Revit.Exceptions.OperationCanceledException)
				{
					return null;
				}
			}

			var elem = m_revitDocument.getElement(reference);

			return elem as Rebar;
		}

		public class RebarSelectionFilter : ISelectionFilter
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
			/// Unlike the tendon filter, any Rebar passes, whether free-form or not and whether
			/// already a tendon or not.
			/// </summary>
			public static bool isValidElement(Element tmpElem)
			{
				return tmpElem != null
					&& tmpElem is Rebar;
			}
		}
	}
}
