/*
 * Edits a vertical alignment held in a VerticalAlignmentData that is bound as the DataContext. Its
 * parameter table is fed from Data.Parameters. The validation rule checks a radius typed into that
 * table. After the base numeric check, it rebuilds the alignment curve from the control's current
 * data and computes the maximum radius for each segment. A value larger in magnitude than the
 * maximum for the selected row is rejected. If the rule cannot find the control, its data or a
 * valid row, it accepts the value.
 */
using System;
using System.Linq;
using System.Text;

using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Autodesk.Revit.DB;

using BrareRio.Geometry;
using BrareRio.Revit;
using ElevationView = brarerio.model.bridge.ElevationView;

namespace BrareRio.Revit.Infra.Dialogs {
    public partial class VerticalAlignmentControl : UserControl {
        private VerticalAlignmentData m_data;
        public VerticalAlignmentData Data {
            get { return m_data; }
            set {
                m_data = value;
                this.DataContext = m_data;
                // Only this setter passes Parameters to paramTable; the constructors set only the
                // DataContext.
                this.paramTable.Data = m_data.Parameters;
            }
        }

        public VerticalAlignmentControl() {
            this.InitializeComponent();
            m_data = new VerticalAlignmentData();
            this.DataContext = m_data;
        }
        public VerticalAlignmentControl(VerticalAlignmentData dat) {
            this.InitializeComponent();
            m_data = dat;
            this.DataContext = m_data;
        }
    }

    public class VerticalRadiusValidationRule : NUllableNumericValidationRule {
        public VerticalRadiusValidationRule(Autodesk.Revit.DB.Units units) : base(units, UnitType.UT_Length) {
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            var bse = base.Validate(value, cultureInfo);
            // A failed base check, or an input flagged m_isNone, returns the base result
            // unchanged. Any other input gives a valid result that carries the resource error text
            // as its message.
            if (!bse.IsValid || m_isNone)
                return bse;
            return new ValidationResult(true, InfraResources.Instance.Provider.GetString(@"SIX_ERROR_NO_VALID_INPUT"));
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo, BindingExpressionBase owner) {
            // Without a BindingExpression there is no target control to find, so the value is
            // accepted.
            if (owner == null || !(owner is BindingExpression))
                return new ValidationResult(true, @"");
            var bse = Validate(value, cultureInfo);
            // A radius within 0.0001 of zero skips the maximum-radius check.
            if (!bse.IsValid || Utils.Math.isEqual( m_value, 0.0, 0.0001) )
                return bse;
            var ctrlObject = (owner as BindingExpression).Target;
            var alignCtrl = InfraExtension.findParent<VerticalAlignmentControl>(ctrlObject);
            if (alignCtrl == null)
                return new ValidationResult(true, @"");
            var data = alignCtrl.Data;
            if (data == null)
                return new ValidationResult(true, @"");
            ElevationView ev = data.RawData();
            // The value is checked against the table's selected row, on the assumption that it
            // belongs to that row.
            int index = alignCtrl.paramTable.TableContent.SelectedIndex;
            if (index < 0 || index >= ev.points.Count)
                return new ValidationResult(true, @"");

            // RawData refills the points from the table content, so the curve reflects the current
            // edits.
            AlignmentCurve3d acrv = InfraCurveFactory.computeSofGeoCurve(ev, 0, false);
            VtbCalculatedSegment_Vector segs = AlignmentCurve3d.calculateVtbSegments(acrv.getVtbRecords());
            double_Vector max_radii = AlignmentCurve3d.calculateMaxRadii(segs);
            // Rows beyond the radii list pass, and so does any value with |value| <= |max|. For
            // example, a maximum of -2500 and an entry of 3000 fail, and the error shows 2500 in
            // the document's length units.
            if (index >= max_radii.Count ||
                Utils.Math.isLessOrEqual( Math.Abs(m_value), Math.Abs(max_radii[index])))
                return new ValidationResult(true, @"");
            string max_value = UnitFormatHelper.Format(m_units, m_unitType, Math.Abs(max_radii[index]), true, true);
            string err = InfraResources.Instance.Provider.GetString(@"SIX_ERROR_NO_VALID_INPUT") + ". Max. Rad. = " + max_value;
            return new ValidationResult(false, err);
        }
    }
}
