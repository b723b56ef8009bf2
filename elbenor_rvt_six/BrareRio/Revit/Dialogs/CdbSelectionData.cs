/*
 * Collects the full paths of the .cdb files linked to a Revit project for a selection dialog.
 * These come from four sources: subsystem files named by shared parameters on 3D views, the
 * project's main system, external files added at run time, and column design files found in a
 * folder next to the model. RelatedSystems and OtherSystems rebuild their list from scratch on
 * every read, so each read queries the model and the file system again and reflects what is on
 * disk at that moment. The constructor stores the document and resolves the main system path once.
 * The static m_currentCdb is shared by every instance and is written by the selection dialog.
 */
namespace BrareRio.Revit.Dialogs
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.DB;
    using BrareRio.DBUtils;
    using BrareRio.Revit;
    using SharedParam = BrareRio.SharedParameter.Parameter;
    using View = Autodesk.Revit.DB.View;

    public class CdbSelectionData
    {
        public int m_version;

        /// <summary>
        /// Static, so one value is shared by all instances; the dialog stores the selected file
        /// name here, not its full path.
        /// </summary>
        public static string m_currentCdb;
        private Document m_revitDocument;
        private List<string> m_relatedSystems;
        private string m_mainSystem;

        /// <summary>
        /// Paths added through addExternCdb, in insertion order. It stays null until the first add,
        /// so every reader checks for null.
        /// </summary>
        public List<string> m_externCdbs;

        private const string c_columnDesign_prefix = "column_";
        private const string c_columnDesign_sufix = "_column_design";

        public void addExternCdb(string cdbPath)
        {
            if (m_externCdbs == null)
                m_externCdbs = new List<string>();
            // Contains compares strings ordinally and case-sensitively, so the same file spelled
            // with different casing is stored twice.
            if (!m_externCdbs.Contains(cdbPath))
                m_externCdbs.Add(cdbPath);
        }

        public ICollection<string> ColumnDesignSystems
        {
            get
            {
                // An unsaved document has an empty PathName, so no folder can be derived and an
                // empty list is returned.
                if (m_revitDocument == null || string.IsNullOrEmpty(m_revitDocument.PathName))
                    return new List<string>();

                string myRevitProjectName = m_revitDocument.PathName;
                string documentName = Path.GetFileNameWithoutExtension(myRevitProjectName);
                // For a model at \proj\Tower.rvt this looks in \proj\Tower_column_design for files
                // matching column_*.cdb.
                string subSystemDir = Path.Combine(Path.GetDirectoryName(myRevitProjectName),
                    documentName + c_columnDesign_sufix);

                if (!Directory.Exists(subSystemDir))
                    return new List<string>();

                var subSystemCdbs = Directory.GetFiles(subSystemDir, c_columnDesign_prefix + "*.cdb");
                return subSystemCdbs.ToList();
            }
        }

        public ICollection<string> ProjectSubsystems
        {
            get
            {
                if (m_revitDocument != null)
                    return getAbsolutePathsOfExistingSubsystemCdbs(m_revitDocument);

                return new List<string>();
            }
        }

        public List<string> RelatedSystems
        {
            // Builds the list in a fixed order: subsystems, then the main system when its file
            // exists, then external files, then column design files. The dialog preselects the
            // last entry. Each read replaces m_relatedSystems with a new list and returns that
            // object, and no duplicates are removed across the sources.
            get
            {
                //clear list first to keep update original list
                m_relatedSystems = new List<string>(ProjectSubsystems);
                if (File.Exists(m_mainSystem))
                    m_relatedSystems.Add(m_mainSystem);
                if (m_externCdbs != null)
                {
                    foreach (string namei in m_externCdbs)
                    {
                        m_relatedSystems.Add(namei);
                    }
                }

                //Add column_design systems as a new bundle
                var columnDesignCdbs = ColumnDesignSystems;

                if (columnDesignCdbs.Any())
                {
                    //Add directly CDBs names (easy to assign to globals)
                    foreach (string namei in columnDesignCdbs)
                    {
                        m_relatedSystems.Add(namei);
                    }
                }

                return m_relatedSystems;
            }
        }

        public List<string> OtherSystems
        {
            // Rebuilds the list the same way as RelatedSystems but leaves out the main system and
            // the column design files; it also overwrites m_relatedSystems.
            get
            {
                //clear list first to keep update original list
                m_relatedSystems = new List<string>(ProjectSubsystems);
                if (m_externCdbs != null)
                {
                    foreach (string namei in m_externCdbs)
                    {
                        m_relatedSystems.Add(namei);
                    }
                }

                return m_relatedSystems;
            }
        }

        public CdbSelectionData(Document revitDoc)
        {
            m_revitDocument = revitDoc;
            // Resolved only once, so RelatedSystems keeps using this path, while the subsystem
            // lookup resolves the main system again on every call.
            m_mainSystem = Application.Instance.MainSystemPathName(revitDoc);
            m_relatedSystems = new List<string>();
            m_version = 1;
        }

        /// <summary>
        /// Find and Return the absolute paths of all Subsystem cdbs assigned to 3D Views in the model. Only existing cdbs are
        /// returned.
        /// 
        /// This method is necessary because the relative paths in the shared parameters may be wrong, if the user
        /// has moved the model. Subsystems are stored within subfolders of the Panel directory.
        /// </summary>
        /// <param name="doc">Document to find subsystem cdbs in</param>
        /// <returns>All assigned Subsystem full paths, existing</returns>
        private static HashSet<string> getAbsolutePathsOfExistingSubsystemCdbs(Document doc)
        {
            // The HashSet drops duplicates when several views name the same subsystem; its
            // enumeration order is not defined, so subsystems reach callers in no fixed order.
            HashSet<string> result = new HashSet<string>();
            string mainSystem = Application.Instance.MainSystemPathName(doc);
            if (string.IsNullOrWhiteSpace(mainSystem))
                return result;

            string subsystemFolderName = Path.GetFileNameWithoutExtension(mainSystem) + "_subsystems";// this has to be same as "SubSystem.kDefaultCdbSubDir";
            string projectPath = Path.GetDirectoryName(mainSystem);

            // Only 3D views are collected, and view templates are excluded.
            var views = from View v in new FilteredElementCollector(doc).OfClass(typeof(View3D)) where (v as View3D).IsTemplate == false select v as View3D;

            foreach (View3D view in views)
            {
                string sysName;
                Parameters.readParameter(view, SharedParam.SYS_NAME, out sysName);
                if (!string.IsNullOrWhiteSpace(sysName))
                {
                    string sysDir;
                    Parameters.readParameter(view, SharedParam.SYS_PATH, out sysDir);
                    // An empty SYS_PATH falls back to the default folder: main system
                    // \proj\Panel.cdb with SYS_NAME S1 gives \proj\Panel_subsystems\S1.cdb.
                    if (string.IsNullOrWhiteSpace(sysDir))
                        sysDir = subsystemFolderName;

                    // Path.Combine discards earlier parts when a later part is rooted, so an
                    // absolute SYS_PATH is used as is instead of being placed under the project
                    // folder.
                    sysDir = Path.Combine(projectPath, Path.Combine(sysDir, sysName + ".cdb"));
                    // Files that do not exist are skipped silently.
                    if (File.Exists(sysDir))
                        result.Add(sysDir);
                }
            }

            return result;
        }
    }
}
