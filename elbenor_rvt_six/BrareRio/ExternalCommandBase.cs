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
        /// A help page of the command in one language. The commands mark their English page with
        /// overridePath = true: it is the default page, shown for the languages that have none.
        /// </summary>
        [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
        public class HelpResourceAttribute : Attribute
        {
            /// <summary>
            /// The kind of page the address leads to, as the commands name it.
            /// </summary>
            public enum HelpResourceType
            {
                HTML,
                URL,
                Online,
                remote,
                User,
                Command,
                Commandref,
                COMMAND_REFERENCE,
                FamilyCommand,
                Verried
            }

            public HelpResourceAttribute(string url, string language, bool overridePath = false,
                HelpResourceType type = HelpResourceType.HTML)
            {
                Url = url;
                Language = language;
                IsDefault = overridePath;
            }

            public string Url { get; }

            public string Language { get; }

            public bool IsDefault { get; }
        }

        private static Type s_activeCommand;

        /// <summary>
        /// The journal data of the running command, as Revit hands it over: a replayed journal
        /// holds what the command wrote into it when it was recorded.
        /// </summary>
        public System.Collections.Generic.IDictionary<string, string> RevitJournalData { get; private set; } =
            new System.Collections.Generic.Dictionary<string, string>();

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            s_activeCommand = GetType();
            RevitJournalData = commandData.JournalData;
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
            var pages = (HelpResourceAttribute[])s_activeCommand.GetCustomAttributes(typeof(HelpResourceAttribute), true);
            string language = ResourceHelper.getCurrentCulture().TwoLetterISOLanguageName;
            HelpResourceAttribute page = pages.FirstOrDefault(it => it.Language == language) ?? pages.FirstOrDefault(it => it.IsDefault);
            if (page != null)
                System.Diagnostics.Process.Start(page.Url);
        }

        protected abstract bool checkLicense(ref string message);

        protected abstract Result subExecute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }
}
