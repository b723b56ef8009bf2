/*
 * Covers add-in start-up and command availability. LoadingApplication runs OnStartup, whose
 * subOnStartup loads a library through loadAndInitAssembly, while TestHost.newLogLines collects
 * the log lines written meanwhile. The availability classes are fed UI applications that differ in
 * document kind and active view. The contextual panel is asked which buttons a selection shows,
 * and the open-folder command is run on an unsaved document.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Revit.Infra;
using BrareRio.Revit.Infra.Dialogs;
using Xunit;
using static BrareRio.Tests.GirderJobHelpers;

namespace BrareRio.Tests
{
    public class StartTests
    {
        // Starts the way the host starts an add-in, then loads one library as CreateToolbar does.
        class LoadingApplication : ExternalApplicationBase
        {
            /// <summary>
            /// Path of the library to load.
            /// </summary>
            private readonly string m_path;

            public LoadingApplication(string path) { m_path = path; }

            public Assembly Loaded { get; private set; }

            /// <summary>
            /// Called from OnStartup; it reports success whatever the load gives, so Loaded alone
            /// tells the outcome.
            /// </summary>
            protected override Result subOnStartup()
            {
                Loaded = loadAndInitAssembly(m_path, BasePath);
                return Result.Succeeded;
            }
        }

        [Fact]
        public void LoadingAMissingLibraryGivesNullAndALogLine()
        {
            // A temp-folder path for a library that is not there.
            var missing = Path.Combine(Path.GetTempPath(), "no_such_library_six.dll");
            var app = new LoadingApplication(missing);

            var log = TestHost.newLogLines(() => app.OnStartup(new UIControlledApplication(new ControlledApplication())));

            Assert.Null(app.Loaded);
            // The log line carries the full path that was asked for.
            Assert.Contains("Library not found: " + missing, log);
        }

        [Fact]
        public void LoadingTheAddInRunsItsInitializer()
        {
            // The add-in's own assembly, already loaded: loading it again gives back the same
            // Assembly object, and the log names its initializer.
            var addIn = typeof(ExternalApplicationBase).Assembly;
            var app = new LoadingApplication(addIn.Location);

            var log = TestHost.newLogLines(() => app.OnStartup(new UIControlledApplication(new ControlledApplication())));

            Assert.Same(addIn, app.Loaded);
            Assert.Contains("Library initialized: BrareRio.Revit.Infra.Infra_dll.AssemblyInitializer", log);
        }

        [Fact]
        public void AvailabilityFollowsTheDocumentAndView()
        {
            // Builds an application whose active document has the given family flag and active
            // view; none has no active document.
            UIApplication app(bool family, View view) => new UIApplication(new Autodesk.Revit.ApplicationServices.Application())
            {
                ActiveUIDocument = new UIDocument(new Document { IsFamilyDocument = family, ActiveView = view })
            };
            var none = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());

            // Project availability needs a project document, family availability a family
            // document, and plan view availability a project document whose active view is a plan.
            Assert.True(new SixProjectAvailability().IsCommandAvailable(app(false, new View()), null));
            Assert.False(new SixProjectAvailability().IsCommandAvailable(app(true, new View()), null));
            Assert.False(new SixProjectAvailability().IsCommandAvailable(none, null));
            Assert.True(new SixFamilyAvailability().IsCommandAvailable(app(true, new View()), null));
            Assert.False(new SixFamilyAvailability().IsCommandAvailable(app(false, new View()), null));
            Assert.True(new SixPlanViewAvailability().IsCommandAvailable(app(false, new ViewPlan()), null));
            Assert.False(new SixPlanViewAvailability().IsCommandAvailable(app(false, new View()), null));
            Assert.False(new SixPlanViewAvailability().IsCommandAvailable(app(true, new ViewPlan()), null));
        }

        [Fact]
        public void TheContextualPanelShowsTheButtonsOfTheSelectedKind()
        {
            var doc = project();
            var axis = straightAxis(doc, 100, 0, 100).element;
            var beamFamily = adaptiveFamily(doc, 2, "Beam");
            // Two adaptive beams carry beam-in-span data with indices 0 and 1; the elements are
            // made inside inTransaction.
            var beams = inTransaction(doc, () => Enumerable.Range(0, 2).Select(i =>
            {
                var beam = AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(doc, beamFamily);
                GirderSystem.SetBeamInSpanData(new BeamInSpanDefinition { Index = i, OffsetsData = new LinearOffsetsData() }, beam);
                return (Element)beam;
            }).ToList());
            var deck = inTransaction(doc, () => box(doc, p(0, -5, -1), p(100, 5, 0)));
            // The buttons CreateToolbar adds to the contextual panel.
            var buttons = new[] { "SIX_CONTEXTUAL_EDIT_AXIS", "SIX_CONTEXTUAL_PANEL_ACCURACY_OVERRIDES", "SIX_CONTEXTUAL_OFFSETS_OVERRIDES",
                "SIX_CONTEXTUAL_EDIT_COMPONENT", "SIX_CONTEXTUAL_EDIT_GIRDER_SYSTEM", "SIX_CONTEXTUAL_EDIT_BEAMS_SYSTEM",
                "SIX_CONTEXTUAL_EDIT_COMPONENTARRAY", "SIX_CONTEXTUAL_EDIT_SUBSTRUCTURE" };
            // Keeps the buttons in list order, so the expected arrays follow that order.
            string[] shown(params Element[] selected) => buttons.Where(b => ContextualPanelManager.isShownFor(b, selected)).ToArray();

            // An axis shows its two buttons, beams only the offsets override, a plain box none,
            // and a mixed selection of axis and beam none at all.
            Assert.Equal(new[] { "SIX_CONTEXTUAL_EDIT_AXIS", "SIX_CONTEXTUAL_PANEL_ACCURACY_OVERRIDES" }, shown(axis));
            Assert.Equal(new[] { "SIX_CONTEXTUAL_OFFSETS_OVERRIDES" }, shown(beams.ToArray()));
            Assert.Empty(shown(deck));
            Assert.Empty(shown(axis, beams[0]));
        }

        [Fact]
        public void OpenCurrentFolderFailsOnAnUnsavedDocument()
        {
            var uiApplication = new UIApplication(new Autodesk.Revit.ApplicationServices.Application())
            {
                ActiveUIDocument = new UIDocument(new Document())
            };
            var command = new OpenCurrentFolderCmd();
            var message = string.Empty;

            // A new document has never been saved, so there is no folder to open: the command
            // fails and leaves the message empty.
            Assert.Equal(Result.Failed, command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet()));
            Assert.Equal(string.Empty, message);
        }
    }
}
