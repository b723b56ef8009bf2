using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Tests
{
    /// <summary>
    /// The host's part: Revit runs with the add-in started on its application and shows a document
    /// in its active view; the add-in takes the document from that view, as in a session.
    /// </summary>
    static class TestHost
    {
        class AddIn : ExternalApplicationBase
        {
            protected override Result subOnStartup() => Result.Succeeded;
        }

        static readonly HashSet<Autodesk.Revit.ApplicationServices.Application> s_started =
            new HashSet<Autodesk.Revit.ApplicationServices.Application>();

        /// <summary>The document becomes the active one, shown in its active view (a new 3D view when it has none).</summary>
        public static UIApplication show(Document doc)
        {
            if (s_started.Add(doc.Application))
                new AddIn().OnStartup(new UIControlledApplication(doc.Application));
            if (doc.ActiveView == null)
                doc.ActiveView = View3D.CreateIsometric(doc, new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType))
                    .Cast<ViewFamilyType>().First(t => t.ViewFamily == ViewFamily.ThreeDimensional).Id);
            return new UIApplication(doc.Application) { ActiveUIDocument = new UIDocument(doc) };
        }

        /// <summary>The lines the action added to the add-in's log.</summary>
        public static string newLogLines(System.Action action)
        {
            var log = BrareRio.Application.Instance.LogFilePath;
            var start = File.Exists(log) ? new FileInfo(log).Length : 0;
            action();
            using (var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(start, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }
    }
}
