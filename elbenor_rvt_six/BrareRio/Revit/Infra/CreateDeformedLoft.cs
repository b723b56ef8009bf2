/*
 * Builds loft forms in a family document from edge loops picked on several placed elements,
 * shearing each profile by a user-chosen angle before lofting. select gathers the curves of each
 * picked element in pick order, keeps its reference, and records a line between the first two
 * distinct family-instance origins. preprocess shows a dialog that sets the angle, the end-only
 * flag, the shear-axis matrix and the in-plane option. doSomething relies on all of that state: it
 * splits each element's curves into loops and shears them in the instance's own frame through
 * computeDeformedCurves. It then redraws them as direct-shape model curves to obtain references
 * and lofts matching loops across all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BrareRio.Analysis;
using BrareRio.DBUtils;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra.Dialogs;
using BrareRio.Utils;

using Drw = System.Drawing;
using Wm = System.Windows.Media;
using Wpf = System.Windows;
using Wct = System.Windows.Controls;

namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.Manual)]
    public class CreateDeformedLoft : CreateLoftFromEdges
    {
        /// <summary>
        /// Shear angle in radians, converted from the degrees typed in the dialog; its tangent is
        /// the shear factor.
        /// </summary>
        private double m_rotation;
        /// <summary>
        /// When true, only the first and last picked loops are sheared, and loops in between are
        /// lofted unchanged.
        /// </summary>
        private bool m_endPlacementsOnly;
        /// <summary>
        /// 3x3 shear switches: when entry [r,c] is true, each unit of a point's r coordinate shifts
        /// its c coordinate by tan(m_rotation). Row r is the first letter of the dialog box and
        /// column c the second; the diagonal stays false.
        /// </summary>
        private bool[,] m_tau;
        /// <summary>
        /// When set and an origin line exists in m_curve, the xy shear term comes from each
        /// instance's rotation against that line instead of from the xy box.
        /// </summary>
        private bool m_inPlaneDeformations;
        //******************************************************************************
        protected override Result select(ref string message)
        {
            // NewLoftForm is reached through FamilyCreate, so the command stops with a message in
            // project documents.
            if (!m_revitDocument.IsFamilyDocument)
            {
                message += "Command only valid in Family Document";
                return Result.Failed;
            }
            m_cType = getCurveType();
            // Reset so the origin line is rebuilt from this selection only.
            m_curve = null;

            // select the suface edges
            IList<Reference> references = selectEdges();
            // A cancelled or empty pick ends the command before anything is stored.
            if (references == null || !references.Any())
                return Result.Failed;

            // m_curves and m_instances stay index-aligned, so entry i of both comes from the i-th
            // picked reference; doSomething pairs them by that index.
            m_curves = new List<List<Curve>>();
            m_instances = new List<Reference>();
            XYZ originInstanceX = null;
            foreach (Reference r in references)
            {
                Element elem = DocumentHelper.getElement(m_revitDocument, r);
                // References are requested so collected curves keep them, and fine detail with
                // hidden objects asks for every edge curve.
                Options options = new Options
                {
                    ComputeReferences = true,
                    DetailLevel = ViewDetailLevel.Fine,
                    IncludeNonVisibleObjects = true
                };
                GeometryElement geom = elem.get_Geometry(options);
                List<Curve> loop = (new CurveCollector(false) { UseInstanceGeometry = true })
                                   .setConvertFromSymbolToInstanceCoordinates(false)
                                   .collectGeometryObjects(geom).OfType<Curve>().ToList();
                m_curves.Add(loop);
                m_instances.Add(r);
                // Only family instances take part, and once m_curve is set, later instances no
                // longer change it.
                if (elem is FamilyInstance && m_curve == null)
                {
                    Transform trafo = (elem as FamilyInstance).GetTotalTransform();
                    if (originInstanceX == null)
                    {
                        originInstanceX = trafo.Origin;
                    }
                    else
                    {
                        // Origins closer than 0.01 count as the same. For example, instances at
                        // (0,0,0), (0,0,0.005) and (10,0,0) give a line from (0,0,0) to (10,0,0).
                        if (!originInstanceX.IsAlmostEqualTo(trafo.Origin, 0.01))
                            m_curve = Line.CreateBound(originInstanceX, trafo.Origin);
                    }
                }
            }
            if (!m_curves.Any())
                return Result.Failed;

            return Result.Succeeded;
        }
        //******************************************************************************
        protected override Result preprocess(ref string message)
        {
            // select rotation angle and options
            Tuple<double, bool> rotation = getRotation();
            // A cancelled dialog or an unparsable angle aborts before any geometry is made.
            if (rotation == null)
                return Result.Failed;
            m_rotation = rotation.Item1;
            m_endPlacementsOnly = rotation.Item2;

            // all okay
            return Result.Succeeded;
        }
        //******************************************************************************
        protected override void doSomething(Curve curve)
        {
            // trafoD stays null, so computeDeformedCurves always builds its shear from m_rotation
            // and m_tau.
            Transform trafoD = null;
            // One entry per lofted instance, each holding, in loop order, a pair of an outer-loop
            // flag and the references of that loop's redrawn curves.
            List<List<Tuple<bool, List<Reference>>>> references = new List<List<Tuple<bool, List<Reference>>>>();
            for (int i = 0; i < m_curves.Count; i++)
            {
                List<Curve> loop = m_curves[i];
                List<List<Curve>> loops = loop.defineCurveLoops(1e-8, 10);
                // A null loop split skips this element entirely, leaving no entry in references
                // for it.
                if (loops != null)
                {
                    FamilyInstance inst = DocumentHelper.getElement<FamilyInstance>(m_revitDocument, m_instances[i]);
                    // Elements that are not family instances also leave no entry.
                    if (inst != null)
                    {
                        Transform trafo = inst.GetTotalTransform();
                        if (AdaptiveComponentInstanceUtils.IsAdaptiveComponentInstance(inst))
                        {
                            // get reference points of Generic Model
                            IList<ElementId> pntIds = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(inst);
                            if (pntIds.Any())
                            {
                                ReferencePoint refPnt = DocumentHelper.getElement<ReferencePoint>(m_revitDocument, pntIds.First());
                                if (refPnt != null)
                                {
                                    // The first placement point is expressed in instance
                                    // coordinates. A nonzero offset moves the frame origin onto
                                    // that point, so the shear pivots there rather than at the
                                    // instance origin.
                                    XYZ pos = trafo.Inverse.OfPoint(refPnt.Position);
                                    if (!pos.IsAlmostEqualTo(XYZ.Zero, 1e-4))
                                    {
                                        Transform move = Transform.CreateTranslation(pos);
                                        trafo = trafo.Multiply(move);
                                    }
                                }
                            }
                        }
                        double? alpha = null;
                        if (m_inPlaneDeformations && m_curve != null)
                        {
                            // The frame's X follows the origin line's start tangent. alpha is the
                            // angle, from 0 to pi, between the instance's Y axis and that frame's
                            // Y. Angles within 1e-4 of zero drop the in-plane term; any other
                            // angle is negated, so 30 degrees becomes -30.
                            Transform csys = GeomFunc.createOrthoNormalSystem(m_curve.ComputeDerivatives(0, true).BasisX.Normalize());
                            alpha = trafo.OfVector(XYZ.BasisY).AngleTo(csys.BasisY);
                            if (alpha.Value.isEqual(0, 1e-4))
                                alpha = null;
                            else
                                alpha = -alpha;
                        }
                        // The largest-area loop is treated as the outer profile, and its flag
                        // later chooses a solid or void loft.
                        int index = loops.determineLargestAreaLoopIndex();
                        references.Add(new List<Tuple<bool, List<Reference>>>());
                        for (int j = 0; j < loops.Count; j++)
                        {
                            // With end-only set and four instances, indices 1 and 2 keep loops[j]
                            // as is, while 0 and 3 are sheared.
                            List<Curve> profile = (m_endPlacementsOnly && (i != 0 && i != m_curves.Count - 1)) ?
                                                   loops[j] : computeDeformedCurves(loops[j], trafo, trafoD, alpha);
                            // computeDeformedCurves returns null for loops containing anything but
                            // lines, so such loops are lofted unsheared.
                            if (profile == null)
                                profile = loops[j];
                            // The profile is redrawn as model curves inside a direct shape so the
                            // curves carry references that NewLoftForm can take.
                            DirectShape ds = GeomFunc.createModelCurvesAsDirectShape(profile, m_revitDocument, BuiltInCategory.OST_GenericModel,
                                                                                     "ApplicationId", "Id_", "");

                            // Regeneration comes before reading geometry so the new shape's curves
                            // and references can be collected.
                            m_revitDocument.Regenerate();

                            Options options = new Options
                            {
                                ComputeReferences = true,
                                DetailLevel = ViewDetailLevel.Fine,
                                IncludeNonVisibleObjects = true
                            };
                            GeometryElement geom = ds.get_Geometry(options);
                            List<Curve> loopNew = (new CurveCollector(false) { UseInstanceGeometry = true })
                                                   .collectGeometryObjects(geom).OfType<Curve>().ToList();
                            // Curve references are kept in collector order, together with whether
                            // this loop is the outer one.
                            references.Last().Add(Tuple.Create(index == j, loopNew.Select(cv => cv.Reference).ToList()));
                        }
                    }
                }
            }
            // creating family elements with outer profile curves first
            foreach (List<Tuple<bool, List<Reference>>> i in references.Transpose<Tuple<bool, List<Reference>>>()
                                                                       .OrderByDescending(i => i.First().Item1))
            {
                // After the transpose, each group holds the same loop index from every instance in
                // pick order, and each instance's loop becomes one ReferenceArray.
                ReferenceArrayArray refs = new ReferenceArrayArray();
                foreach (Tuple<bool, List<Reference>> j in i)
                {
                    ReferenceArray refArr = new ReferenceArray();
                    // Curves without a reference are left out of the profile.
                    foreach (Reference r in j.Item2)
                        if (r != null)
                            refArr.Append(r);
                    refs.Append(refArr);
                }
                Form form = null;
                try
                {
                    // The first instance's outer flag is passed as isSolid, so outer loops make a
                    // solid loft and the others make voids.
                    Form f = m_revitDocument.FamilyCreate.NewLoftForm(i.First().Item1, refs);
                    form = form ?? f;
                }
                catch (Exception e)
                {
                    // A failed loft is logged and the next group still runs; forms already made
                    // stay in the document.
                    Application.Instance.logError("Cannot create Loft Geometry from Family Instance curves: " + e.Message);
                }
            }
        }
        //******************************************************************************
        private List<Curve> computeDeformedCurves(List<Curve> curves, Transform csys, Transform deformedSys = null,
                                                  double? planeAngle = null)
        {
            // Only straight lines are handled; null tells the caller to keep the original loop.
            if (curves.Any(cv => !(cv is Line)))
                return null;
            Transform trafo = Transform.Identity;
            if (deformedSys == null)
            {
                // For example, 20 degrees gives tau of about 0.364.
                double tau = System.Math.Tan(m_rotation);
                // With a plane angle, the xy term is tan(planeAngle)*tan(rotation) regardless of
                // the xy box. For alpha of -30 degrees this gives -0.577*0.364, about -0.210.
                double tx = planeAngle != null ? System.Math.Tan((double)planeAngle) * System.Math.Tan(m_rotation) :
                            (m_tau[0, 1] ? tau : 0);
                // Each basis vector is the image of a unit axis. With only xz checked, local point
                // (2,0,1) maps to 2*(1,0,0.364)+(0,0,1) = (2,0,1.728).
                trafo.BasisX = new XYZ(1, tx,                m_tau[0, 2] ? tau : 0);
                trafo.BasisY = new XYZ(m_tau[1, 0] ? tau : 0,         1, m_tau[1, 2] ? tau : 0);
                trafo.BasisZ = new XYZ(m_tau[2, 0] ? tau : 0, m_tau[2, 1] ? tau : 0,         1);
            }
            else
            {
                trafo = GeomFunc.computeShearMatrix(csys, deformedSys);
            }
            // A shear that reduces to identity returns the input list itself, so nothing is
            // sheared for that placement.
            if (trafo.IsIdentity)
                return curves;

            // Conjugating by csys applies the shear along the instance's axes: points are taken
            // into the local frame, sheared, and mapped back to world coordinates.
            Transform xForm = csys.Multiply(trafo.Multiply(csys.Inverse));

            List<Curve> deformedCurves = new List<Curve>();
            foreach (Curve cv in curves)
            {
                // A line tessellates to its endpoints, and a sheared line stays straight, so it is
                // rebuilt through the transformed first and last points.
                IList<XYZ> pts = cv.Tessellate();
                List<XYZ> ptsNew = pts.Select(pt => xForm.OfPoint(pt)).ToList();
                Line line = Line.CreateBound(ptsNew.First(), ptsNew.Last());

                if (line != null)
                    deformedCurves.Add(line);
            }
            // The list is empty only when the input was empty.
            if (!deformedCurves.Any())
                return null;
            return deformedCurves;
        }
        //******************************************************************************
        private Tuple<double, bool> getRotation()
        {
            // Builds a modal WPF dialog with a question icon on the left. The right column holds
            // the angle field, the two option boxes and a 3x3 grid of axis-pair boxes.
            SimpleApp app = new SimpleApp();
            Wct.Grid grid = new Wct.Grid();
            app.ContentControl.Content = grid;
            grid.Margin = new Wpf.Thickness(15);
            grid.ColumnDefinitions.Add(new Wct.ColumnDefinition() { Width = Wpf.GridLength.Auto });
            grid.ColumnDefinitions.Add(new Wct.ColumnDefinition() { Width = new Wpf.GridLength(1, Wpf.GridUnitType.Star) });
            grid.RowDefinitions.Add(new Wct.RowDefinition() { Height = Wpf.GridLength.Auto });
            grid.RowDefinitions.Add(new Wct.RowDefinition() { Height = Wpf.GridLength.Auto });
            app.Title = s_appName;
            Wct.Image image = new Wct.Image
            {
                Margin = new Wpf.Thickness(10),
                Stretch = Wm.Stretch.None,
                VerticalAlignment = Wpf.VerticalAlignment.Top,
                Source = Drw.SystemIcons.Question.toImageSource()
            };
            Wct.Label label = new Wct.Label { Content = "Rotation [°]:" };
            // The default text is parsed later with the current culture's number format.
            Wct.TextBox tb = new Wct.TextBox { MinWidth = 200, Margin = new Wpf.Thickness(0, 0, 10, 10), Text = "20,0" };

            Wct.CheckBox chBoxEnd = new Wct.CheckBox
            {
                Name = "checkBox0",
                IsChecked = false,
                Content = "Apply only to End Profiles"
            };
            Wct.CheckBox chBoxPlane = new Wct.CheckBox
            {
                Name = "checkBox1",
                IsChecked = true,
                Content = "Consider in-plane deformations [zy]->[xy]"
            };

            // The diagonal boxes are disabled and indeterminate because the diagonal of the shear
            // matrix is fixed at 1.
            Wct.CheckBox cb_xx = new Wct.CheckBox { Name = "cb_xx", Content = "xx", IsThreeState = true, IsChecked = null, IsEnabled = false };
            Wct.CheckBox cb_yy = new Wct.CheckBox { Name = "cb_yy", Content = "yy", IsThreeState = true, IsChecked = null, IsEnabled = false };
            Wct.CheckBox cb_zz = new Wct.CheckBox { Name = "cb_zz", Content = "zz", IsThreeState = true, IsChecked = null, IsEnabled = false };
            Wct.CheckBox cb_xy = new Wct.CheckBox { Name = "cb_xy", Content = "xy", IsChecked = false };
            Wct.CheckBox cb_xz = new Wct.CheckBox { Name = "cb_xz", Content = "xz", IsChecked = false };
            Wct.CheckBox cb_yx = new Wct.CheckBox { Name = "cb_yx", Content = "yx", IsChecked = false };
            Wct.CheckBox cb_yz = new Wct.CheckBox { Name = "cb_yz", Content = "yz", IsChecked = false };
            Wct.CheckBox cb_zx = new Wct.CheckBox { Name = "cb_zx", Content = "zx", IsChecked = false };
            Wct.CheckBox cb_zy = new Wct.CheckBox { Name = "cb_zy", Content = "zy", IsChecked = false };
            Wct.StackPanel sp0 = new Wct.StackPanel { Orientation = Wct.Orientation.Vertical, Margin = new Wpf.Thickness(0, 10, 0, 0) };
            Wct.StackPanel sp1 = new Wct.StackPanel { Orientation = Wct.Orientation.Horizontal };
            Wct.StackPanel sp2 = new Wct.StackPanel { Orientation = Wct.Orientation.Horizontal };
            Wct.StackPanel sp3 = new Wct.StackPanel { Orientation = Wct.Orientation.Horizontal };
            // Rows are x, y, z in order, matching the row index of m_tau.
            sp1.Children.Add(cb_xx);
            sp1.Children.Add(cb_xy);
            sp1.Children.Add(cb_xz);
            sp2.Children.Add(cb_yx);
            sp2.Children.Add(cb_yy);
            sp2.Children.Add(cb_yz);
            sp3.Children.Add(cb_zx);
            sp3.Children.Add(cb_zy);
            sp3.Children.Add(cb_zz);
            sp0.Children.Add(sp1);
            sp0.Children.Add(sp2);
            sp0.Children.Add(sp3);


            Wct.StackPanel spLeft = new Wct.StackPanel();
            grid.Children.Add(image);
            grid.Children.Add(spLeft);
            Wct.Grid.SetRowSpan(image, 2);
            Wct.Grid.SetRow(image, 0);
            Wct.Grid.SetColumn(image, 0);
            Wct.Grid.SetColumn(spLeft, 1);
            Wct.Grid.SetRowSpan(spLeft, 2);
            spLeft.Children.Add(label);
            spLeft.Children.Add(tb);
            spLeft.Children.Add(chBoxEnd);
            spLeft.Children.Add(chBoxPlane);
            spLeft.Children.Add(sp0);
            
            bool? result = app.ShowDialog();
            // Closing or cancelling the dialog returns null and leaves the fields unchanged.
            if (result == null || (bool)result == false)
                return null;
            double rotation;
            if (!double.TryParse(tb.Text, out rotation))
                return null;

            // The off-diagonal boxes are two-state and start unchecked, so each cast sees true or
            // false.
            m_tau = new bool[3, 3]
            {
                {false, (bool)cb_xy.IsChecked, (bool)cb_xz.IsChecked},
                {(bool)cb_yx.IsChecked, false, (bool)cb_yz.IsChecked},
                {(bool)cb_zx.IsChecked,(bool)cb_zy.IsChecked, false}
            };

            m_inPlaneDeformations = (chBoxPlane.IsChecked != null) ? (bool)chBoxPlane.IsChecked : false;

            // The angle is returned in radians along with the end-only flag.
            return Tuple.Create(rotation.deg2rad(),
                                (chBoxEnd.IsChecked != null) ? (bool)chBoxEnd.IsChecked : false);
        }
    }
}
