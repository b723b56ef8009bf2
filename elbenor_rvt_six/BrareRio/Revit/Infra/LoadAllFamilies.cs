/*
 * Loads every .rfa family file found under the data folder beside the add-in assembly into the
 * active document. getAllDefaultFamilies collects the file paths. subExecute then loads each one
 * through FamilyDocumentManager, all inside one transaction that is committed after the loop.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;


namespace BrareRio.Revit.Infra
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class LoadAllFamilies : NoLicCommand
    {
        private Autodesk.Revit.DB.Document m_revitDocument;

        protected override Result subExecute( ExternalCommandData cmdData, ref string message, ElementSet elements )
        {
            m_revitDocument = cmdData.Application.ActiveUIDocument.Document;
            using (InfraImportTransaction transact = new InfraImportTransaction(m_revitDocument, "LoadAllFamilies"))
            {
                transact.Start();

                List<string> AllFamilies = getAllDefaultFamilies();
                List<Autodesk.Revit.DB.Family> createdFamilies = new List<Family>();

                foreach ( string path in AllFamilies )
                {
                    string elemName = System.IO.Path.GetFileNameWithoutExtension(path);
                    BrareRio.DBUtils.FamilyDocumentManager Manager = new BrareRio.DBUtils.FamilyDocumentManager();
                    Family fam = Manager.loadIntoDocument( m_revitDocument, path );
                    // A file that fails to load is logged and skipped, so one bad family does not
                    // stop the other files or the commit.
                    if ( fam == null )
                    {
                        BrareRio.Application.Instance.logError( "Cannot load profile family in document." );
                        continue;
                    }
                    createdFamilies.Add( fam );
                }

                transact.Commit();
            }
            return Result.Succeeded;
        }
        private List<string> getAllDefaultFamilies()
        {
            // The folder is found from the assembly's own location, not from the working
            // directory. Directory.GetFiles also searches subfolders, and it throws if the data
            // folder does not exist.
            string path = Path.Combine( Path.GetDirectoryName( typeof(LoadAllFamilies).Assembly.Location ), "data" );
            List<string> RetPaths = Directory.GetFiles( path, "*.rfa", SearchOption.AllDirectories ).ToList();
            return RetPaths;
        }
    }
}
