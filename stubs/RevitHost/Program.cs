// Stand-in for Revit as the host of the add-in: reads the .addin manifest, starts the named
// application, prints the ribbon and the add-in's log, then runs each command class named on the
// command line on a new document, the active one.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: RevitHost <manifest.addin> [command class ...]");
                return 2;
            }

            var manifest = Path.GetFullPath(args[0]);
            // Only the first AddIn entry of type Application is taken; Revit loads every AddIn
            // entry of a manifest, commands as well.
            var addIn = XDocument.Load(manifest).Root.Elements("AddIn").First(e => (string)e.Attribute("Type") == "Application");
            var assemblyPath = Path.Combine(Path.GetDirectoryName(manifest), (string)addIn.Element("Assembly"));
            var className = (string)addIn.Element("FullClassName");
            Console.WriteLine($"Add-in: {className} in {assemblyPath}");

            var assembly = Assembly.LoadFrom(assemblyPath);
            var logFile = (string)assembly.GetType("BrareRio.Application").GetProperty("LogFilePath")
                .GetValue(assembly.GetType("BrareRio.Application").GetProperty("Instance").GetValue(null));
            var logStart = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;

            var application = (IExternalApplication)Activator.CreateInstance(assembly.GetType(className, true), true);
            var revit = new Application();
            var controlled = new UIControlledApplication(revit);
            try
            {
                Console.WriteLine($"OnStartup: {application.OnStartup(controlled)}");
            }
            catch (Exception error)
            {
                Console.WriteLine($"OnStartup stopped: {error.GetType().Name}: {error.Message}");
            }

            Console.WriteLine("Ribbon:");
            foreach (var tab in controlled.RibbonTabNames)
                foreach (var panel in controlled.GetRibbonPanels(tab))
                {
                    Console.WriteLine($"  [{tab}] {panel.Name}{(panel.Visible ? "" : " (hidden)")}");
                    foreach (var item in panel.GetItems())
                        Console.WriteLine($"    {item.Name}: {item.ItemText}");
                }

            Console.WriteLine("Log:");
            if (File.Exists(logFile))
                using (var log = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    log.Seek(logStart, SeekOrigin.Begin);
                    Console.Write(new StreamReader(log).ReadToEnd());
                }

            foreach (var commandName in args.Skip(1))
            {
                var document = new Document();
                // Revit shows a new project in its 3D view.
                document.ActiveView = View3D.CreateIsometric(document, new FilteredElementCollector(document).OfClass(typeof(ViewFamilyType))
                    .Cast<ViewFamilyType>().First(t => t.ViewFamily == ViewFamily.ThreeDimensional).Id);
                document.ActiveView.Name = "{3D}";
                // The new document's view becomes the active one.
                var uiApplication = new UIApplication(revit) { ActiveUIDocument = new UIDocument(revit.open(document)) };
                var message = string.Empty;
                IExternalCommand command;
                try
                {
                    command = (IExternalCommand)Activator.CreateInstance(assembly.GetType(commandName, true), true);
                }
                catch (Exception error)
                {
                    Console.WriteLine($"{commandName}: not found or could not load: {error.GetType().Name}: {error.Message}");
                    continue;
                }
                try
                {
                    // The element set is always empty here and the message is printed for any
                    // result; Revit shows a command's message only when it returns Failed.
                    var result = command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
                    Console.WriteLine($"{commandName}: {result}{(string.IsNullOrEmpty(message) ? "" : " - " + message)}");
                }
                catch (Exception error)
                {
                    Console.WriteLine($"{commandName}: stopped: {error.GetType().Name}: {error.Message}");
                }
            }

            Console.WriteLine($"OnShutdown: {application.OnShutdown(controlled)}");
            return 0;
        }
    }
}
