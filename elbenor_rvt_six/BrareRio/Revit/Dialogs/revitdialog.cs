using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using static BrareRio.ResourceProvider;

namespace BrareRio.Revit.Dialogs
{
    /// <summary>
    /// Base class for all BrareRio dialogs within Revit:<br></br>
    /// None-modal behaviour<br></br>
    /// Color theme<br></br>
    /// External cached language
    /// </summary>
    public class RevitDialog : Window
    {
        #region Members
        #region Fields
        /// <summary>
        /// Culture picked at construction; ApplyCulture puts it back on the thread.
        /// </summary>
        private readonly CultureInfo m_culture;
        #endregion Fields
        #endregion Members
        #region Methods
        #region Public Methods
        /// <summary>
        /// Constructor for all BrareRio windows <br></br>
        /// <br>Automatically sets</br> none-modal behaviour using the WindowInteropHelper and sets the correct brarerio icon.
        /// </summary>
        public RevitDialog(RevitAddin addin)
        {
            // CenterOwner centres the window on the owner handle assigned below.
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            ImageSource icon = ResourceHelper.GetEmbeddedPng(GetType().Assembly, "BrareRio.Revit.Images.brarerio_16.png");
            Icon = icon;

            // ownership seems not to be available in Revit - unclear if this displays the dialog above the ribbon
            var wndHelper = new WindowInteropHelper(this);
            WindowHandle revitWindow = WindowHandle.getCurrentWindowHandle();
            // The interop owner ties this window to the Revit main window, so it stays in front of
            // Revit and is placed over it.
            wndHelper.Owner = revitWindow.Handle;

            // Plain old - simple - works only very basic for the moment
            m_culture = InitializeApplyingCulture(addin);
        }

        /// <summary>
        /// Should be applied everytime the UI change is expected. Not sure if I can apply it in the constructor or anything
        /// </summary>
        protected void ApplyCulture()
        {
            // Other code may change the thread culture after construction, so this re-establishes
            // the dialog's culture before UI text is loaded.
            Thread.CurrentThread.CurrentUICulture = m_culture;
        }
        #endregion Public Methods
        #region Private Methods
        /// <summary>
        /// Tries to apply a different culture if available
        /// </summary>
        private CultureInfo InitializeApplyingCulture(RevitAddin addin = RevitAddin.generic)
        {
            //determine current active ui culture
            CultureInfo currentClientUiCulture = Thread.CurrentThread.CurrentUICulture;

            //try to get the user specific culture
            CultureInfo overrideInfo = ResourceProvider.getOverrideCulture(addin);

            //check if set, otherwise use the current one
            if (overrideInfo == null) overrideInfo = currentClientUiCulture;

            //apply the just-in-time culture to the current thread
            Thread.CurrentThread.CurrentUICulture = overrideInfo;

            //and apply the ui culture again into the view
            XmlLanguage language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentUICulture.IetfLanguageTag);
            // Language sets the culture WPF bindings use when formatting values in this window.
            Language = language;

            // Never null: either the override or the culture the thread had before.
            return overrideInfo;
        }
        #endregion Private Methods
        #endregion Methods
    }
}
