using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Autodesk.Revit.UI;

namespace BrareRio
{
    /// <summary>
    /// Base of the add-in's external application: keeps the host's application, loads the add-in's
    /// libraries and runs their initializers, and creates the ribbon tab.
    /// </summary>
    public abstract class ExternalApplicationBase : IExternalApplication
    {
        /// <summary>
        /// The tabs created by the add-ins of this process; a null entry stands for the host's
        /// Add-Ins tab.
        /// </summary>
        protected internal static readonly List<string> s_createdRibbonTabNames = new List<string>();

        private readonly List<string> m_probingPaths = new List<string>();
        private bool m_resolverRegistered;

        protected ExternalApplicationBase()
        {
            BasePath = Path.GetDirectoryName(GetType().Assembly.Location);
        }

        /// <summary>
        /// The folder of the add-in's assembly.
        /// </summary>
        protected string BasePath { get; }

        protected UIControlledApplication RevitUiApplication { get; private set; }

        public Result OnStartup(UIControlledApplication application)
        {
            RevitUiApplication = application;
            Application.Instance.attachDocumentEvents(application.ControlledApplication);
            application.ViewActivated += (sender, e) => Application.Instance.viewActivated(e.PreviousActiveView, e.CurrentActiveView);
            return subOnStartup();
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            if (m_resolverRegistered)
                AppDomain.CurrentDomain.AssemblyResolve -= resolveAssembly;
            m_resolverRegistered = false;
            return Result.Succeeded;
        }

        protected abstract Result subOnStartup();

        /// <summary>
        /// Lets assemblies that the loaded libraries reference be found in the given folders.
        /// </summary>
        protected void registerAssemblyResolver(params string[] paths)
        {
            foreach (var path in paths.Where(p => !string.IsNullOrEmpty(p) && !m_probingPaths.Contains(p)))
                m_probingPaths.Add(path);
            if (!m_resolverRegistered)
                AppDomain.CurrentDomain.AssemblyResolve += resolveAssembly;
            m_resolverRegistered = true;
        }

        private Assembly resolveAssembly(object sender, ResolveEventArgs args)
        {
            var fileName = new AssemblyName(args.Name).Name + ".dll";
            var loaded = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name + ".dll" == fileName);
            if (loaded != null)
                return loaded;
            return m_probingPaths.Select(p => Path.Combine(p, fileName)).Where(File.Exists)
                .Select(Assembly.LoadFrom).FirstOrDefault();
        }

        /// <summary>
        /// Loads the assembly and runs its initializer. The dependency path is probed for the
        /// assemblies it references. Gives null when the assembly cannot be loaded.
        /// </summary>
        protected Assembly loadAndInitAssembly(string path, string dependencyPath)
        {
            if (!File.Exists(path))
            {
                Application.Instance.logWarning($"Library not found: {path}");
                return null;
            }

            registerAssemblyResolver(dependencyPath);
            try
            {
                var assembly = Assembly.LoadFrom(path);
                Application.Instance.logMessage($"Library loaded: {path}");
                foreach (var type in getLoadableTypes(assembly).Where(isInitializer))
                {
                    ((AssemblyInitializerBase)Activator.CreateInstance(type)).onAssemblyLoaded(RevitUiApplication);
                    Application.Instance.logMessage($"Library initialized: {type.FullName}");
                }
                return assembly;
            }
            catch (Exception error)
            {
                Application.Instance.logError($"Cannot load library {path}: {error.Message}");
                return null;
            }
        }

        private static bool isInitializer(Type type)
        {
            // Only the base classes are looked at: a type whose fields need libraries missing here
            // is not loaded for this.
            return !type.IsAbstract && type.IsSubclassOf(typeof(AssemblyInitializerBase));
        }

        private static IEnumerable<Type> getLoadableTypes(Assembly assembly)
        {
            // Types that need libraries missing here cannot be loaded; the initializer never is one.
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException error)
            {
                return error.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// Loads a native library, looking for its own dependencies in the given folder.
        /// </summary>
        protected void loadExternalLibrary(string path, string dependencyPath)
        {
            if (!File.Exists(path))
            {
                Application.Instance.logWarning($"Native library not found: {path}");
                return;
            }

            try
            {
                if (LoadLibraryEx(path, IntPtr.Zero, c_loadWithAlteredSearchPath) == IntPtr.Zero)
                    Application.Instance.logError($"Cannot load native library {path}: error {Marshal.GetLastWin32Error()}");
            }
            catch (Exception error)
            {
                Application.Instance.logError($"Cannot load native library {path}: {error.Message}");
            }
        }

        private const uint c_loadWithAlteredSearchPath = 0x00000008;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

        /// <summary>
        /// Creates the tab, or takes it when an add-in of this process already created it. False
        /// when the host refuses it.
        /// </summary>
        protected bool createRibbonTab(string tabName)
        {
            if (s_createdRibbonTabNames.Contains(tabName))
                return true;
            try
            {
                RevitUiApplication.CreateRibbonTab(tabName);
                s_createdRibbonTabNames.Add(tabName);
                return true;
            }
            catch (Exception error)
            {
                Application.Instance.logError($"Cannot create Ribbon Tab {tabName}: {error.Message}");
                return false;
            }
        }
    }
}
