/*
 * Lets the user choose the import source file and stores it in the import options, which the
 * control uses as its data context. The item pairs those options with a base folder, set through
 * setBasePath, that the file dialog falls back to when no existing source file is known.
 */
using static BrareRio.Analysis.Import.CabdModel;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace BrareRio.Analysis.Import.Dialogs
{

	/// <summary>
	/// Interaction logic for GeneralSettings.xaml
	/// </summary>
	public partial class GeneralSettings : UserControl
	{
		public class GeneralSettingsItem
		{
			public ImportOptions Options { get; set; }
			public string BasePath { get; set; }

			public GeneralSettingsItem()
			{
				Options = new ImportOptions();
				BasePath = String.Empty;
			}

			/// <summary>
			/// copy constructor
			/// </summary>
			/// <param name="other"></param>
			public GeneralSettingsItem(GeneralSettingsItem other)
			{
				Options = new ImportOptions(other.Options);
				BasePath = other.BasePath;
			}

			/// <summary>
			/// Builds a new ImportOptions from ops and leaves the base folder empty until
			/// setBasePath is called.
			/// </summary>
			public GeneralSettingsItem(ImportOptions ops)
			{
				Options = new ImportOptions(ops);
				BasePath = String.Empty;
			}
		}

		public ImportOptions Options
		{
			get => m_data.Options;
			set
			{
				m_data.Options = value;
				DataContext = (object)m_data.Options;
			}
		}

		GeneralSettingsItem m_data;

		public GeneralSettings()
		{

			InitializeComponent();
			m_data = new GeneralSettingsItem();
			DataContext = (object)m_data.Options;
		}

		public GeneralSettings(GeneralSettingsItem data)
		{
			InitializeComponent();
			m_data = data;
			DataContext = (object)m_data.Options;
		}

		public void setBasePath(String path)
		{
			m_data.BasePath = path;
		}

		/// <summary>
		/// A cancelled dialog leaves SourceFile as it was.
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
			String file;
			bool success = openFileDialog(out file);
			if (success)
			{
				Options.SourceFile = file;
			}
		}

		private bool openFileDialog(out String fileName)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			// Example: if SourceFile is C:\jobs\a.cdb and that file exists, the dialog opens in
			// C:\jobs; if SourceFile is blank or the file is missing, it opens in BasePath, which
			// is empty by default.
			String folder = !String.IsNullOrWhiteSpace(Options.SourceFile) && File.Exists(Options.SourceFile) ? Path.GetDirectoryName(Options.SourceFile) : m_data.BasePath;
			openFileDialog.InitialDirectory = folder;
			openFileDialog.DefaultExt = ".cdb";
			openFileDialog.Filter = "BrareRio Database (.cdb)|*.cdb|Bridge Geometry (*.json)|*.json";
			openFileDialog.Title = BrareRio.Revit.Infra.InfraResources.Instance.Provider.GetString("SIX_IMPORT_SOURCE_FILE");


			bool? result = openFileDialog.ShowDialog();
			// ShowDialog returns a nullable bool; when it is false the out name is empty and false
			// is returned.
			fileName = (bool)result ? openFileDialog.FileName : String.Empty;
			return (bool)result;
		}
	}
}
