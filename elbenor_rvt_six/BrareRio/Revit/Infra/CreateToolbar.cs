/*
 * Starts a Revit external application in three guarded stages: it confirms the .NET Framework
 * check and a trial load of the Roslyn C# assembly, then loads the add-in's managed and native
 * libraries in a fixed order, then builds the ribbon. If the environment check fails, it shows a
 * localized error dialog and returns Failed before anything is loaded or any ribbon item exists.
 * Every command button points at a class name inside elbenor_rvt_six.dll under BasePath, which
 * Revit resolves when the button is used. The constructor's resource provider supplies all
 * localized text, and createRibbons falls back to the Add-Ins tab when its own tab cannot be
 * created. Each panel creation is null-checked, and a failed panel ends ribbon building early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using Autodesk.Revit.UI;
using Result = Autodesk.Revit.UI.Result;

namespace BrareRio.Revit.Infra
{
    // ReSharper disable once UnusedMember.Global
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class CreateToolbar : ExternalApplicationBase
    {
        /// <summary>
        /// Built once in the constructor and read by subOnStartup and createRibbons. The error
        /// dialog needs it too, so it must exist before any DLL is loaded, because that dialog can
        /// appear before loading starts.
        /// </summary>
        private readonly ResourceProvider m_resourceProvider;

        /// <summary>
        /// Used twice: as the name of the tab createRibbonTab tries to create, and as the target
        /// tab for every panel when that succeeds. It is also passed as the extra argument in the
        /// contextual panel's name lookup.
        /// </summary>
        private const string m_tabName = "BrareRio Bridge";

        /// <summary>
        /// Two-letter ISO language codes that have a documentation folder of their own.
        /// getHelpResource maps any other culture, including an unexpected or empty one, to "en".
        /// </summary>
        private static readonly HashSet<string> SupportedLanguages = new HashSet<string>(new[] { "en", "de", "fr" });

        /// <summary>
        /// Only builds the resource provider from the assembly's Properties.Resources and the
        /// createTool add-in kind. Nothing is loaded or registered here; all side effects wait for
        /// subOnStartup.
        /// </summary>
        public CreateToolbar() : base()
        {
            // GetType().Assembly is the assembly holding the runtime type. The embedded PNG
            // lookups in getEmbeddedPng use the same assembly, so strings and images come from one
            // place.
            m_resourceProvider = ResourceProvider.create("BrareRio.Properties.Resources",
                GetType().Assembly, ResourceProvider.RevitAddin.createTool);
        }

        // ReSharper disable once UnusedMember.Global
        protected override Result subOnStartup()
        {
            // The || short-circuits. When the framework check fails, areTargetNetDllsLoaded never
            // runs, so no attempt is made to load the Roslyn assembly on an older runtime.
            if (!Registry.Is47NetOrLater() || !areTargetNetDllsLoaded())
            {
                // Four localized texts: title, heading, message and expander. A hyperlink to the
                // framework download page is appended to the expander text.
                BrareRio.UI.Dialogs.showErrorMsg("BrareRio: Bridge Modeler",
                    m_resourceProvider.GetString("SiX_BRIDGE_MODELER_UNSUPPORTED_SYSTEM"),
                    m_resourceProvider.GetString("SiX_BRIDGE_MODELER_UNSUPPORTED_SYSTEM_MESSAGE"),
                    m_resourceProvider.GetString("SiX_BRIDGE_MODELER_UNSUPPORTED_SYSTEM_EXPANDER")
                        + " <a href=\"https://www.microsoft.com/net/download/dotnet-framework-runtime\" >"
                        + ".NET Framework 4.7</a>");

                // Returning here skips resolver registration, DLL loading and ribbon creation, so
                // a failed check leaves Revit without the tab or any of its panels.
                return Result.Failed;
            }

            // This registration passes only BasePath. loadDlls registers again with both BasePath
            // and the analysis folder, because the later assemblies also need the second search
            // location.
            this.registerAssemblyResolver(BasePath);

            // All assemblies are loaded before any ribbon item is built. createRibbons itself only
            // records assembly paths and class names in button data and loads nothing.
            loadDlls();

            // Reached only after every load call in loadDlls has returned. An exception thrown by
            // a load propagates out of subOnStartup before the ribbon exists.
            createRibbons();

            // Succeeded is returned even when createRibbons stopped early because a panel could
            // not be created; that case is only logged.
            return Result.Succeeded;
        }

        /// <summary>
        /// Probes whether the C# compiler assembly can be loaded and its types resolved on this
        /// system. Returns true only when at least one type comes back. Any exception during the
        /// load or the enumeration is logged and reported as false rather than rethrown.
        /// </summary>
        private bool areTargetNetDllsLoaded()
        {
            // Stays null in two cases: loadAndInitAssembly returned null (the ?. stops the call),
            // or the assembly reports no types. Both lead to a false result.
            Type roslynType = null;

            try
            {
                // The compiler assembly is looked for next to the add-in in BasePath, not in the
                // analysis folder.
                var dllPath = Path.Combine(BasePath, "Microsoft.CodeAnalysis.CSharp.dll");
                // The analysis DLL folder is passed as the second argument, the same folder later
                // used for the add-in's own dependencies.
                var roslynAssembly = this.loadAndInitAssembly(dllPath, getBrarerioDllPath());

                // GetTypes makes the runtime resolve every type in the assembly. A missing or
                // incompatible dependency therefore fails here, inside the try, instead of later
                // during a command.
                roslynType = roslynAssembly?.GetTypes().FirstOrDefault();
            }
            catch (Exception exception)
            {
                // Message and stack trace go to the critical log before false is returned. The
                // caller then shows the unsupported-system dialog with no detail of its own.
                Application.Instance.logCritical(@"Target .Net Dlls could not be Loaded. "
                                                 + exception.Message + "\n" + exception.StackTrace);
                // Returning false from the catch makes subOnStartup treat a load failure the same
                // as an unsupported framework.
                return false;
            }

            // A loaded assembly with an empty type list also counts as not loaded.
            return roslynType != null;
        }

        /// <summary>
        /// Loads the add-in's managed code in two phases. Base libraries and data-model
        /// dependencies come first, then the extension assemblies that build on them; the ribbon
        /// commands live in the last of these.
        /// </summary>
        private void loadDlls()
        {
            // The analysis folder is looked up once here and passed down. loadBrareRioDependencies
            // looks it up again for itself.
            string dllPath = getBrarerioDllPath();

            // Registers the resolver with both folders before any load in this method, so
            // references between the assemblies can be found in either location.
            this.registerAssemblyResolver(BasePath, dllPath);
            // Base libraries must be loaded before the extension assemblies, which come next.
            loadBaseDlls(dllPath);
            loadExtensionDlls(dllPath);
        }

        /// <summary>
        /// Every call asks FEAEnvironment again, so each caller gets whatever
        /// GetLocalAnalysisDllPath returns at that moment.
        /// </summary>
        private string getBrarerioDllPath()
        {
            return FEAEnvironment.GetLocalAnalysisDllPath();
        }


        /// <summary>
        /// Loads, in order: the native SVG library, the two base assemblies, the fixed dependency
        /// list, and then the optional analysis and API assemblies. Only the last two are skipped
        /// when missing; each other load is attempted unconditionally.
        /// </summary>
        private void loadBaseDlls(string feaDllPath)
        {
            // Taken from the analysis folder, not BasePath, and loaded through loadExternalLibrary
            // rather than loadAndInitAssembly, unlike every other file here.
            loadExternalLibrary(Path.Combine(feaDllPath, @"Qt5Svg_brarerio-2020.dll"), feaDllPath);

            // The two base assemblies load in this order, the cpp one before the brarerio one.
            var dllRvtMain = Path.Combine(BasePath, @"elbenor_rvt_base_cpp_six.dll");
            // Comes from BasePath, with the analysis folder as the second argument, matching every
            // other loadAndInitAssembly call in this file.
            loadAndInitAssembly(dllRvtMain, feaDllPath);

            // Loaded only after the assembly on the line above has loaded.
            var dllRvtBase = Path.Combine(BasePath, @"elbenor_rvt_base_brarerio_six.dll");
            // Loaded before the dependency list. Bond and the model assemblies are therefore
            // loaded only after both base assemblies.
            loadAndInitAssembly(dllRvtBase, feaDllPath);

            // Ignores feaDllPath and asks getBrarerioDllPath for the folder itself; the two give
            // the same value whenever the environment has not changed.
            loadBrareRioDependencies();
            // Runs last in this method, so both optional assemblies load after the full dependency
            // list.
            loadConcepts(feaDllPath);
        }

        /// <summary>
        /// Loads two optional assemblies from BasePath. Each is loaded only if its file exists, so
        /// an install without them starts normally with nothing logged, and the analysis assembly
        /// is loaded before the API one.
        /// </summary>
        private void loadConcepts(string feaDllPath)
        {
            var analysisDll = Path.Combine(BasePath, @"elbenor_sbm_analysis_six.dll");
            // A missing file is skipped silently. If the file exists but fails to load, the
            // failure is not caught here.
            if (File.Exists(analysisDll))
            {
                loadAndInitAssembly(analysisDll, feaDllPath);
            }

            // Checked independently of the first file, so either assembly can be present without
            // the other.
            var sbmApi = Path.Combine(BasePath, @"elbenor_sbm_api_six.dll");
            if (File.Exists(sbmApi))
            {
                loadAndInitAssembly(sbmApi, feaDllPath);
            }
        }

        /// <summary>
        /// Loads the common assembly and then the main one. The main one is the same file
        /// createRibbons passes to every button, and neither is checked for existence.
        /// </summary>
        private void loadExtensionDlls(string feaDllPath)
        {
            var dllRvtCommon = Path.Combine(BasePath, @"elbenor_rvt_common_six.dll");
            // Loaded before elbenor_rvt_six.dll, which follows.
            loadAndInitAssembly(dllRvtCommon, feaDllPath);

            var dllRvt = Path.Combine(BasePath, @"elbenor_rvt_six.dll");
            // Every PushButtonData in createRibbons names this path, so the command classes they
            // reference are expected to be in this assembly.
            loadAndInitAssembly(dllRvt, feaDllPath);
        }

        // ReSharper disable once FunctionComplexityOverflow
        private void createRibbons()
        {
            // The same BasePath file that loadExtensionDlls loaded. Each button stores this path
            // together with a full class name.
            var assemblyPath = Path.Combine(BasePath, @"elbenor_rvt_six.dll");

            // createRibbonTab returning false switches every panel to the Add-Ins tab. The lambda
            // below captures the flag, so all panels follow one choice.
            var useAddIns = !createRibbonTab(m_tabName);

            if (useAddIns)
            {
                // In the fallback case, a null entry is recorded in the shared tab-name list in
                // place of a tab name.
                s_createdRibbonTabNames.Add(null);
            }

            // Local function: create Ribbon Panel.
            Func<string, RibbonPanel> createPanel = name =>
            {
                // Creates a panel on whichever tab the useAddIns flag selects. On failure it logs
                // and returns null instead of throwing, so every caller must check the result.
                RibbonPanel ribbonPanel;

                if (useAddIns)
                {
                    // Revit's built-in Add-Ins tab, used when the add-in's own tab could not be
                    // created.
                    ribbonPanel = RevitUiApplication.CreateRibbonPanel(Tab.AddIns, name);
                }
                else
                {
                    // Panels on the add-in's own tab are addressed by the tab's name string.
                    ribbonPanel = RevitUiApplication.CreateRibbonPanel(m_tabName, name);
                }

                // Each caller below stops createRibbons on a null panel, so one failed panel also
                // prevents every later panel from being built.
                if (ribbonPanel == null)
                {
                    // Logged with the localized panel name, which is the only detail recorded.
                    Application.Instance.logCritical($"Cannot create Ribbon Panel: {name}");
                }

                return ribbonPanel;
            };

            // Panel: SIX bridge modeler.
            var panel = createPanel(m_resourceProvider.GetString("SiX_BRIDGE_MODELER_PANEL_NAME"));

            // Without the main panel nothing else is created, including the family editor, shop,
            // import, tools and contextual panels.
            if (panel == null)
            {
                return;
            }

            // Create buttons and controls.

            //============================

            var createAxisPb = new PushButtonData(
                "SIX_Axis_Create",
                m_resourceProvider.GetString("SIX_AXIS_CREATE_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.CreateAxis")
            {
                LargeImage = getEmbeddedPng(@"six_axis_create_32x32.png"),
                Image = getEmbeddedPng(@"six_axis_create_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_AXIS_CREATE_TT")
            };

            // Every PushButtonData takes four arguments: a unique internal name, a localized
            // caption, the assembly path and the full command class name. Icons and tooltip are
            // set in the initializer. The same pattern repeats for every button below.
            var editAxisPb = new PushButtonData(
                "SIX_Axis_Edit",
                m_resourceProvider.GetString("SIX_AXIS_EDIT_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.EditAxis")
            {
                LargeImage = getEmbeddedPng(@"six_axis_edit_32x32.png"),
                Image = getEmbeddedPng(@"six_axis_edit_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_AXIS_EDIT_TT")
            };

            // Internal names like "SIX_Axis_Disconnect" must be unique within the ribbon. Revit
            // rejects a duplicate when the item is added, so copied blocks need fresh names.
            var disconnectAxisPb = new PushButtonData(
                "SIX_Axis_Disconnect",
                m_resourceProvider.GetString("SIX_AXIS_DISCONNECT_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.DisconnectAxis")
            {
                LargeImage = getEmbeddedPng(@"six_axis_disconnect_32x32.png"),
                Image = getEmbeddedPng(@"six_axis_disconnect_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_AXIS_DISCONNECT_TT")
            };

            // The class name string is not checked when the button is created; a wrong name only
            // shows up when the button is clicked.
            var importAxisPb = new PushButtonData(
                "SIX_Axis_Import",
                m_resourceProvider.GetString("SIX_AXIS_IMPORT_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.ImportAxis")
            {
                LargeImage = getEmbeddedPng(@"six_axis_import_32x32.png"),
                Image = getEmbeddedPng(@"six_axis_import_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_AXIS_IMPORT_TT")
            };

            // Declared after the import button, but added to the menu before it further down. Menu
            // order follows the AddPushButton calls, not the order of these declarations.
            var exportAxisPb = new PushButtonData(
                "SIX_Axis_Export",
                m_resourceProvider.GetString("SIX_AXIS_EXPORT_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.ExportAxis")
            {
                LargeImage = getEmbeddedPng(@"six_axis_export_32x32.png"),
                Image = getEmbeddedPng(@"six_axis_export_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_AXIS_EXPORT_TT")
            };

            // Resource keys follow a pattern: the caption key ends in _TITLE and the tooltip key
            // in _TT, sharing one prefix. A new button needs both keys present in the resources.
            var axisFromCurvePb = new PushButtonData(
                "SIX_Axis_From_Curve",
                m_resourceProvider.GetString("SIX_AXIS_FROM_CURVE_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.AxisFromCurve")
            {
                LargeImage = getEmbeddedPng(@"six_axis_from_curve_32x32.png"),
                Image = getEmbeddedPng(@"six_axis_from_curve_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_AXIS_FROM_CURVE_TT")
            };

            // Both icon sizes come from embedded PNGs named after the command, with the 32x32
            // variant as LargeImage and the 16x16 one as Image.
            var axisReversePb = new PushButtonData(
                "SIX_Axis_Reverse",
                m_resourceProvider.GetString("SIX_AXIS_REVERSE_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.ReverseAxis")
            {
                LargeImage = getEmbeddedPng(@"six_axis_reverse_32x32.png"),
                Image = getEmbeddedPng(@"six_axis_reverse_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_AXIS_REVERSE_TT")
            };

            // The class name here is ConstrainedAxis, while the internal name and keys use
            // Constrain; the class name is what Revit will look up.
            var constrainAxisPb = new PushButtonData(
                "SIX_Axis_Constrain",
                m_resourceProvider.GetString("SIX_AXIS_CONSTRAIN_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.ConstrainedAxis")
            {
                LargeImage = getEmbeddedPng(@"six_axis_constrain_32x32.png"),
                Image = getEmbeddedPng(@"six_axis_constrain_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_AXIS_CONSTRAIN_TT")
            };

            // Follows the same four-argument pattern as the other axis buttons.
            var unconstrainAxisPb = new PushButtonData(
                "SIX_Axis_Unconstrain",
                m_resourceProvider.GetString("SIX_AXIS_UNCONSTRAIN_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.UnconstrainAxis")
            {
                LargeImage = getEmbeddedPng(@"six_axis_unconstrain_32x32.png"),
                Image = getEmbeddedPng(@"six_axis_unconstrain_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_AXIS_UNCONSTRAIN_TT")
            };

            // Caption and tooltip keys use BETWEEN_PLACEMENTS, while the icon files use the
            // shorter "between" stem.
            var betweenAxisPb = new PushButtonData(
                "SIX_Axis_Between_Placements",
                m_resourceProvider.GetString("SIX_AXIS_BETWEEN_PLACEMENTS_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.AxisBetweenPlacements")
            {
                LargeImage = getEmbeddedPng(@"six_axis_between_32x32.png"),
                Image = getEmbeddedPng(@"six_axis_between_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_AXIS_BETWEEN_PLACEMENTS_TT")
            };

            // Last of the axis button declarations; it is also added to the menu last.
            var refreshAxisPb = new PushButtonData(
                "SIX_Axis_Refresh",
                m_resourceProvider.GetString("SIX_AXIS_REFRESH_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.RefreshAxis")
            {
                LargeImage = getEmbeddedPng(@"six_axis_refresh_32x32.png"),
                Image = getEmbeddedPng(@"six_axis_refresh_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_AXIS_REFRESH_TT")
            };

            // Pulldown data has no assembly or class name. It only holds the menu's caption, icons
            // and tooltip, and the commands are attached after it is placed on the panel.
            var axisCommandsPd = new PulldownButtonData("SIX_Axis_Modeler",
                m_resourceProvider.GetString("SIX_AXIS_PULLDOWN_TITLE"))
            {
                LargeImage = getEmbeddedPng(@"six_axis_32x32.png"),
                Image = getEmbeddedPng(@"six_axis_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_AXIS_PULLDOWN_TT")
            };

            // The as cast yields null if the added item is not a PulldownButton. The AddPushButton
            // calls that follow assume the cast succeeded.
            var axisCommands = panel.AddItem(axisCommandsPd) as PulldownButton;


            // ReSharper disable PossibleNullReferenceException
            axisCommands.AddPushButton(createAxisPb);
            // The menu lists commands in the order of these calls: create, edit, disconnect,
            // export, import, from curve, reverse, constrain, unconstrain, between placements,
            // refresh.
            axisCommands.AddPushButton(editAxisPb);
            axisCommands.AddPushButton(disconnectAxisPb);
            // Export is added ahead of import, so it appears above import in the menu.
            axisCommands.AddPushButton(exportAxisPb);
            axisCommands.AddPushButton(importAxisPb);
            // Buttons are added to the pulldown here, after the pulldown itself was placed on the
            // panel.
            axisCommands.AddPushButton(axisFromCurvePb);
            axisCommands.AddPushButton(axisReversePb);
            // Constrain and unconstrain sit next to each other in the menu.
            axisCommands.AddPushButton(constrainAxisPb);
            axisCommands.AddPushButton(unconstrainAxisPb);
            axisCommands.AddPushButton(betweenAxisPb);
            // Refresh is the last entry in the axis menu.
            axisCommands.AddPushButton(refreshAxisPb);
            // ReSharper restore PossibleNullReferenceException

            //============================

            var createComponentPb = new PushButtonData(
                "SIX_Component_Create",
                m_resourceProvider.GetString("SIX_COMPONENT_CREATE_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.CreateComponent")
            {
                LargeImage = getEmbeddedPng(@"six_component_create_32x32.png"),
                Image = getEmbeddedPng(@"six_component_create_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_COMPONENT_CREATE_TT")
            };

            // The class name here is EditComponentManger. A separate, hidden button further down
            // points at EditComponent.
            var editComponentPb = new PushButtonData(
                "SIX_Component_Edit",
                m_resourceProvider.GetString("SIX_COMPONENT_EDIT_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.EditComponentManger")
            {
                LargeImage = getEmbeddedPng(@"six_component_edit_32x32.png"),
                Image = getEmbeddedPng(@"six_component_edit_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_COMPONENT_EDIT_TT")
            };
            // Attaches a context help link built by getHelpResource, so the link's language
            // follows the current UI culture. Duplicate and the contextual edit button share the
            // same relative page.
            editComponentPb.SetContextualHelp(getHelpResource("cmdref/create/component.html"));

            var disconnectComponentPb = new PushButtonData(
                "SIX_Component_Disconnect",
                m_resourceProvider.GetString("SIX_COMPONENT_DISCONNECT_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.DisconnectComponent")
            {
                LargeImage = getEmbeddedPng(@"six_component_disconnect_32x32.png"),
                Image = getEmbeddedPng(@"six_component_disconnect_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_COMPONENT_DISCONNECT_TT")
            };

            // Uses the "setaxis" icon files rather than "rehost" ones; the substructure rehost
            // button does the same.
            var rehostComponentPb = new PushButtonData(
                "SIX_Component_Rehost",
                m_resourceProvider.GetString("SIX_COMPONENT_REHOST_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.RehostComponent")
            {
                LargeImage = getEmbeddedPng(@"six_component_setaxis_32x32.png"),
                Image = getEmbeddedPng(@"six_component_setaxis_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_COMPONENT_REHOST_TT")
            };

            // The class name is DuplicateComponentManger; hidden buttons further down point at
            // DuplicateComponent and DuplicateRepeater.
            var duplicateComponentPb = new PushButtonData(
                "SIX_Component_Duplicate",
                m_resourceProvider.GetString("SIX_COMPONENT_DUPLICATE_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.DuplicateComponentManger")
            {
                LargeImage = getEmbeddedPng(@"six_component_duplicate_32x32.png"),
                Image = getEmbeddedPng(@"six_component_duplicate_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_COMPONENT_DUPLICATE_TT")
            };
            // Same help page as the edit button, so both open one documentation page in the
            // current language.
            duplicateComponentPb.SetContextualHelp(getHelpResource("cmdref/create/component.html"));

            // Caption and tooltip keys use REPEATER while the internal name and class use Repeate;
            // keys and class must each match their own source.
            var repeateComponentPb = new PushButtonData(
                "SIX_Component_Repeate",
                m_resourceProvider.GetString("SIX_COMPONENT_REPEATER_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.RepeateComponent")
            {
                LargeImage = getEmbeddedPng(@"six_component_repeater_32x32.png"),
                Image = getEmbeddedPng(@"six_component_repeater_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_COMPONENT_REPEATER_TT")
            };

            // Container for the component commands; its caption key is also reused in the
            // contextual edit button's two-line label.
            var componentCommandsPd = new PulldownButtonData("SIX_Component_Creator",
                m_resourceProvider.GetString("SIX_COMPONENT_PULLDOWN_TITLE"))
            {
                LargeImage = getEmbeddedPng(@"six_component_32x32.png"),
                Image = getEmbeddedPng(@"six_component_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_COMPONENT_PULLDOWN_TT")
            };

            // Cast with as like the other pulldowns; a null result would make the following
            // AddPushButton calls throw.
            var componentCommands = panel.AddItem(componentCommandsPd) as PulldownButton;

            // ReSharper disable PossibleNullReferenceException
            componentCommands.AddPushButton(createComponentPb);
            // Visible menu order: create, edit, disconnect, rehost, duplicate, repeat. The hidden
            // entries come after these.
            componentCommands.AddPushButton(editComponentPb);
            componentCommands.AddPushButton(disconnectComponentPb);
            componentCommands.AddPushButton(rehostComponentPb);
            componentCommands.AddPushButton(duplicateComponentPb);
            // Last visible entry in the component menu.
            componentCommands.AddPushButton(repeateComponentPb);

            // Added to the pulldown but hidden at once through the PushButton that AddPushButton
            // returns. The command gets a registered ribbon item and internal name without showing
            // up in the menu.
            componentCommands.AddPushButton(new PushButtonData(
                "SIX_edit_component_other",
                m_resourceProvider.GetString("SIX_COMPONENT_EDIT_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.EditComponent")).Visible = false;

            // Hidden like the entry above; it is the only place the EDIT_REPEATER caption key is
            // used.
            componentCommands.AddPushButton(new PushButtonData(
                "SIX_edit_repeater_other",
                m_resourceProvider.GetString("SIX_COMPONENT_EDIT_REPEATER_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.EditRepeater")).Visible = false;

            // Hidden, and reuses the duplicate caption key. Its internal name must still differ
            // from the visible duplicate button's name.
            componentCommands.AddPushButton(new PushButtonData(
                "SIX_duplicate_component_other",
                m_resourceProvider.GetString("SIX_COMPONENT_DUPLICATE_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.DuplicateComponent")).Visible = false;

            // Shares its caption key with two other buttons, but has a distinct internal name and
            // class, so all three can coexist.
            componentCommands.AddPushButton(new PushButtonData(
                "SIX_duplicate_repeater_other",
                m_resourceProvider.GetString("SIX_COMPONENT_DUPLICATE_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.DuplicateRepeater")).Visible = false;
            // ReSharper restore PossibleNullReferenceException

            //============================

            var createSubstructurePb = new PushButtonData(
                "SIX_Create_Substructure",
                m_resourceProvider.GetString("SIX_SUBSTRUCTURE_CREATE_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.CreateSubstructureCmd")
            {
                LargeImage = getEmbeddedPng(@"six_substructure_create_32x32.png"),
                Image = getEmbeddedPng(@"six_substructure_create_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_SUBSTRUCTURE_CREATE_TT")
            };

            // Substructure commands follow the same four-argument pattern; class names here end in
            // Cmd for create and edit only.
            var editSubstructurePb = new PushButtonData(
                "SIX_Edit_Substructure",
                m_resourceProvider.GetString("SIX_SUBSTRUCTURE_EDIT_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.EditSubstructureCmd")
            {
                LargeImage = getEmbeddedPng(@"six_substructure_edit_32x32.png"),
                Image = getEmbeddedPng(@"six_substructure_edit_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_SUBSTRUCTURE_EDIT_TT")
            };

            // Disconnect uses the plain class name DisconnectSubstructure without the Cmd suffix.
            var disconnectSubstructurePb = new PushButtonData(
                "SIX_Disconnect_Substructure",
                m_resourceProvider.GetString("SIX_SUBSTRUCTURE_DISCONNECT_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.DisconnectSubstructure")
            {
                LargeImage = getEmbeddedPng(@"six_substructure_disconnect_32x32.png"),
                Image = getEmbeddedPng(@"six_substructure_disconnect_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_SUBSTRUCTURE_DISCONNECT_TT")
            };

            // Uses the "setaxis" icons, like the component rehost button.
            var rehostSubstructurePb = new PushButtonData(
                "SIX_Rehost_Substructure",
                m_resourceProvider.GetString("SIX_SUBSTRUCTURE_REHOST_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.RehostSubstructure")
            {
                LargeImage = getEmbeddedPng(@"six_substructure_setaxis_32x32.png"),
                Image = getEmbeddedPng(@"six_substructure_setaxis_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_SUBSTRUCTURE_REHOST_TT")
            };

            // Pulldown internal name "SIX_Substructure"; its caption key is also used in the
            // contextual substructure edit label.
            var substructureCommandsPd = new PulldownButtonData("SIX_Substructure",
                m_resourceProvider.GetString("SIX_SUBSTRUCTURE_PULLDOWN_TITLE"))
            {
                LargeImage = getEmbeddedPng(@"six_substructure_32x32.png"),
                Image = getEmbeddedPng(@"six_substructure_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_SUBSTRUCTURE_PULLDOWN_TT")
            };

            // Cast with as; the AddPushButton calls below assume the result is a PulldownButton.
            var substructureCommands = panel.AddItem(substructureCommandsPd) as PulldownButton;

            // ReSharper disable PossibleNullReferenceException
            substructureCommands.AddPushButton(createSubstructurePb);
            // Menu order: create, edit, disconnect, rehost.
            substructureCommands.AddPushButton(editSubstructurePb);
            substructureCommands.AddPushButton(disconnectSubstructurePb);
            // Last entry in the substructure menu.
            substructureCommands.AddPushButton(rehostSubstructurePb);
            // ReSharper restore PossibleNullReferenceException

            //============================

            var createComponentArrayPb = new PushButtonData(
                "SIX_Create_ComponentArray",
                m_resourceProvider.GetString("SIX_COMPONENTARRAY_CREATE_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.CreateComponentArray")
            {
                LargeImage = getEmbeddedPng(@"six_component_array_create_32x32.png"),
                Image = getEmbeddedPng(@"six_component_array_create_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_COMPONENTARRAY_CREATE_TT")
            };

            // Edit entry for component arrays; its icon stems follow the "component_array"
            // pattern.
            var editComponentArrayPb = new PushButtonData(
                "SIX_Edit_ComponentArray",
                m_resourceProvider.GetString("SIX_COMPONENTARRAY_EDIT_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.EditComponentArray")
            {
                LargeImage = getEmbeddedPng(@"six_component_array_edit_32x32.png"),
                Image = getEmbeddedPng(@"six_component_array_edit_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_COMPONENTARRAY_EDIT_TT")
            };

            // Disconnect entry for component arrays, built like the others.
            var disconnectComponentArrayPb = new PushButtonData(
                "SIX_Disconnect_ComponentArray",
                m_resourceProvider.GetString("SIX_COMPONENTARRAY_DISCONNECT_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.DisconnectComponentArray")
            {
                LargeImage = getEmbeddedPng(@"six_component_array_disconnect_32x32.png"),
                Image = getEmbeddedPng(@"six_component_array_disconnect_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_COMPONENTARRAY_DISCONNECT_TT")
            };

            // Container for the three array commands. A separator is added right after they are
            // attached, which visually ends the first group on the panel.
            var componentArrayCommandsPd = new PulldownButtonData("SIX_ComponentArray",
                m_resourceProvider.GetString("SIX_COMPONENTARRAY_PULLDOWN_TITLE"))
            {
                LargeImage = getEmbeddedPng(@"six_component_array_32x32.png"),
                Image = getEmbeddedPng(@"six_component_array_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_COMPONENTARRAY_PULLDOWN_TT")
            };

            // Cast with as, then filled with three buttons below.
            var componentArrayCommands = panel.AddItem(componentArrayCommandsPd) as PulldownButton;

            // ReSharper disable PossibleNullReferenceException
            componentArrayCommands.AddPushButton(createComponentArrayPb);
            // Menu order: create, edit, disconnect.
            componentArrayCommands.AddPushButton(editComponentArrayPb);
            // After this last entry the panel gets a separator, ahead of the girder system group.
            componentArrayCommands.AddPushButton(disconnectComponentArrayPb);
            // ReSharper restore PossibleNullReferenceException

            panel.AddSeparator();

            //============================

            var createOffsettGribderSystemPb = new PushButtonData(
                "SIX_Girder_System_Create",
                m_resourceProvider.GetString("SIX_GIRDER_SYSTEM_CREATE_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.CreateGirderSystem")
            {
                LargeImage = getEmbeddedPng(@"six_girder_system_create_32x32.png"),
                Image = getEmbeddedPng(@"six_girder_system_create_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_GIRDER_SYSTEM_CREATE_TT")
            };

            // Edit girder system; its caption key is reused in the contextual edit button's label.
            var editOffsettGribderSystemPb = new PushButtonData(
                "SIX_Girder_System_Edit",
                m_resourceProvider.GetString("SIX_GIRDER_SYSTEM_EDIT_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.EditGirderSystem")
            {
                LargeImage = getEmbeddedPng(@"six_girder_system_edit_32x32.png"),
                Image = getEmbeddedPng(@"six_girder_system_edit_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_GIRDER_SYSTEM_EDIT_TT")
            };

            // Disconnect girder system, same pattern.
            var disconnectOffsettGribderSystemPb = new PushButtonData(
                "SIX_Girder_System_Disconnect",
                m_resourceProvider.GetString("SIX_GIRDER_SYSTEM_DISCONNECT_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.DisconnectGirderSystem")
            {
                LargeImage = getEmbeddedPng(@"six_girder_system_disconnect_32x32.png"),
                Image = getEmbeddedPng(@"six_girder_system_disconnect_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_GIRDER_SYSTEM_DISCONNECT_TT")
            };

            // Pulldown for girder system commands; the name "SIX_Girder_System" must stay unique
            // across the ribbon.
            var gribderSysemCommandsPd = new PulldownButtonData("SIX_Girder_System",
                m_resourceProvider.GetString("SIX_GIRDER_SYSTEM_PULLDOWN_TITLE"))
            {
                LargeImage = getEmbeddedPng(@"six_girder_system_32x32.png"),
                Image = getEmbeddedPng(@"six_girder_system_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_GIRDER_SYSTEM_PULLDOWN_TT")
            };

            // Cast with as; a null result would make the three AddPushButton calls throw.
            var gribderSysemCommands = panel.AddItem(gribderSysemCommandsPd) as PulldownButton;

            // ReSharper disable PossibleNullReferenceException
            gribderSysemCommands.AddPushButton(createOffsettGribderSystemPb);
            // Order: create, edit, disconnect.
            gribderSysemCommands.AddPushButton(editOffsettGribderSystemPb);
            gribderSysemCommands.AddPushButton(disconnectOffsettGribderSystemPb);
            // ReSharper restore PossibleNullReferenceException

            //============================

            var createOffsettBeamsSystemPb = new PushButtonData(
                "SIX_Beams_System_Create",
                m_resourceProvider.GetString("SIX_BEAMS_SYSTEM_CREATE_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.CrerateBeamsSystem")
            {
                LargeImage = getEmbeddedPng(@"six_beams_create_32x32.png"),
                Image = getEmbeddedPng(@"six_beams_create_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_BEAMS_SYSTEM_CREATE_TT")
            };

            // Edit beams system, following the same pattern as the girder commands.
            var editOffsettBeamsSystemPb = new PushButtonData(
                "SIX_Beams_System_Edit",
                m_resourceProvider.GetString("SIX_BEAMS_SYSTEM_EDIT_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.EditBeamsSystem")
            {
                LargeImage = getEmbeddedPng(@"six_beams_edit_32x32.png"),
                Image = getEmbeddedPng(@"six_beams_edit_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_BEAMS_SYSTEM_EDIT_TT")
            };

            // Beams-system disconnect, sharing its icon files with the span-disconnect button
            // below.
            var disconnectOffsettBeamsSystemPb = new PushButtonData(
                "SIX_Beams_System_Disconnect",
                m_resourceProvider.GetString("SIX_BEAMS_SYSTEM_DISCONNECT_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.DisconnectBeamsSystem")
            {
                LargeImage = getEmbeddedPng(@"six_beams_disconnect_32x32.png"),
                Image = getEmbeddedPng(@"six_beams_disconnect_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_BEAMS_SYSTEM_DISCONNECT_TT")
            };

            // Reuses the beams disconnect icons but has its own caption, tooltip keys and class,
            // so the two entries differ only in text.
            var disconnectDivisionPb = new PushButtonData(
                "SIX_Beams_in_Span_Disconnect",
                m_resourceProvider.GetString("SIX_BEAM_IN_SPAN_DISCONNECT_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.DisconnectBeams")
            {
                LargeImage = getEmbeddedPng(@"six_beams_disconnect_32x32.png"),
                Image = getEmbeddedPng(@"six_beams_disconnect_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_BEAM_IN_SPAN_DISCONNECT_TT")
            };

            // Offsets override for beams; the contextual panel has a second button with the same
            // icons that calls a separate contextual class.
            var beamsSystemOffsettsOverridePb = new PushButtonData(
                "SIX_Beams_System_Offsetts_override",
                m_resourceProvider.GetString("SIX_BEAMS_SYSTEM_OFFSETS_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.BeamsSystemOffsettsOverride")
            {
                LargeImage = getEmbeddedPng(@"six_beams_override_32x32.png"),
                Image = getEmbeddedPng(@"six_beams_override_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_BEAMS_SYSTEM_OFFSETS_TT")
            };

            // Container for the five beams-system commands.
            var beamsSystemCommandsPd = new PulldownButtonData("SIX_Beams_System",
                m_resourceProvider.GetString("SIX_BEAMS_SYSTEM_PULLDOWN_TITLE"))
            {
                LargeImage = getEmbeddedPng(@"six_beams_32x32.png"),
                Image = getEmbeddedPng(@"six_beams_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_BEAMS_SYSTEM_PULLDOWN_TT")
            };

            // Cast with as like the other pulldowns.
            var beamsSystemCommands = panel.AddItem(beamsSystemCommandsPd) as PulldownButton;

            // ReSharper disable PossibleNullReferenceException
            beamsSystemCommands.AddPushButton(createOffsettBeamsSystemPb);
            // Order: create, edit, disconnect system, disconnect in span, offsets override.
            beamsSystemCommands.AddPushButton(editOffsettBeamsSystemPb);
            beamsSystemCommands.AddPushButton(disconnectOffsettBeamsSystemPb);
            beamsSystemCommands.AddPushButton(disconnectDivisionPb);
            // Last beams entry; a separator follows, ahead of the stacked tendon and parapet
            // group.
            beamsSystemCommands.AddPushButton(beamsSystemOffsettsOverridePb);
            // ReSharper restore PossibleNullReferenceException

            panel.AddSeparator();

            // Create SubPanel : PresStressing
            // ==============================
            var prestressingCommandsPd = new PulldownButtonData("SIX_Prestressing_Commands",
                m_resourceProvider.GetString("TENDON_PULLDOWN_TITLE"))
            {
                Image = getEmbeddedPng(@"six_tendon_16x16.png"),
                ToolTip = m_resourceProvider.GetString("TENDON_PULLDOWN_TT")
            };

            // From here on, buttons use the 16x16 icon for both sizes because they go into a
            // stacked group. AvailabilityClassName names a class that Revit asks whether the
            // command is enabled in the current context.
            var createTendonPb = new PushButtonData(
                "SIX_Create_Tendon",
                m_resourceProvider.GetString("TENDON_CREATE_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.TendonGeneratorCmd")
            {
                Image = getEmbeddedPng(@"six_create_tendon_16x16.png"),
                LargeImage = getEmbeddedPng(@"six_create_tendon_16x16.png"),
                ToolTip = m_resourceProvider.GetString("TENDON_CREATE_TT"),
                AvailabilityClassName = "BrareRio.Revit.Infra.SixProjectAvailability"
            };

            // Same availability class as create, so create, edit and mark follow one enablement
            // rule.
            var editTendonPb = new PushButtonData(
                "SIX_Edit_Tendon",
                m_resourceProvider.GetString("TENDON_EDIT_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.EditTendonCmd")
            {
                Image = getEmbeddedPng(@"six_edit_tendon_16x16.png"),
                LargeImage = getEmbeddedPng(@"six_edit_tendon_16x16.png"),
                ToolTip = m_resourceProvider.GetString("TENDON_EDIT_TT"),
                AvailabilityClassName = "BrareRio.Revit.Infra.SixProjectAvailability"
            };

            // Mark-as-tendon, added to the tendon pulldown after create and edit.
            var markAsTendonPb = new PushButtonData(
                "SIX_mark_as_Tendon",
                m_resourceProvider.GetString("TENDON_CONVERT_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.MarkAsTendonCmd")
            {
                Image = getEmbeddedPng(@"six_mark_tendon_16x16.png"),
                LargeImage = getEmbeddedPng(@"six_mark_tendon_16x16.png"),
                ToolTip = m_resourceProvider.GetString("TENDON_CONVERT_TT"),
                AvailabilityClassName = "BrareRio.Revit.Infra.SixProjectAvailability"
            };

            // Placed directly in the stack next to the tendon pulldown, not inside it.
            var placeParapetPb = new PushButtonData(
                "SIX_place_parapet",
                m_resourceProvider.GetString("PARAPET_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.PlaceParapets")
            {
                Image = getEmbeddedPng(@"six_parapet_16x16.png"),
                LargeImage = getEmbeddedPng(@"six_parapet_16x16.png"),
                ToolTip = m_resourceProvider.GetString("PARAPET_TT"),
                AvailabilityClassName = "BrareRio.Revit.Infra.SixProjectAvailability"
            };

            // Third item of the stack; it shares the project availability class with the tendon
            // commands.
            var placeRailingPb = new PushButtonData(
                "SIX_place_railing",
                m_resourceProvider.GetString("RAILING_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.PlaceRailing")
            {
                Image = getEmbeddedPng(@"six_railing_16x16.png"),
                LargeImage = getEmbeddedPng(@"six_railing_16x16.png"),
                ToolTip = m_resourceProvider.GetString("RAILING_TT"),
                AvailabilityClassName = "BrareRio.Revit.Infra.SixProjectAvailability"
            };

            // NOTE: the pull down button should be attached first,
            // otherwise it will not get added to the stackpanel.
            IList<RibbonItem> buttons = panel.AddStackedItems(prestressingCommandsPd, placeParapetPb, placeRailingPb);

            // ReSharper disable PossibleNullReferenceException
            var createPullDown = buttons.First() as PulldownButton;

            // First() is the tendon pulldown only because it was passed first to AddStackedItems.
            // Reordering the arguments would change which item gets cast here.
            createPullDown.AddPushButton(createTendonPb);
            // Order in the tendon menu: create, edit, mark.
            createPullDown.AddPushButton(editTendonPb);
            // Last tendon entry; a slide-out follows, so the next items appear in the panel's
            // expandable area.
            createPullDown.AddPushButton(markAsTendonPb);
            // ReSharper restore PossibleNullReferenceException

            //============================
            panel.AddSlideOut();

            // Has only a small image and no tooltip; it is placed in the slide-out stack together
            // with a hidden helper button.
            var createBridgeSettingsPb = new PushButtonData(
                "SIX_create_Settings",
                m_resourceProvider.GetString("SIX_PRECISION_SETTINGS"),
                assemblyPath,
                "BrareRio.Revit.Infra.PrecisionSettingsCmd")
            {
                Image = getEmbeddedPng(@"six_create_settings_16x16.png")
            };

            // Create a auxiliary button as a workaround to align the SIX_PRECISION_SETTINGS button to the contextual
            // panel. Otherwise the SIX_PRECISION_SETTINGS will be exchanged by the contextual settings accuracy
            // button on selection.
            var auxButton = new PushButtonData(
                "SIX_create_auxBt",
                "auxBt",
                assemblyPath,
                "BrareRio.Revit.Infra.PrecisionSettingsCmd");

            // Stacking the settings button with a second item lays it out as a stacked row rather
            // than a single large button.
            IList<RibbonItem> settingButtons = panel.AddStackedItems(createBridgeSettingsPb, auxButton);
            // Last() is the auxiliary button, hidden so that only the settings button is visible.
            // Both buttons run the same command class.
            settingButtons.Last().Visible = false;

            //============================
            // Panel: SIX family editor panel.
            var panelFamillyEditor = createPanel(m_resourceProvider.GetString("SIX_FAMILY_EDITOR_PANEL_NAME"));

            // A failure here leaves the main panel complete but stops before the family editor,
            // shop, import, tools and contextual panels.
            if (panelFamillyEditor == null)
            {
                return;
            }

            // Sets a fixed, language-independent Name alongside the localized title, so the panel
            // can be identified whatever the UI language.
            panelFamillyEditor.Name = "SIX_FAMILY_EDITOR_PANEL";

            // Create buttons and controls.

            //============================

            var createReferenceMarkPb = new PushButtonData(
                "SIX_Girder_Reference_Mark",
                m_resourceProvider.GetString("SIX_GIRDER_REFERENCE_MARK_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.GirderReferenceMarker")
            {
                LargeImage = getEmbeddedPng(@"six_girder_reference_mark_32x32.png"),
                Image = getEmbeddedPng(@"six_girder_reference_mark_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_GIRDER_REFERENCE_MARK_TT"),
                AvailabilityClassName = "BrareRio.Revit.Infra.SixFamilyAvailability"
            };

            // Uses SixFamilyAvailability instead of the project availability class, so its
            // enablement follows that class's rule.
            var createReferenceInvisiblePb = new PushButtonData(
                "SIX_Girder_Reference_Invisible",
                m_resourceProvider.GetString("SIX_GIRDER_REFERENCE_INVISIBLE_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.GirderReferenceInvisibleMarker")
            {
                LargeImage = getEmbeddedPng(@"six_girder_reference_mark_invisible_32x32.png"),
                Image = getEmbeddedPng(@"six_girder_reference_mark_invisible_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_GIRDER_REFERENCE_INVISIBLE_TT"),
                AvailabilityClassName = "BrareRio.Revit.Infra.SixFamilyAvailability"
            };

            // Unmark button, sharing the family availability class with the two marking buttons.
            var unmarkGirderReferencePb = new PushButtonData(
                "SIX_Girder_Reference_Unmark",
                m_resourceProvider.GetString("SIX_GIRDER_REFERENCE_UNMARK_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.GirderReferenceUnmarker")
            {
                LargeImage = getEmbeddedPng(@"six_girder_reference_unmark_32x32.png"),
                Image = getEmbeddedPng(@"six_girder_reference_unmark_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_GIRDER_REFERENCE_UNMARK_TT"),
                AvailabilityClassName = "BrareRio.Revit.Infra.SixFamilyAvailability"
            };

            // Pulldown for the three girder reference commands; the pulldown itself has no
            // availability class.
            var girderReferenceCommandsPd = new PulldownButtonData("SIX_Girder_Reference",
                m_resourceProvider.GetString("SIX_GIRDER_REFERENCE_PULLDOWN_TITLE"))
            {
                LargeImage = getEmbeddedPng(@"six_girder_reference_32x32.png"),
                Image = getEmbeddedPng(@"six_girder_reference_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_GIRDER_REFERENCE_PULLDOWN_TT")
            };

            // Added to the family editor panel; cast with as, with no null check before use.
            var girderReferenceCommands = panelFamillyEditor.AddItem(girderReferenceCommandsPd) as PulldownButton;

            // ReSharper disable PossibleNullReferenceException, AssignNullToNotNullAttribute
            girderReferenceCommands.AddPushButton(createReferenceMarkPb);
            // Order: mark, mark invisible, unmark.
            girderReferenceCommands.AddPushButton(createReferenceInvisiblePb);
            // Last entry of the girder reference menu.
            girderReferenceCommands.AddPushButton(unmarkGirderReferencePb);
            // ReSharper restore PossibleNullReferenceException, AssignNullToNotNullAttribute

            //============================
            // Panel: SIX shop drawings panel.
            var panelShop = createPanel(m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_PANEL_NAME"));

            // A missing shop drawings panel also prevents the import, tools and contextual panels
            // from being created.
            if (panelShop == null)
            {
                return;
            }

            // Added on its own below as a large button, while the other shop buttons go into a
            // stack.
            var sectionGeneratorPb = new PushButtonData(
                "SIX_Section_Generator",
                m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_VIEWS_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.SectionGenerator")
            {
                LargeImage = getEmbeddedPng(@"six_views_32x32.png"),
                Image = getEmbeddedPng(@"six_views_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_VIEWS_TT"),
                AvailabilityClassName = "BrareRio.Revit.Infra.SixProjectAvailability"
            };

            // Grids command, stacked with plan and unfolded views; stacking shows the small 16x16
            // image.
            var gridGeneratorPb = new PushButtonData(
                "SIX_Grid_Generator",
                m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_GRIDS_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.GridGenerator")
            {
                LargeImage = getEmbeddedPng(@"six_grids_32x32.png"),
                Image = getEmbeddedPng(@"six_grids_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_GRIDS_TT"),
                AvailabilityClassName = "BrareRio.Revit.Infra.SixProjectAvailability"
            };

            // Its LargeImage is brarerio_32.png rather than a command-specific icon; in the stack
            // only the small image is shown.
            var axisUnfoldedViewPb = new PushButtonData(
                "SIX_Unfolded_Section_Axis",
                m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_UNFOLDED_SECTION_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.CreateUnfoldedViewOnAxis")
            {
                LargeImage = getEmbeddedPng(@"brarerio_32.png"),
                Image = getEmbeddedPng(@"six_unfolded_view_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_UNFOLDED_SECTION_TT"),
                AvailabilityClassName = "BrareRio.Revit.Infra.SixProjectAvailability"
            };

            // Plan view generator, third in the data order but second in the stack below.
            var planViewPb = new PushButtonData(
                "SIX_PlanView_Generator",
                m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_PLANVIEW_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.PlanViewGenerator")
            {
                LargeImage = getEmbeddedPng(@"six_plan_view_32x32.png"),
                Image = getEmbeddedPng(@"six_plan_view_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_PLANVIEW_TT"),
                AvailabilityClassName = "BrareRio.Revit.Infra.SixProjectAvailability"
            };

            // ReSharper disable once PossibleNullReferenceException
            var planSectionViewButton = panelShop.AddItem(sectionGeneratorPb) as PushButton;

            // Stack order is grid, plan view, unfolded section, regardless of the order the data
            // was declared in.
            panelShop.AddStackedItems(gridGeneratorPb, planViewPb, axisUnfoldedViewPb);

            //============================
            // All annotation commands.

            // Axis dimension.
            var axisDimensionPb = new PushButtonData(
                "SIX_Axis_Dimension",
                m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_AXIS_ANNOTATION_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.AxisDimensionCmd")
            {
                LargeImage = getEmbeddedPng(@"six_axis_annotation_16x16.png"),
                Image = getEmbeddedPng(@"six_axis_annotation_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_AXIS_ANNOTATION_TT"),
                AvailabilityClassName = "BrareRio.Revit.Infra.SixPlanViewAvailability"
            };

            // Edge dimension.
            var edgeDimensionPb = new PushButtonData(
                "SIX_edge_dimension",
                m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_EDGE_ANNOTATION_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.EdgeDimensionCmd")
            {
                LargeImage = getEmbeddedPng(@"six_edge_annotation_16x16.png"),
                Image = getEmbeddedPng(@"six_edge_annotation_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_EDGE_ANNOTATION_TT"),
                AvailabilityClassName = "BrareRio.Revit.Infra.SixPlanViewAvailability"
            };

            // Station grid.
            var stationGridPb = new PushButtonData(
                "SIX_Shop_Drawings_Station_on_Grid",
                m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_STATIONS_ON_GRID_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.GridAnnotationGenerator")
            {
                LargeImage = getEmbeddedPng(@"six_station_grids_16x16.png"),
                Image = getEmbeddedPng(@"six_station_grids_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_STATIONS_ON_GRID_TT"),
                AvailabilityClassName = "BrareRio.Revit.Infra.SixPlanViewAvailability"
            };

            // Station axis.
            var stationAxisPb = new PushButtonData(
                "SIX_Shop_Drawings_Station_on_Axis",
                m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_STATIONS_ON_AXIS_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.AxisAnnotationGenerator")
            {
                LargeImage = getEmbeddedPng(@"six_station_axis_16x16.png"),
                Image = getEmbeddedPng(@"six_station_axis_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_STATIONS_ON_AXIS_TT"),
                AvailabilityClassName = "BrareRio.Revit.Infra.SixPlanViewAvailability"
            };

            // Elevation points.
            var elevationPointsPb = new PushButtonData(
                "SIX_Elevations_Generator",
                m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_ELEVATION_POINTS_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.ElevationPointsGenerator")
            {
                LargeImage = getEmbeddedPng(@"six_elevation_points_32x32.png"),
                Image = getEmbeddedPng(@"six_elevation_points_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_ELEVATION_POINTS_TT"),
                AvailabilityClassName = "BrareRio.Revit.Infra.SixProjectAvailability"
            };

            // Station annotation.
            var stationAnnotatinoPb = new SplitButtonData("SIX_Shop_Drawings_Station_Annotation",
                m_resourceProvider.GetString("SIX_SHOP_DRAWINGS_STATIONS_ON_GRID_TITLE"));

            // Free form dimension
            var stackFreeform = new SplitButtonData("SIX_FreeForm_Annotation", "A");

            // Create both annotation buttons.
            IList<RibbonItem> ribbonItems = panelShop.AddStackedItems(stackFreeform, stationAnnotatinoPb,
                elevationPointsPb);

            // Dimensions.
            var stationAnnotation = ribbonItems[0] as SplitButton;

            // ReSharper disable PossibleNullReferenceException
            stationAnnotation.AddPushButton(axisDimensionPb);
            // ribbonItems[0] is the split button built from stackFreeform (caption "A"), because
            // it was passed first. That button receives the axis and edge dimension commands.
            stationAnnotation.AddPushButton(edgeDimensionPb);
            // With this flag set, the split button's face shows the most recently used command
            // instead of always the first one.
            stationAnnotation.IsSynchronizedWithCurrentItem = true;
            // ReSharper restore PossibleNullReferenceException

            // Stations.
            var stationAnnotationSplit = ribbonItems[1] as SplitButton;

            // ReSharper disable PossibleNullReferenceException
            stationAnnotationSplit.AddPushButton(stationGridPb);
            // ribbonItems[1] is the split button titled with the station-on-grid caption key; it
            // receives the grid and axis station commands.
            stationAnnotationSplit.AddPushButton(stationAxisPb);
            // Synchronizes this split button with its current item as well, matching the
            // dimensions split button.
            stationAnnotationSplit.IsSynchronizedWithCurrentItem = true;
            // ReSharper restore PossibleNullReferenceException

            //============================
            var panelImport = createPanel(m_resourceProvider.GetString("SIX_IMPORT_PANEL_NAME"));

            // A missing import panel also prevents the tools and contextual panels from being
            // created.
            if (panelImport == null)
            {
                return;
            }

            // Create CDB Model import button.
            // ReSharper disable once PossibleNullReferenceException
            var importCabdPb = panelImport.AddItem(new PushButtonData(
                "SIX_CABD_import",
                m_resourceProvider.GetString("CDB_IMPORT_MODEL_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.CadbImportCmd")) as PushButton;

            // Icons, tooltip and availability are set on the PushButton returned by AddItem rather
            // than in the data, which relies on the as cast above producing a PushButton.
            importCabdPb.LargeImage = getEmbeddedPng(@"six_Import_32x32.png");
            importCabdPb.Image = getEmbeddedPng(@"six_Import_16x16.png");
            importCabdPb.ToolTip = m_resourceProvider.GetString("CDB_IMPORT_MODEL_TT");
            // Same project availability class as the shop drawing and tendon commands.
            importCabdPb.AvailabilityClassName = "BrareRio.Revit.Infra.SixProjectAvailability";


            //============================

            // Panel : Others commands
            var panelTools = createPanel(m_resourceProvider.GetString("SIX_OTHER_PANEL_NAME"));

            // Stops before the tools panel content, the experimental menus and the contextual
            // panel.
            if (panelTools == null)
            {
                return;
            }

            // Fixed Name, like the family editor and contextual panels.
            panelTools.Name = "SIX_OTHER_PANEL";

            // Help pulldown with only a small image, since it goes into a three-item stack.
            var helpPulldown = new PulldownButtonData("SIX_Help", m_resourceProvider.GetString("HELP_TITLE"))
            {
                Image = getEmbeddedPng(@"six_Help_16x16.png"),
                ToolTip = m_resourceProvider.GetString("HELP_TT")
            };

            // The middle item of the tools stack; it opens through OpenCurrentFolderCmd.
            var openProjectFolderPb = new PushButtonData(
                "SIX_project_folder",
                m_resourceProvider.GetString("PROJECT_FOLDER_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.OpenCurrentFolderCmd")
            {
                Image = getEmbeddedPng(@"six_OpenFolder_16x16.png"),
                LargeImage = getEmbeddedPng(@"six_OpenFolder_16x16.png"),
                ToolTip = m_resourceProvider.GetString("PROJECT_FOLDER_TT")
            };

            // The last item of the stack. Its commands are attached after the stack is created,
            // through optionStack.Last().
            var otherCommandsPd = new PulldownButtonData("SIX_Other_Commands",
                m_resourceProvider.GetString("OTHER_TITLE"))
            {
                ToolTip = m_resourceProvider.GetString("OTHER_TT"),
                Image = getEmbeddedPng(@"six_Other_16x16.png")
            };

            // Create a stack with fixed order for all commands.
            var optionStack = panelTools.AddStackedItems(helpPulldown, openProjectFolderPb, otherCommandsPd);
            // FirstOrDefault with ?. below means a missing help pulldown only skips the two help
            // entries; nothing throws.
            var onlineHelpPulldown = optionStack.FirstOrDefault() as PulldownButton;

            // Online help.
            onlineHelpPulldown?.AddPushButton(
                new PushButtonData("OnlineDoc",
                    m_resourceProvider.GetString("ONLINE_DOC_TITLE"),
                    assemblyPath,
                    "BrareRio.Revit.Infra.CmdHelp"));

            // About.
            onlineHelpPulldown?.AddPushButton(
                new PushButtonData("AboutDialog",
                    m_resourceProvider.GetString("ABOUT_SBM_TITLE"),
                    assemblyPath,
                    "BrareRio.Revit.Infra.ShowAboutCmd"));

            // Other commands.
            // ReSharper disable PossibleNullReferenceException
            var otherCommands = optionStack.Last() as PulldownButton;

            // Last() is cast with as and used without a null check, unlike the help pulldown
            // above.
            otherCommands.AddPushButton(
                new PushButtonData("SIX_Log_File",
                    m_resourceProvider.GetString("LOG_FILE_TITLE"),
                    assemblyPath,
                    "BrareRio.Revit.Infra.CmdLogFile"));

            // Order in the other-commands menu: log file, release notes, language, license, shape
            // editor, axis curve editor, 3D measure.
            otherCommands.AddPushButton(
                new PushButtonData("SIX_Release_Notes",
                    m_resourceProvider.GetString("RELEASE_NOTES_TITLE"),
                    assemblyPath,
                    "BrareRio.Revit.Infra.CmdReleaseNotes"));

            // Language selection is one of the menu entries; the help URLs follow
            // ResourceHelper.getCurrentCulture, read when each help object is built.
            otherCommands.AddPushButton(
                new PushButtonData("SIX_Language_selection",
                    m_resourceProvider.GetString("SELECT_LANGUAGE"),
                    assemblyPath,
                    "BrareRio.Revit.Infra.LanguageSelectionCmd"));

            // License update entry, same four-argument pattern without icons.
            otherCommands.AddPushButton(
                new PushButtonData("SIX_License_Update",
                    m_resourceProvider.GetString("LICENSE_UPDATE_TITLE"),
                    assemblyPath,
                    "BrareRio.Revit.Infra.LicenseUpdateCmd"));

            // Direct-shape editor entry in the other-commands menu.
            otherCommands.AddPushButton(
                new PushButtonData("SIX_ds_editor",
                    m_resourceProvider.GetString("EDIT_DIRECTSHAPE_TITLE"),
                    assemblyPath,
                    "BrareRio.Revit.Infra.EditDirectShapeCmd"));

            // Axis curve editor entry; the 3D measure command follows with a class in a Tools
            // sub-namespace.
            otherCommands.AddPushButton(
                new PushButtonData("SIX_AxisCurve_editor",
                    m_resourceProvider.GetString("EDIT_AXIS_CURVE_TITLE"),
                    assemblyPath,
                    "BrareRio.Revit.Infra.AxisCurveEditorCmd"));

            // Measure 3D.
            otherCommands.AddPushButton(
                new PushButtonData("SIX_Tools_Measure_3D",
                    m_resourceProvider.GetString("SIX_OTHER_TOOLS_MEASURE3D"),
                    assemblyPath,
                    "BrareRio.Revit.Infra.Tools.Measure3D"));

            // ReSharper restore PossibleNullReferenceException

            if (Registry.isExperimentalModeEnabled("Software\\BrareRio\\SiX") ||
                !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ELBENOR_RVT_AQS")))
            {
                // This block runs when experimental mode is enabled under the given registry key,
                // or when the ELBENOR_RVT_AQS environment variable is set to any non-empty value.
                // Otherwise none of the rail or experimental menus exist.
                panelTools.AddSeparator();

                // The caption is a literal with padding spaces, not a resource string; the
                // experimental menus are not localized.
                var railBridgeCommandsPd = new PulldownButtonData("SIX_Rail_Bridge_Commands", "  Rail  ")
                {
                    Image = getEmbeddedPng(@"six_Experimental_16x16.png"),
                    LargeImage = getEmbeddedPng(@"six_rail_bridge_32x32.png")
                };

                // Cast with as; the five rail commands below are added without a null check.
                var railBridgeCommands = panelTools.AddItem(railBridgeCommandsPd) as PulldownButton;

                // ReSharper disable PossibleNullReferenceException
                railBridgeCommands.AddPushButton(new PushButtonData("SIX_Rail_Axis",
                    "Rail Axis",
                    assemblyPath,
                    "BrareRio.Revit.Infra.RailAxis"));

                // Order: rail axis, rehost, cross beam system, disconnect cross beams, truss.
                railBridgeCommands.AddPushButton(new PushButtonData("SIX_Rail_Axis_Rehost",
                    "Rehost Axis",
                    assemblyPath,
                    "BrareRio.Revit.Infra.RehostRailAxis"));

                railBridgeCommands.AddPushButton(new PushButtonData("SIX_Cross_Beam_edit",
                    "CrossBeam System",
                    assemblyPath,
                    "BrareRio.Revit.Infra.CrossBeamEditor"));

                railBridgeCommands.AddPushButton(new PushButtonData("SIX_Cross_Beam_disconnect",
                    "Disconnect CrossBeams",
                    assemblyPath,
                    "BrareRio.Revit.Infra.DisconnectCrossBeam"));

                railBridgeCommands.AddPushButton(new PushButtonData("SIX_Truss_create",
                    "Truss",
                    assemblyPath,
                    "BrareRio.Revit.Infra.TrussCreator"));
                // ReSharper restore PossibleNullReferenceException

                //====================
                panelTools.AddSeparator();

                // Second experimental pulldown, separated from the rail menu; its captions are
                // literals too.
                var experimentalCommandsPd = new PulldownButtonData("SIX_Experimental_Commands", "Experimental")
                {
                    Image = getEmbeddedPng(@"six_Experimental_16x16.png"),
                    LargeImage = getEmbeddedPng(@"six_Experimental_32x32.png")
                };

                // Cast with as and used below without a null check.
                var experimentalCommands = panelTools.AddItem(experimentalCommandsPd) as PulldownButton;

                // Held in a variable only to be passed to the first AddPushButton call.
                var importCabdCmd = new PushButtonData("SIX_import_noTaskReporter",
                    "Import Model",
                    assemblyPath,
                    "BrareRio.Revit.Infra.CabdImportNoTaskReportCmd");

                // ReSharper disable PossibleNullReferenceException
                experimentalCommands.AddPushButton(importCabdCmd);

                // Each experimental entry has a literal caption and no icon; the menu lists them
                // in call order.
                experimentalCommands.AddPushButton(new PushButtonData("SIX_curve_approximation",
                    "Curve Appx.",
                    assemblyPath,
                    "BrareRio.Revit.Infra.CurveApproximation"));

                // Edge curve entry, same literal-caption pattern.
                experimentalCommands.AddPushButton(new PushButtonData("SIX_curve_onEdge",
                    "Edge Curve.",
                    assemblyPath,
                    "BrareRio.Revit.Infra.EdgeCurve"));

                // CurveByPoints offset entry.
                experimentalCommands.AddPushButton(new PushButtonData("SIX_curve_offset",
                    "CurveByPoints Offset",
                    assemblyPath,
                    "BrareRio.Revit.Infra.CurveOffset"));

                // Unfolded view on grid; the shop panel's unfolded section button uses a different
                // class, CreateUnfoldedViewOnAxis.
                experimentalCommands.AddPushButton(new PushButtonData("SIX_unfolded_view",
                    "UnfoldedView",
                    assemblyPath,
                    "BrareRio.Revit.Infra.CreateUnfoldedViewOnGrid"));

                // MatchShape2Topography entry.
                experimentalCommands.AddPushButton(new PushButtonData("SIX_Shape_2_Topography",
                    "MatchShape2Topography",
                    assemblyPath,
                    "BrareRio.Revit.Infra.MatchFloorShape2Topography"));

                // Loft from edges entry.
                experimentalCommands.AddPushButton(new PushButtonData("SIX_Loft_from_edges",
                    "CreateLoftFromEdges",
                    assemblyPath,
                    "BrareRio.Revit.Infra.CreateLoftFromEdges"));

                // Deformed loft entry.
                experimentalCommands.AddPushButton(new PushButtonData("SIX_Deformed_Loft",
                    "CreateDeformedLoft",
                    assemblyPath,
                    "BrareRio.Revit.Infra.CreateDeformedLoft"));

                // Dependent axis entry.
                experimentalCommands.AddPushButton(new PushButtonData("SIX_Dependent_Axis",
                    "CreateDependentAxis",
                    assemblyPath,
                    "BrareRio.Revit.Infra.CreateDependentAxis"));

                // ClearSettings entry.
                experimentalCommands.AddPushButton(new PushButtonData("SIX_Clear_Settings",
                    "ClearSettings",
                    assemblyPath,
                    "BrareRio.Revit.Infra.ClearSettingsCmd"));

                // LoadAllFamilies entry.
                experimentalCommands.AddPushButton(new PushButtonData("SIX_LoadAllFamilies",
                    "LoadAllFamilies",
                    assemblyPath,
                    "BrareRio.Revit.Infra.LoadAllFamilies"));

                // Schedule export entry.
                experimentalCommands.AddPushButton(new PushButtonData("SIX_ExportScheduleCmd",
                    "ExportSchedule",
                    assemblyPath,
                    "BrareRio.Revit.Infra.ExportScheduleCmd"));

                // DXF export of the active view.
                experimentalCommands.AddPushButton(new PushButtonData("SIX_ExportActiveViewDXFCmd",
                    "ExportActiveViewDXF",
                    assemblyPath,
                    "BrareRio.Revit.Infra.ExportActiveViewDXFCmd"));

                // SAT export of the active view.
                experimentalCommands.AddPushButton(new PushButtonData("SIX_ExportActiveViewSATCmd",
                    "ExportActiveViewSAT",
                    assemblyPath,
                    "BrareRio.Revit.Infra.ExportActiveViewSATCmd"));

                // Geometry report entry.
                experimentalCommands.AddPushButton(new PushButtonData("SIX_CreateGeometryReportCmd",
                    "GeometryReport",
                    assemblyPath,
                    "BrareRio.Revit.Infra.CreateGeometryReportCmd"));

                // Axis extraction entry.
                experimentalCommands.AddPushButton(new PushButtonData("SIX_ExtractAxis",
                    "ExtractAxis",
                    assemblyPath,
                    "BrareRio.Revit.Infra.ExtractAxis"));

                // Reference point orientation, captioned AlignPoint.
                experimentalCommands.AddPushButton(new PushButtonData("SIX_Orient_ReferencePoint",
                    "AlignPoint",
                    assemblyPath,
                    "BrareRio.Revit.Infra.OrientReferencePointCmd"));

                // DoTask entry.
                experimentalCommands.AddPushButton(new PushButtonData("SIX_DoTask",
                    "DoTask",
                    assemblyPath,
                    "BrareRio.Revit.Infra.CmdDoTask"));

                // The only experimental entry with a localized caption; it is the last item in the
                // menu.
                experimentalCommands.AddPushButton(new PushButtonData("SIX_CABD_Export",
                    m_resourceProvider.GetString("CDB_EXPORT_MODEL_TITLE"),
                    assemblyPath,
                    "BrareRio.Revit.Infra.CabdExportCmd"));
                // ReSharper restore PossibleNullReferenceException
            }

            // Create contextual panel.
            var panelContext = createPanel(m_resourceProvider.GetString("SIX_CONTEXTUAL_PANEL_NAME", m_tabName));

            // Unlike every other lookup, GetString receives m_tabName as a second argument here.
            // This panel is also the last one created, so any earlier failure leaves it out.
            if (panelContext == null)
            {
                return;
            }

            // A fixed Name, plus explicit Name values on each contextual button, give stable
            // identifiers. The panel is hidden right after its buttons are added.
            panelContext.Name = "SIX_CONTEXTUAL_PANEL";

            // Contextual contributions, the accuracy is only shown contextual.
            var contextualPrecisionOverridesPb = new PushButtonData(
                "SIX_Accuracy_Overrides",
                m_resourceProvider.GetString("SIX_CONTEXTUAL_PANEL_ACCURACY"),
                assemblyPath,
                "BrareRio.Revit.Infra.PrecisionOverridesCmd")
            {
                Name = "SIX_CONTEXTUAL_PANEL_ACCURACY_OVERRIDES",
                Image = getEmbeddedPng(@"six_create_settings_16x16.png"),
                LargeImage = getEmbeddedPng(@"six_create_settings_16x16.png"),
            };

            // Contextual contributions, but keep in this panel. 
            var contextualBeamOffsettsOverridePb = new PushButtonData(
                "SIX_Contextual_Offsetts_override",
                m_resourceProvider.GetString("SIX_CONTEXTUAL_BEAMS_SYSTEM_OFFSETS_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.ContextualBeamsSystemOffsettsOverride")
            {
                Name = "SIX_CONTEXTUAL_OFFSETS_OVERRIDES",
                LargeImage = getEmbeddedPng(@"six_beams_override_32x32.png"),
                Image = getEmbeddedPng(@"six_beams_override_16x16.png"),
            };

            // The caption joins the edit title and the pulldown title with "\n", which gives a
            // two-line label on the large button.
            var editComponentContextPb = new PushButtonData(
                "SIX_context_Component_Edit",
                m_resourceProvider.GetString("SIX_COMPONENT_EDIT_TITLE") + "\n" +
                m_resourceProvider.GetString("SIX_COMPONENT_PULLDOWN_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.ContextualEditComponentManger")
            {
                Name = "SIX_CONTEXTUAL_EDIT_COMPONENT",
                LargeImage = getEmbeddedPng(@"six_component_edit_32x32.png"),
                Image = getEmbeddedPng(@"six_component_edit_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_COMPONENT_EDIT_TT")
            };
            // Same help page as the component buttons on the main panel.
            editComponentContextPb.SetContextualHelp(getHelpResource("cmdref/create/component.html"));

            // Contextual axis edit, added first to the contextual panel; its caption combines two
            // resource strings.
            var editAxisContextPb = new PushButtonData(
                "SIX_context_Axis_Edit",
                m_resourceProvider.GetString("SIX_AXIS_EDIT_TITLE") + "\n" +
                m_resourceProvider.GetString("SIX_AXIS_PULLDOWN_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.ContextualEditAxis")
            {
                Name = "SIX_CONTEXTUAL_EDIT_AXIS",
                LargeImage = getEmbeddedPng(@"six_axis_edit_32x32.png"),
                Image = getEmbeddedPng(@"six_axis_edit_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_AXIS_EDIT_TT")
            };

            // Girder system contextual edit, with a two-line caption made the same way.
            var editGirderSystemContextPb = new PushButtonData(
                "SIX_context_GirderSystem_Edit",
                m_resourceProvider.GetString("SIX_GIRDER_SYSTEM_EDIT_TITLE") + "\n" +
                m_resourceProvider.GetString("SIX_GIRDER_SYSTEM_PULLDOWN_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.ContextualEditGirderSystem")
            {
                Name = "SIX_CONTEXTUAL_EDIT_GIRDER_SYSTEM",
                LargeImage = getEmbeddedPng(@"six_girder_system_edit_32x32.png"),
                Image = getEmbeddedPng(@"six_girder_system_edit_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_GIRDER_SYSTEM_EDIT_TT")
            };

            // Beams system contextual edit.
            var editBeamsSystemContextPb = new PushButtonData(
                "SIX_context_Beams_System_Edit",
                m_resourceProvider.GetString("SIX_BEAMS_SYSTEM_EDIT_TITLE") + "\n" +
                m_resourceProvider.GetString("SIX_BEAMS_SYSTEM_PULLDOWN_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.ContextualEditBeamsSystem")
            {
                Name = "SIX_CONTEXTUAL_EDIT_BEAMS_SYSTEM",
                LargeImage = getEmbeddedPng(@"six_beams_edit_32x32.png"),
                Image = getEmbeddedPng(@"six_beams_edit_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_BEAMS_SYSTEM_EDIT_TT")
            };

            // Component array contextual edit.
            var editComponentArrayContextPb = new PushButtonData(
                "SIX_context_ComponentArray_Edit",
                m_resourceProvider.GetString("SIX_COMPONENTARRAY_EDIT_TITLE") + "\n" +
                m_resourceProvider.GetString("SIX_COMPONENTARRAY_PULLDOWN_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.ContextualEditComponentArray")
            {
                Name = "SIX_CONTEXTUAL_EDIT_COMPONENTARRAY",
                LargeImage = getEmbeddedPng(@"six_component_array_edit_32x32.png"),
                Image = getEmbeddedPng(@"six_component_array_edit_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_COMPONENTARRAY_EDIT_TT")
            };

            // Substructure contextual edit, the last contextual button added.
            var editSubstructureContextPb = new PushButtonData(
                "SIX_context_Substructure_Edit",
                m_resourceProvider.GetString("SIX_SUBSTRUCTURE_EDIT_TITLE") + "\n" +
                m_resourceProvider.GetString("SIX_SUBSTRUCTURE_PULLDOWN_TITLE"),
                assemblyPath,
                "BrareRio.Revit.Infra.ContextualEditSubstructureCmd")
            {
                Name = "SIX_CONTEXTUAL_EDIT_SUBSTRUCTURE",
                LargeImage = getEmbeddedPng(@"six_substructure_edit_32x32.png"),
                Image = getEmbeddedPng(@"six_substructure_edit_16x16.png"),
                ToolTip = m_resourceProvider.GetString("SIX_SUBSTRUCTURE_EDIT_TT")
            };

            // ReSharper disable PossibleNullReferenceException
            panelContext.AddItem(editAxisContextPb);
            // Panel order: axis, accuracy overrides, offsets override, component, girder system,
            // beams system, component array, substructure.
            panelContext.AddItem(contextualPrecisionOverridesPb);
            panelContext.AddItem(contextualBeamOffsettsOverridePb);
            panelContext.AddItem(editComponentContextPb);
            panelContext.AddItem(editGirderSystemContextPb);
            panelContext.AddItem(editBeamsSystemContextPb);
            panelContext.AddItem(editComponentArrayContextPb);
            // After this the panel is set invisible, so none of these buttons shows until the
            // panel is made visible again.
            panelContext.AddItem(editSubstructureContextPb);
            // ReSharper restore PossibleNullReferenceException

            panelContext.Visible = false;
        }

        /// <summary>
        /// Loads a fixed list of managed dependencies from the analysis DLL folder, one at a time,
        /// in list order. No entry is checked for existence first, unlike loadConcepts, so what a
        /// missing file does depends on loadAndInitAssembly.
        /// </summary>
        private void loadBrareRioDependencies()
        {
            // The Bond core assemblies and Newtonsoft.Json precede Bond.JSON, and the Bond
            // assemblies precede the model assemblies that follow them in the list.
            var dllList = new List<string>()
            {
                // The order is significant.
                "Bond.dll",
                "Bond.Reflection.dll",
                "Bond.Attributes.dll",
                "Bond.IO.dll",
                "Newtonsoft.Json.dll",
                "Bond.JSON.dll",
                "brarerio.model.fea_project_bond_mgd_six.dll",
                "brarerio.model.geometry_bond_mgd_six.dll",
                "brarerio.model.bridge_bond_mgd_six.dll",
                "brarerio.model.bridge_2_bond_mgd_six.dll",
                "brarerio.model_bond_mgd_six.dll",
                "BrareRio.Geometry_six.dll",
                "elbenor_units_bond_mgd_six.dll"
            };

            // The folder is looked up again here rather than taken as a parameter.
            string engPath = getBrarerioDllPath();

            // A load that throws ends the loop, so later entries in the list are not attempted.
            foreach (var item in dllList)
            {
                // Each file name is combined with the analysis folder; BasePath is not searched
                // here.
                var searchCandidate = Path.Combine(engPath, item);
                loadAndInitAssembly(searchCandidate, engPath);
            }
        }

        /// <summary>
        /// Reads a PNG embedded in this assembly. For "six_axis_16x16.png" the resource name is
        /// "BrareRio.Images.six_axis_16x16.png", so the file must be embedded under that folder.
        /// </summary>
        private ImageSource getEmbeddedPng(string name)
        {
            // Resources are read from the same assembly the resource provider uses. A PNG that is
            // not embedded under BrareRio.Images simply isn't found, and what comes back then is
            // up to ResourceHelper.
            return ResourceHelper.GetEmbeddedPng(GetType().Assembly, string.Format(@"BrareRio.Images.{0}", name));
        }

        /// <summary>
        /// Builds a URL help link for a relative documentation path, choosing the language folder
        /// from the current culture. Example: culture "de-DE" gives "de", which is in
        /// SupportedLanguages, so the link points into the "de" folder; "es-ES" gives "es", which
        /// is not, so "en" is used.
        /// </summary>
        private ContextualHelp getHelpResource(string path)
        {
            // The culture comes from ResourceHelper, not from the thread directly, so it follows
            // whatever that helper reports.
            var cultureInfo = ResourceHelper.getCurrentCulture();
            // TwoLetterISOLanguageName drops the region, so "fr-CA" and "fr-FR" both become "fr".
            var lang = cultureInfo.TwoLetterISOLanguageName.ToLower();

            // Only en, de and fr keep their own language; every other code falls back to English.
            if (!SupportedLanguages.Contains(lang))
            {
                lang = "en";
            }

            // The URL is the fixed documentation base, then the language code, then
            // "/bridge_modeler/", then the path argument. For "cmdref/create/component.html" in a
            // German UI, the link ends in "de/bridge_modeler/cmdref/create/component.html".
            var help = new ContextualHelp(
                ContextualHelpType.Url, "https://www.bridge-docs.example/documentation/2020/" + lang +
                                        "/bridge_modeler/" + path);

            return help;
        }
    }
}
