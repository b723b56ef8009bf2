/*
 * Wraps a BeamInSpanDefinition for binding and forwards each property to the wrapped definition.
 * Most setters raise PropertyChanged with their own property name. Export and Offset raise
 * ControlChanged with a control name instead, which is always followed by PropertyChanged for
 * "Export". RawData returns the wrapped definition itself, so edits made through the item appear
 * there.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// The events are marked NonSerialized so their subscribers are left out when the item is
    /// serialized.
    /// </summary>
    [Serializable]
    public class BeamInSpanItem : INotifyPropertyChanged
    {
        BeamInSpanDefinition m_raw;

        public BeamInSpanItem()
        {
            m_raw = new BeamInSpanDefinition();
        }

        public BeamInSpanItem(BeamInSpanDefinition data)
        {
            m_raw = data;
        }


        public string Axis
        {
            get { return m_raw.AxisLabel; }
            set { m_raw.AxisLabel = value; OnPropertyChanged("Axis"); }
        }

        public string AxisId
        {
            get { return m_raw.AxisId; }
            set { m_raw.AxisId = value; OnPropertyChanged("AxisId"); }
        }

        public string SpanId
        {
            get { return m_raw.SpanId; }
            set { m_raw.SpanId = value; OnPropertyChanged("SpanId"); }
        }


        public string Span
        {
            get { return m_raw.SpanLabel; }
            set { m_raw.SpanLabel = value; OnPropertyChanged("Span"); }
        }

        public string Id
        {
            get { return m_raw.Id; }
            set { m_raw.Id = value; OnPropertyChanged("Id"); }
        }

        public string Name {
            // Read-only text of the raw Index, for example 3 gives "3"; it raises no notification.
            get => $"{m_raw.Index}";
        }

        public bool Export
        {
            get
            {
                return m_raw.Create;
            }
            set
            {
                m_raw.Create = value;
                // Passes the name "checkBox_export", not the property name, to ControlChanged
                // listeners.
                OnControlChanged("checkBox_export");
            }
        }

        public LinearOffsetsData Offset {
            get => m_raw.OffsetsData;
            set { m_raw.OffsetsData = value; OnControlChanged("Offset"); }
        }


        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        public class ControlChangedEventArgs : EventArgs
        {
            public string ControlName;
        };


        [field: NonSerialized]
        public event EventHandler<ControlChangedEventArgs> ControlChanged;
        /// <summary>
        /// Always raises PropertyChanged("Export") afterwards, even when the change came from
        /// Offset.
        /// </summary>
        private void OnControlChanged(string control_name)
        {
            ControlChanged?.Invoke(this, new ControlChangedEventArgs { ControlName = control_name });
            OnPropertyChanged("Export");
        }

        /// <summary>
        /// Compares handlers only by method name, so another handler whose method has the same name
        /// also counts as subscribed.
        /// </summary>
        public bool isControlChangedSet(System.Delegate hndlr) {
            if(ControlChanged == null ) return false;
            var l = ControlChanged.GetInvocationList();
            return l.Any(hd => hd.Method.Name == hndlr.Method.Name);
        }

        public BeamInSpanDefinition RawData()
        {
            return m_raw;
        }
    }

}
