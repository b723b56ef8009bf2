using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Revit.Infra;

namespace BrareRio.Tests
{
    /// <summary>
    /// What the girder, rail and tendon job tests stand on: a project with an axis made by the axis
    /// code, families made as their authors make them, and commands run behind the licence check.
    /// </summary>
    static class GirderJobHelpers
    {
        public static XYZ p(double x, double y, double z) => new XYZ(x, y, z);

        /// <summary>A new project, the add-in's active document.</summary>
        public static Document project()
        {
            var doc = new Document();
            Application.Instance.RevitDocument = doc;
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
            public Element make(Document doc, brarerio.model.bridge.Axis axis)
            {
                m_revitDocument = doc;
                m_axisData = axis;
                string message = "";
                run(ref message);
                return m_element;
            }
        }

        /// <summary>
        /// A straight axis along X from the origin, its placements at the given stations (feet),
        /// as the axis from a curve is defined; its element is made in the project.
        /// </summary>
        public static (brarerio.model.bridge.Axis data, Element element) straightAxis(Document doc, double length, params double[] stations)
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
            var element = inTransaction(doc, () => new AxisMaker().make(doc, axis));
            return (AxisModeler.readAxisData(element), element);
        }

        /// <summary>Runs the command's job the way the host does after the licence check.</summary>
        public static Result runBehindLicence(ExternalCommandBase command, UIDocument uiDoc, ref string message)
        {
            var data = new ExternalCommandData(new UIApplication(uiDoc.Document.Application) { ActiveUIDocument = uiDoc });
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
