/*
 * A view-model for a list of dependent (secondary) axes that hang off a parent axis. It keeps the
 * selected axis as a one-based index for display and a zero-based index internally. It exports the
 * axes as raw definitions and finds the furthest station covered by the axes and the default
 * stations. That station is also given as text in the document's length units, which are read once
 * and cached. Property changes are raised through INotifyPropertyChanged.
 */
using Autodesk.Revit.DB;
using BrareRio.Revit;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using brarerio.model.bridge;
using System;
using System.Linq;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class IxSecondaryAxisData : INotifyPropertyChanged
    {
        /// <summary>
        /// Fixed key string exposed for storing this data.
        /// </summary>
        public static readonly string Sof_Key = "BRARERIO_SECONDARY_AXIS_DATA";

        [NonSerialized]
        protected Units m_units = null;

        private int m_selectedDependentAxisIndex = 0;
        /// <summary>
        /// Shown one-based and stored zero-based. Setting 3 stores 2 and reads back 3. Setting 0 or
        /// a negative value stores 0, which reads back as 1.
        /// </summary>
        public int SelectedDependentAxisIndex
        {
            get => m_selectedDependentAxisIndex + 1;
            set
            {
                if (value - 1 < 0)
                    m_selectedDependentAxisIndex = 0;
                else
                    m_selectedDependentAxisIndex = value - 1;
                OnPropertyChanged("SelectedDependentAxisIndex");
            }
        }

        private DependentAxisData m_selectedDependentAxisItem = null;
        public DependentAxisData SelectedDependentAxisItem
        {
            get => m_selectedDependentAxisItem;
            set
            {
                m_selectedDependentAxisItem = value;
                OnPropertyChanged("SelectedDependentAxisItem");
            }
        }

        private string m_newVariableText;
        public string NewVariableText
        {
            get => m_newVariableText;
            set
            {
                m_newVariableText = value;
                OnPropertyChanged("NewVariableText");
            }
        }

        public RelayCommand AxisOffsetCommand { get; set; }

        public List<double> DefaultStations { get; set; } = new List<double>();
        public ObservableCollection<DependentAxisData> Axes { get; set; } = new ObservableCollection<DependentAxisData>();

        /// <summary>
        /// Internal, so only this assembly can create the data. The preview object exists from the
        /// start.
        /// </summary>
        internal IxSecondaryAxisData()
        {
            this.ModelPreview = new ModelInteractionData();
        }

        /// <summary>
        /// The current literal preview of the model structure.
        /// </summary>
        public ModelInteractionData ModelPreview { get; set; }
        public Axis ParentAxis { get; set; }

        /// <summary>
        /// Keeps the order of Axes, one definition per axis.
        /// </summary>
        public List<DependentAxisDefinition> RawData()
        {
            List<DependentAxisDefinition> raw = new List<DependentAxisDefinition>();
            Axes.ForEach(v => raw.Add(v.RawData()));
            return raw;
        }

        /// <summary>
        /// With no axes, returns the largest default station, or 0. Otherwise it takes the largest
        /// last station over every axis's U and V parameters and compares it with the default
        /// stations. For example, U at 120, V at 95 and defaults up to 150 give 150. Each axis
        /// needs at least one U and one V parameter, because Last throws on an empty list.
        /// </summary>
        public double getLastStation()
        {
            if (this.Axes == null || this.Axes.Any() == false )
                return DefaultStations == null || !DefaultStations.Any() ? 0.0 : DefaultStations.Max();

            double u = Axes.Max(it => it.VariableU.Parameters.Content.Last().RawData().station);
            double v = Axes.Max(it => it.VariableV.Parameters.Content.Last().RawData().station);
            double loc = Math.Max(u, v);
            double stat = Math.Max(loc,
                DefaultStations ==  null || !DefaultStations.Any() ? 0.0 : DefaultStations.Max()); // the max value of placement stations...
            return stat;
        }

        private string getLastStationAsText()
        {
            return UnitFormatHelper.Format(getUnits(), UnitType.UT_Length,
                getLastStation(), true, true);
        }

        /// <summary>
        /// Read from the application's current Revit document on first use, then reused.
        /// </summary>
        protected Units getUnits()
        {
            if (m_units == null)
                m_units = BrareRio.Application.Instance.RevitDocument.GetUnits();
            return m_units;
        }

        /// <summary>
        /// Uses the zero-based index. Returns null when the index is outside Axes, for example when
        /// the list is empty.
        /// </summary>
        public DependentAxisData GetCurrentAxis()
        {
            if (m_selectedDependentAxisIndex < 0 || m_selectedDependentAxisIndex >= Axes.Count)
                return null;
            return Axes[m_selectedDependentAxisIndex];
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the caller's name when no argument is given.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
