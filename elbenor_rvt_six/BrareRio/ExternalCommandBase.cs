using System;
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

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Application.Instance.RevitUIApplication = commandData.Application;
            if (!checkLicense(ref message))
                return Result.Failed;
            return subExecute(commandData, ref message, elements);
        }

        protected abstract bool checkLicense(ref string message);

        protected abstract Result subExecute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }
}
