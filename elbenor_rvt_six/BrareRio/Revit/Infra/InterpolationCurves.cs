/*
 * Builds geometry from a selected curve. CurveApproximation samples the curve into positions with
 * direction vectors. In a family document it places oriented reference points and joins them with
 * a CurveByPoints; elsewhere it rebuilds an interpolated curve and adds it, plus one sphere per
 * sample, as DirectShapes. EdgeCurve works on picked edges and writes only the curve. CurveOffset
 * asks for an offset in metres and places a new CurveByPoints beside a selected one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra.Dialogs;

namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.Manual)]
    public class CurveApproximation : CurveCommand
    {
        protected override void doSomething(Curve curve)
        {
            // Item2 of each tuple is a sample position and Item3 a direction vector; a null result
            // creates nothing.
            var pts = CurveFactory.defineInterpolationPoints(RvtCurve.create(curve), 0.1, false, 5);
            if (pts == null)
                return;
            // Reference points need FamilyCreate, so project documents take the DirectShape path
            // instead.
            if (!m_revitDocument.IsFamilyDocument)
            {
                createCurveInDocument(pts);
                return;
            }
            var rpa = new ReferencePointArray();
            pts.ForEach(ct =>
            {
                // Each point gets a coordinate system built from Item3 and moved to the sample
                // position. Its planes are always shown so the orientation is visible.
                var rp = m_revitDocument.FamilyCreate.NewReferencePoint(ct.Item2);
                var normal = GeomFunc.createOrthoNormalSystem(ct.Item3);
                normal.Origin = ct.Item2;
                rp.ShowNormalReferencePlaneOnly = false;
                rp.CoordinatePlaneVisibility = CoordinatePlaneVisibility.Always;
                rp.SetCoordinateSystem(normal);
                rpa.Append(rp);
            });
            // The points are joined in sampling order.
            CurveByPoints ccc = m_revitDocument.FamilyCreate.NewCurveByPoints(rpa);
        }

        protected virtual void createCurveInDocument(List<Tuple<double, XYZ, XYZ>> pts)
        {
            // Positions and Item3 vectors are handed to the interpolation together. A null curve
            // skips only the curve; the spheres below are still made.
            Curve c = CurveFactory.createByInterpolation(
                   pts.Select(pt => pt.Item2).ToList(),
                   pts.Select(pt => pt.Item3).ToList());
            if (c != null)
            {
                new List<Curve>() { c }.createModelCurvesAsDirectShape(m_revitDocument, BuiltInCategory.OST_Lines, "ApplicationId", "Id_", "");
            }

            var spheres = new List<GeometryObject>();
            pts.ForEach(ct =>
            {
                // The frame uses the normalized Item3 as X and the normal from assignBarNormal as
                // Z. Y is that normal crossed with Item3, so the sphere of radius 0.25 in internal
                // units sits at each sample.
                var normal = Reinforcement.ReinforcementHelper.assignBarNormal(Line.CreateBound(XYZ.Zero, ct.Item3));
                var f = new Frame(ct.Item2, ct.Item3.Normalize(), normal.CrossProduct(ct.Item3).Normalize(), normal);
                var s = GeomFunc.createSphere(0.25, f);
                if (s != null)
                {
                    spheres.Add(s);
                }                
            });

            // All spheres go into one DirectShape call in the generic model category.
            spheres.createAsDirectShape(m_revitDocument, BuiltInCategory.OST_GenericModel, "ApplicationId", "GeometryId", "");

        }
    }

    [Transaction(TransactionMode.Manual)]
    public class EdgeCurve : CurveApproximation
    {
        protected override CurveObject getCurveType()
        {
            return CurveObject.Edge;
        }

        /// <summary>
        /// Overrides the base method to write the interpolated curve without the sample spheres.
        /// </summary>
        protected override void createCurveInDocument(List<Tuple<double, XYZ, XYZ>> pts)
        {
            Curve c = CurveFactory.createByInterpolation(
                   pts.Select(pt => pt.Item2).ToList(),
                   pts.Select(pt => pt.Item3).ToList());
            if (c != null)
            {
                new List<Curve>() { c }.createModelCurvesAsDirectShape(m_revitDocument, BuiltInCategory.OST_Lines, "ApplicationId", "Id_", "");
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class CurveOffset : CurveCommand
    {
        protected override CurveObject getCurveType()
        {
            return CurveObject.CurveByPoints;
        }
        protected override void doSomething(Autodesk.Revit.DB.Curve curve)
        {
            // Nothing is made unless the curve is bound, the selected element is a CurveByPoints
            // and the dialog returns a number.
            if (!curve.IsBound)
                return;
            CurveByPoints c = m_element as CurveByPoints;
            if (c == null)
                return;
            double? opt = getOffset();
            if (!opt.HasValue)
                return;
            double offset = Utils.Units.m2ft(opt.Value);
            List<XYZ> pts = new List<XYZ>();

            XYZ prev = null;
            // Holds a sign, +1 or -1, for each axis. It is applied to every normal so that the
            // normals keep one orientation along the curve.
            double[] direction = new double[3] { 1, 1, 1 };

            foreach (ReferencePoint rp in c.GetPoints())
            {
                // Points that do not project onto the curve are skipped, so the new curve can have
                // fewer points than the original.
                var pro = curve.Project(rp.Position);
                if (pro == null)
                    continue;
                var trf = curve.ComputeDerivatives(pro.Parameter, false);
                // BasisZ is rounded to 8 digits before normalizing. If it is zero length, the Z
                // axis of a system built on BasisX is used instead.
                var normal = trf.BasisZ.roundAndNormalize(8);
                if (normal.IsZeroLength())
                {
                    var temp = GeomFunc.createOrthoNormalSystem(trf.BasisX);
                    normal = temp.BasisZ;
                }
                if (prev != null)
                {
                    // prev stores the unflipped normal. With prev (0,0,1) and normal (0,0,-1) the
                    // z sign flips, giving (0,0,1). A next normal of (0,0,-1) matches prev, keeps
                    // the flip and also gives (0,0,1). A component going from 0 to nonzero also
                    // counts as a sign change.
                    for (int i = 0; i < 3; ++i)
                    {
                        if (!Utils.Math.isEqual(Math.Sign(normal[i]), Math.Sign(prev[i])))
                            direction[i] *= -1;
                    }
                }
                prev = normal;
                normal = new XYZ(normal[0] * direction[0], normal[1] * direction[1], normal[2] * direction[2]);

                // The offset point lies perpendicular to both the corrected normal and the
                // derivative frame's BasisX, at the converted offset distance from the curve
                // point.
                var cross = normal.CrossProduct(trf.BasisX).Normalize();
                pts.Add(trf.Origin + cross * offset);
            }

            var rpa = new ReferencePointArray();
            pts.ForEach(ct =>
            {
                var rp = m_revitDocument.FamilyCreate.NewReferencePoint(ct);
                rpa.Append(rp);
            });
            CurveByPoints cbp = m_revitDocument.FamilyCreate.NewCurveByPoints(rpa); 
        }

        private double? getOffset()
        {
            // Shows a modal dialog with one text box preset to 1.0. It returns the entered number,
            // or null when the dialog is closed without confirming or the text does not parse with
            // the current culture.
            SimpleApp app = new SimpleApp();

            var root = new System.Windows.Controls.Grid();
            app.ContentControl.Content = root;
            root.Margin = new System.Windows.Thickness(15);
            root.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = System.Windows.GridLength.Auto });
            root.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            root.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = System.Windows.GridLength.Auto });
            root.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = System.Windows.GridLength.Auto });
            root.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = System.Windows.GridLength.Auto });

            app.Title = s_appName;
            var ico = new System.Windows.Controls.Image()
            {
                Margin = new System.Windows.Thickness(10),
                Stretch = System.Windows.Media.Stretch.None,
                Source = System.Drawing.SystemIcons.Question.toImageSource()

            };
            var lbl = new System.Windows.Controls.Label()
            {
                Content = "Offset [m]:"
            };
            var text = new System.Windows.Controls.TextBox()
            {
                MinWidth = 200,
                Text = 1.0.ToString("F1")
            };
            root.Children.Add(ico);
            root.Children.Add(lbl);
            root.Children.Add(text);

            // The icon spans both rows of column 0. The label sits at row 0 and the text box at
            // row 1 of column 1.
            System.Windows.Controls.Grid.SetRowSpan(ico, 2);

            System.Windows.Controls.Grid.SetRow(ico, 0);
            System.Windows.Controls.Grid.SetColumn(ico, 0);

            System.Windows.Controls.Grid.SetColumn(lbl, 1);

            System.Windows.Controls.Grid.SetRow(text, 1);
            System.Windows.Controls.Grid.SetColumn(text, 1);

            bool? resOpt = app.ShowDialog();
            double dist;

            if (!resOpt.HasValue || !resOpt.Value)
                return null;
            if (!double.TryParse(text.Text, out dist))
                return null;
            return dist;
            }
    }

}
