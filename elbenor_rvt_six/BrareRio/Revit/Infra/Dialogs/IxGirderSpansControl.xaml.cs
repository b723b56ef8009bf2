using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using static BrareRio.Revit.Reinforcement.Dialogs.RebarLayoutProperties;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaction logic for IxGirderSpansControl.xaml: the spans of a girder system in the model
  /// preview, laid between the placements chosen, and the layout of the span selected.
  /// </summary>
  public partial class IxGirderSpansControl : UserControl
  {
    private IxGirderSpansData m_data;

    /// <summary>
    /// Raised when spans are added or removed, or the layout of one changes.
    /// </summary>
    public event Action OnSpansChanged;

    /// <summary>
    /// The value must not be null; the preview is rebuilt from its axis and spans.
    /// </summary>
    public IxGirderSpansData Data
    {
      get { return m_data; }
      set
      {
        if (m_data != null)
          m_data.Spans.CollectionChanged -= onSpansCollectionChanged;
        m_data = value;
        DataContext = m_data;
        PlacementOptions.setPlacements(m_data.PlacementIds);
        m_data.Spans.CollectionChanged += onSpansCollectionChanged;
        ModelView.Data = m_data.ModelPreview;
        ModelView.updateVisualization(m_data.Axis);
        ModelView.updateVisualization(m_data.Spans);
      }
    }

    public IxGirderSpansControl()
    {
      InitializeComponent();
    }

    private void onSpansCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      OnSpansChanged?.Invoke();
    }

    private void onLayoutSpansClick(object sender, RoutedEventArgs e)
    {
      m_data?.layoutSpans();
    }

    /// <summary>
    /// The layout shown is a copy of the selected span's; each change is written back to the span.
    /// </summary>
    private void onSpanSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var span = SpansList.SelectedItem as SpanItem;
      LayoutProperties.IsEnabled = span != null;
      if (span == null)
        return;
      var layout = new RebarLayoutItem(span.Layout, false);
      layout.PropertyChanged += (s, a) =>
      {
        span.Layout = layout.toDistributionRule();
        OnSpansChanged?.Invoke();
      };
      LayoutProperties.setData(layout);
    }
  }
}
