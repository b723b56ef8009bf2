using System;
using System.Collections.Specialized;
using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Interaction logic for IxGirderSpansControl.xaml: the spans of a girder system in the model
  /// preview.
  /// </summary>
  public partial class IxGirderSpansControl : UserControl
  {
    private IxGirderSpansData m_data;

    /// <summary>
    /// Raised when spans are added or removed.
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
  }
}
