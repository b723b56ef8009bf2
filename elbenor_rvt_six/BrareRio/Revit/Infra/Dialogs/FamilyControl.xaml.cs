/*
 * Shows the family selected in a FamilyInteractionData as an editable parameter table and a 3D
 * preview. checkActiveFamilyDocument opens the symbol's family for editing, makes a matching type
 * current, and holds the symbol id and document in ActiveFamilyDocument. generateParameterTable
 * and generateActiveFamilyPreview read from that document, and updateFamilyParameter writes table
 * edits back into it. The held document is closed without saving when another symbol is chosen,
 * when the selection yields no document, or when the hosting window closes.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;
using BrareRio.Utils;
using BrareRio.Revit;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaction logic for FamilyControl.xaml
    /// </summary>
    public partial class FamilyControl : UserControl
    {
        private FamilyInteractionData m_data;
        
        /// <summary>
        /// Symbol id paired with the family document opened for it, or null while none is held; the
        /// id lets checkActiveFamilyDocument reuse the document when the same symbol is selected
        /// again.
        /// </summary>
        private Tuple<ElementId, Document> ActiveFamilyDocument { get; set; }

        public FamilyInteractionData Data
        {
            get
            {
                return m_data;
            }
            set
            {
                m_data = value;
                this.DataContext = m_data;
                FamilyBox.Data   = m_data;
                // Assigning new data refreshes table and preview at once, which can close the held
                // family document and open another.
                updateContent();
            }
        }

        public FamilyControl()
        {
            InitializeComponent();
            m_data = new FamilyInteractionData();
            this.DataContext = m_data;
            // Unlike the other constructor, the table is built here, so a SelectedFamily already
            // present opens its family document now; no preview is built.
            paramTable.Data = generateParameterTable(m_data.SelectedFamily);
            paramTable.OnParameterChanged += updateFamilyParameter;
            ActiveFamilyDocument = null; 
        }

        /// <summary>
        /// Builds neither table nor preview; the Data setter or updateContent must run before they
        /// appear.
        /// </summary>
        public FamilyControl(FamilyInteractionData dat)
        {
            InitializeComponent();
            m_data = dat;
            this.DataContext = m_data;
            FamilyBox.Data   = m_data;
            paramTable.OnParameterChanged += updateFamilyParameter;
            ActiveFamilyDocument = null;
        }

        private ParameterTable.ParameterTableData generateParameterTable(FamilySymbol fam)
        {
            ParameterTable.ParameterTableData table = new ParameterTable.ParameterTableData(InfraResources.Instance.Provider.GetString("SIX_FAMILY_PARAMETER_TABLE_PARAMETER", "Parameter"),
                    InfraResources.Instance.Provider.GetString("SIX_FAMILY_PARAMETER_TABLE_VALUE", "Value"));
            // With no symbol or no document, the table keeps its headers but Items is never
            // assigned.
            if (fam == null || !checkActiveFamilyDocument(fam))
                return table; 
            Document famDoc = ActiveFamilyDocument.Item2;
            FamilyManager mgr = famDoc.FamilyManager;
            if (mgr.CurrentType == null)
                return table;

            table.Items    = new System.Collections.ObjectModel.ObservableCollection<ParameterItem>();
            var parameters  = mgr.GetParameters();
            foreach (var item in parameters )
            {
                // Keeps only parameters that pass IsValid4Evaluation and for which the current
                // type holds a value; each is read with AsDouble, so rows carry numeric values in
                // internal units plus the definition's unit type for formatting.
                if (item.IsValid4Evaluation() && mgr.CurrentType.HasValue(item) )
                {
                    ParameterItem ti = new ParameterItem(item.Definition.Name, 
                        mgr.CurrentType.AsDouble(item).Value, 
                        item.Definition.UnitType);
                    table.Items.Add(ti);
                }
            }
            
            return table;
        }

        private void generateActiveFamilyPreview()
        {
          
            if (ActiveFamilyDocument == null || !ActiveFamilyDocument.Item2.IsValidObject)
                return;
            var view = getTargetView(ActiveFamilyDocument.Item2);
            if (view == null)
                return;
            PreviewControl preview; 
            if(PreviewGrid.Children.Count>0)
            {
                var current = PreviewGrid.Children[0] as PreviewControl;
                PreviewGrid.Children.Clear();
                if (current != null && current.ViewId == view.Id)
                    return;
            }
            PreviewGrid.Children.Clear();
            // Hiding categories and orienting the view change the family document, so they need
            // their own transaction: levels and OST_CLines are hidden, dimensions shown, and a 3D
            // view is turned toward the X axis before the preview is made.
            using (Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction(ActiveFamilyDocument.Item2, "SetViewProperties"))
            {
                t.Start();
                view.SetCategoryHidden(new ElementId(BuiltInCategory.OST_Levels), true);
                view.SetCategoryHidden(new ElementId(BuiltInCategory.OST_CLines), true);
                view.SetCategoryHidden(new ElementId(BuiltInCategory.OST_Dimensions), false);
                View3D view3D = view as View3D;
                if (view3D != null)
                {
                    view3D.OrientTo(XYZ.BasisX);
                }
                t.Commit();
            }
            preview = new PreviewControl(ActiveFamilyDocument.Item2, view.Id);
            PreviewGrid.Children.Add(preview);
            fitView(preview);
        }

        private void fitView(PreviewControl preview)
        {
            if (ExpanderPreview.IsExpanded)
                delayExecution(preview);
            else
            {
                // The handler is declared before it is assigned so the lambda can refer to itself
                // and detach on the first Expanded event; a preview created while collapsed is
                // then zoomed once, when the expander opens.
                RoutedEventHandler onExpanded = null;
                onExpanded = (s, e) => { ExpanderPreview.Expanded -= onExpanded; delayExecution(preview); };
                ExpanderPreview.Expanded += onExpanded;
            }
        }

        /// <summary>
        /// async void, so nothing awaits it and the try/catch is what keeps zoom failures from
        /// escaping; after the await the code resumes on the captured WPF dispatcher context.
        /// </summary>
        private async void delayExecution(PreviewControl preview)
        {
            // wait a bit before zooming to fit..
            await Task.Delay(TimeSpan.FromMilliseconds(250));

            try
            {
                preview.UIView.ZoomToFit();
                preview.UIView.Zoom(4.0);
            }
            catch (Exception ex)
            {
                BrareRio.Application.Instance.logError(
                  string.Format("FamilyControl: Cannot zoom UI view to fit.. {0}", ex.Message));
            }
        }

        private View getTargetView(Document fDoc)
        {
            // The active view is used only when it is 3D; otherwise the first View3D from
            // ViewHelper is taken, and a null result from there makes the caller skip the preview.
            View view = fDoc.ActiveView;
            if (view == null || view as View3D == null)
                view = BrareRio.Utils.ViewHelper.getFirstView<View3D>(fDoc);
            return view;
        }

        /// <summary>
        /// Updates all components withing control
        /// </summary>
        public void updateContent()
        {
            //init preview 
            if (PreviewGrid.Children.Count > 0)
            {
                // The old preview is disposed before checkActiveFamilyDocument may close the
                // document it shows.
                var currentPreview = PreviewGrid.Children[0] as PreviewControl;
                PreviewGrid.Children.Clear();
                if (currentPreview != null)
                    currentPreview.Dispose();
            }

            if (!checkActiveFamilyDocument(m_data.SelectedFamily))
            {
                // checkActiveFamilyDocument returns false for a null symbol without closing
                // anything, so a held document is closed here, without saving.
                if (ActiveFamilyDocument != null)
                    ActiveFamilyDocument.Item2.Close(false);
                ActiveFamilyDocument = null;
                PreviewGrid.Children.Clear();
                return;
            }
            
            paramTable.Data = generateParameterTable(m_data.SelectedFamily);
            generateActiveFamilyPreview();
        }

        /// <summary>
        /// Checks active family document. if the Active doc id (FamilySymbol) corresponds with current selection - there is no update
        /// otherwis new dcoument is created. 
        /// </summary>
        private bool checkActiveFamilyDocument(FamilySymbol fam )
        {
            if (fam == null)
                return false;
            if (ActiveFamilyDocument != null && fam.Id == ActiveFamilyDocument.Item1)
                return true;
            
            // open new family document for FamilySymbol
            try
            {
                // Only one family document is held at a time; the previous one is closed without
                // saving and the field nulled first, so a failed open leaves nothing held.
                if (ActiveFamilyDocument != null)
                    ActiveFamilyDocument.Item2.Close(false);
                ActiveFamilyDocument = null;
                FamilyDocumentManager mgr = new FamilyDocumentManager();
                Document famDoc = null;
                using (new InfraApplicationFailureProcessor(fam.Document.Application))
                {
                    famDoc = mgr.editFamily(fam.Document, fam.Family);
                }
        
                if (famDoc != null)
                {
                    ActiveFamilyDocument = Tuple.Create(fam.Id, famDoc);
                    // create or set type
                    if (famDoc.FamilyManager.CurrentType == null || famDoc.FamilyManager.CurrentType.Name != fam.Name)
                    {
                        // Type matching is by name: when the current type's name differs from
                        // fam.Name, getFamilyType looks for the symbol's type, NewType(fam.Name)
                        // creates one if none is found, and it is made current so the table reads
                        // that type's values.
                        using (Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction(famDoc, "CreateType"))
                        {
                            t.Start();
                            FamilyType famType = famDoc.FamilyManager.getFamilyType(fam);
                            if (famType == null)
                                famType = famDoc.FamilyManager.NewType(fam.Name);
                            famDoc.FamilyManager.CurrentType = famType;
                            t.Commit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BrareRio.Application.Instance.logError(
                  string.Format("FamilyControl: cannot edit family. {0}", ex.Message));
            }
            // The result reflects whether a document is held, so an exception after
            // ActiveFamilyDocument was set, for example in the type transaction, still returns
            // true.
            return ActiveFamilyDocument != null; 
        }

        private void updateFamilyParameter(string name, double value)
        {
            if (ActiveFamilyDocument == null)
                return;
            var famMgr = ActiveFamilyDocument.Item2.FamilyManager;
            if (famMgr.CurrentType == null) return;
            var param = famMgr.get_Parameter(name);
            // Skips unknown names, non-double parameters and values within 1e-08 of the stored
            // one, so re-entering the same value opens no transaction.
            if (param == null || param.StorageType != StorageType.Double || BrareRio.Utils.Math.isEqual(famMgr.CurrentType.AsDouble(param).Value, value, 1e-08))
                return;
            using (Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction(ActiveFamilyDocument.Item2, "setParameter"))
            {
                t.Start();
                famMgr.Set(param, value);
                t.Commit();
            }
        }

        private void OnSelectionChanged()
        {
            // Reloads only when a family document is already held and the newly selected symbol
            // differs from it.
            if (ActiveFamilyDocument == null || m_data.SelectedFamily == null ||
                m_data.SelectedFamily.Id == ActiveFamilyDocument.Item1)
                return;
            updateContent();
        }

        private void onFamilyControlLoaded(object sender, RoutedEventArgs e)
        {
            Window parentWindow = Window.GetWindow(this);
            // Ties the held family document's lifetime to the host window: when the window closes,
            // parentWindowClosed closes the document.
            parentWindow.Closed += parentWindowClosed;
        }

        private void parentWindowClosed(object sender, EventArgs arg)
        {
            if (ActiveFamilyDocument != null)
            {
              try 
              {
                  ActiveFamilyDocument.Item2.Close(false);
              }
              catch (Exception ex)
              {
                 BrareRio.Application.Instance.logError(
                    string.Format("FamilyControl: error clossing active document. {0}", ex.Message));
              }
              finally
              { 
                 // Cleared in finally, so the field is nulled even when closing the document
                 // throws.
                 ActiveFamilyDocument = null;
              }
            }
         
        }

        public void clearCurrentPreview()
        {

            if (PreviewGrid.Children.Count > 0)
            {
                var currentPreview = PreviewGrid.Children[0] as PreviewControl;
                PreviewGrid.Children.Clear();
                if (currentPreview != null)
                    currentPreview.Dispose();
            }
        }
    }
}
