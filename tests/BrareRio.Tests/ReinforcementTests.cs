/*
 * Runs the reinforcement generators on small box hosts. The generators under test are an
 * interpolator that fills bars between two free-form bars, an extender that copies one bar along a
 * curve, a surface that spreads a bar grid over a planar face, a tendon generator and the
 * free-form surface server. Each test builds its own document through started, then adds a box
 * host, a bar type and straight free-form bars. It reads the made bars back through curves, which
 * returns plain centrelines. The interpolator and extender are also given inputs they must refuse;
 * they then report failure, and distributeRebar returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Reinforcement;
using BrareRio.Revit.Reinforcement.Dialogs;
using Xunit;

namespace BrareRio.Tests
{
    /// <summary>
    /// A test of the reinforcement library's generators. They read their settings from data classes
    /// nested in the WPF dialogs, which load only where PresentationFramework does.
    /// </summary>
    public sealed class ReinforcementFactAttribute : LoadsFactAttribute
    {
        /// <summary>
        /// The '+' is reflection notation for a nested type: the name points at the settings item
        /// class declared inside the dialog window class.
        /// </summary>
        public ReinforcementFactAttribute() : base("BrareRio.Revit.Reinforcement.Dialogs.ConfigRebarCreationWindow+ConfigRebarCreationItem") { }
    }

    /// <summary>
    /// All but the last test carry ReinforcementFact, so they hang on the nested settings class
    /// loading; the surface server test is a plain Fact.
    /// </summary>
    public class ReinforcementTests
    {
        static XYZ p(double x, double y, double z) => new XYZ(x, y, z);

        /// <summary>A document with a started transaction, the add-in's active one.</summary>
        static Document started()
        {
            // A fresh document per test, so bars made in one test never show up in another.
            var doc = new Document();
            TestHost.show(doc);
            // The transaction object is not kept: it stays started for the rest of the test, and
            // the generators create their elements inside it.
            new Transaction(doc, "test").Start();
            return doc;
        }

        /// <summary>A box from the origin to (x, y, z), the solid of a direct shape.</summary>
        static Element box(Document doc, double x, double y, double z) => GirderJobHelpers.box(doc, XYZ.Zero, p(x, y, z));

        /// <summary>
        /// Takes the first geometry object as the box solid and returns its face whose normal is
        /// +Z; for a box from the origin to (x, y, z) that is the face at height z. The cast to
        /// PlanarFace holds because a box has only planar faces.
        /// </summary>
        static PlanarFace top(Element host) =>
            ((Solid)host.get_Geometry(new Options()).First()).Faces.Cast<PlanarFace>().First(f => f.FaceNormal.IsAlmostEqualTo(XYZ.BasisZ));

        static RebarBarType barType(Document doc, double diameter)
        {
            // Each call makes a new type, so two calls with different diameters give two distinct
            // types. Bend diameters scale with the bar: for 0.05 the standard bend is 0.2 and the
            // stirrup bend 0.15.
            var type = RebarBarType.Create(doc);
            type.BarDiameter = diameter;
            type.StandardBendDiameter = 4 * diameter;
            type.StirrupTieBendDiameter = 3 * diameter;
            return type;
        }

        /// <summary>A free-form bar across the box's width at x, half way up.</summary>
        static Rebar barAcross(Document doc, RebarBarType type, Element host, double x) =>
            Rebar.CreateFreeForm(doc, type, host, new List<IList<Curve>> { new List<Curve> { Line.CreateBound(p(x, 0.2, 0.5), p(x, 1.8, 0.5)) } }, out _);

        /// <summary>
        /// The flags ask for centrelines without self-intersection adjustment, hooks or bend radii,
        /// so a straight free-form bar comes back as one Line and callers can use Single. The
        /// position picks one bar of a set; 0 is the first.
        /// </summary>
        static IList<Curve> curves(Rebar bar, int position = 0) =>
            bar.GetCenterlineCurves(false, true, true, MultiplanarOption.IncludeAllMultiplanarCurves, position);

        /// <summary>
        /// A rule that marks the set for creation with the largest spacing allowed; only the
        /// extender tests turn on Orthogonal2Path.
        /// </summary>
        static ParallelRfcDef maximumSpacing(double spacing, bool orthogonal = false) =>
            new ParallelRfcDef { Layout = new RebarDistributionRule { LayoutRule = SpacingRuleLayout.MaximumSpacing, Spacing = spacing }, Create = true, Orthogonal2Path = orthogonal };

        [ReinforcementFact]
        public void LinearInterpolatorPlacesTheBarsBetweenTwoFreeFormBarsAsTheRuleAsks()
        {
            var doc = started();
            var host = box(doc, 10, 2, 1);
            var type = barType(doc, 0.05);
            var path = Line.CreateBound(p(1, 1, 0.5), p(9, 1, 0.5));

            // Worked case: the given bars sit at x = 1 and x = 9, 8 apart, so a maximum spacing of
            // 2 gives four gaps and three new bars at 3, 5 and 7; the two given bars are not part
            // of the result.
            var bars = new RebarLinearInterpolator(doc, barAcross(doc, type, host, 1), barAcross(doc, type, host, 9), path, maximumSpacing(2.0)).distributeRebar();

            Assert.Equal(new[] { 3.0, 5.0, 7.0 }, bars.Select(bar => Math.Round(curves(bar).Single().GetEndPoint(0).X, 6)).OrderBy(x => x));
            // Every new bar keeps the cross-width span of the given bars, 1.8 - 0.2 = 1.6.
            Assert.All(bars, bar => Assert.Equal(1.6, curves(bar).Single().Length, 6));
        }

        [ReinforcementFact]
        public void InterpolatorRefusesBarsOfDifferentTypes()
        {
            var doc = started();
            var host = box(doc, 10, 2, 1);
            var path = Line.CreateBound(p(1, 1, 0.5), p(9, 1, 0.5));

            // Same geometry as the good case, but the two bars get separate types of diameter 0.05
            // and 0.08.
            var interpolator = new RebarLinearInterpolator(doc, barAcross(doc, barType(doc, 0.05), host, 1), barAcross(doc, barType(doc, 0.08), host, 9), path, maximumSpacing(2.0));

            Assert.False(interpolator.IsValid);
            // A refused interpolator yields null, not an empty list.
            Assert.Null(interpolator.distributeRebar());
        }

        [ReinforcementFact]
        public void ExtenderCopiesABarAlongTheDistributionCurve()
        {
            var doc = started();
            var host = box(doc, 10, 2, 1);
            var extender = new RebarExtender(doc, barAcross(doc, barType(doc, 0.05), host, 1), RvtCurve.create(Line.CreateBound(p(1, 1, 0.5), p(9, 1, 0.5))), maximumSpacing(2.0, true), null);

            // preprocess must succeed before distributeRebar; it returns false for a bar outside
            // the host, as the next test shows.
            Assert.True(extender.preprocess());
            // Copies are sorted by the X of their start point; the given bar at x = 1 is not among
            // them, the first copy being at 3.
            var xs = extender.distributeRebar().Select(bar => curves(bar).Single().GetEndPoint(0).X).OrderBy(x => x).ToList();

            // The last section is cut a little before the curve's end, inside the host.
            Assert.Equal(new[] { 3.0, 5.0, 7.0 }, xs.Take(3).Select(x => Math.Round(x, 6)));
            Assert.InRange(xs[3], 8.99, 9.0);
        }

        [ReinforcementFact]
        public void ExtenderRefusesABarTheHostSectionDoesNotHold()
        {
            var doc = started();
            var host = box(doc, 10, 2, 1);
            // The bar runs at z = 3.5, above a host only 1 high, so no section of the host holds
            // it.
            var above = Rebar.CreateFreeForm(doc, barType(doc, 0.05), host, new List<IList<Curve>> { new List<Curve> { Line.CreateBound(p(1, 0.2, 3.5), p(1, 1.8, 3.5)) } }, out _);
            var extender = new RebarExtender(doc, above, RvtCurve.create(Line.CreateBound(p(1, 1, 0.5), p(9, 1, 0.5))), maximumSpacing(2.0, true), null);

            Assert.False(extender.preprocess());
            // Like the interpolator, a refused extender returns null.
            Assert.Null(extender.distributeRebar());
        }

        [ReinforcementFact]
        public void SurfaceSpreadsBarsOverAPlanarFaceInBothDirections()
        {
            var doc = started();
            var host = box(doc, 4, 2, 1);
            // Both spacings are 0.5 on the 4 by 2 top face; the third value is 0.
            var surface = new RebarSurface(doc, host, top(host), 0.5, 0.5, 0.0);
            surface.setData(barType(doc, 0.05), XYZ.BasisZ);

            var lines = surface.createBidimensionalRebarRegion().Select(bar => (Line)curves(bar).Single()).ToList();

            // Bars along X sit at y = 0.5, 1.0 and 1.5, and the rest at x = 0.5 to 3.5. The edges
            // get no bar, so a width of 2 at 0.5 spacing gives three bars, not five; everything
            // not along X counts as the other direction.
            var alongX = lines.Where(ln => ln.Direction.IsAlmostEqualTo(XYZ.BasisX) || ln.Direction.IsAlmostEqualTo(-XYZ.BasisX)).ToList();
            Assert.Equal(new[] { 0.5, 1.0, 1.5 }, alongX.Select(ln => Math.Round(ln.GetEndPoint(0).Y, 6)).OrderBy(y => y));
            Assert.Equal(new[] { 0.5, 1.0, 1.5, 2.0, 2.5, 3.0, 3.5 }, lines.Except(alongX).Select(ln => Math.Round(ln.GetEndPoint(0).X, 6)).OrderBy(x => x));
        }

        [ReinforcementFact]
        public void SurfaceMakesNoBarsForASpacingOfZero()
        {
            var doc = started();
            var host = box(doc, 4, 2, 1);
            // With both spacings at 0 the region is expected to hold no bars at all.
            var surface = new RebarSurface(doc, host, top(host), 0.0, 0.0, 0.0);
            surface.setData(barType(doc, 0.05), XYZ.BasisZ);

            Assert.Empty(surface.createBidimensionalRebarRegion());
        }

        [ReinforcementFact]
        public void TendonGeneratorMakesATendonAlongItsPathCurve()
        {
            var doc = started();
            var host = box(doc, 10, 2, 1);
            // The type is made only so the document holds a bar type; nothing hands it to the
            // generator.
            barType(doc, 0.1);
            // The arc sags from z = 0.8 at its ends to 0.2 at x = 5, staying inside the box of
            // height 1 and 0.5 short of each end of it.
            var path = Arc.Create(p(0.5, 1, 0.8), p(9.5, 1, 0.8), p(5, 1, 0.2));
            var ui = new UIDocument(doc);
            // The generator reads its inputs from the selection: the host by element id and the
            // path as a reference to a direct shape built from the arc.
            ui.Selection.SetElementIds(new List<ElementId> { host.Id });
            ui.Selection.SetReferences(new List<Reference> { new Reference(new List<Curve> { path }.createModelCurvesAsDirectShape(doc)) });
            var generator = new TendonGenerator(ui, new TendonProperties.TendonPropertiesItem());

            string message = "";
            // The message filled by preprocess becomes the failure text of the assertion.
            Assert.True(generator.preprocess(ref message), message);
            var tendon = generator.createTendon().Single().Rebar;

            var curve = curves(tendon).Single();
            // Normalized parameters 0, 0.5 and 1 compare start, middle and end of the tendon's
            // centreline with the arc's.
            Assert.All(new[] { 0.0, 0.5, 1.0 }, t => Assert.True(curve.Evaluate(t, true).IsAlmostEqualTo(path.Evaluate(t, true))));
            // The type the tendon got must be one PrestressHelper counts as a tendon type.
            Assert.True(PrestressHelper.isTendon(doc.GetElement(tendon.GetTypeId())));
        }

        [Fact]
        public void SurfaceServerGivesAFreeFormRebarTheBarsItsLayoutAsksFor()
        {
            // The server is registered before a bar is made with its Guid.
            RebarSurfaceServer.RegisterService();
            var doc = started();
            var host = box(doc, 4, 2, 1);
            var line = Line.CreateBound(p(0.5, 0.2, 0.9), p(0.5, 1.8, 0.9));
            var bar = new RevitFreeFormRebar(doc, host, barType(doc, 0.05), RebarSurfaceServer.Guid, new List<IList<Curve>> { new List<Curve> { line } }).createIRebarInHost().Rebar;
            var manager = bar.GetRebarConstraintsManager();
            // Exactly one handle carries the server's base tag; it is tied to the top face with an
            // offset of 0.1.
            var baseHandle = manager.GetAllHandles().Single(h => h.GetCustomHandleTag() == RebarSurfaceServer.BaseHandleTag);
            manager.SetPreferredConstraintForHandle(baseHandle, RebarConstraint.Create(baseHandle, new List<Reference> { top(host).Reference }, false, 0.1));

            // Asks for a fixed number of 3 bars.
            ReinforcementHelper.setLayoutRule(bar, RebarLayoutRule.FixedNumber, 3, 0.5, 1.0);

            // The server copies the first bar once a bar; the placing is left to the host's idle time.
            Assert.Equal(3, bar.NumberOfBarPositions);
            // All three positions end where the drawn line ends, at (0.5, 1.8, 0.9).
            Assert.All(Enumerable.Range(0, 3), i => Assert.True(curves(bar, i).Single().GetEndPoint(1).IsAlmostEqualTo(line.GetEndPoint(1))));
        }
    }
}
