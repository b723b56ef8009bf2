using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Revit.Infra;
using Xunit;

namespace BrareRio.Tests
{
    /// <summary>
    /// What the girder, rail and tendon job tests stand on: a project with an axis made by the axis
    /// code, families made as their authors make them, and commands run behind the licence check.
    /// </summary>
    static class GirderJobHelpers
    {
        public static XYZ p(double x, double y, double z) => new XYZ(x, y, z);

        /// <summary>A new project, the add-in's active document and the one the user works in.</summary>
        public static Document project()
        {
            var doc = new Document();
            TestHost.show(doc);
            return doc;
        }

        /// <summary>Runs the action in a committed transaction.</summary>
        public static T inTransaction<T>(Document doc, System.Func<T> action)
        {
            using (var t = new Transaction(doc, "test"))
            {
                t.Start();
                var result = action();
                t.Commit();
                return result;
            }
        }

        /// <summary>Makes the axis element the way the axis commands do, from axis data.</summary>
        class AxisMaker : AxisModeler
        {
            public Element make(Document doc, brarerio.model.bridge.Axis axis, AxisCategory category)
            {
                m_revitDocument = doc;
                m_axisData = axis;
                m_supData = new SupplementaryAxisDefinition { AxisUid = axis.uid, Category = category };
                string message = "";
                run(ref message);
                return m_element;
            }
        }

        /// <summary>
        /// A straight axis along X from the origin, its placements P0, P1, ... at the given stations
        /// (feet), as the axis from a curve is defined; its element is made in the project.
        /// </summary>
        public static (brarerio.model.bridge.Axis data, Element element) straightAxis(Document doc, double length, params double[] stations) =>
            straightAxis(doc, AxisCategory.Main, length, stations);

        public static (brarerio.model.bridge.Axis data, Element element) straightAxis(Document doc, AxisCategory category, double length, params double[] stations)
        {
            var axis = InfraCurveFactory.ToAxisDefinition(new List<XYZ> { p(0, 0, 0), p(length / 2, 0, 0), p(length, 0, 0) }, (List<double>)null, doc);
            var template = axis.placements.First();
            axis.placements = stations.Select((s, i) => new brarerio.model.bridge.Placement
            {
                id = "P" + i,
                station = s,
                type = template.type,
                uid = System.Guid.NewGuid().ToString(),
                default_orientation = template.default_orientation
            }).ToList();
            var element = inTransaction(doc, () => new AxisMaker().make(doc, axis, category));
            return (AxisModeler.readAxisData(element), element);
        }

        /// <summary>A family of the category loaded into the project, with one type.</summary>
        public static FamilySymbol family(Document doc, BuiltInCategory category, string name)
        {
            var fDoc = new Document { IsFamilyDocument = true };
            doc.Application.open(fDoc);
            fDoc.OwnerFamily.FamilyCategoryId = new ElementId(category);
            fDoc.SaveAs(System.IO.Path.Combine(System.IO.Path.GetTempPath(), name + "_" + System.Guid.NewGuid().ToString("N") + ".rfa"), new SaveAsOptions { OverwriteExistingFile = true });
            var loaded = inTransaction(doc, () => fDoc.LoadFamily(doc));
            return (FamilySymbol)doc.GetElement(loaded.GetFamilySymbolIds().First());
        }

        /// <summary>A box from min to max built face by face, each loop counter-clockwise about the
        /// outward normal.</summary>
        public static Solid boxSolid(XYZ min, XYZ max)
        {
            var b = new BRepBuilder(BRepType.OpenShell);
            XYZ corner(int i) => p((i & 1) == 0 ? min.X : max.X, (i >> 1 & 1) == 0 ? min.Y : max.Y, (i >> 2) == 0 ? min.Z : max.Z);
            foreach (var q in new[] { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } })
            {
                var pts = q.Select(corner).ToList();
                var face = b.AddFace(BRepBuilderSurfaceGeometry.Create(Plane.CreateByNormalAndOrigin((pts[1] - pts[0]).CrossProduct(pts[2] - pts[1]), pts[0]), null), false);
                var loop = b.AddLoop(face);
                for (var i = 0; i < 4; ++i)
                    b.AddCoEdge(loop, b.AddEdge(BRepBuilderEdgeGeometry.Create(Line.CreateBound(pts[i], pts[(i + 1) % 4]))), false);
                b.FinishLoop(loop);
                b.FinishFace(face);
            }
            Assert.Equal(BRepBuilderOutcome.Success, b.Finish());
            return b.GetResult();
        }

        /// <summary>A box from min to max, the solid of a direct shape (a deck).</summary>
        public static DirectShape box(Document doc, XYZ min, XYZ max)
        {
            var shape = DirectShape.CreateElement(doc, new ElementId(BuiltInCategory.OST_GenericModel));
            shape.SetShape(new List<GeometryObject> { boxSolid(min, max) });
            return shape;
        }

        /// <summary>The edge of the element's solid that runs from a to b (either way).</summary>
        public static Edge edge(Element element, XYZ a, XYZ b) =>
            ((Solid)element.get_Geometry(new Options()).First()).Edges.Cast<Edge>().First(e =>
            {
                var cv = e.AsCurve();
                return (cv.GetEndPoint(0).IsAlmostEqualTo(a) && cv.GetEndPoint(1).IsAlmostEqualTo(b)) || (cv.GetEndPoint(0).IsAlmostEqualTo(b) && cv.GetEndPoint(1).IsAlmostEqualTo(a));
            });

        /// <summary>
        /// An adaptive family with the given number of placement points, loaded into the project:
        /// a profile for parapets, a panel or post for railings.
        /// </summary>
        public static FamilySymbol adaptiveFamily(Document doc, int points, string name)
        {
            var fDoc = new Document { IsFamilyDocument = true };
            doc.Application.open(fDoc);
            inTransaction(fDoc, () =>
            {
                for (var i = 0; i < points; ++i)
                    AdaptiveComponentFamilyUtils.MakeAdaptivePoint(fDoc, fDoc.FamilyCreate.NewReferencePoint(p(0, -i, -i)).Id, AdaptivePointType.PlacementPoint);
                return 0;
            });
            fDoc.SaveAs(System.IO.Path.Combine(System.IO.Path.GetTempPath(), name + "_" + System.Guid.NewGuid().ToString("N") + ".rfa"), new SaveAsOptions { OverwriteExistingFile = true });
            var loaded = inTransaction(doc, () => fDoc.LoadFamily(doc));
            return (FamilySymbol)doc.GetElement(loaded.GetFamilySymbolIds().First());
        }

        /// <summary>The host's part: the family templates are installed (one generic model template).</summary>
        public static void withTemplates(Document doc)
        {
            var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "six_templates");
            System.IO.Directory.CreateDirectory(folder);
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "Metric Generic Model.rft"), "");
            doc.Application.FamilyTemplatePath = folder;
        }

        /// <summary>Runs the command's job the way the host does after the licence check.</summary>
        public static Result runBehindLicence(ExternalCommandBase command, UIDocument uiDoc, ref string message)
        {
            var data = new ExternalCommandData(new UIApplication(uiDoc.Document.Application) { ActiveUIDocument = uiDoc });
            Application.Instance.RevitUIApplication = data.Application;
            var args = new object[] { data, message, new ElementSet() };
            var result = (Result)typeof(ExternalCommandBase).GetMethod("subExecute", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(command, args);
            message = (string)args[1];
            return result;
        }

        /// <summary>The user picks these elements.</summary>
        public static UIDocument picking(Document doc, IEnumerable<Element> elements)
        {
            var uiDoc = new UIDocument(doc);
            uiDoc.Selection.SetReferences(elements.Select(e => new Reference(e)).ToList());
            return uiDoc;
        }
    }
}
