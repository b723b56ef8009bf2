/*
 * Builds a dialog that gathers component-creation settings for a Revit document from an axis, a
 * list of family symbols and an optional stored definition. The constructor fills a single
 * ComponentCreatorData, held in an IxComponentItem, in a fixed order: the family list and
 * selection, structural materials, the placement range from the axis, then either the stored
 * definition or the axis's default orientation, and last the referenced axes. Only after that does
 * it call Initialize, bind the wrapper as DataContext and hand the same data object to
 * ComponentCreator. GetData returns that shared object.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis.Import;
using BrareRio.Revit.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using S = brarerio.model.bridge;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaktionslogik für IxComponentWindow.xaml
    /// </summary>
    public partial class IxComponentWindow : ComponentWindowBase
    {
        private Autodesk.Revit.UI.UIDocument m_UIDocument;
        private IxComponentItem m_data;

        //CTor with predefined  definition
        public IxComponentWindow(Autodesk.Revit.UI.UIDocument uiDoc, S.Axis source,
            List<FamilySymbol> symbols, bool isDependent = false, 
            ComponentDefinition def = null, List<ReferencedAxis> relatedAxisIds = null)
        {
            m_UIDocument = uiDoc;
            m_data = new IxComponentItem(m_UIDocument.Document);

            m_data.IxComponent.FamiliesSource = new ObservableCollection<FamilySymbol>(symbols);

            m_data.IxComponent.FamilyLabel = InfraResources.Instance.Provider.GetString("SIX_CROSSSECTION_PROFILE");

            // With a definition, its symbol is looked up in symbols. When that lookup gives null,
            // or there is no definition, the first symbol is used, which is null for an empty
            // list.
            m_data.IxComponent.SelectedFamily = (def != null) ? 
                InfraExtension.getFamilySymbol(def, symbols) ?? symbols.FirstOrDefault() : symbols.FirstOrDefault();

            m_data.IxComponent.Materials = getValidMaterials();
            m_data.IxComponent.IsDependentComponent = isDependent;

            if (source != null)
            {
                m_data.IxComponent.Axis = source;
                // Placements are sorted by station, so index 0 is the lowest station and Count - 1
                // the highest. The start and end indexes therefore span the whole axis, and with
                // no placements the end index is -1.
                m_data.IxComponent.Placements = new ObservableCollection<S.Placement>(source.placements.OrderBy(pl => pl.station));
                m_data.IxComponent.StartPlacementIndex = 0;
                m_data.IxComponent.EndPlacementIndex = source.placements.Count - 1;
            }

            //user selected existing component definition
            if (def != null)
            {
                // The definition is loaded after the axis defaults are set, and in this case the
                // orientation step below is skipped.
                m_data.IxComponent.load(def);
            }
            else if (source != null && source.placements.Any())
            {
                // Orthogonal sections are switched on only when the first placement's default
                // orientation is PLUMB. When it has no value, the property is left as it was.
                if (source.placements.First().default_orientation.HasValue) {
                    m_data.IxComponent.OrthogonalSections =
                        source.placements.First().default_orientation.Value == S.PlacementOrientation.PLUMB;   
                }
            }

            //use predefined referenced axis and set also girder distribution mode accordingly
            if (relatedAxisIds != null)
            {
                // Referenced axes are loaded after either branch above, whether or not a
                // definition was given.
                m_data.IxComponent.load(relatedAxisIds);
            }

            Initialize();
            this.DataContext = m_data;
            ComponentCreator.Data = m_data.IxComponent;

            // The window's closure is recorded in IsClosed.
            Closed += (s, a) => { this.IsClosed = true; };
        }

        protected override void DelegateInitializeComponent()
        {
            InitializeComponent();
        }

        private ObservableCollection<Tuple<int, Material>> getValidMaterials()
        {
            return GetValidMaterials(m_UIDocument.Document);
        }
        
        /// <summary>
        /// Pairs each structural material with its integer element id and inserts (-1, null) at
        /// index 0. For example, materials with ids 12 and 40 give [(-1, null), (12, m12), (40,
        /// m40)].
        /// </summary>
        internal static ObservableCollection<Tuple<int, Material>> GetValidMaterials(Document doc)
        {
            MaterialSystem matMan = new MaterialSystem(doc, false);
            var structural = new ObservableCollection<Tuple<int, Material>>(matMan.getStructuralMaterials().Select(it => Tuple.Create(it.Id.IntegerValue, it)));
            structural.Insert(0, Tuple.Create(-1, (Material)null));
            return structural;
        }

        public override ComponentCreatorData GetData()
        {
            return this.m_data.IxComponent;
        }

        /// <summary>
        /// Wraps a ComponentCreatorData for binding. The document constructor creates fresh data,
        /// while the other constructor shares the given instance.
        /// </summary>
        public class IxComponentItem
        {
            /// <summary>
            /// Captures the complete factory data
            /// </summary>
            public ComponentCreatorData IxComponent { get; set; }

            public IxComponentItem(Autodesk.Revit.DB.Document doc)
            {
                IxComponent = new ComponentCreatorData(doc);
            }

            public IxComponentItem(ComponentCreatorData other)
            {
                IxComponent = other;
            }
        }
    }
}
