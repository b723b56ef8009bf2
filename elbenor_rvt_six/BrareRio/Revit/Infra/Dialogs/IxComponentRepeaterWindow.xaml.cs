/*
 * A dialog that builds a ComponentRepeaterData for repeating a family along an axis. Its inputs
 * are the Revit document, the axis, the candidate family symbols and an optional saved definition
 * and related axes. The constructor fills in the defaults, lets a saved definition override them,
 * then runs the base Initialize, binds the DataContext and passes the data to the ComponentCreator
 * child. The base class reaches the generated InitializeComponent through
 * DelegateInitializeComponent and reads the result through GetData.
 */
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using brarerio.model.bridge;

using BrareRio.Revit.ExtensionMethods;
using static BrareRio.Analysis.Import.Dialogs.AlignmentOptions;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaction logic for IxComponentRepeaterWindow.xaml
    /// </summary>
    public partial class IxComponentRepeaterWindow : ComponentWindowBase
    {
        private UIDocument m_UIDocument;
        private ComponentRepeaterData m_data;

        // Constructor
        public IxComponentRepeaterWindow
        (UIDocument uiDoc, Axis source, List<FamilySymbol> symbols, bool isDependent = false, ComponentRepeaterDefinition def = null, List<ReferencedAxis> relatedAxisIds = null)
        {
            m_UIDocument = uiDoc;
            m_data = new ComponentRepeaterData(m_UIDocument.Document);
            m_data.FamiliesSource = new ObservableCollection<FamilySymbol>(symbols);
            m_data.FamilyLabel = InfraResources.Instance.Provider.GetString("SIX_CROSSSECTION_PROFILE");
            // Uses the definition's symbol if it resolves, otherwise the first symbol, or null
            // when the list is empty.
            m_data.SelectedFamily = def != null ? def.getFamilySymbol(symbols) ?? symbols.FirstOrDefault() : symbols.FirstOrDefault();
            m_data.Materials = IxComponentWindow.GetValidMaterials(m_UIDocument.Document);
            m_data.IsDependentComponent = isDependent;
            if (source != null)
            {
                m_data.Axis = source;
                // Placements are ordered by station, and the default range spans the whole axis:
                // with 5 placements, the start index is 0 and the end index is 4.
                m_data.Placements = new ObservableCollection<Placement>(
                  source.placements.OrderBy(pl => pl.station));
                m_data.StartPlacementIndex = 0;
                m_data.EndPlacementIndex = source.placements.Count - 1;
            }
            // A saved definition replaces the defaults through load. Only without one are the
            // orientation and stationing list taken from the axis.
            if (def != null)
            {
                m_data.load(def);
            }
            else if (source != null && source.placements.Any())
            {
                if (source.placements.First().default_orientation.HasValue)
                {
                    // Set to true only when the first placement's default orientation is vertical;
                    // left unchanged when no orientation is set.
                    m_data.OrthogonalSections
                      = source.placements.First().default_orientation.Value == PlacementOrientation.PLACEMENT_ORIENTATION_VERTICAL;
                }
                var data = new ObservableCollection<PlacementItem>();
                m_data.StationingtData.PlacementIds = data;
                foreach (var item in IxSubstructureWindow.toPlacementItem(source.getAxisName(), source.placements.OrderBy(pl => pl.station), null))
                {
                    // Every placement is marked for export, so by default the repeater covers all
                    // of them.
                    item.Export = true;
                    data.Add(item);
                }
            }
            // Loaded after the definition, so related axes are applied on top of it.
            if (relatedAxisIds != null)
            {
                m_data.load(relatedAxisIds);
            }
            Initialize();
            DataContext = m_data;
            ComponentCreator.Data = m_data;
            ComponentCreator.SetPlacementsSettingsData(m_data);
            // Lets callers see that the window has closed.
            Closed += (s, a) => IsClosed = true;
        }

        protected override void DelegateInitializeComponent()
        {
            InitializeComponent();
        }

        public override ComponentCreatorData GetData()
        {
            return m_data;
        }
    }
}
