/*
 * Reads the stored add-in language code from the registry, wraps it in a LanguageItem that the
 * window binds to, and maps it to a UILanguage for callers. LanguageItem keeps an index from 0 to
 * 3 and its string code in step.
 */
using Autodesk.Revit.UI;
using Microsoft.Win32;
using static BrareRio.ResourceProvider;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaction logic for LaguageSelectionWindow.xaml
    /// </summary>
    public partial class LaguageSelectionWindow : InfraWindowBase
    {
        /// <summary>
        /// Indexes 0 to 2 pair with codes "0" to "2" and index 3 with c_defaultLang; every
        /// constructor goes through the LanguageIndex setter, so Code is always set.
        /// </summary>
        public class LanguageItem
        {
            public LanguageItem()
            {
                LanguageIndex = 3;
                ImageSource = null;
            }

            public LanguageItem(string lg, ImageSource image)
            {
                switch (lg)
                {
                    case "0": LanguageIndex = 0; break;
                    case "1": LanguageIndex = 1; break;
                    case "2": LanguageIndex = 2; break;
                    case c_defaultLang: LanguageIndex = 3; break;
                    // A stored code outside these four throws, and the exception propagates out of
                    // the window's constructor.
                    default: throw new System.ArgumentException();
                }
                ImageSource = image;
            }

            public LanguageItem(LanguageItem other)
            {
                LanguageIndex = other.LanguageIndex;
                ImageSource = other.ImageSource;
            }

            private int m_index;

            public int LanguageIndex
            {
                get
                {
                    return m_index;
                }
                set
                {
                    // Code and m_index are assigned together; an out-of-range index throws before
                    // either changes.
                    switch (value)
                    {
                        case 0: Code = "0"; m_index = value; break;
                        case 1: Code = "1"; m_index = value; break;
                        case 2: Code = "2"; m_index = value; break;
                        case 3: Code = c_defaultLang; m_index = value; break;
                        default: throw new System.ArgumentException();
                    }
                }
            }

            public string Code { get; private set; }

            public ImageSource ImageSource { get; set; }
        }

        #region Enums

        public enum UILanguage
        {
            Undefined = 0,
            English = 1,
            German = 2,
            Spanish = 3,
            French = 4,
            Russian = 5,
            Revit = -1
        }

        private const RevitAddin c_addin = RevitAddin.Brarerio;

        private const string c_defaultLang = "-1";

        #endregion

        private LanguageItem m_lang;

        public LaguageSelectionWindow()
        {
            Initialize();
            ImageSource img = InfraResources.Instance.getEmbeddedPng("six_languageSelection.png");
            string curr_lang = BrareRio.Registry.readBrarerioLanguage(RevitAddin.Brarerio);
            // A null or empty stored value falls back to the default code, which CurrentLanguage
            // maps to UILanguage.Revit.
            if (string.IsNullOrEmpty(curr_lang))
                curr_lang = c_defaultLang;

            m_lang = new LanguageItem(curr_lang, img);
            this.DataContext = m_lang;
        }

        /// <summary>
        /// Supplies the base class's DelegateInitializeComponent with this window's generated
        /// InitializeComponent.
        /// </summary>
        protected override void DelegateInitializeComponent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the current language.
        /// </summary>
        public UILanguage CurrentLanguage
        {
            get
            {
                // "0" maps to German, "1" to English, "2" to French, and anything else, including
                // c_defaultLang, to Revit, so Spanish, Russian and Undefined are never returned.
                switch (m_lang.Code)
                {
                    case "0": return UILanguage.German;
                    case "1": return UILanguage.English;
                    case "2": return UILanguage.French;
                    case c_defaultLang: return UILanguage.Revit;
                    default: return UILanguage.Revit;
                }
            }
        }

        public string CurrentLanguageCode { get { return m_lang.Code; } }

        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

    }
}
