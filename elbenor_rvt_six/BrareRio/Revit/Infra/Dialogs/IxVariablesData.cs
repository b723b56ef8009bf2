/*
 * Bindable state for editing axis variables. Each setter raises PropertyChanged so the view
 * refreshes. A 0-based selected index drives GetCurrentVariable, and SelectedUnit and
 * SelectedVariableIndex both go through it. The view sees that index as 1-based through
 * SelectedVariableIndex, while SelectedUnit reads and writes the unit code of the variable at that
 * index. Document units are fetched once and cached, and RawData turns the variables into plain
 * Variable objects.
 */
using Autodesk.Revit.DB;
using sof.units;
using brarerio.model.bridge;
using BrareRio.Revit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using SofUnits = sof.units;
using BrareRio.Revit.Infra;
using BrareRio.Revit.Infra.Dialogs;
using BrareRio.Analysis.Import.Dialogs;
using BrareRio.Analysis.Import;


namespace BrareRio.Revit.Infra.Dialogs
{
    public class IxVariablesData : INotifyPropertyChanged
    {

        public static readonly string Sof_Key = "BRARERIO_VARIABLES_DATA";
        public RelayCommand VariableCommand { get; set; }
        public List<double> DefaultStations { get; set; } = new List<double>();
        /// <summary>
        /// The four unit kinds a variable can be given; SelectedUnit maps each to a display unit.
        /// </summary>
        public ObservableCollection<UnitType> UnitTypes { get; set; } = new ObservableCollection<UnitType> { UnitType.UT_Length, UnitType.UT_Angle, UnitType.UT_Slope, UnitType.UT_Number };
        public ObservableCollection<AxisVariableData> Variables { get; set; } = new ObservableCollection<AxisVariableData>();
      [NonSerialized]
        protected Units m_units;
        private double m_scale;
        private string m_newVariableText;
        /// <summary>
        /// Exposed as Factor and used by GetScaleFactor as the step for each unit of a positive
        /// scale.
        /// </summary>
        private double m_increment = 10.0;
        private AxisVariableData m_selectedVariableItem;
        private int m_selectedVariableIndex;
        /// <summary>
        /// Static, so setting IsEquationEnable on one instance changes the value seen by every
        /// instance.
        /// </summary>
        private static bool m_isEquationEnable = BrareRio.Registry.Is47NetOrLater();

        internal IxVariablesData() {
            ModelPreview = new ModelInteractionData();
        }

        public ModelInteractionData ModelPreview { get; set; }
        public bool IsEquationEnable {
            get { return m_isEquationEnable; }
            set {
                m_isEquationEnable = value;
                OnPropertyChanged();
            }
        }

        public double Scale {
            get { return m_scale; }
            set {
                m_scale = value;
                OnPropertyChanged();
            }
        }
        public double Factor {
            get { return m_increment; }
            set {
                m_increment = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Examples: a scale within 0.0001 of zero gives 1; -0.5 gives 1 + (-0.5) = 0.5; 2 with the
        /// default increment of 10 gives 20.
        /// </summary>
        public double GetScaleFactor() {
            if (BrareRio.Utils.Math.isEqual(m_scale, 0.0, 0.0001))
            {
                return 1;
            }
            if (BrareRio.Utils.Math.isLess(m_scale, 0))
            {
                return 1 + m_scale;
            }
            return m_scale * m_increment;
        }

        public UnitType SelectedUnit
        {
            get
            {
                // With no valid selection, or a unit code that maps to UT_Undefined, the getter
                // falls back to UT_Length.
                var v = GetCurrentVariable();
                if (v == null) {
                    return UnitType.UT_Length;
                }
                var t = InfraExtension.getUnitType((UnitId)v.Units);
                return t != UnitType.UT_Undefined ? t : UnitType.UT_Length;
            }
            set {
                var v = GetCurrentVariable();
                if (v == null) {
                    return;
                }
                // UT_Undefined is read as UT_Length when looking up the document's display unit
                // for the chosen kind.
                var dis = getUnits().GetFormatOptions(value == UnitType.UT_Undefined? UnitType.UT_Length : value).DisplayUnits;
                // A slope whose document display unit is not in SlopeUnits is forced to
                // percentage, and a plain number always uses the general unit.
                if (value == UnitType.UT_Slope && !InfraExtension.SlopeUnits.Contains(dis)) {
                    dis = DisplayUnitType.DUT_PERCENTAGE;
                }
                else if(value == UnitType.UT_Number) {
                    dis = DisplayUnitType.DUT_GENERAL;
                }
                // The choice is stored on the variable as an integer unit code, not as the Revit
                // enum.
                v.Units = (int)InfraExtension.getBrarerioUnits(dis);
                OnPropertyChanged();
            }
        }

        public string NewVariableText {
            get { return m_newVariableText; }
            set {
                m_newVariableText = value;
                OnPropertyChanged();
            }
        }

        public AxisVariableData SelectedVariableItem {
            get {
                return m_selectedVariableItem;
            }
            set {
                m_selectedVariableItem = value;
                OnPropertyChanged();
            }
        }
        public int SelectedVariableIndex {
            get {


                // Shown 1-based: an internal index of 0 reads as 1.
                return m_selectedVariableIndex + 1;

            }
            set {
                // Values below 1 clamp to internal index 0; for example, setting 3 stores 2 and
                // setting 0 stores 0, which then reads back as 1.
                if (value - 1 < 0)
                {
                    m_selectedVariableIndex = 0;
                }
                else {
                    m_selectedVariableIndex = value - 1;
                }
                OnPropertyChanged();
            }
        }

        public List<Variable> RawData() {
            List<Variable> raw = new List<Variable>();
            // Keeps the order of Variables, one raw Variable per entry.
            Variables.ForEach(v => {
                raw.Add(v.RawData());
            });
            return raw;
        }

        public double getLastStation()
        {
            // With no variables, the result is the largest default station, or 0 when there are
            // none.
            if (Variables==null || !Variables.Any())
            {
                if (DefaultStations == null || !DefaultStations.Any()) {
                    return 0;
                }
                return DefaultStations.Max();
            }
            // Takes the station of the last parameter row of each variable, so each variable needs
            // at least one row or Last throws; the result is then compared with the largest
            // default station, or 0 when there are none.
            var max = Math.Max(Variables.Max(it => it.Parameters.Content.Last().RawData().station), DefaultStations != null && DefaultStations.Any() ? DefaultStations.Max() : 0);
            return max;
        }
        private string getLastStationAsText()
        {
            return UnitFormatHelper.Format(getUnits(), UnitType.UT_Length, getLastStation(), true, true);
        }
        protected Units getUnits()
        {
            // Read from the active Revit document on first use and cached, so later changes to the
            // document's units are not seen.
            return m_units ?? (m_units = Application.Instance.RevitDocument.GetUnits());
        }

        public AxisVariableData GetCurrentVariable() {
            // Returns null when the index is outside the range of Variables, including when the
            // list is empty.
            return m_selectedVariableIndex >= 0 && m_selectedVariableIndex < Variables.Count ? Variables[m_selectedVariableIndex] : null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
