using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.DB;

namespace BrareRio.Revit
{
    /// <summary>
    /// Helpers shared by the commands.
    /// </summary>
    public static class Common
    {
        public static void showErrorMsg(string mainInstruction, string title, string content = "", string expandedContent = "")
        {
            BrareRio.UI.Dialogs.showErrorMsg(title, mainInstruction, content, expandedContent);
        }

        public static void showWarningMsg(string mainInstruction, string title, string content, string expandedContent = "")
        {
            BrareRio.UI.Dialogs.showWarningMsg(title, mainInstruction, content, expandedContent);
        }

        /// <summary>
        /// What the error of a Cdb call means.
        /// </summary>
        public static string getCdbErrorMessage(CdbError error)
        {
            switch (error)
            {
                case CdbError.NONE: return "No error.";
                case CdbError.NOT_OPEN: return "The database is not open.";
                case CdbError.FILE_ERROR: return "The database file cannot be read or written.";
                case CdbError.NO_KEY: return "The database holds no such record.";
                case CdbError.LOCKED: return "The record is locked by another user of the database.";
                case CdbError.BUFFER_TOO_SMALL: return "The record is longer than the buffer.";
                default: return "Unknown database error.";
            }
        }

        /// <summary>
        /// The document's elements of type T.
        /// </summary>
        public static List<T> collectElements<T>(Document doc) where T : Element
        {
            return new FilteredElementCollector(doc).OfClass(typeof(T)).OfType<T>().ToList();
        }

        /// <summary>
        /// The document's element types of type T.
        /// </summary>
        public static List<T> collectElementTypes<T>(Document doc) where T : ElementType
        {
            return new FilteredElementCollector(doc).WhereElementIsElementType().OfType<T>().ToList();
        }

        /// <summary>
        /// The document's element of type T with the name; null when there is none.
        /// </summary>
        public static T getElement<T>(Document doc, string name) where T : Element
        {
            return collectElements<T>(doc).FirstOrDefault(element => element.Name == name);
        }

        /// <summary>
        /// The model and detail curves of the document.
        /// </summary>
        public static List<CurveElement> collectCurveElements(Document doc)
        {
            return collectElements<CurveElement>(doc);
        }

        /// <summary>
        /// The instances of the family type.
        /// </summary>
        public static List<FamilyInstance> collectInstances(FamilySymbol symbol)
        {
            return collectElements<FamilyInstance>(symbol.Document).Where(instance => instance.Symbol?.Id == symbol.Id).ToList();
        }

        /// <summary>
        /// The rows of a key schedule: the key elements the schedule view shows.
        /// </summary>
        public static List<Element> collectKeyScheduleElements(ViewSchedule view)
        {
            return DBUtils.DocumentHelper.collectElements(view);
        }

        /// <summary>
        /// The name with each character that a file name cannot hold replaced.
        /// </summary>
        public static string makeValidFileName(string name, string replacement)
        {
            return StringExtensions.makeValidFileName(name, replacement);
        }

        /// <summary>
        /// The generic model family template among the application's family templates; null when
        /// there is none.
        /// </summary>
        public static string findGenericModelTemplate(Autodesk.Revit.ApplicationServices.Application app)
        {
            var folder = app.FamilyTemplatePath;
            if (string.IsNullOrEmpty(folder) || !System.IO.Directory.Exists(folder))
                return null;
            return System.IO.Directory.GetFiles(folder, "*Generic Model.rft", System.IO.SearchOption.AllDirectories).OrderBy(file => file).FirstOrDefault();
        }

        /// <summary>
        /// Exports the active view to a DXF file named after the view, in the document's folder
        /// (the current folder for a document not saved yet).
        /// </summary>
        public static void exportActiveViewDXF(Document doc)
        {
            var view = doc.ActiveView;
            doc.Export(getExportFolder(doc), makeValidFileName(view.Name, "-"), new List<ElementId> { view.Id }, new DXFExportOptions());
        }

        /// <summary>
        /// Exports the active view to a SAT file named after the view, beside the document.
        /// </summary>
        public static void exportActiveViewSAT(Document doc)
        {
            var view = doc.ActiveView;
            doc.Export(getExportFolder(doc), makeValidFileName(view.Name, "-"), new List<ElementId> { view.Id }, new SATExportOptions());
        }

        /// <summary>
        /// Exports the active schedule to a text file named after it, beside the document; a view
        /// that is no schedule exports nothing.
        /// </summary>
        public static void exportActiveViewSchedule(Document doc)
        {
            var schedule = doc.ActiveView as ViewSchedule;
            if (schedule == null)
                return;
            schedule.Export(getExportFolder(doc), makeValidFileName(schedule.Name, "-") + ".txt", new ViewScheduleExportOptions());
        }

        private static string getExportFolder(Document doc)
        {
            return string.IsNullOrEmpty(doc.PathName) ? System.IO.Directory.GetCurrentDirectory() : System.IO.Path.GetDirectoryName(doc.PathName);
        }

        /// <summary>
        /// The whole days from today to the licence's expiry date; 0 for no date or one that cannot
        /// be read, negative once it has passed.
        /// </summary>
        public static int getExpirationDays(string date)
        {
            DateTime expiry;
            if (!DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry))
                return 0;
            return (int)(expiry.Date - DateTime.Today).TotalDays;
        }

        /// <summary>
        /// True when the licence expires within the days given, or its date cannot be read.
        /// </summary>
        public static bool hasExpired(string date, int days)
        {
            return getExpirationDays(date) <= days;
        }
        public static void showInfoMsg(string mainInstruction, string title, string content, string expandedContent = "")
        {
            new TaskDialog(title)
            {
                MainIcon = TaskDialogIcon.TaskDialogIconInformation,
                MainInstruction = mainInstruction,
                MainContent = content,
                ExpandedContent = expandedContent
            }.Show();
        }

        /// <summary>
        /// Asks with a warning and the buttons; the button the user chose.
        /// </summary>
        public static TaskDialogResult getWarningRespond(string mainInstruction, string title, TaskDialogCommonButtons buttons, string content, string expandedContent)
        {
            return new TaskDialog(title)
            {
                MainIcon = TaskDialogIcon.TaskDialogIconWarning,
                MainInstruction = mainInstruction,
                MainContent = content,
                ExpandedContent = expandedContent,
                CommonButtons = buttons
            }.Show();
        }

        /// <summary>
        /// The symbol of the unit, as a length or angle label shows it.
        /// </summary>
        public static string GetUnitsAbbreviation(DisplayUnitType unit)
        {
            switch (unit)
            {
                case DisplayUnitType.DUT_METERS:
                    return "m";
                case DisplayUnitType.DUT_CENTIMETERS:
                    return "cm";
                case DisplayUnitType.DUT_MILLIMETERS:
                    return "mm";
                case DisplayUnitType.DUT_SQUARE_METERS:
                    return "m²";
                case DisplayUnitType.DUT_CUBIC_METERS:
                    return "m³";
                default:
                    return unit.ToString();
            }
        }
    }
}
