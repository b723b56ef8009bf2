/*
 * Bindable, serializable settings for an unfolded section view, shared by the dialog through WPF
 * data binding. Each flag's setter stores its value and raises PropertyChanged so bound controls
 * refresh. ClipAllElements and ClipSelectedElements share one field, so they are always opposites,
 * and changing either raises notifications for both. The selected Revit elements are kept in
 * memory only, and assigning them rebuilds SelectedElementsIds as plain integers, which are part
 * of the serialized state.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BrareRio.Revit.Infra.Dialogs
{
    [Serializable]
    public class UnfoldedSectionData : INotifyPropertyChanged
    {
        #region Constructor

        /// <summary>
        /// Internal, so instances are made inside this assembly. Every flag other than
        /// ClipAllElements and IsAlignment starts false.
        /// </summary>
        internal UnfoldedSectionData()
        {
            ClipAllElements = true;
            IsAlignment = true;
        }

        #endregion Constructor

        #region Members

        public static readonly string Sof_Key = "BRARERIO_UNFOLDED_VIEW_DATA";

        /// <summary>
        /// Can be assigned on its own, so it is not guaranteed to match SelectedElements; only the
        /// SelectedElements setter keeps the two in step.
        /// </summary>
        public List<int> SelectedElementsIds { get; set; } = new List<int>();

        /// <summary>
        /// The field target puts NonSerialized on the compiler-generated backing field, so
        /// subscribed handlers are left out when the object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot lead to invoking null.
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Members

        #region Properties

        public bool VerticalAlignment
        {
            get => m_verticalAlignment;
            set
            {
                m_verticalAlignment = value;
                OnPropertyChanged(nameof(VerticalAlignment));
            }
        }
        private bool m_verticalAlignment;

        public bool Grids
        {
            get => m_grids;
            set
            {
                m_grids = value;
                OnPropertyChanged(nameof(Grids));
            }
        }
        private bool m_grids;

        public bool StartStationIncrement
        {
            get => m_startStationIncrement;
            set
            {
                m_startStationIncrement = value;
                OnPropertyChanged(nameof(StartStationIncrement));
            }
        }
        private bool m_startStationIncrement;

        public bool FarClip
        {
            get { return m_farClip; }
            set { m_farClip = value; OnPropertyChanged(nameof(FarClip)); }
        }
        private bool m_farClip;

        public bool ClipAllElements
        {
            get => m_clipAllElements;
            set
            {
                m_clipAllElements = value;
                OnPropertyChanged(nameof(ClipAllElements));
                // ClipSelectedElements has no field of its own, so its bindings are refreshed from
                // here.
                OnPropertyChanged(nameof(ClipSelectedElements));
            }
        }
        private bool m_clipAllElements;

        public bool ClipSelectedElements
        {
            get => !m_clipAllElements;
            // Setting this to true stores false in ClipAllElements, which raises the change events
            // for both properties.
            set => ClipAllElements = !value;
        }

        public bool Optimize
        {
            get => m_optimize;
            set
            {
                m_optimize = value;
                OnPropertyChanged(nameof(Optimize));
            }
        }
        private bool m_optimize;

        public bool IsAlignment
        {
            get => m_isAlignment;
            set
            {
                m_isAlignment = value;
                OnPropertyChanged(nameof(IsAlignment));
            }
        }
        private bool m_isAlignment;

        /// <summary>
        /// Revit elements are not serialized; only their ids, kept in SelectedElementsIds, are.
        /// </summary>
        [NonSerialized]
        private List<Element> m_selectedElements = new List<Element>();
        public List<Element> SelectedElements
        {
            get => m_selectedElements;
            // No PropertyChanged is raised for a new selection.
            set
            {
                m_selectedElements = value;
                // For elements with ids 101 and 205, SelectedElementsIds becomes [101, 205]; a
                // null value would throw here.
                SelectedElementsIds = m_selectedElements.Select(e => e.Id.IntegerValue).ToList();
            }
        }

        #endregion Properties
    }
}
