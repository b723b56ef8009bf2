/*
 * Holds the settings behind the axis approximation dialog: two precision setting groups, one for
 * interpolation tolerance and one for interpolation distance, plus an override flag and the
 * visibility of its control. The two overrides-related setters raise PropertyChanged so WPF
 * bindings refresh, while replacing either settings group raises no notification. The class is
 * marked Serializable, and the event's backing field is excluded so that bound subscribers are not
 * serialized with the data.
 */
using BrareRio.Revit.Geometry;
using System;
using System.Windows;

using ComponentModel = System.ComponentModel;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Data for precision setting in areas of axis approximation dialog.
    /// </summary>
    [Serializable]
    public class AxisApproximationData : ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Static key string for callers that store or look up this data; nothing in this class
        /// reads it.
        /// </summary>
        public static readonly string Sof_Key = "BRARERIO_AXIS_APPROXIMATION_DATA";

        public AxisApproximationData()
        {
            // Defaults: the tolerance group starts at relative 1.0 with an absolute value of 0.001
            // passed through m2ft, and the distance group starts at relative 0.9 with 0.5 passed
            // through m2ft.
            this.InterpolationTolerance = new PrecisionSettingsData()
            {
                GroupTitle = InfraResources.Instance.Provider.GetString("SIX_PRECISION_INTERPOLATION_TOL"),
                RelativeTol = 1.000,
                RawAbsoluteTol = BrareRio.Utils.Units.m2ft(0.001)
            };
            this.InterpolationDistance = new PrecisionSettingsData()
            {
                GroupTitle = InfraResources.Instance.Provider.GetString("SIX_PRECISION_INTERPOLATION_DISTANCE"),
                RelativeTol = 0.9000,
                RawAbsoluteTol = BrareRio.Utils.Units.m2ft(0.5)
            };
            // Overrides start enabled, but their control starts collapsed, so it stays hidden
            // until a caller sets PrecisionOverridesVisibility.
            m_precisionOverrides = true;
            m_precisionOverridesVisibility = Visibility.Collapsed;
        }

        public PrecisionSettingsData InterpolationTolerance { get; set; }
        public PrecisionSettingsData InterpolationDistance { get; set; }
        private bool m_precisionOverrides;
        public bool PrecisionOverrides
        {
            get { return m_precisionOverrides; }
            set
            {
                m_precisionOverrides = value;
                OnPropertyChanged("PrecisionOverrides");
            }
        }

        private Visibility m_precisionOverridesVisibility;
        public Visibility PrecisionOverridesVisibility
        {
            get { return m_precisionOverridesVisibility; }
            set
            {
                m_precisionOverridesVisibility = value;
                OnPropertyChanged("PrecisionOverridesVisibility");
            }
        }

        /// <summary>
        /// Serializing the event's backing field would also try to serialize every subscriber, such
        /// as bound UI objects, so the field is excluded.
        /// </summary>
        [field: NonSerialized]
        public event ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both setters pass the property name explicitly; CallerMemberName only fills it in when a
        /// caller omits the argument.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
