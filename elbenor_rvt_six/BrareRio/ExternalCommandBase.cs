using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio
{
    /// <summary>
    /// Base of every command: the licence is checked before the command itself runs.
    /// </summary>
    public abstract class ExternalCommandBase : IExternalCommand
    {
        /// <summary>
        /// A help page of the command in one language; the default one serves the other languages.
        /// </summary>
        [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
        public class HelpResource : Attribute
        {
            public HelpResource(string url, string language, bool isDefault = false)
            {
                Url = url;
                Language = language;
                IsDefault = isDefault;
            }

            public string Url { get; }

            public string Language { get; }

            public bool IsDefault { get; }
        }

        private static Type s_activeCommand;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            s_activeCommand = GetType();
            Application.Instance.RevitUIApplication = commandData.Application;
            if (!checkLicense(ref message))
                return Result.Failed;
            return subExecute(commandData, ref message, elements);
        }

        /// <summary>
        /// Opens the help page of the command that runs or ran last: the one in the UI culture's
        /// language, else the default one. Nothing opens when the command has none.
        /// </summary>
        public static void showHelpForActiveCommand()
        {
            if (s_activeCommand == null)
                return;
            var pages = (HelpResource[])s_activeCommand.GetCustomAttributes(typeof(HelpResource), true);
            string language = ResourceHelper.getCurrentCulture().TwoLetterISOLanguageName;
            HelpResource page = pages.FirstOrDefault(it => it.Language == language) ?? pages.FirstOrDefault(it => it.IsDefault);
            if (page != null)
                System.Diagnostics.Process.Start(page.Url);
        }

        protected abstract bool checkLicense(ref string message);

        protected abstract Result subExecute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }
}
