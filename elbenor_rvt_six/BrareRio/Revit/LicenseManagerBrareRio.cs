using System;
using System.Dynamic;
using System.Text;



using nod = System.UInt32;
using Autodesk.Revit.DB;

namespace BrareRio.Revit {
    /// <summary>
    /// License Manager for BrareRio.
    /// </summary>
    public partial class LicenseManagerBrareRio :IDisposable {
        /// <summary>
        /// Created on first read of Instance and kept for the life of the process.
        /// </summary>
        private static LicenseManagerBrareRio _instance = null;


        private LicenseManagerBrareRio() { }

        /// <summary>
        /// Returns the singleton.
        /// </summary>
        public static LicenseManagerBrareRio Instance {
            get {
                // Every later read returns this same object, so all callers share one set of login
                // and debug messages.
                if(_instance == null) {
                    _instance = new LicenseManagerBrareRio();
                } 
                return _instance;
            }
        }

        /// <summary>
        /// Return codes for login.
        /// </summary>
        public enum LicenseStatus: int {

            /// <summary>
            /// Successful login
            /// </summary>
            Success = 0,

            /// <summary>
            /// Successful login, as the callers name it.
            /// </summary>
            Ok = Success,
            G_SUCCESS = Success,

            /// <summary>
            /// User does not have the license.
            /// </summary>
            NoEntitilement = 10,

        }

                
        /// <summary>
        /// Each Append call adds its text plus a line terminator, so messages pile up one per line.
        /// </summary>
        private StringBuilder _loginMessage   = new StringBuilder();
        private StringBuilder _debugMessage   = new StringBuilder();

        /// <summary>
        /// performs a log in with language = 1.
        /// </summary>
        public LicenseStatus login( string lic, ref string message ) {
            // Language 1 is the default language passed to the three-argument login.
            return login( lic, ref message, 1 );
        }


        /// <summary>
        /// If the license exists, 'login' is performed.
        /// </summary>
        public LicenseStatus tryLogin( string lic, ref string message, int lang ) {
            // Starts as NoEntitilement, so a missing licence returns that code without calling
            // login.
            LicenseStatus status = LicenseStatus.NoEntitilement;
            // Login runs only when the licence exists; otherwise message is left as it was and no
            // warning is added.
            if( exist( lic ) ) {
                status = login( lic, ref message, lang );
            } else {
                // not logged, do not print a warning
            }
            return status;
        }
        /// <summary>
        /// Append a message to the login messages.
        /// </summary>
        public void AppendLoginMessage( string msg ) { _loginMessage.AppendLine( msg ); }
        /// <summary>
        /// Append a message to the internal debug output stream.
        /// </summary>
        public void AppendDebugMessage( string msg ) { _debugMessage.AppendLine( msg ); }
        /// <summary>
        /// Current debug output.
        /// </summary>
        public string DebugMessage { get { return _debugMessage.ToString(); } }
        

        
        /// <summary>
        /// clean up memory
        /// </summary>
         [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose( bool disposing ) {
            //destruct
            if(disposing) {
                //dispose Managed-Resource
                cleanUp();
            } else {
                //dispose Unmanaged-Resource
                cleanUp();
            }
            
        }

         /// <summary>
         /// clean up memory
         /// </summary>
         public void Dispose() {
             // Both branches of Dispose(bool) call cleanUp, so disposing=true and disposing=false
             // do the same work.
             Dispose(true);
             GC.SuppressFinalize(this);
         }

    }
}
