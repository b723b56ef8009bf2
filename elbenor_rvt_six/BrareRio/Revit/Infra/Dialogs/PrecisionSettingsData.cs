using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrareRio.Revit.Infra.Dialogs
{
    [System.Serializable()]
	public class PrecisionSettingsData : INotifyPropertyChanged
    {
        public static readonly string Sof_Key = "BRARERIO_PRECISION_SETTINGS_DATA";
        /// <summary>
        /// The class constructor PrecisionSettingsData
        /// </summary>
        internal PrecisionSettingsData()
        {
            // The group title is set in code, not loaded from the resource provider.
            m_title = "Tolerance";
            m_useRelative = false;
            // The default absolute tolerance is 1 mm stored in feet, about 0.00328 ft.
            m_absoluteTol = BrareRio.Utils.Units.m2ft(1.0e-3);
            // Relative tolerance defaults to 1.0 and is kept as a plain number with no unit
            // conversion.
            m_relativeTol = 1.0;
        }

        
        /// <summary>
        /// Units are not serialized; getUnits() reads them again from the current document.
        /// </summary>
        [System.NonSerialized]
        private Autodesk.Revit.DB.Units m_units;
        private string m_title;
        private bool m_useRelative;
        private double m_absoluteTol;
        private double m_relativeTol;

        /// <summary>
        /// Gets / sets the property GroupTitle.
        /// </summary>
        public string GroupTitle
        {
            get { return m_title; }
            set {
                m_title = value;
                OnPropertyChanged("GroupTitle");
            }
        }

        /// <summary>
        /// Gets / sets the property UseRelative.
        /// </summary>
        public bool UseRelative
        {
            get { return m_useRelative; }
            set { m_useRelative = value;
                OnPropertyChanged("UseRelative");
                OnPropertyChanged("UseAbsolute");
            }
        }

        /// <summary>
        /// Gets / sets the property UseAbsolute.
        /// </summary>
        public bool UseAbsolute
        {
            // UseAbsolute is always the inverse of UseRelative and has no field of its own.
            get { return !m_useRelative; }
            set { UseRelative = !value; }
        }

        public double RawAbsoluteTol
        {
            get { return m_absoluteTol; }
            set {
                m_absoluteTol = value;
                // This raises AbsoluteTol, the formatted property the view binds to, so the
                // displayed text updates.
                OnPropertyChanged("AbsoluteTol");
            }
        }

        /// <summary>
        /// Gets / sets the property AbsoluteTol.
        /// </summary>
        public string AbsoluteTol
        {
            get { 
                return UnitFormatHelper.Format(getUnits(), Autodesk.Revit.DB.UnitType.UT_Length, m_absoluteTol, true); 
            }
            set { 
                // Text that fails to parse leaves the stored tolerance unchanged.
                if (UnitFormatHelper.TryParse(getUnits(), Autodesk.Revit.DB.UnitType.UT_Length, value, out double tol))
                    m_absoluteTol = tol;
                OnPropertyChanged("AbsoluteTol");
            }
        }

        /// <summary>
        /// Gets / sets the property RelativeTol.
        /// </summary>
        public double RelativeTol
        {
            get { return m_relativeTol; }
            set { m_relativeTol = value;
                OnPropertyChanged("RelativeTol");
            }
        }


        public Autodesk.Revit.DB.Units getUnits()
        {
            if (m_units == null)
                m_units = Application.Instance.RevitDocument.GetUnits();
            return m_units;
        }


        /// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		[field: System.NonSerialized]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the PropertyChanged event.
		/// </summary>
		/// <param name="propertyName">The name of the property.</param> 
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
