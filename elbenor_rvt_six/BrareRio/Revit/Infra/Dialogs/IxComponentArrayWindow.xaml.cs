/*
 * Sets up a dialog for arranging an array of components along a bridge axis. The constructor fills
 * one ComponentArrayCreatorData with the family symbols and the axis placements sorted by station.
 * It then loads either a saved definition or default placement items built from the axis, and
 * applies any related axes. Only after that does it bind the data to the window and to
 * ComponentCreator. getData returns that same item.
 */
using Autodesk.Revit.UI;
using brarerio.model.bridge;
using static BrareRio.Analysis.Import.Dialogs.AlignmentOptions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaction logic for IxComponentArrayWindow.xaml
    /// </summary>
    public partial class IxComponentArrayWindow : FamilyWindowBase
    {
        public class IxComponentArrayItem
        {
            public ComponentArrayCreatorData IxComponent { get; set; }
            public IxComponentArrayItem(Autodesk.Revit.DB.Document doc)
            {
                IxComponent = new ComponentArrayCreatorData(doc);
            }
        }

        private UIDocument m_UIDocument;
        private IxComponentArrayItem m_data;
        public IxComponentArrayWindow(UIDocument uiDoc, brarerio.model.bridge.Axis source, List<Autodesk.Revit.DB.FamilySymbol> symbols, bool isDependent = false, ComponentArrayDefinition def = null, List<ReferencedAxis> relatedAxisIds = null)
        {
            m_UIDocument = uiDoc;
            m_data = new IxComponentArrayItem(m_UIDocument.Document);

            m_data.IxComponent.FamiliesSource = new ObservableCollection<Autodesk.Revit.DB.FamilySymbol>(symbols);
            m_data.IxComponent.FamilyLabel = InfraResources.Instance.Provider.GetString("SIX_CROSSSECTION_PROFILE");
            // The definition's symbol is used when it resolves from the list, otherwise the first
            // symbol; with an empty list this is null.
            m_data.IxComponent.SelectedFamily = def != null ? def.getFamilySymbol(symbols) ?? symbols.FirstOrDefault() : symbols.FirstOrDefault();
            m_data.IxComponent.IsDependentComponent = isDependent;

            if (source != null)
            {
                m_data.IxComponent.Axis = source;

                m_data.IxComponent.Placements = new ObservableCollection<Placement>(source.placements.OrderBy(pl => pl.station));

                m_data.IxComponent.StartPlacementIndex = 0;
                // An axis with no placements gets an end index of -1.
                m_data.IxComponent.EndPlacementIndex = source.placements.Count - 1;
            }

            //init
            if (def != null)
            {
                // A saved definition takes precedence over the defaults built from the axis below.
                m_data.IxComponent.load(def);
                m_data.IxComponent.StationingtData.load(def.Locations, true);
            }
            else if (source != null && source.placements.Any())
            {
                // Defaults come only from the first placement's orientation; when it is null, no
                // placement items are created.
                if (source.placements.First().default_orientation != null)
                {
                    m_data.IxComponent.OrthogonalSections = source.placements.First().default_orientation == PlacementOrientation.bridging;

                    var label = source.getAxisName();
                    ObservableCollection<PlacementItem> items = new ObservableCollection<PlacementItem>();
                    // The collection is attached before it is filled, so the added items show
                    // through the same reference.
                    m_data.IxComponent.StationingtData.PlacementIds = items;
                    var xs = IxSubstructureWindow.toPlacementItem(label, source.placements.OrderBy(pl => pl.station), null);
                    foreach (var x in xs)
                    {
                        x.Export = true;
                        items.Add(x);
                    }
                }
            }

            // Related axes are applied last, after either the definition or the defaults.
            if (relatedAxisIds != null) m_data.IxComponent.load(relatedAxisIds);

            Initialize();
            // Data is bound only after it is fully populated.
            DataContext = m_data;
            ComponentCreator.Data = m_data.IxComponent;

        }

        protected override void DelegateInitializeComponent()
        {
            InitializeComponent();
        }

        public IxComponentArrayItem getData()
        {
            return m_data;
        }
    }
}
