namespace BrareRio.Revit {
    public partial class LicenseManagerBrareRio {
        /// <summary>
        /// Logs in to the licence lic at the licence server. The login messages start afresh, take
        /// the server's answer and are handed back in message.
        /// </summary>
        public LicenseStatus login( string lic, ref string message, int lang ) {
            _loginMessage.Clear();
            string answer;
            LicenseStatus status = (LicenseStatus)LicenseServer.login( lic, lang, out answer );
            AppendLoginMessage( answer );
            AppendDebugMessage( "Login to licence " + lic + ": " + status );
            message = _loginMessage.ToString().TrimEnd();
            return status;
        }

        /// <summary>
        /// Whether the licence lic is installed.
        /// </summary>
        public bool exist( string lic ) { return LicenseServer.exists( lic ); }

        /// <summary>
        /// The expiration date of the licence held, empty when none is held.
        /// </summary>
        public string tryGetExpirationDate() { return LicenseServer.expirationDate(); }

        /// <summary>
        /// Gives back the access taken by a login, leaving the free (unlicensed) access.
        /// </summary>
        public void freeAccess() { LicenseServer.release(); }

        /// <summary>
        /// Ends the session with the licence server.
        /// </summary>
        public static void logout() { LicenseServer.logout(); }

        private void cleanUp() {
            logout();
            _loginMessage.Clear();
            _debugMessage.Clear();
        }
    }
}
