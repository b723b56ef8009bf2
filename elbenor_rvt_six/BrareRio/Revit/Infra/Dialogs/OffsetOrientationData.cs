/*
 * Stores a three-component length offset and exposes each component both as a raw double and as a
 * string formatted with the Revit document's length units, for data binding. The string setters
 * parse text with the same units and raise a change notification only when parsing succeeds.
 * AsVector packs the raw values into an XYZ. The units object is not serialized, so getUnits
 * fetches it again from the current document whenever the field is null, for example after
 * deserialization.
 */
namespace BrareRio.Revit.Infra.Dialogs
{
    [System.Serializable()]
    public class OffsetOrientationData : DataNotifyPropertyBase
    {
        public static readonly string Sof_Key = "BRARERIO_OFFSETS_ORIENTATION_DATA";
        /// <summary>
        ///  The class constructor OffsetOrientationData
        /// </summary>
        internal OffsetOrientationData()
        {
            // Reads units from the application's current Revit document, so a document must be
            // open when an instance is created.
            m_units = Application.Instance.RevitDocument.GetUnits();
        }
       
        /// <summary>
        /// Excluded from serialization and therefore null after deserialization; getUnits restores
        /// it on first use.
        /// </summary>
        [System.NonSerialized]
        private Autodesk.Revit.DB.Units m_units;
        private double m_OffsetX;
        private double m_OffsetY;
        private double m_OffsetZ;

        /// <summary>
        /// Gets the property OffsetXValue.
        /// </summary>
        public double OffsetXValue
        {
            get { return m_OffsetX; }
        }

        /// <summary>
        /// Gets / sets the property OffsetX.
        /// </summary>
        public string OffsetX
        {
            get { return UnitFormatHelper.Format(getUnits(), Autodesk.Revit.DB.UnitType.UT_Length, m_OffsetX, true); }
            set
            {
                // Text that fails to parse returns here, leaving the stored value unchanged and
                // raising no notification; the same pattern holds for Y and Z.
                if (!UnitFormatHelper.TryParse(getUnits(), Autodesk.Revit.DB.UnitType.UT_Length, value, out var res)
                    )
                    return;

                m_OffsetX = res;
                OnPropertyChanged("OffsetX");
            }
        }

        /// <summary>
        /// Gets the property OffsetYValue.
        /// </summary>
        public double OffsetYValue
        {
            get { return m_OffsetY; }
        }

        /// <summary>
        /// Gets / sets the property OffsetY.
        /// </summary>
        public string OffsetY
        {
            get { return UnitFormatHelper.Format(getUnits(), Autodesk.Revit.DB.UnitType.UT_Length, m_OffsetY, true); }
            set
            {
                if (!UnitFormatHelper.TryParse(getUnits(), Autodesk.Revit.DB.UnitType.UT_Length, value, out var res)
                    )
                    return;

                m_OffsetY = res;
                OnPropertyChanged("OffsetY");
            }
        }

        /// <summary>
        /// Gets the property OffsetZValue.
        /// </summary>
        public double OffsetZValue
        {
            get { return m_OffsetZ; }
        }

        /// <summary>
        /// Gets / sets the property OffsetZ.
        /// </summary>
        public string OffsetZ
        {
            get { return UnitFormatHelper.Format(getUnits(), Autodesk.Revit.DB.UnitType.UT_Length, m_OffsetZ, true); }
            set
            {
                if (!UnitFormatHelper.TryParse(getUnits(), Autodesk.Revit.DB.UnitType.UT_Length, value, out var res)
                    )
                    return;

                m_OffsetZ = res;
                OnPropertyChanged("OffsetZ");
            }
        }

        /// <summary>
        /// Retrieves a XYZ instance containing the offset
        /// values.
        /// </summary>
        /// <returns>The new XYZ instance.</returns>
        public Autodesk.Revit.DB.XYZ AsVector()
        {
            // Built from the raw stored doubles, not from the formatted strings, so display
            // rounding does not affect the vector.
            return new Autodesk.Revit.DB.XYZ(m_OffsetX, m_OffsetY, m_OffsetZ);
        }


        private Autodesk.Revit.DB.Units getUnits()
        {
            // A null field means construction was skipped or deserialization cleared it; the units
            // are fetched once and then cached.
            if (m_units == null)
                m_units = Application.Instance.RevitDocument.GetUnits();
            return m_units;
        }
    }
}
