/*
 * Dialog that sets up a substructure along an axis. The constructor fills one
 * SubstructureCreatorData with the offered family symbols, a chosen symbol, the axis placements
 * sorted by station and any earlier definition. It then binds that object as DataContext and
 * shares it with SubstructureCreator, so the view and that control edit the same instance. getData
 * copies the edited parameter values into FamilyParameters and returns that same item.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using brarerio.model.bridge;
using BrareRio.Revit;
using BrareRio.Revit.Infra;
using BrareRio.Revit.Infra.Dialogs;
using static BrareRio.Analysis.Import.Dialogs.AlignmentOptions;
using System.Collections.ObjectModel;
using BrareRio.Utils;
using System.Collections.Generic;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaction logic for IxSubstructureWindow.xaml
    /// </summary>
    public partial class IxSubstructureWindow : FamilyWindowBase
    {
        /// <summary>
        /// Earlier state passed in to pre-fill the dialog: the definition to reload, the uids of
        /// placements that were exported, and a related element.
        /// </summary>
        public class IxSubstructureData {
            public SubstructureDefinition Definition;
            public HashSet<string> PlacementIds;
            public Element RefElement = null;
        }

        /// <summary>
        /// Wrapper that serves as the DataContext; the parameterless constructor starts from an
        /// empty SubstructureCreatorData.
        /// </summary>
        public class IxSubstructureItem
        {
            public SubstructureCreatorData IxSubstructure { get; set; }
            public IxSubstructureItem() {
                IxSubstructure = new SubstructureCreatorData();
            }

            public IxSubstructureItem(SubstructureCreatorData other) {
                IxSubstructure = other;
            }
        }       

        private UIDocument m_UIDocument;
        private IxSubstructureItem m_data;

        /// <summary>
        /// With def null, the first symbol is selected and every placement is marked for export.
        /// </summary>
        public IxSubstructureWindow(UIDocument uiDoc, Axis source, List<FamilySymbol> symbols, IxSubstructureData def=null) {
            m_UIDocument = uiDoc;
            m_data = new IxSubstructureItem();
            m_data.IxSubstructure.FamiliesSource = new ObservableCollection<FamilySymbol>(symbols);
            m_data.IxSubstructure.FamilyLabel= InfraResources.Instance.Provider.GetString("SIX_SUBSTRUCTURE_FAMILY_LABEL");
            // The stored symbol is looked up by id, symbol name and family name; if none matches,
            // the first symbol is used, and if symbols is empty the selection is null.
            m_data.IxSubstructure.SelectedFamily = def != null 
                ? (InfraExtension.getFamilySymbol(def.Definition.SymbolId,def.Definition.SymbolName, def.Definition.FamilyName, symbols) ?? symbols.FirstOrDefault())
                : symbols.FirstOrDefault();
            if (source != null) {
                m_data.IxSubstructure.Axis = source;
                // With def given, only placements whose uid is in def.PlacementIds start marked
                // for export.
                m_data.IxSubstructure.Placements = toPlacementItem(InfraExtension.getAxisName(source),
                    source.placements.OrderBy(pl => pl.station),
                    def != null ? def.PlacementIds : null);
            }
            if (def != null) {
                // load runs after families and placements are set, so the previous definition is
                // applied on top of those defaults.
                m_data.IxSubstructure.load(def);
            }
            Initialize();
            this.DataContext = m_data;
            // SubstructureCreator gets the same data object as the DataContext, so edits in either
            // place are seen by both.
            SubstructureCreator.Data = m_data.IxSubstructure;
        }

        protected override void DelegateInitializeComponent()
        {
            this.InitializeComponent();
        }

       //--------------------------
       //--  getData

       public IxSubstructureItem getData() {
            // Clearing first drops keys from earlier calls; each row then writes its raw value
            // under its parameter name, and a repeated name keeps the last row's value.
            m_data.IxSubstructure.FamilyParameters.Clear();
            foreach (var item in m_data.IxSubstructure.SubstructureData.Content) {
                m_data.IxSubstructure.FamilyParameters[item.Parameter] = item.RawData().Value;
            }
            return m_data;
        }

        /// <summary>
        /// Turns placements into rows in the order given; a null export set marks every row for
        /// export, otherwise only rows whose uid is in the set.
        /// </summary>
        internal static ObservableCollection<PlacementItem> toPlacementItem(string axisId, IEnumerable<Placement> source, HashSet<string> export = null)
        {
            var result = new ObservableCollection<PlacementItem>(
                from it in source
                select new PlacementItem
                {
                    Axis = axisId,
                    Export = export == null || export.Contains(it.uid),
                    Name = it.id,
                    Uid = it.uid,
                    Station = it.station,
                    IsSuplementary = false
                }
            );
            return result;
        }
 
        
    }
}
