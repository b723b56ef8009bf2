/*
 * Hosts an import window whose bindings and embedded CsvReader share one CsvImportImportItem,
 * built from the caller's data or from an empty default.
 */
using Autodesk.Revit.UI;
using System.Windows;

namespace BrareRio.Revit.Infra.Dialogs
{
	public partial class CsvImportWindow : InfraWindowBase
	{
		private CsvImportImportItem m_data;

		public class CsvImportImportItem
		{
			public CsvImportData CdbData { get; set; }

			/// <summary>
			/// The default holds an empty table, allows updates and leaves existing entries
			/// unchanged.
			/// </summary>
			public CsvImportImportItem() => CdbData = new CsvImportData { Content = new System.Data.DataTable(), CanUpdate = true, UpdateExisting = false };

			public CsvImportImportItem(CsvImportData other) => CdbData = other;
		}

		public CsvImportWindow(CsvImportData source = null)
		{
			m_data = source is null ? new CsvImportImportItem() : new CsvImportImportItem(source);

			Initialize();

			DataContext = m_data;
			// CsvReader gets the same CdbData instance, so getData exposes the object the reader
			// holds.
			CsvReader.Data = m_data.CdbData;
		}

		protected override void DelegateInitializeComponent() => InitializeComponent();

		public CsvImportImportItem getData() => m_data;
	}
}
