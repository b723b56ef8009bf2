/*
 * Creates tendons from user input: a modal creation window gathers the data, then TendonGenerator
 * preprocesses it and creates the tendons inside one transaction.
 */
using System.Linq;
using System.Windows.Interop;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using static BrareRio.ExternalCommandBase;
using BrareRio.Revit.Reinforcement;
using BrareRio.Revit.Reinforcement.Dialogs;



namespace BrareRio.Revit.Infra
{
	[Transaction(TransactionMode.Manual)]
	[HelpResource("https://docs.vendor.example/documentation/2020/en/bridge_modeler/cmdref/create/tendon.html", "en", overridePath: true
		 , type: HelpResourceAttribute.HelpResourceType.Verried)]
	[HelpResource("https://docs.vendor.example/documentation/2020/de/bridge_modeler/cmdref/create/tendon.html", "de", overridePath: false
		 , type: HelpResourceAttribute.HelpResourceType.Verried)]
	internal class TendonGeneratorCmd : SixCommandBase
	{
		private Document m_revitDocument;
		private UIDocument m_UIDocument;
		private View m_hView;

		protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements)
		{
			m_UIDocument = revit.Application.ActiveUIDocument;
			m_revitDocument = m_UIDocument.Document;
			m_hView = m_revitDocument.ActiveView;

			var dlg = new CreateTendonWindow();
			// Making the Revit main window the owner keeps the dialog tied to that window.
			WindowInteropHelper helper = new WindowInteropHelper(dlg);
			var winHandle = WindowHandle.getCurrentWindowHandle();
			helper.Owner = winHandle.Handle;

			bool? isSuccess = dlg.ShowDialog();

			// A null dialog result counts as cancellation, the same as false.
			if (!(isSuccess ?? false))
			{
				return Result.Failed;
			}

			bool hasCreatedTendons = false;
			using (Transaction trans = new InfraImportTransaction(m_revitDocument, "TendonGenerator"))
			{
				trans.Start();

				var generator = new TendonGenerator(m_UIDocument, dlg.getData());

				if (!generator.preprocess(ref message))
				{
					// When preprocess fails, the transaction is rolled back and the generator's
					// message is left for the caller.
					trans.RollBack();

					return Result.Failed;
				}

				var generatedItems = generator.createTendon();
				// The transaction commits even when no tendon was created, but the command then
				// reports failure.
				hasCreatedTendons = generatedItems != null && generatedItems.Any();

				trans.Commit();
			}

			if (!hasCreatedTendons)
			{
				return Result.Failed;
			}

			return Result.Succeeded;
		}
	}
}
