/*
 * Keeps one Database per open Revit document in a static map keyed by the document's hash code;
 * each Database holds a Nod Cdb bound to the document, a file Cdb and a BrarerioSystem. On first
 * use of the type, the static constructor hooks application events. A successful Save As of a
 * project document, or a successful close, then closes and unregisters that document's database.
 * The closed handler works from the hash that the closing handler stored in a static field.
 * Closing an instance closes the file Cdb, then the Nod, then raises DatabaseClosed, and in every
 * case marks the database closed and removes it from the map.
 */
using BrareRio.Revit.ED;
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;

using BrareRio.Brarerio;
using BrareRio.Revit;
using System.Linq;


namespace BrareRio.DB {
    /// <summary>
    /// Allows to access/synchronize Cdb entries of a Revit document.
    /// </summary>
    public sealed partial class Database : IDisposable {
        #region public methods
        /// <summary>
        /// Return the database corresponding to a document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>The database.</returns>
        public static Database getDatabase( Document document ) {
            // Looks up the document by its hash code, the same key the constructor registers
            // under. TryGetValue leaves null when the document has no entry, so null means no
            // database is open for it.
            Database database = null;
            int document_key = document.GetHashCode();
            database = null;
            s_documents2Database.TryGetValue( document_key, out database );
            return database;
        }

        /// <summary>
        /// Return the system associated to a document.
        /// </summary>
        /// <returns>The system.</returns>
        public BrarerioSystem getSystem() { return m_system; }

        /// <summary>
        /// Return the system associated to an element. 
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <returns>The system.</returns>
        public static BrarerioSystem getSystem( Element elem ) {
            // A null element throws. An element whose document has no open database gets null
            // instead of a system.
            if(elem == null) {
                throw new ArgumentNullException();
            }

            Database database = Database.getDatabase( elem.Document );
            if(database == null) { return null; }
            return database.m_system;
        }
        #endregion public methods

        #region public events
        /// <summary>
        /// This event is fired when a Database is closed.
        /// </summary>
        public delegate void DatabaseClosedHandler( Database database );


        /// <summary>
        /// This event is fired when a Database is closed.
        /// </summary>
        public static event DatabaseClosedHandler DatabaseClosed;

        /// <summary>
        /// Copying the event into a local keeps the null check and the call on the same subscriber
        /// list, even if a handler unsubscribes in between.
        /// </summary>
        private static void raise_DatabaseClosed( Database database ) {
            DatabaseClosedHandler handler = DatabaseClosed;
            if(handler != null) {
                handler( database );
            }
        }
        #endregion public events

        #region static
        /// <summary>
        /// Runs once, on first use of the type, so the four handlers are attached a single time for
        /// the application. A failure is logged as critical and rethrown, and an exception from a
        /// static constructor leaves the type unusable afterwards.
        /// </summary>
        static Database() {
            Exception e = null;

            s_documents2Database = new Dictionary<int, Database>();
            s_closedDocumentHashCode = 0;
            try {
                BrareRio.Application app = BrareRio.Application.Instance;
                app.DocumentSaving += new EventHandler<Autodesk.Revit.DB.Events.DocumentSavingEventArgs>( onDocumentSaving ) ;
                app.DocumentSavedAs += new EventHandler<Autodesk.Revit.DB.Events.DocumentSavedAsEventArgs>( onDocumentSavedAs ) ;
                app.DocumentClosing += new EventHandler<Autodesk.Revit.DB.Events.DocumentClosingEventArgs>( onDocumentClosing ) ;
                app.DocumentClosed  += new EventHandler<Autodesk.Revit.DB.Events.DocumentClosedEventArgs >( onDocumentClosed  ) ;
            } catch( Exception error ) {
                e = error;
                BrareRio.Debug.rvt_assert( false );
                BrareRio.Application app = BrareRio.Application.Instance;
                app.logCritical( "Exception in static Database C'tor.", e );
                throw;
            }
        }

        private static Database getDatabase(int document_key) {
            Database database = null;
            s_documents2Database.TryGetValue( document_key, out database );
            return database;
        }

        private static void onDocumentSaving( object sender, Autodesk.Revit.DB.Events.DocumentSavingEventArgs e ) {
            if(e == null || e.Document == null) {
                BrareRio.Debug.rvt_assert( false );
            }
        }

        /// <summary>
        /// Only a successful save under a new name, of a project document that has a registered
        /// database, closes that database. Failed saves, family documents and unregistered
        /// documents return early. Exceptions are logged and not passed on to the event's caller.
        /// </summary>
        private static void onDocumentSavedAs( object sender, Autodesk.Revit.DB.Events.DocumentSavedAsEventArgs e ) {
            try {
                if(e == null || e.Document == null) {
                    BrareRio.Debug.rvt_assert( false );
                    return;
                }
                if(e.Status != Autodesk.Revit.DB.Events.RevitAPIEventStatus.Succeeded) {
                    return;
                }
                if(e.Document.IsFamilyDocument) {
                    return;
                }
                Database database = Database.getDatabase( e.Document.GetHashCode() );
                if(database == null) {
                    return;
                }
                closeDatabase( e.Document );
                BrareRio.Debug.rvt_assert( false, "Is is really required to instantiate a new cdb here?" );
            } catch( Exception ex ) {
                BrareRio.Debug.rvt_assert( false, "Database::onDocumentSavedAs: An exception occurred:" + System.Environment.NewLine + ex.Message );
                BrareRio.Application app = BrareRio.Application.Instance;
                app.logError( "Database::onDocumentSavedAs: An exception occurred:" + System.Environment.NewLine + ex.Message );
            }
        }

        /// <summary>
        /// Family documents are not recorded, so closing one leaves the stored hash as it was.
        /// </summary>
        private static void onDocumentClosing( object sender, Autodesk.Revit.DB.Events.DocumentClosingEventArgs e ) {
            if(e == null || e.Document == null) {
                BrareRio.Debug.rvt_assert( false );
            } else {
                if(!e.Document.IsFamilyDocument) {
                    s_closedDocumentHashCode = e.Document.GetHashCode();
                }
            }
        }
        /// <summary>
        /// Closes the database under the hash that onDocumentClosing stored, then resets that hash
        /// to 0. A close whose status is not Succeeded leaves the stored hash in place for the next
        /// closed event. Exceptions are logged, not rethrown.
        /// </summary>
        private static void onDocumentClosed( object sender, Autodesk.Revit.DB.Events.DocumentClosedEventArgs e ) {
            Exception error = null;
            try {
                if(e != null && e.Status == Autodesk.Revit.DB.Events.RevitAPIEventStatus.Succeeded) {
                    closeDatabase( s_closedDocumentHashCode );
                    s_closedDocumentHashCode = 0;
                    return;
                }
            } catch( Exception ex ) {
                error = ex;
                BrareRio.Debug.rvt_assert( false, "Database::onDocumentClosed: An exception occurred:" + System.Environment.NewLine + ex.Message );
                BrareRio.Application app = BrareRio.Application.Instance;
                app.logError( "Database::onDocumentClosed: An exception occurred:", error );
            }
        }

        /// <summary>
        /// Close the database.
        /// </summary>
        public void closeDatabase() {
            Exception error = null;
            // m_open turns a second call into a no-op, so Dispose and the constructor's failure
            // path can both call this.
            if(m_open) {
                try {
                    Debug.rvt_assert( m_cdb != null && m_cdb.isOpen() );
                    // The null and open checks let this run after a constructor that failed before
                    // both Cdbs were opened. The file Cdb is closed before the Nod.
                    if(m_cdb != null && m_cdb.isOpen()) {
                        m_cdb.close();
                    }
                    Debug.rvt_assert( m_nod != null && m_nod.isOpen() );
                    if(m_nod != null && m_nod.isOpen()) {
                        m_nod.close();
                    }
                    // Subscribers hear of the close only when both closes returned without an
                    // exception.
                    raise_DatabaseClosed( this );
                } catch( Exception e ) {
                    error = e;
                    Debug.rvt_assert( false );

                    BrareRio.Application app = BrareRio.Application.Instance;
                    app.logError( "Database::closeDatabase: Unexpected exception.", error );

                    throw;
                } finally {
                    // Runs even when a close threw, so the database still ends up closed and out
                    // of the map, and a later getDatabase for the document returns null.
                    m_open = false;
                    bool found = s_documents2Database.Remove( m_documentHash );
                    Debug.rvt_assert( found );
                }
            }
        }

        private static void closeDatabase( int document_hash ) {
            Exception error = null;
            Database database = null;
            error = null;
            if(s_documents2Database.ContainsKey( document_hash )) {
                try {
                    database = s_documents2Database[document_hash];
                    database.closeDatabase();
                } catch( Exception e ) {
                    error = e;
                    Debug.rvt_assert( false );

                    BrareRio.Application app = BrareRio.Application.Instance;
                    app.logError( "Database::closeDatabase: Unexpected exception.", error );

                    throw;
                } finally {
                    // Removing again in finally clears the hash from the map even when the
                    // instance was already marked closed and skipped its own removal, or when its
                    // close threw.
                    s_documents2Database.Remove( document_hash );
                }
            }
        }

        private static void closeDatabase( Document document ) {
            if(document != null) {
                closeDatabase( document.GetHashCode() );
            }
        }

        #region Disposable-Pattern
        /// <summary>
        /// clean up memory
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        private void Dispose( bool disposing ) {
            // Both paths just close the database; closeDatabase ignores repeated calls.
            if(disposing) {
                closeDatabase();
            } else {
                closeDatabase();
            }
        }

        /// <summary>
        /// clean up memory
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
        #endregion static


        #region public methods
        #region cdb
        /// <summary>
        /// Return the Cdb for the current model.
        /// </summary>
        /// <returns></returns>
        public ICdb getCdb() {
            return m_cdb;
        }

        /// <summary>
        /// Synchronizes the Nod with the Cdb.
        /// </summary>
        public void syncNodToCdb() {
            // Copies from the Nod into the file Cdb, and only when the database and both Cdbs are
            // open.
            if(assertOpen()) {
                Debug.rvt_assert(false);            // here be consistent ED with Nod
                sync( m_nod, m_cdb );
            }
        }
        #endregion
        #endregion public methods

        #region private methods
        #region Database

        private void initNod( Document document ) {
            Debug.rvt_assert( m_open );

            // A non-NONE result from opening the Nod throws. The constructor catches that
            // exception, closes whatever opened and unregisters the database.
            m_nod = new NodCdb( document );
            CdbError err = m_nod.open( String.Empty );
            bool cond = err == CdbError.NONE;
            Debug.rvt_assert( cond );
            if(err != CdbError.NONE) {
                throw new Exception( "Failed to initialize NOD." );
            }
        }
        private void initCdb( string cdbFilePath ) {
            Debug.rvt_assert( m_open );

            bool exists = System.IO.File.Exists( cdbFilePath );
            // Runs after initNod. A failed open throws and takes the same constructor cleanup,
            // which also closes the Nod that is already open.
            m_cdb = new FileCdb();
            if(m_cdb.open( cdbFilePath ) != CdbError.NONE) {
                throw new Exception( "Failed to initialize cdb." );
            }
        }

        private bool isOpen() { return m_open; }

        /// <summary>
        /// True only when the database is open and both Cdbs exist and report open. Every other
        /// case asserts in debug builds and returns false.
        /// </summary>
        private bool assertOpen() {
            if(!m_open) {
                Debug.rvt_assert( false );
                return false;
            }

            if(m_cdb != null && m_cdb.isOpen()) {
                if(m_nod != null && m_nod.isOpen()) {
                    return true;
                } else {
                    Debug.rvt_assert( false );
                    return false;
                }
            } else {
                Debug.rvt_assert( false );
                return false;
            }
        }
        #endregion Database
        private static void sync( ICdb from, ICdb to ) {
            // Passes to CdbHelper in this fixed order: high key 10, then 0 with 101, 96, 99 and
            // 100, then high keys 1, 2 and 14.
            CdbHelper.sync( from, to, 10 );

            CdbHelper.copy( from, to, 0, 101 );
            CdbHelper.copy( from, to, 0, 96 );
            CdbHelper.copy( from, to, 0, 99 );
            CdbHelper.copy( from, to, 0, 100 );
            CdbHelper.sync( from, to, 1 );
            CdbHelper.sync( from, to, 2 );
            CdbHelper.sync( from, to, 14 );
        }
        #endregion private methods
        #region member variables
        /// <summary>
        /// Keyed by Document.GetHashCode, so every registration, lookup and removal must use that
        /// same value.
        /// </summary>
        static Dictionary<int, Database>        s_documents2Database;
        /// <summary>
        /// Carries a project document's hash from onDocumentClosing to onDocumentClosed. It is 0
        /// again after a successful close.
        /// </summary>
        static int                              s_closedDocumentHashCode;

        ICdb                    m_nod;
        ICdb                    m_cdb;
        BrarerioSystem          m_system;

        /// <summary>
        /// The key this instance registered under, used to remove it from the map when it closes.
        /// </summary>
        int                     m_documentHash;

        bool                    m_open;
        #endregion
    }
}
