using System;
using Autodesk.Revit.DB;
using BrareRio.Brarerio;

namespace BrareRio.DB {
    public sealed partial class Database {
        /// <summary>
        /// Returns the database of a document, opening it on the Cdb file at cdbFilePath when the
        /// document has none yet. It stays open until the document is closed or saved under a new name.
        /// </summary>
        public static Database openDatabase( Document document, string cdbFilePath ) {
            Database database = getDatabase( document );
            if(database == null) {
                database = new Database( document, cdbFilePath );
            }
            return database;
        }

        private Database( Document document, string cdbFilePath ) {
            m_documentHash = document.GetHashCode();
            m_system = new BrarerioSystem();
            m_open = true;
            s_documents2Database.Add( m_documentHash, this );
            try {
                initNod( document );
                initCdb( cdbFilePath );
            } catch( Exception ) {
                // Whatever opened is closed again and the database unregistered.
                closeDatabase();
                throw;
            }
        }
    }
}
