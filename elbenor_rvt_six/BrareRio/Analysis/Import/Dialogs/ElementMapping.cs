/*
 * Holds the category and material mapping tables plus the import options for one import, and shows
 * them in a control whose data context is the options object, while two table controls get the
 * mapping data directly. Replacing the whole item through Data or a constructor rebinds all three;
 * replacing only Options rebinds just the data context.
 */
using static BrareRio.Analysis.Import.CabdModel;
using System.Windows;
using System.Windows.Controls;


namespace BrareRio.Analysis.Import.Dialogs
{


	/// <summary>
	/// Interaction logic for ElementMapping.xaml
	/// </summary>
	public partial class ElementMapping : UserControl
	{

		public class ElementMappingItem : System.ComponentModel.INotifyPropertyChanged
		{
			public ElementMappingItem()
			{
				CategoryMappingData = new MappingTable.MappingTableData("BrareRio", "Revit");
				MaterialMappingData = new MappingTable.MappingTableData("BrareRio", "Revit");
				Options = new ImportOptions();
			}

			/// <summary>
			/// copy constructor
			/// </summary>
			/// <param name="other"></param>
			public ElementMappingItem(ElementMappingItem other)
			{
				// The mapping tables are shared with other, so edits through either item show in
				// both; only the options go through a new ImportOptions.
				CategoryMappingData = other.CategoryMappingData;
				MaterialMappingData = other.MaterialMappingData;
				Options = new ImportOptions(other.Options);
			}

			public ImportOptions Options { get; set; }

			private MappingTable.MappingTableData m_categoryMappingData;
			public MappingTable.MappingTableData CategoryMappingData
			{
				get => m_categoryMappingData;
				// Replacing the table raises PropertyChanged so bindings to this property refresh;
				// edits made inside the table raise nothing from this class.
				set
				{
					m_categoryMappingData = value;
					NotifyPropertyChanged("CategoryMappingData");
				}
			}

			private MappingTable.MappingTableData m_materialMappingData;
			public MappingTable.MappingTableData MaterialMappingData
			{
				get => m_materialMappingData;
				set
				{
					m_materialMappingData = value;
					NotifyPropertyChanged("MaterialMappingData");
				}
			}

			public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

			private void NotifyPropertyChanged(string info)
			{
				PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(info));
			}
		}

		public ImportOptions Options
		{
			get => m_data.Options;
			// Options raises no PropertyChanged, so the data context is reset here to point the
			// form's bindings at the new object; the table controls keep their current data.
			set
			{
				m_data.Options = value;
				DataContext = (object)m_data.Options;
			}
		}

		ElementMappingItem m_data;

		public ElementMapping()
		{
			InitializeComponent();
			m_data = new ElementMappingItem();
			DataContext = (object)m_data.Options;
			categoryTable.Data = m_data.CategoryMappingData;
			materialTable.Data = m_data.MaterialMappingData;
		}

		public ElementMapping(ElementMappingItem data)
		{
			InitializeComponent();
			m_data = data;
			DataContext = (object)m_data.Options;
			categoryTable.Data = m_data.CategoryMappingData;
			materialTable.Data = m_data.MaterialMappingData;
		}

		public ElementMappingItem Data
		{
			get
			{
				return m_data;
			}
			// Rebinds the options and both tables the same way the constructors do, so a
			// swapped-in item is shown in full.
			set
			{
				m_data = value;
				DataContext = (object)m_data.Options;
				categoryTable.Data = m_data.CategoryMappingData;
				materialTable.Data = m_data.MaterialMappingData;
			}
		}

	}
}
