/*
 * Holds the railing settings the dialog edits: the panel and post family choices, the rebar layout
 * item and three lengths. Each length is kept as a double and exposed twice: as a read-only number
 * for code, and as a string that formats and parses through the current document's Units for
 * binding. The setters raise PropertyChanged so bound controls refresh. The class is serializable,
 * but the cached Units and the event are excluded, and the Units are fetched again lazily when
 * needed.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using static BrareRio.Revit.Reinforcement.Dialogs.RebarLayoutProperties;

namespace BrareRio.Revit.Infra.Dialogs {

    [Serializable]
    /// <summary>
    /// Holds basic data neede for rebar creation.
    /// </summary>
    public class RailingData : INotifyPropertyChanged {

        internal RailingData() {
            m_units = Application.Instance.RevitDocument.GetUnits();
            m_offset = 0.0;
            m_indent = 0.0;
            m_useRepeater = true;
            // The default spacing is 0.5 m, converted to feet by m2ft (about 1.64).
            m_interDist = BrareRio.Utils.Units.m2ft(0.5);
            // Each instance starts with fresh sub-objects, which a caller's object initializer may
            // replace.
            Panel = new FamilyInteractionData();
            Post = new FamilyInteractionData();
            Layout = new RebarLayoutItem();
            m_reference2host = false;
        }

        /// <summary>
        /// Railing Panel
        /// </summary>
        public FamilyInteractionData Panel{ get; set; }
        
        /// <summary>
        /// Railing Post
        /// </summary>
        public FamilyInteractionData Post { get; set; }

        /// <summary>
        /// Railing rebar / layout item
        /// </summary>
        public RebarLayoutItem Layout { get; set; }


        /// <summary>
        /// The raw stored length that the Offset string formats.
        /// </summary>
        public double OffsetValue { get => m_offset; }

        public string Offset {
            get {
                return UnitFormatHelper.Format(getUnits(), UnitType.UT_Length, m_offset, true, true);
            }
            set {
                // Text that does not parse leaves the stored value unchanged. The change is still
                // announced, so a bound control can re-read the getter and show the formatted
                // stored value again.
                if (UnitFormatHelper.TryParse(getUnits(), UnitType.UT_Length, value, out double offset))
                    m_offset = offset;
                NotifyPropertyChanged("Offset");
            }
        }

        public double IndentValue { get => m_indent; }

        public string Indent {
            get {
                return UnitFormatHelper.Format(getUnits(), UnitType.UT_Length, m_indent, true, true);
            }
            set {
                if (UnitFormatHelper.TryParse(getUnits(), UnitType.UT_Length, value, out double indent))
                    m_indent = indent;
                NotifyPropertyChanged("Indent");
            }
        }

        public double InterpolationDistance { get => m_interDist; }

        public string InterDist {
            get {
                return UnitFormatHelper.Format(getUnits(), UnitType.UT_Length, m_interDist, true, true);
            }
            set {
                if (UnitFormatHelper.TryParse(getUnits(), UnitType.UT_Length, value, out double interDist))
                    m_interDist = interDist;
                NotifyPropertyChanged("InterpolationDistance");
            }
        }

        public bool UseRepeater {
            set {
                m_useRepeater = value;
                NotifyPropertyChanged("UseRepeater");
            }
            get => m_useRepeater;
        }

        public bool HostReference {
            get => m_reference2host;
            set {
                m_reference2host = value;
                NotifyPropertyChanged("HostReference");
            }
        }

        /// <summary>
        /// Public constant key string. Nothing in this class reads it.
        /// </summary>
        public static readonly string Sof_Key = "BRARERIO_RAILING_DATA_SETTINGS";

        private double m_offset=0.0;
        private double m_indent=0.0;
        private double m_interDist;
        private bool m_useRepeater=true;

        /// <summary>
        /// Units are not persisted; getUnits supplies them again after deserialization.
        /// </summary>
        [NonSerialized()]
        private Units m_units = null;

        private bool m_reference2host=false;

        /// <summary>
        /// Deserialization skips constructors and field initializers, so m_units can be null here.
        /// It is reloaded from the application's current document on first use.
        /// </summary>
        private Units getUnits() {
            if (m_units == null) {
                m_units = Application.Instance.RevitDocument.GetUnits();
            }
            return m_units;
        }

        /// <summary>
        /// The field: target puts NonSerialized on the event's backing delegate, so subscribers are
        /// left out of serialization.
        /// </summary>
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises nothing when no one is subscribed.
        /// </summary>
        protected void NotifyPropertyChanged(string info) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
