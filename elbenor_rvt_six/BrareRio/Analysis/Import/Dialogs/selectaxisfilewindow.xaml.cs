/*
 * Shows a WPF dialog where the user picks a source file and sets import flags, with the window
 * bound to a SelectCdbItem through DataContext. The browse button calls a shared open-file helper,
 * and the start folder and chosen filter are kept in static fields that every window instance
 * shares. Closing the window with a positive result is cancelled unless the chosen path parses and
 * the file exists. getData stores the chosen file's folder as the next base path and then returns
 * the item. Static open and save helpers can also be called without a window.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using BrareRio.Revit.Infra;
using BrareRio.Revit.Infra.Dialogs;
using static BrareRio.UI.Dialogs;

namespace BrareRio.Analysis.Import.Dialogs
{
	[SuppressMessage( "ReSharper", "RedundantNameQualifier" )]
	public partial class SelectCdbWindow : InfraWindowBase
	{
		#region Data Model

		/// <summary>
		/// Only SourceFile raises PropertyChanged, so setting any other flag from code after
		/// binding does not refresh the bound controls.
		/// </summary>
		public class SelectCdbItem : INotifyPropertyChanged
		{
			private string m_sourceFile;

			/// <summary>
			/// CreateModel is not assigned here, so it keeps the bool default of false.
			/// </summary>
			public SelectCdbItem()
			{
				this.SourceFile = string.Empty;
				this.ImageSource = null;
				this.Orthogonal2Axis = true;
				this.CreateFrame = false;
				this.ImportTendons = false;
				this.CreatePlacements = false;
				this.CombineAxisElements = false;
				this.CreateAsFreeForm = false;
			}

			/// <summary>
			/// The order of the arguments differs from the order of assignment, so callers must
			/// match by position: model comes second, before frame.
			/// </summary>
			public SelectCdbItem( string file, ImageSource image, bool createOrthogonal2Axis, bool model, bool frame, bool withTendons, bool withPlacements, bool axisUnion, bool freeFormElement )
			{
				this.SourceFile = file;
				this.ImageSource = image;

				this.Orthogonal2Axis = createOrthogonal2Axis;
				this.CreateFrame = frame;
				this.ImportTendons = withTendons;
				this.CreatePlacements = withPlacements;
				this.CombineAxisElements = axisUnion;
				this.CreateModel = model;
				this.CreateAsFreeForm = freeFormElement;
			}

			/// <summary>
			/// ImageSource is a reference assignment, so the copy and the original point to the
			/// same image object.
			/// </summary>
			public SelectCdbItem( SelectCdbItem other )
			{
				this.SourceFile = other.SourceFile;
				this.ImageSource = other.ImageSource;
				this.Orthogonal2Axis = other.Orthogonal2Axis;
				this.CreateFrame = other.CreateFrame;
				this.ImportTendons = other.ImportTendons;
				this.CreatePlacements = other.CreatePlacements;
				this.CombineAxisElements = other.CombineAxisElements;
				this.CreateModel = other.CreateModel;
				this.CreateAsFreeForm = other.CreateAsFreeForm;
			}

			public ImageSource ImageSource
			{
				get; set;
			}

			public bool Orthogonal2Axis
			{
				get; set;
			}

			public bool CreateModel
			{
				get; set;
			}

			public bool CreateFrame
			{
				get; set;
			}

			public bool ImportTendons
			{
				get; set;
			}

			public bool CreatePlacements
			{
				get; set;
			}
			public bool CombineAxisElements
			{
				get; set;
			}

			public bool CreateAsFreeForm
			{
				get; set;
			}

			public string SourceFile
			{
				get { return this.m_sourceFile; }
				set
				{
					this.m_sourceFile = value;
					this.NotifyPropertyChanged( "SourceFile" );
				}
			}

			public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

			private void NotifyPropertyChanged( string info )
			{
				if( this.PropertyChanged != null )
				{
					this.PropertyChanged( this, new PropertyChangedEventArgs( info ) );
				}
			}
		}
		#endregion Data Model

		private SelectCdbItem m_data;

		/// <summary>
		/// These statics live for the process, so every window shares the last folder and the last
		/// filter choice.
		/// </summary>
		private static string m_basePath;
		private static int? m_lastFilter;

		public SelectCdbWindow( string basePath, string file = "" )
		{
			this.Initialize();

			ImageSource im = InfraResources.Instance.getEmbeddedPng( "brarerio_32.png" );

			// Positional flags here: Orthogonal2Axis and CreateModel are true, and every other
			// option is false.
			this.m_data = new SelectCdbItem( file, im, true, true, false, false, false, false, false );

			this.DataContext = this.m_data;

			// The ?? keeps any value already stored by an earlier window or by getData, so
			// basePath only counts while the static is still null.
			m_basePath = m_basePath ?? basePath;
		}

		protected override void DelegateInitializeComponent()
		{
			this.InitializeComponent();
		}

		private void OnWindowClosing( object sender, CancelEventArgs e )
		{
			// Checks run only on an accepted result, so cancelling or closing the window without
			// accepting skips them.
			if( this.DialogResult.HasValue && this.DialogResult.Value )
			{
				// An empty path fails first and shows the invalid-path message, not the
				// missing-file message.
				if( !IsValidPath( this.m_data.SourceFile ) )
				{
					showErrorMsg( "BrareRio",
						InfraResources.Instance.Provider.GetString( "SIX_AXIS_IMPORT_INVALID_PATH" ),
						this.m_data.SourceFile,
						string.Empty );

					e.Cancel = true;
				}
				else if( !System.IO.File.Exists( this.m_data.SourceFile ) )
				{
					showErrorMsg( "BrareRio",
						InfraResources.Instance.Provider.GetString( "SIX_AXIS_IMPORT_FILE_DOES_NOT_EXIST" ),
						this.m_data.SourceFile,
						string.Empty );

					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// GetFullPath throws on malformed input such as illegal characters, and any exception is
		/// turned into false. The resolved path itself is thrown away.
		/// </summary>
		private static bool IsValidPath( string path )
		{
			if( string.IsNullOrEmpty( path ) )
			{
				return false;
			}

			try
			{
				string _ = System.IO.Path.GetFullPath( path );
			}
			catch( System.Exception )
			{
				return false;
			}

			return true;
		}

		public SelectCdbItem getData()
		{
			// Calling this is what moves the shared start folder to the folder of the selected
			// file.
			m_basePath = System.IO.Path.GetDirectoryName( this.m_data.SourceFile );

			return this.m_data;
		}

		/// <summary>
		/// SourceFile changes only when the dialog is accepted, and its setter notifies the bound
		/// text.
		/// </summary>
		private void button1_Click( object sender, System.EventArgs e )
		{
			string file;

			bool state = this.openFileDialog( out file );

			if( state )
			{
				this.m_data.SourceFile = file;
			}
		}

		private bool openFileDialog( out string fileName )
		{
			return openFileDialog( this.m_data.SourceFile, m_basePath, out fileName, this, m_lastFilter );
		}

		public static bool openFileDialog( string source, string baseDir, out string fileName, Window owner = null, int? filterIdx = null )
		{
			OpenFileDialog dialog = new OpenFileDialog();

			// Uses the folder of the current source when that file exists. Otherwise, for example
			// with an empty source, it uses baseDir.
			string initialDir = !string.IsNullOrWhiteSpace( source ) && System.IO.File.Exists( source )
				? System.IO.Path.GetDirectoryName( source )
				: baseDir;

			dialog.InitialDirectory = initialDir;
			dialog.DefaultExt = ".json";
			dialog.Filter = "Bridge Geometry (*.json)|*.json|LandXML|*.xml|BrareRio Database|*.cdb|Text/CSV|*.txt;*.csv;*.xyz";

			if( filterIdx.HasValue )
			{
				// FilterIndex is 1-based, so with this four-entry filter an index of 3 selects the
				// .cdb entry.
				dialog.FilterIndex = filterIdx.Value;
			}

			dialog.Title = InfraResources.Instance.Provider.GetString( "SIX_AXIS_IMPORT_SELECT_FILE_TITLE", "BrareRio: Select Source File" );

			bool? result = owner != null
				? dialog.ShowDialog( owner )
				: dialog.ShowDialog();

			fileName = result.Value ? dialog.FileName : string.Empty;

			// The index is saved even when the dialog is cancelled, so the next open dialog starts
			// on whatever filter was last shown.
			m_lastFilter = dialog.FilterIndex;

			return result.Value;
		}

		private static bool saveFileDialog( string source, string baseDir, string filter, string defaulExt, out string fileName )
		{
			SaveFileDialog dialog = new SaveFileDialog();

			string initialDir = !string.IsNullOrWhiteSpace( source ) && System.IO.File.Exists( source )
				? System.IO.Path.GetDirectoryName( source )
				: baseDir;

			dialog.InitialDirectory = initialDir;
			dialog.DefaultExt = defaulExt;
			dialog.Filter = filter;

			dialog.Title = InfraResources.Instance.Provider.GetString( "SIX_AXIS_EXPORT_SELECT_FILE_TITLE", "BrareRio: Select Source File" );

			// Unlike the open helper, this shows no owner window and leaves m_lastFilter
			// untouched.
			bool? result = dialog.ShowDialog();

			fileName = result.Value ? dialog.FileName : string.Empty;

			return result.Value;
		}

		/// <summary>
		/// Offers .json and .cdb, with .json as the default extension.
		/// </summary>
		public static bool saveFileDialog( string source, string baseDir, out string fileName )
		{
			string exts = ".json";
			string filter = "Bridge Geometry (*.json)|*.json|BrareRio Database|*.cdb";

			return saveFileDialog( source, baseDir, filter, exts, out fileName );
		}

		public static bool saveFileDialogCDB( string source, string baseDir, out string fileName )
		{
			string exts = ".cdb";
			string filter = "BrareRio Database|*.cdb";

			return saveFileDialog( source, baseDir, filter, exts, out fileName );
		}
	}

	/// <summary>
	/// Adds no behaviour and runs exactly the same dialog as its base class.
	/// </summary>
	public class SelectAxisFileWindow : SelectCdbWindow
	{
		public SelectAxisFileWindow( string basePath, string file = "" ) : base( basePath, file )
		{
		}
	}
}
