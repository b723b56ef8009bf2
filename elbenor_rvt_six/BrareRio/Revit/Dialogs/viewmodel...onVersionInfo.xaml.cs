/*
 * Supplies read-only about-box text for data binding: a product name, a version line, a build-time
 * line derived from the calling assembly's version numbers, and an optional HTML source whose
 * presence switches HtmlVisibility. The constructor fills the backing fields directly, so no
 * change notifications fire during setup. Later property sets go through Update, which raises
 * PropertyChanged with the setter's property name.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

namespace BrareRio.Revit.Dialogs
{
    /// <summary>
    /// <br>A class just to help forward the properties. It is not a real binding, since the UI could not change those values, but </br>
    /// <br>it would be certainly possible (No ViewModel related concept)</br>
    /// </summary>
    public sealed class AboutViewModel : INotifyPropertyChanged
    {
        #region Members
        #region Fields
        private string m_product;
        private string m_versionStr;
        private string m_timestampStr;
        private string m_source;
        #endregion Fields
        #region Properties
        public string Product
        {
            get => m_product;
            set => Update(out m_product, value);
        }

        public string Version
        {
            get => m_versionStr;
            set => Update(out m_versionStr, value);
        }

        public string TimeStamp
        {
            get => m_timestampStr;
            set => Update(out m_timestampStr, value);
        }

        public string Source
        {
            get => m_source;
            set => Update(out m_source, value);
        }

        public Visibility HtmlVisibility
        {
            get
            {
                // Collapsed whenever no source was kept, including when the constructor received a
                // null, empty or whitespace path.
                if (string.IsNullOrEmpty(m_source))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion Properties
        #endregion Members
        #region Methods
        #region Constructors
        public AboutViewModel(string htmlPath, string product)
        {
            // Null arguments become empty strings, so Product is never null after construction.
            if (htmlPath == null) htmlPath = "";
            if (product == null) product = "";

            m_product = product;

            // GetCallingAssembly returns the assembly of the method that called this constructor,
            // not necessarily this class's own assembly.
            Assembly assembly = Assembly.GetCallingAssembly();
            Version version = assembly.GetName().Version;
            m_versionStr = string.Format("Version: {0}", version);

            // the build date is derived from the automatic build and revision numbers of the version
            DateTime buildDate = new DateTime(2000, 01, 01).Add(new TimeSpan(TimeSpan.TicksPerDay * version.Build +2 * TimeSpan.TicksPerSecond * version.Revision));
            // Build counts days and Revision counts two-second steps, e.g. Build 100 and Revision
            // 1800 give 100 days plus 3600 seconds, one hour into the hundredth day after the base
            // date. The result is formatted with CurrentCulture, not the UI culture.
            string compilationDate = "Compilation Date: " + buildDate.ToString(CultureInfo.CurrentCulture);
            m_timestampStr = compilationDate;

            // A whitespace-only path leaves m_source null, which collapses the HTML part.
            if (!string.IsNullOrWhiteSpace(htmlPath))
            {
                m_source = htmlPath;
            }

        }
        #endregion Constructors
        #region PrivateMethods
        /// <summary>
        /// Writes the backing field through the out parameter and raises the change on every set,
        /// even when the value is unchanged; setting Version, for example, raises "Version".
        /// </summary>
        private void Update<T>(out T obj, T value, [CallerMemberName]string propertyName = null)
        {
            obj = value;
            OnPropertyChanged(propertyName);
        }
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion PrivateMethods
        #endregion Methods
    }
}
