
/*
 * Shows the spans grouped by girder system and the beams of the selected span grouped by span.
 * Selecting a span creates that span's beams on first use and caches them in BeamsCollection by
 * span Id. A change to a beam's export checkbox is copied to the other selected beams, and the
 * context menu sets export on all shown beams at once. After each of these actions OnSpansChanged
 * is raised so listeners can refresh the 3D preview. m_isUpdating blocks re-entry while export
 * flags are being set in code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrareRio.Revit.Infra.Dialogs
{
   public partial class IxBeamsSpansControl : System.Windows.Controls.UserControl
   {
      #region MEMBER

      private IxBeamsSpansData m_data;

      /// <summary>
      /// While this is true, OnItemControlChanged returns at once, so Export changes made in code
      /// do not cascade or raise extra events.
      /// </summary>
      private System.Boolean m_isUpdating;

      #endregion MEMBER

      #region PROPERTIES

      public IxBeamsSpansData Data
      {
         get { return m_data; }
          
         // The value must not be null, because its Spans, ModelPreview, Axis and BeamsCollection
         // are read directly.
         set
         {
            m_data = value;
            DataContext = m_data;
            setSpans( m_data.Spans);
            ModelView.Data = m_data.ModelPreview;
            ModelView.updateVisualization( m_data.Axis);
            ModelView.updateVisualization( m_data.BeamsCollection, m_data.Spans);
         }
      }

      #endregion PROPERTIES

      #region CONSTRUCTOR
      public  IxBeamsSpansControl( )
      {
         InitializeComponent();

         // An empty data object gives the bindings a context before Data is assigned.
         m_data = new IxBeamsSpansData();
         DataContext = m_data;
         SectionGroup.Header = InfraResources.Instance.Provider.GetString("SIX_BEAMS_SPANS_DATA_HEADER");

         addContextMenu();
      }

      public void setSpans( System.Collections.ObjectModel.ObservableCollection<SpanItem> spans)
      {
         // A null or empty span collection leaves the list and its current source unchanged.
         if ( (null != spans) && spans.Any())
         {
            SpansList.ItemsSource = spans;

            var view = CollectionViewSource.GetDefaultView( SpansList.ItemsSource) as CollectionView;
            PropertyGroupDescription groupDescription = new PropertyGroupDescription( "GirderSystem");
            view.GroupDescriptions.Add(groupDescription);

            // Selects the first span when nothing is selected yet, so a span's beams can be shown
            // at once.
            if ( null == SpansList.SelectedItem)
            {
               SpansList.SelectedIndex = 0;
            }
         }
      }

      #endregion CONSTRUCTOR

      # region EVENTHANDLER

      void OnItemControlChanged(object sender, BeamInSpanItem.ControlChangedEventArgs e)
      {
         if ( m_isUpdating)
         {
            return;
         }
         m_isUpdating = true;

         var sourceItem = sender as BeamInSpanItem;
         if (null == sourceItem)
         {
            return;
         }

         foreach (var selectedItem in BeamList.SelectedItems)
         {
            var targetItem = selectedItem as BeamInSpanItem;
            // Acts only on the export checkbox, and only on other selected beams whose flag
            // differs. For example, with three beams selected, unticking one sets the other two to
            // false.
            if (null != targetItem && !targetItem.Equals(sourceItem) && "checkBox_export" == e.ControlName && targetItem.Export != sourceItem.Export)
            {
               targetItem.Export = sourceItem.Export;
            }
         }

         //- start update 3d view span.
         if ( null != OnSpansChanged)
         {
            OnSpansChanged();
         }

         m_isUpdating = false;
      }

      private void addContextMenu()
      {
         var ctxSelectAll = new MenuItem
         {
            Header = InfraResources.Instance.Provider.GetString("SIX_CONTEXTMENU_SELECT_ALL")
         };
         ctxSelectAll.Click += onContextMenuSelectAllClicked;

         var ctxSelectNone = new MenuItem
         {
            Header = InfraResources.Instance.Provider.GetString("SIX_CONTEXTMENU_SELECT_NONE")
         };
         ctxSelectNone.Click += onContextMenuSelectNoneClicked;

         var contextMenu = new ContextMenu();
         contextMenu.Items.Add(ctxSelectAll);
         contextMenu.Items.Add(ctxSelectNone);
         BeamList.ContextMenu = contextMenu;
      }

      //- select all beams for export
      private void onContextMenuSelectAllClicked(object sender, RoutedEventArgs e)
      {
         setItemsSelection(true);
      }

      //- select no beams for export
      private void onContextMenuSelectNoneClicked(object sender, RoutedEventArgs e)
      {
         setItemsSelection(false);
      }

      void setItemsSelection(System.Boolean export)
      {
         // With no data or no shown beams, nothing is changed and no event is raised.
         if((null == m_data) || (null == m_data.BeamItems) || (false == m_data.BeamItems.Any()))
         {
            return;
         }
         // Setting the flag makes OnItemControlChanged ignore the per-item notifications from this
         // bulk change.
         m_isUpdating = true;
         foreach ( var item in m_data.BeamItems)
         {
            item.Export = export;
         }
         m_isUpdating = false;
         //- start update 3d view span.
         if (null != OnSpansChanged)
         {
            OnSpansChanged();
         }
      }

         private void OnSpanSelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         // Without data or a SpanItem selection the handler returns early, and no update event is
         // raised.
         if ( (null == m_data) || (null == SpansList.SelectedItem) ||
             (null == (SpansList.SelectedItem as SpanItem)))
         {
            return;
         }

         if ( (null == m_data.ModelPreview.GirderReferences))
         {
            return;
         }

         var messageItem = SpansList.SelectedItem as SpanItem;

         List<BeamInSpanItem> lbeams;
         // Beams are created only on the first selection of a span. Later selections reuse the
         // cached list, so export choices made earlier are kept.
         if (! m_data.BeamsCollection.TryGetValue( messageItem.Id, out lbeams))
         {
            lbeams = createBeams4item( messageItem);
            m_data.BeamsCollection[ messageItem.Id] = lbeams;
         }

         updateBeams(lbeams);

         //- start update 3d view span.
         if ( null != OnSpansChanged)
         {
            OnSpansChanged();
         }
      }

      void updateBeams( List<BeamInSpanItem> beams)
      {
         // The shown beams are cleared first, so an empty or null list leaves the beam view empty.
         m_data.BeamItems?.Clear();

         if ( (null == beams) || (false == beams.Any()))
         {
            return;
         }
         // BeamList is bound to m_data.BeamItems whenever that collection is not yet bound and
         // grouped by Span; later calls refill the same collection.
         var allItems = BeamList.ItemsSource as System.Collections.ObjectModel.ObservableCollection<BeamInSpanItem>;
         // Because rebinding happens only for a new collection, the Span group description is
         // added once per bound collection.
         if ( !ReferenceEquals( allItems, m_data.BeamItems))
         {
            allItems = m_data.BeamItems;
            BeamList.ItemsSource = allItems;
            var view = CollectionViewSource.GetDefaultView( BeamList.ItemsSource) as CollectionView;
            PropertyGroupDescription groupDescription = new PropertyGroupDescription( "Span");
            view.GroupDescriptions.Add(groupDescription);
         }

         foreach (var beam in beams)
         {
            allItems.Add(beam);
               System.EventHandler<BeamInSpanItem.ControlChangedEventArgs> onControlChanged = OnItemControlChanged;
               // The check prevents a second subscription when cached beams are shown again.
               // Without it, one change would run the handler several times.
               if ( false == beam.isControlChangedSet( onControlChanged))
               {
                  beam.ControlChanged += onControlChanged;
               }
         }
      }

      #endregion EVENTHANDLER

      private List<BeamInSpanItem> createBeams4item( SpanItem item)
      {
         // Uses the preview's girder references and offsets, so the beams match what the preview
         // draws.
         return BrareRio.Revit.Infra.Dialogs.IxBeamsSpansData.CreateBeams4item( item, m_data.ModelPreview.GirderReferences, m_data.ModelPreview.Offsets, null);
      }

      /// <summary>
      /// Returns null when there is no data or the selection is not a SpanItem.
      /// </summary>
      public SpanItem GetSelectedSpan()
      {
         if ( (null == m_data) || (null == SpansList.SelectedItem) ||
             (null == (SpansList.SelectedItem as SpanItem)))
         {
            return null;
         }

         var messageItem = SpansList.SelectedItem as SpanItem;
         return messageItem;
      }

      /// <summary>
      /// Raised after a span is selected, after an export checkbox changes and after a bulk
      /// select-all or select-none.
      /// </summary>
      public event System.Action OnSpansChanged;
   };

}
