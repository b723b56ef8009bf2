/*
 * Gathers the Revit helpers of the bridge add-in into one static class: it finds bundled template
 * and family files beside the add-in assembly, creates, saves and loads families, picks symbols
 * and instances, builds uniquely named views, levels and parameters, runs the user's element and
 * placement picks, and maps units between Revit and the sof.units ids. Most methods are
 * independent, but several share the working folder from getWorkingDirectory, the unit maps, and
 * the first-symbol search pattern with its logged error. Methods that create or change elements
 * (Activate, NewFamilyInstance, Level.Create, view creation, CopyElements, Duplicate) need the
 * caller's open transaction. Profile sections come from a fixed chain: the curves are collected as
 * AssociatedCurve items, ordered, cloned, transformed and passed to
 * ElevationSection.CreateSection.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using brarerio.model.bridge;
using BrareRio.Analysis;
using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.Geometry;
using BrareRio.Revit.Geometry;
using BrareRio.Utils;
using System;
using System.Windows;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BitmapSizeOptions = System.Windows.Media.Imaging.BitmapSizeOptions;
using Color = Autodesk.Revit.DB.Color;
using Transform = Autodesk.Revit.DB.Transform;
using System.Drawing;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Exceptions;
using System.Reflection;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB.ExtensibleStorage;
using Placement = brarerio.model.bridge.Placement;

namespace BrareRio.Revit.Infra
{
    internal static partial class InfraExtension
    {
        /// <summary>
        /// Chooses the whole-unit step of a stationing value: kilometres for metric display units
        /// and miles for imperial ones.
        /// </summary>
        public enum IncrementUnits
        {
            Kilometers,
            Miles,
            /// <summary>
            /// An alias with the same underlying value as Kilometers, so it compares equal to it.
            /// </summary>
            metric = Kilometers
        }
        /// <summary>
        /// Passed to CopyPasteOptions in every parameter transfer below, so a name clash during a
        /// copy never halts it with a prompt.
        /// </summary>
        public class CopyElementsNamesHandler : IDuplicateTypeNamesHandler
        {
            /// <summary>
            /// When a copied type has the same name as one in the target document, the target's
            /// type is kept and used instead of the copy.
            /// </summary>
            public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args)
            {
                return DuplicateTypeAction.UseDestinationTypes;
            }
        }
        /// <summary>
        /// RGB colour constants; the numbers are channel values from 0 to 255.
        /// </summary>
        public static readonly Color AdaptivePointColor = new Color(0, 145, 201);
        public static readonly Color BrarerioPointColor = new Color(0, 0, 255);
        /// <summary>
        /// Metres in a kilometre; the divisor and multiplier for metric stationing in
        /// defineStationMembers and toStationingBase.
        /// </summary>
        internal static readonly double c_m2km = 1000.0d;
        /// <summary>
        /// Feet in a mile; the same role as c_m2km when the length display unit is imperial.
        /// </summary>
        internal static readonly double c_ft2mi = 5280.0d;
        /// <summary>
        /// Offset for the add-in's own unit ids; adding 1, 2 or 5 gives 10001, 10002 and 10005, all
        /// above every literal id used in the two maps (the largest is 395).
        /// </summary>
        private static readonly int UnsuportedUnits = 10000;
        /// <summary>
        /// Id 0; getInternalCdbUnitType treats it like id 1 and returns DUT_GENERAL for it.
        /// </summary>
        private static readonly sof.units.UnitId UndefinedBrarerioUnit = (sof.units.UnitId)0;
        private static readonly sof.units.UnitId BrarerioSlopeDegrees = (sof.units.UnitId)(InfraExtension.UnsuportedUnits + 5);
        private static readonly sof.units.UnitId Brarerio1Ration = (sof.units.UnitId)(InfraExtension.UnsuportedUnits + 1);
        private static readonly sof.units.UnitId BrarerioGradians = (sof.units.UnitId)(InfraExtension.UnsuportedUnits + 2);
        /// <summary>
        /// Forward map used by getBrarerioUnits; a key that is missing falls back to id 1.
        /// DUT_CENTIMETERS and DUT_METERS_CENTIMETERS both map to 15, and the reverse map turns 15
        /// back into DUT_CENTIMETERS only.
        /// </summary>
        private static Dictionary<DisplayUnitType, sof.units.UnitId> Revit2QuametecUnitsMap = new Dictionary<DisplayUnitType, sof.units.UnitId>() { 
            { DisplayUnitType.DUT_UNDEFINED, UndefinedBrarerioUnit },
            { DisplayUnitType.DUT_GENERAL, (sof.units.UnitId)1 },
            { DisplayUnitType.DUT_PERCENTAGE, (sof.units.UnitId)8 },
            { (DisplayUnitType)235, (sof.units.UnitId)9 },
            { (DisplayUnitType)160, BrarerioSlopeDegrees },
            { (DisplayUnitType)182, Brarerio1Ration },
            { DisplayUnitType.DUT_MILLIMETERS, (sof.units.UnitId)16 },
            { DisplayUnitType.DUT_CENTIMETERS, (sof.units.UnitId)15 },
            { DisplayUnitType.DUT_METERS, (sof.units.UnitId)13 },
            { DisplayUnitType.DUT_FRACTIONAL_INCHES, (sof.units.UnitId)216 },
            { DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES, (sof.units.UnitId)215 },
            { DisplayUnitType.DUT_DECIMAL_FEET, (sof.units.UnitId)213 },
            { DisplayUnitType.DUT_DECIMAL_INCHES, (sof.units.UnitId)214 },
            { DisplayUnitType.DUT_METERS_CENTIMETERS, (sof.units.UnitId)15 },
            { DisplayUnitType.DUT_SQUARE_MILLIMETERS, (sof.units.UnitId)25 },
            { DisplayUnitType.DUT_SQUARE_CENTIMETERS, (sof.units.UnitId)24 },
            { DisplayUnitType.DUT_SQUARE_METERS, (sof.units.UnitId)22 },
            { DisplayUnitType.DUT_SQUARE_FEET, (sof.units.UnitId)222 },
            { DisplayUnitType.DUT_SQUARE_INCHES, (sof.units.UnitId)223 },
            { (DisplayUnitType)207, (sof.units.UnitId)228 },
            { (DisplayUnitType)208, (sof.units.UnitId)226 },
            { (DisplayUnitType)209, (sof.units.UnitId)29 },
            { (DisplayUnitType)210, (sof.units.UnitId)26 },
            { (DisplayUnitType)211, (sof.units.UnitId)28 },
            { DisplayUnitType.DUT_CUBIC_YARDS, (sof.units.UnitId)231 },
            { DisplayUnitType.DUT_CUBIC_FEET, (sof.units.UnitId)232 },
            { DisplayUnitType.DUT_CUBIC_INCHES, (sof.units.UnitId)234 },
            { DisplayUnitType.DUT_CUBIC_METERS, (sof.units.UnitId)32 },
            { DisplayUnitType.DUT_CUBIC_CENTIMETERS, (sof.units.UnitId)34 },
            { DisplayUnitType.DUT_CUBIC_MILLIMETERS, (sof.units.UnitId)34 },
            { DisplayUnitType.DUT_LITERS, (sof.units.UnitId)33 },
            { DisplayUnitType.DUT_GALLONS_US, (sof.units.UnitId)233 },
            { (DisplayUnitType)189, (sof.units.UnitId)51 },
            { (DisplayUnitType)190, (sof.units.UnitId)52 },
            { (DisplayUnitType)191, (sof.units.UnitId)248 },
            { (DisplayUnitType)213, (sof.units.UnitId)251 },
            { (DisplayUnitType)212, (sof.units.UnitId)395 },
            { DisplayUnitType.DUT_DECIMAL_DEGREES, (sof.units.UnitId)5 },
            { DisplayUnitType.DUT_DEGREES_AND_MINUTES, (sof.units.UnitId)205 },
            { (DisplayUnitType)214, (sof.units.UnitId)3 },
            { (DisplayUnitType)215, (sof.units.UnitId)InfraExtension.BrarerioGradians },
            { (DisplayUnitType)28, (sof.units.UnitId)159 },
            { (DisplayUnitType)135, (sof.units.UnitId)259}
        };
        /// <summary>
        /// Reverse map used by getRevitUnits and, through it, by the getUnitType overload for ids;
        /// an id that is missing falls back to DUT_GENERAL.
        /// </summary>
        private static Dictionary<sof.units.UnitId, DisplayUnitType> Quametec2RevitUnitsMap = new Dictionary<sof.units.UnitId, DisplayUnitType>() {
            { UndefinedBrarerioUnit ,DisplayUnitType.DUT_UNDEFINED},
            { (sof.units.UnitId)1, DisplayUnitType.DUT_GENERAL },
            { (sof.units.UnitId)8 , DisplayUnitType.DUT_PERCENTAGE},
            { (sof.units.UnitId)9 , (DisplayUnitType)235},
            { InfraExtension.BrarerioSlopeDegrees , (DisplayUnitType)160},
            { InfraExtension.Brarerio1Ration , (DisplayUnitType)182},
            { (sof.units.UnitId)16 , DisplayUnitType.DUT_MILLIMETERS},
            { (sof.units.UnitId)15 , DisplayUnitType.DUT_CENTIMETERS},
            { (sof.units.UnitId)13 , DisplayUnitType.DUT_METERS},
            { (sof.units.UnitId)216 , DisplayUnitType.DUT_FRACTIONAL_INCHES},
            { (sof.units.UnitId)215 , DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES},
            { (sof.units.UnitId)213 , DisplayUnitType.DUT_DECIMAL_FEET},
            { (sof.units.UnitId)214 , DisplayUnitType.DUT_DECIMAL_INCHES},
            { (sof.units.UnitId)25 , DisplayUnitType.DUT_SQUARE_MILLIMETERS},
            { (sof.units.UnitId)24 , DisplayUnitType.DUT_SQUARE_CENTIMETERS},
            { (sof.units.UnitId)22 , DisplayUnitType.DUT_SQUARE_METERS},
            { (sof.units.UnitId)222 , DisplayUnitType.DUT_SQUARE_FEET},
            { (sof.units.UnitId)223 , DisplayUnitType.DUT_SQUARE_INCHES},
            { (sof.units.UnitId)228 , (DisplayUnitType)207},
            { (sof.units.UnitId)226 , (DisplayUnitType)208},
            { (sof.units.UnitId)29 , (DisplayUnitType)209},
            { (sof.units.UnitId)26 , (DisplayUnitType)210},
            { (sof.units.UnitId)28 , (DisplayUnitType)211},
            { (sof.units.UnitId)231 , DisplayUnitType.DUT_CUBIC_YARDS},
            { (sof.units.UnitId)232 , DisplayUnitType.DUT_CUBIC_FEET},
            { (sof.units.UnitId)234 , DisplayUnitType.DUT_CUBIC_INCHES},
            { (sof.units.UnitId)32 , DisplayUnitType.DUT_CUBIC_METERS},
            { (sof.units.UnitId)33 , DisplayUnitType.DUT_LITERS},
            { (sof.units.UnitId)233 , DisplayUnitType.DUT_GALLONS_US},
            { (sof.units.UnitId)51 , (DisplayUnitType)189},
            { (sof.units.UnitId)52 , (DisplayUnitType)190},
            { (sof.units.UnitId)248 , (DisplayUnitType)191},
            { (sof.units.UnitId)251 , (DisplayUnitType)213},
            { (sof.units.UnitId)395 , (DisplayUnitType)212},
            { (sof.units.UnitId)5 , DisplayUnitType.DUT_DECIMAL_DEGREES},
            { (sof.units.UnitId)205 , DisplayUnitType.DUT_DEGREES_AND_MINUTES},
            { (sof.units.UnitId)3 , (DisplayUnitType)214},
            { InfraExtension.BrarerioGradians , (DisplayUnitType)215},
            { (sof.units.UnitId)159 , (DisplayUnitType)28},
            { (sof.units.UnitId)259, (DisplayUnitType)135}
        };
        /// <summary>
        /// The display units listed here count as slope units; the list is public and mutable, so a
        /// caller can change it for the whole process.
        /// </summary>
        public static List<DisplayUnitType> SlopeUnits = new List<DisplayUnitType>() { (DisplayUnitType)182, (DisplayUnitType)160, DisplayUnitType.DUT_PERCENTAGE };
        /// <summary>
        /// The order matters: getUnitType returns the first type in this list for which Revit
        /// accepts the display unit, so Length is tried before Angle, Slope and Number.
        /// </summary>
        private static List<UnitType> s_unitTypes = new List<UnitType>()
        {   UnitType.UT_Length,
            UnitType.UT_Angle,
            UnitType.UT_Slope,
            UnitType.UT_Number
        };
        /// <summary>
        /// Bundled family and template file names, looked up under the data\model or data\detail
        /// folder next to the add-in assembly.
        /// </summary>
        private static readonly string s_dimensionDetail = "BrareRio_SBM_Detail_Dimension_Curved.rfa";
        private static readonly string s_familyTemplate = "Metric_Generic_Model_Adaptive.rft";
        private static readonly string s_profileTemplate = "Metric_Generic_Model_Adaptive_Profile.rft";
        private static readonly string s_axisTemplate = "Metric_Generic_Model_Adaptive_Axis_Base.rft";
        private static readonly string s_detailItemTemplate = "BrareRio_Detail_Section_Item.rft";
        private static readonly string s_horizontalAlignmentDetail = "BrareRio_Detail_Horizontal_Alignment.rfa";
        private static readonly string s_stationDetail = "BrareRio_Detail_Station.rfa";
        private static readonly string s_ElevationPointDetail = "BrareRio_Detail_ElevationPoint.rfa";
        private static readonly string s_VerticalAlignmentDetail = "BrareRio_Detail_Vertical_Alignment.rfa";
        private static readonly string s_GridDetail = "BrareRio_Detail_Grid.rfa";
        private static readonly string s_VerticalAlignmentTag = "BrareRio_Annotation_Vertical_Alignment.rfa";
        private static readonly string s_PlacementText = "BrareRio_Placement.rfa";
        private static readonly string s_ReferencePoint = "BrareRio_Reference_Point.rfa";

        /// <summary>
        /// Project file resolved under data\detail by getProjectStandardsName.
        /// </summary>
        private static readonly string s_ProjectStandards = "BrareRio_Project_Standards.rvt";
        /// <summary>
        /// Plain names, not files; they are exposed through the TemplatePlaneName properties.
        /// </summary>
        private static readonly string s_profileTemplate_XZ = "BrareRio_XZ";
        private static readonly string s_profileTemplate_YZ = "BrareRio_YZ";
        private static readonly string s_profileTemplate_XY = "BrareRio_XY";

        /// <summary>
        /// Subfolder created under the document's main folder or the temp folder by
        /// getWorkingDirectory.
        /// </summary>
        private static readonly string s_workingFolder = "SiX";
        /// <summary>
        /// Root folder next to the assembly; the folder names after it are the subfolders searched
        /// for families.
        /// </summary>
        private static readonly string s_data = "data";
        private static readonly string s_detail = "detail";
        private static readonly string s_model = "model";
        private static readonly string s_other = "other";
        private static readonly string s_parapet = "parapet";
        private static readonly string s_railing = "railing";
        private static readonly string s_substructure = "substructure";
        private static readonly string s_superstructure = "superstructure";
        private static readonly string s_girderReference = "girder_reference";
        private static readonly string s_beamsSystem = "beam";
        private static readonly string s_componentArray = "cross_member";
        /// <summary>
        /// Pattern used with a recursive search, so .rfa files in nested folders below each
        /// subfolder are found too.
        /// </summary>
        private static readonly string s_patternFamily = "*.rfa";
		#region Files
		/// <summary>
		/// Builds &lt;assembly folder&gt;\data\model\&lt;template&gt;; returns null when the file
		/// is missing, so callers can test for null instead of catching a file error.
		/// </summary>
		public static string getFamilyTemplateName()
        {
            string targetFolder = Path.Combine(Path.GetDirectoryName(typeof(InfraExtension).Assembly.Location), s_data + "\\" + s_model);
            string filename = Path.Combine(targetFolder, s_familyTemplate);
            if (!System.IO.File.Exists(filename)) { return null; }
            return filename;
        }

        public static string TemplatePlaneNameXZ => s_profileTemplate_XZ;
        public static string TemplatePlaneNameYZ => s_profileTemplate_YZ;
        public static string TemplatePlaneNameXY => s_profileTemplate_XY;

        /// <summary>
        /// Same lookup pattern as getFamilyTemplateName, for the adaptive profile template under
        /// data\model.
        /// </summary>
        public static string getProfileTemplateName()
        {
            string targetFolder = Path.Combine(Path.GetDirectoryName(typeof(InfraExtension).Assembly.Location), s_data + "\\" + s_model);
            string filename = Path.Combine(targetFolder, s_profileTemplate);
            if (!System.IO.File.Exists(filename)) { return null; }
            return filename;
        }

        /// <summary>
        /// Same lookup pattern, for the adaptive axis base template under data\model.
        /// </summary>
        public static string getAxisTemplateName()
        {
            string targetFolder = Path.Combine(Path.GetDirectoryName(typeof(InfraExtension).Assembly.Location), s_data + "\\" + s_model);
            string filename = Path.Combine(targetFolder, s_axisTemplate);
            if (!System.IO.File.Exists(filename)) { return null; }
            return filename;
        }

        /// <summary>
        /// Looks under data\detail rather than data\model; returns null when the project standards
        /// file is missing.
        /// </summary>
        public static string getProjectStandardsName()
        {
            string targetFolder = Path.Combine(Path.GetDirectoryName(typeof(InfraExtension).Assembly.Location), s_data + "\\" + s_detail);
            string filename = Path.Combine(targetFolder, s_ProjectStandards);
            if (!System.IO.File.Exists(filename)) { return null; }
            return filename;
        }

        /// <summary>
        /// Detail templates and families from here to getDimensionDetailName are resolved under
        /// data\detail, each as a full path or null.
        /// </summary>
        public static string getDetailItemTemplateName()
        {
            string targetFolder = Path.Combine(Path.GetDirectoryName(typeof(InfraExtension).Assembly.Location), s_data + "\\" + s_detail);
            string filename = Path.Combine(targetFolder, s_detailItemTemplate);
            if (!System.IO.File.Exists(filename)) { return null; }
            return filename;
        }
        public static string getHorizontalAlignmentDetailName()
        {
            string targetFolder = Path.Combine(Path.GetDirectoryName(typeof(InfraExtension).Assembly.Location), s_data + "\\" + s_detail);
            string filename = Path.Combine(targetFolder, s_horizontalAlignmentDetail);
            if (!System.IO.File.Exists(filename)) { return null; }
            return filename;
        }
        public static string getStationDetailName()
        {
            string targetFolder = Path.Combine(Path.GetDirectoryName(typeof(InfraExtension).Assembly.Location), s_data + "\\" + s_detail);
            string filename = Path.Combine(targetFolder, s_stationDetail);
            if (!System.IO.File.Exists(filename)) { return null; }
            return filename;
        }
        public static string getElevationPointDetailName()
        {
            string targetFolder = Path.Combine(Path.GetDirectoryName(typeof(InfraExtension).Assembly.Location), s_data + "\\" + s_detail);
            string filename = Path.Combine(targetFolder, s_ElevationPointDetail);
            if (!System.IO.File.Exists(filename)) { return null; }
            return filename;
        }
        public static string getVerticalAlignmentDetailName()
        {
            string targetFolder = Path.Combine(Path.GetDirectoryName(typeof(InfraExtension).Assembly.Location), s_data + "\\" + s_detail);
            string filename = Path.Combine(targetFolder, s_VerticalAlignmentDetail);
            if (!System.IO.File.Exists(filename)) { return null; }
            return filename;
        }

        public static string getVerticalAlignmentTagName()
        {
            string targetFolder = Path.Combine(Path.GetDirectoryName(typeof(InfraExtension).Assembly.Location), s_data + "\\" + s_detail);
            string filename = Path.Combine(targetFolder, s_VerticalAlignmentTag);
            if (!System.IO.File.Exists(filename)) { return null; }
            return filename;
        }

        public static string getGridDetailName()
        {
            string targetFolder = Path.Combine(Path.GetDirectoryName(typeof(InfraExtension).Assembly.Location), s_data + "\\" + s_detail);
            string filename = Path.Combine(targetFolder, s_GridDetail);
            if (!System.IO.File.Exists(filename)) { return null; }
            return filename;
        }

        public static string getDimensionDetailName()
        {
            string targetFolder = Path.Combine(Path.GetDirectoryName(typeof(InfraExtension).Assembly.Location), s_data + "\\" + s_detail);
            string filename = Path.Combine(targetFolder, s_dimensionDetail);
            if (!System.IO.File.Exists(filename)) { return null; }
            return filename;
        }
        /// <summary>
        /// The placement text and reference point families are resolved under data\model, not
        /// data\detail.
        /// </summary>
        public static string getPlacementTextName()
        {
            string targetFolder = Path.Combine(Path.GetDirectoryName(typeof(InfraExtension).Assembly.Location), s_data + "\\" + s_model);
            string filename = Path.Combine(targetFolder, s_PlacementText);
            if (!System.IO.File.Exists(filename)) { return null; }
            return filename;
        }
        public static string getReferencePointName()
        {
            string targetFolder = Path.Combine(Path.GetDirectoryName(typeof(InfraExtension).Assembly.Location), s_data + "\\" + s_model);
            string filename = Path.Combine(targetFolder, s_ReferencePoint);
            if (!System.IO.File.Exists(filename)) { return null; }
            return filename;
        }

        /// <summary>
        /// Every family list getter returns null, not an empty list, when the folder is missing or
        /// holds no .rfa file, so callers must test for null.
        /// </summary>
        public static List<string> getParapetFamilyName()
        {
            List<string> files = getFilesFromData(s_parapet, s_patternFamily);
            if (files.Count < 1) { return null; }
            return files;
        }
        public static List<string> getRailingFamilyNames()
        {
            var files = getFilesFromData(s_railing, s_patternFamily);
            if (files.Count < 1) { return null; }
            return files;
        }

        public static List<string> getProfileFamilyName()
        {
            var files = getFilesFromData(s_superstructure, s_patternFamily);
            if (files.Count < 1) { return null; }
            return files;
        }

        public static List<string> getSubstructureFamilyName()
        {
            var files = getFilesFromData(s_substructure, s_patternFamily);
            if (files.Count < 1) { return null; }
            return files;
        }

        public static List<string> getOtherFamilies()
        {
            var files = getFilesFromData(s_other, s_patternFamily);
            if (files.Count < 1) { return null; }
            return files;
        }

        public static List<string> getGirderReferenceFamilies()
        {
            var files = getFilesFromData(s_girderReference, s_patternFamily);
            if (files.Count < 1) { return null; }
            return files;
        }

        public static List<string> getBeamSystemFamilies()
        {
            var files = getFilesFromData(s_beamsSystem, s_patternFamily);
            if (files.Count < 1) { return null; }
            return files;
        }

        public static List<string> getComponentArrayFamilies()
        {
            var files = getFilesFromData(s_componentArray, s_patternFamily);
            if (files.Count < 1) { return null; }
            return files;
        }
        /// <summary>
        /// Collect files from data/Subdirectory
        /// </summary>
        /// <param name="subdirectory"></param>
        /// <param name="searchPattern"></param>
        /// <returns></returns>
        static List<string> getFilesFromData(string subdirectory, string searchPattern)
        {
            // Builds <assembly folder>\data\<subdirectory>; for example subdirectory "railing"
            // gives ...\data\railing.
            string targetFolder = Path.Combine(Path.GetDirectoryName(typeof(InfraExtension).Assembly.Location), s_data + "\\" + subdirectory);

            return getFiles(targetFolder, searchPattern);
        }
        static List<string> getFiles(string folder, string searchPattern)
        {
            // A missing folder yields an empty list instead of throwing; Directory.GetFiles with
            // AllDirectories would throw for a missing folder.
            if (!Directory.Exists(folder)) { return new List<string>(); }
            var fileEntries = Directory.GetFiles(folder, searchPattern, SearchOption.AllDirectories).ToList();

            return fileEntries;
        }
        #endregion

        #region Methods

        /// <summary>
        ///     Get the working directory
        /// </summary>
        /// <returns></returns>

        public static string getWorkingDirectory(this Document rvtDoc)
        {
            // The working folder is the SiX subfolder of either the temp folder or the folder of
            // the document's main system file, as named by MainSystemPathName.
            string mainFolder;
            // A null document or one never saved (empty PathName) uses the temp folder.
            if(rvtDoc == null || string.IsNullOrEmpty(rvtDoc.PathName))
            {
                mainFolder = Path.GetTempPath();
            }
            else
            {
                var mainCdb = BrareRio.Application.Instance.MainSystemPathName(rvtDoc);
                mainFolder = Path.GetDirectoryName(mainCdb);
            }
            
            string workingDirectory = Path.Combine(mainFolder, s_workingFolder);
            // An existing folder is returned at once; otherwise it is created. If the new folder
            // is not reported as existing, the parent folder is returned instead.
            if (Directory.Exists(workingDirectory)) return workingDirectory;
            var dirInfo = Directory.CreateDirectory(workingDirectory);
            return dirInfo.Exists ? workingDirectory : mainFolder;
        }

        /// <summary>
        /// Resolves through the active UI document, so it needs one to be open. A family document
        /// is passed on as null, so families always work in the temp SiX folder.
        /// </summary>
        public static string getWorkingDirectory(this Autodesk.Revit.ApplicationServices.Application app)
        {
            var uidoc = new UIApplication(app);
            var rvtDoc = uidoc.ActiveUIDocument.Document;

            return getWorkingDirectory(rvtDoc.IsFamilyDocument?null: rvtDoc);
        }
        #endregion
        #region Generic Parameter
        public static string getGenericParameterName(int id)
        {
            return $"UV_{id}";
        }
        public static string getGenericParameterName_U(int id)
        {
            return $"{id}_U";
        }
        public static string getGenericParameterName_V(int id)
        {
            return $"{id}_V";
        }
        #endregion
        #region Family
        /// <summary>
        /// Generate A new Empty Family Document.
        /// The document Must be Saved 
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="familyTemplatePath"></param>
        /// <returns></returns>
        public static Document createAdaptiveFamily(this Autodesk.Revit.ApplicationServices.Application app, string instanceName = null, string familyTemplatePath = null)
        {
            // A blank template path is replaced by the generic model template that
            // Revit.Common.findGenericModelTemplate finds.
            if (string.IsNullOrWhiteSpace(familyTemplatePath))
            {
                familyTemplatePath = Revit.Common.findGenericModelTemplate(app);
            }
            if (!File.Exists(familyTemplatePath))
            {
                // The log names both Revit's template folder and the path tried; the caller gets
                // null.
                Application.Instance.logError($"No valid family template found. templates: {app.FamilyTemplatePath}\nfile:{familyTemplatePath}");
                return null;
            }
            Document rvtEmpty = app.NewFamilyDocument(familyTemplatePath);
            if (rvtEmpty == null)
            {
                Application.Instance.logError($"Cannot create family document.");
                return null;
            }

            string suffix = ".rfa";
            // The file is named after instanceName, or after a new GUID when the name is blank,
            // and placed in the working folder of the active document.
            string filename = Path.Combine(getWorkingDirectory(app), (string.IsNullOrWhiteSpace(instanceName) ? Guid.NewGuid().ToString() : instanceName) + suffix);
            SaveAsOptions saveOptions = new SaveAsOptions();
            // Overwriting lets a repeated instance name reuse the same file; MaximumBackups = 1
            // limits Revit to one backup copy.
            saveOptions.OverwriteExistingFile = true;
            saveOptions.MaximumBackups = 1;

            // Saved at once, so the returned document already has a path on disk; it stays open
            // and is returned to the caller.
            rvtEmpty.SaveAs(filename, saveOptions);
            return rvtEmpty;
        }
        /// <summary>
        /// Like createAdaptiveFamily, but with no default template: a null or missing path is
        /// logged and null is returned. It also returns the saved file path together with the
        /// document.
        /// </summary>
        public static Tuple<string, Document> createFamily(this Autodesk.Revit.ApplicationServices.Application app, string familyName, string familyTemplatePath)
        {
            if (!File.Exists(familyTemplatePath))
            {
                Application.Instance.logError($"No valid family template found. templates: {app.FamilyTemplatePath}\nfile:{familyTemplatePath}");
                return null;
            }
            Document rvtEmpty = app.NewFamilyDocument(familyTemplatePath);
            if (rvtEmpty == null)
            {
                Application.Instance.logError($"Cannot create family document.");
                return null;
            }

            string suffix = ".rfa";
            string filename = Path.Combine(getWorkingDirectory(app), (string.IsNullOrWhiteSpace(familyName) ? Guid.NewGuid().ToString() : familyName) + suffix);
            SaveAsOptions saveOptions = new SaveAsOptions();
            saveOptions.OverwriteExistingFile = true;
            saveOptions.MaximumBackups = 1;

            rvtEmpty.SaveAs(filename, saveOptions);
            return Tuple.Create(filename, rvtEmpty);
        }

        public static ImageSource toImageSource(this System.Drawing.Icon icon)
        {
            // Int32Rect.Empty converts the whole icon, and FromEmptyOptions keeps its own size.
            var imageSource = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            return imageSource;
        }
        /// <summary>
        /// Returns the first symbol id that resolves to a FamilySymbol, so with several types the
        /// choice follows the order of GetFamilySymbolIds.
        /// </summary>
        public static FamilySymbol getFamilySymbol(this Family fam, bool activate = true)
        {
            FamilySymbol symbol = null;
            foreach (var id in fam.GetFamilySymbolIds())
            {
                var sym = fam.Document.getElement<FamilySymbol>(id);
                if (sym == null) { continue; }
                symbol = sym;
                break;
            }
            if (symbol == null)
            {
                Application.Instance.logError("Cannot find any family symbol in document.");
                return null;
            }
            // A symbol that is not active must be activated before instances are placed.
            // Activation changes the document, so it needs an open transaction when it runs.
            if (activate && !symbol.IsActive)
            {
                symbol.Activate();
            }
            return symbol;
        }
        /// <summary>
        /// Matches the symbol name exactly and case-sensitively. When nothing matches, the same
        /// error as the unnamed overload is logged and null is returned.
        /// </summary>
        public static FamilySymbol getFamilySymbol(this Family fam, string name, bool activate = true)
        {
            FamilySymbol symbol = null;
            foreach (var id in fam.GetFamilySymbolIds())
            {
                var sym = fam.Document.getElement<FamilySymbol>(id);
                if (sym == null) { continue; }
                if (sym.Name != name) { continue; }
                symbol = sym;
                break;
            }
            if (symbol == null)
            {
                Application.Instance.logError("Cannot find any family symbol in document.");
                return null;
            }
            if (activate && !symbol.IsActive)
            {
                symbol.Activate();
            }
            return symbol;
        }
        /// <summary>
        /// Activation is off by default. Returns null, not an empty list, when the family has no
        /// resolvable symbol.
        /// </summary>
        public static List<FamilySymbol> getFamilySymbols(this Family fam, bool activate = false)
        {
            List<FamilySymbol> symbols = new List<FamilySymbol>();
            foreach (var id in fam.GetFamilySymbolIds())
            {
                var sym = fam.Document.getElement<FamilySymbol>(id);
                if (sym == null) { continue; }
                if (activate && !sym.IsActive)
                {
                    sym.Activate();
                }
                symbols.Add(sym);
            }
            if (!symbols.Any())
            {
                Application.Instance.logError("Cannot find any family symbol in document.");
                return null;
            }
            return symbols;
        }
        /// <summary>
        /// Families with no symbols add nothing, so this version returns an empty list, never null.
        /// </summary>
        public static List<FamilySymbol> getFamilySymbols(this List<Family> families, bool activate = false)
        {
            List<FamilySymbol> symbols = new List<FamilySymbol>();
            foreach (var fam in families)
            {
                var fams = getFamilySymbols(fam, activate);
                if (fams != null)
                {
                    symbols.AddRange(fams);
                }
            }
            return symbols;
        }


        /// <summary>
        /// Matches a FamilyType to a symbol only by name, so it relies on type names matching
        /// symbol names in the family's manager.
        /// </summary>
        public static FamilyType getFamilyType(this FamilyManager fm, FamilySymbol symbol)
        {
            foreach (var type in fm.Types)
            {
                if ((type as FamilyType).Name == symbol.Name) return (type as FamilyType);
            }
            return null;
        }


        /// <summary>
        /// On success the definition is rewritten to the found symbol (its family name in
        /// ProfileName, its type name and its element id), so a later lookup by id finds it
        /// directly. On failure the definition is left as it was.
        /// </summary>
        public static FamilySymbol setFamilySymbol(this ComponentDefinition definition, List<Family> families)
        {
            var symbol = setFamilySymbol(definition.SymbolId, definition.SymbolName, definition.ProfileName, families);
            if (symbol == null) { return null; }
            definition.ProfileName = symbol.FamilyName;
            definition.SymbolName = symbol.Name;
            definition.SymbolId = symbol.Id.IntegerValue;
            return symbol;
        }

        /// <summary>
        /// Search order: only when both id and name are unset, the first symbol of the family wins.
        /// Otherwise the exact element id comes first and the family/type name pair second.
        /// Example: id 0, name "T1", family "F" skips the first step, finds no id 0, then returns
        /// F's type T1 or null.
        /// </summary>
        public static FamilySymbol getFamilySymbol(int id, string name, string familyName, List<FamilySymbol> symbols)
        {
            // An empty list returns null before any search.
            if (!symbols.Any()) return null;
            FamilySymbol res = null;
            if (id == 0 && name == null)
            {
                res = symbols.FirstOrDefault(f => f.FamilyName == familyName);
            }
            if (res != null) return res;
            res = symbols.FirstOrDefault(sym => sym.Id.IntegerValue == id);
            if (res != null) return res;
            res = symbols.FirstOrDefault(f => f.FamilyName == familyName && f.Name == name);
            return res;
        }
        public static FamilySymbol getFamilySymbol(this ComponentDefinition definition, List<FamilySymbol> symbols)
        {
            // Read-only variant: it uses the same stored id, type name and family name, but
            // nothing is written back to the definition.
            var symbol = getFamilySymbol(definition.SymbolId, definition.SymbolName, definition.ProfileName, symbols);
            return symbol;
        }
        /// <summary>
        /// The document is taken from the first family, so all families are expected to come from
        /// one document.
        /// </summary>
        public static FamilySymbol setFamilySymbol(int id, string name, string familyName, List<Family> families)
        {
            if (!families.Any()) return null;
            Document doc = families.First().Document;
            // A symbol with the stored id is returned even if its family is not in the list.
            FamilySymbol sym = doc.getElement<FamilySymbol>(new ElementId(id));
            if (sym != null)
            {
                return sym;
            }
            ///by family name
            Family family = families.FirstOrDefault(f => f.Name == familyName);
            if (family == null)
            {
                return null;
            }
            // Falls back to the family's first symbol when no type has the name. Neither call
            // activates the symbol.
            FamilySymbol symbol = getFamilySymbol(family, name, false) ?? getFamilySymbol(family, false);
            return symbol;
        }
        /// <summary>
        /// get Preview image for Family
        /// </summary>
        /// <param name="fam"></param>
        /// <param name="name"></param>
        /// <param name="sizeW"></param>
        /// <param name="sizeH"></param>
        /// <returns></returns>
        public static ImageSource getFamilyImage(Family fam, string name = null, int sizeW = 32, int sizeH = 32)
        {
            // With no name the first resolvable symbol is used. With a name only an exact match is
            // used, and if none matches, the overload below logs and returns null.
            FamilySymbol symbol = null;
            foreach (var id in fam.GetFamilySymbolIds())
            {
                var sym = fam.Document.getElement<FamilySymbol>(id);
                if (sym == null) { continue; }
                if (!string.IsNullOrEmpty(name))
                {
                    if (sym.Name != name) { continue; }
                }
                symbol = sym;
                break;
            }
            return getFamilyImage(symbol, sizeW, sizeH);
        }
        /// <summary>
        /// get Preview image for FamilySymbol
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="sizeW"></param>
        /// <param name="sizeH"></param>
        /// <returns></returns>
        public static ImageSource getFamilyImage(FamilySymbol symbol, int sizeW = 32, int sizeH = 32)
        {
            if (symbol == null)
            {
                Application.Instance.logError("Cannot find any family symbol in document.");
                return null;
            }
            // The preview is rendered at sizeW by sizeH pixels, 32 by 32 unless the caller gives
            // other sizes.
            var sizePreview = new System.Drawing.Size(sizeW, sizeH);
            Bitmap image = symbol.GetPreviewImage(sizePreview);
            if (image == null)
            {
                Application.Instance.logError("Cannot get Preview Image for family symbol " + symbol.FamilyName + " - " + symbol.Name);
                return null;
            }
            // Kept outside the try so that the finally block can free the handle even when the
            // conversion throws.
            IntPtr hBitmap = IntPtr.Zero;
            try
            {
                // GetHbitmap creates a GDI handle that is released once the source is built.
                hBitmap = image.GetHbitmap();
                var source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                return source;
            }
            catch (Exception e)
            {
                Application.Instance.logError("Cannot Create BitmapSource for family " + symbol.FamilyName + " - " + symbol.Name + "\n" + e.Message);
                return null;
            }
            finally
            {
                if (hBitmap != IntPtr.Zero)
                {
                    DeleteObject(hBitmap);
                }
                // The Bitmap is disposed in every path, after the BitmapSource has been built from
                // it.
                image.Dispose();
            }
        }

        /// <summary>
        /// Native GDI call that frees the handle made by GetHbitmap; the managed Bitmap does not
        /// free it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Exact, case-sensitive name match; returns null both when the document has no families
        /// and when none matches.
        /// </summary>
        public static Family getFamilies(Document rvtDoc, string familyName)
        {
            var families = rvtDoc.collectElements<Family>();
            if (!families.Any())
            {
                return null;
            }
            return families.FirstOrDefault(fam => fam.Name == familyName);
        }
        /// <summary>
        /// Collect the Families of the given document by category
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        public static List<Family> getFamilies(this Document rvtDoc, BuiltInCategory category)
        {
            var families = rvtDoc.collectElements<Family>();
            if (!families.Any())
            {
                return families;
            }
            // Keeps only loadable families of the category, dropping in-place families and
            // families without a name or category. Example: BuiltInCategory.OST_GenericModel keeps
            // loaded generic model families only.
            return families.Where(fm => fm.FamilyCategory != null && fm.FamilyCategory.Id.IntegerValue == (int)category && !string.IsNullOrEmpty(fm.Name) && !fm.IsInPlace).ToList();
        }

        /// <summary>
        /// Collect the Adaptive Families by number of points 
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="nPts"></param>
        /// <param name="rule"></param>
        /// <returns></returns>
        public static List<Family> getAdaptiveFamilies(this Document rvtDoc, int nPts = 1, Func<int, int, bool> rule = null)
        {
            // By default a family is kept when its number of placement points equals nPts. A rule
            // gets (actual count, nPts); for example (n, k) => n >= k with nPts 2 keeps families
            // with two or more points.
            var families = rvtDoc.collectElements<Family>();
            if (!families.Any())
            {
                return families;
            }
            return families.Where(fm =>
            {
                if (!AdaptiveComponentFamilyUtils.IsAdaptiveComponentFamily(fm) || string.IsNullOrEmpty(fm.Name)) { return false; }
                int n = AdaptiveComponentFamilyUtils.GetNumberOfPlacementPoints(fm);
                return rule == null ? n == nPts : rule(n, nPts);
            }).ToList();
        }
        /// <summary>
        /// Collect adaptive family instances
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="nPts"></param>
        /// <param name="rule"></param>
        /// <returns></returns>
        public static List<FamilyInstance> getAdaptiveFamilyInstances(this Document rvtDoc, int nPts = 1, Func<int, int, bool> rule = null)
        {
            // Same filter as getAdaptiveFamilies, applied to instances; the point count is read
            // from each instance's family.
            var families = rvtDoc.collectElements<FamilyInstance>();
            if (!families.Any())
            {
                return families;
            }
            return families.Where(fm =>
            {
                if (!AdaptiveComponentInstanceUtils.IsAdaptiveComponentInstance(fm) || string.IsNullOrEmpty(fm.Name)) { return false; }
                int n = AdaptiveComponentFamilyUtils.GetNumberOfPlacementPoints(fm.Symbol.Family);
                return rule == null ? n == nPts : rule(n, nPts);
            }).ToList();
        }
        /// <summary>
        /// Collect family instances whose family is view based
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <returns></returns>
        public static List<FamilyInstance> getViewBasedFamilyInstances(this Document rvtDoc)
        {
            // Keeps instances whose family is placed per view, such as detail items.
            var families = rvtDoc.collectElements<FamilyInstance>();
            if (!families.Any())
            {
                return families;
            }
            return families.Where(fm => fm.Symbol.Family.FamilyPlacementType == FamilyPlacementType.ViewBased).ToList();
        }

        /// <summary>
        /// A taken name gets "_" plus the total number of families appended; for example "Deck"
        /// with 12 families in the document becomes "Deck_12". The new name is not checked again.
        /// </summary>
        internal static string makeUniqueFamilyName(this Document revitDoc, string candidate)
        {
            var collected = revitDoc.collectElements<Family>();
            if (collected.Any(gr => gr.Name == candidate))
            {
                candidate = candidate + "_" + collected.Count.ToString();
            }
            return candidate;
        }

        /// <summary>
        /// First replaces characters that are not allowed, then adds " (n)" through makeUniqueName
        /// when needed; for example "A:B" becomes "A-B", and if that exists, "A-B (0)".
        /// </summary>
        internal static string makeUniqueMaterialName(Document revitDoc, string candidate)
        {
            string validMatName = makeValidMaterialName(candidate);
            string uniqueMatName = makeUniqueName<Material>(revitDoc, validMatName);
            return uniqueMatName;
        }
        private static string makeValidMaterialName(string name, string replacement = "-")
        {
            try
            {
                // The forward slash is removed from the set, so it stays in material names.
                var invalidChars = Path.GetInvalidFileNameChars();
                invalidChars = invalidChars.Where(c => c != '/').ToArray();

                string escapedInvalidChars = Regex.Escape(new string(invalidChars));
                escapedInvalidChars = escapedInvalidChars + ";";

                // from Path.GetInvalidFileNameChars(), plus semicolon.
                const string invalidFileNameWin10RegEx =
                    @"([{0}]*\.+$)|([{0}]+)";

                // The first alternative replaces trailing dots, together with any invalid
                // characters just before them. The second replaces each run of invalid characters
                // with one replacement. Example: "a:b;;c." becomes "a-b-c-".
                string invalidFileNameRegEx = string.Format(invalidFileNameWin10RegEx, escapedInvalidChars);

                string output = Regex.Replace(name, invalidFileNameRegEx, replacement);
                return output;
            }
            catch
            {
                // Any regex failure leaves the name unchanged.
                return name;
            }
        }
        #endregion Family

        /// <summary>
        /// Clean working directory and remove all rfa files except GeometryEditor.rfa
        /// </summary>
        /// <param name="rvtDoc"></param>
        internal static void cleanWorkingDirectory(this Document rvtDoc)
        {
            // Errors are logged, not thrown, and one failed delete stops the rest of the loop.
            try
            {
                string workingDirectory = getWorkingDirectory(rvtDoc);
                // The folder is the same one getWorkingDirectory gives, and a null or unsaved
                // document means the temp SiX folder.
                if (!System.IO.Directory.Exists(workingDirectory)) { return; }
                DirectoryInfo info = new DirectoryInfo(workingDirectory);
                // Only files directly in the folder are looked at; subfolders are left alone.
                var files = info.GetFiles();
                foreach (var f in files)
                {
                    if (f.IsReadOnly) continue;
                    // The extension test is case-sensitive, so a file ending in ".RFA" is kept.
                    if (f.Extension != ".rfa") continue;
                    // Files that GeometryEditor.isGeometryEditor recognises by name are kept, as
                    // are read-only files.
                    if (GeometryEditor.isGeometryEditor(f.Name)) { continue; }
                    f.Delete();
                }
            }
            catch (Exception e)
            {
                Application.Instance.logError($"Cannot clean Working Directory: {e.Message}");
            }
        }

        /// <summary>
        /// Collect view based families in document
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <returns></returns>
        public static List<Family> getViewBasedFamilies(Document rvtDoc)
        {
            var families = rvtDoc.collectElements<Family>();
            if (!families.Any())
            {
                return families;
            }
            return families.Where(fm => fm.FamilyPlacementType == FamilyPlacementType.ViewBased).ToList();
        }

        /// <summary>
        ///  Generate Instance by given a Loadable Adaptive Component Family Name
        ///  if updateElements = true , then  
        ///   the first instance is at origin and has no rotation will updated.
        /// </summary>
        /// <param name="revitDoc"></param>
        /// <param name="aComponentName"></param>
        /// <param name="updateElements"></param>
        /// <returns></returns>
        public static FamilyInstance createParametricAdaptiveComponent(Document revitDoc, string aComponentName, bool updateElements = false)
        {
            // Loads the family through FamilyDocumentManager and uses its first resolvable symbol,
            // activated if needed; this changes the document, so it needs an open transaction.
            var fm = new FamilyDocumentManager();
            Family family = fm.loadIntoDocument(revitDoc, aComponentName);
            if (family == null)
            {
                Application.Instance.logError("Cannot load family in document.");
                return null;
            }
            FamilySymbol symbol = null;
            foreach (var id in family.GetFamilySymbolIds())
            {
                var sym = revitDoc.getElement<FamilySymbol>(id);
                if (sym == null) { continue; }
                symbol = sym;
                break;
            }
            if (symbol == null)
            {
                Application.Instance.logError("Cannot find any family symbol in document.");
                return null;
            }
            if (!symbol.IsActive)
            {
                symbol.Activate();
            }
            FamilyInstance instance = null;
            // Reuse mode: an existing instance at the origin with zero rotation is returned
            // unchanged. Otherwise the first instance is moved to the origin and turned until its
            // axes match the world axes, so no duplicate is created.
            if (updateElements)///Reset any first instance at origin and zero rotation
            {
                var instances = Revit.Common.collectInstances(symbol);
                instance = instances.FirstOrDefault(it =>
                 {
                     LocationPoint locPoint = (it.Location as LocationPoint);
                     return locPoint.Rotation.isZero() && locPoint.Point.IsZeroLength();
                 });
                if (instance == null && instances.Any())
                {
                    instance = instances.FirstOrDefault();
                    LocationPoint locPoint0 = (instance.Location as LocationPoint);
                    // Moving by the negated location point brings the instance to the origin
                    // before the axes are aligned.
                    locPoint0.Move(-locPoint0.Point);
                    var xForm = instance.GetTransform();

                    //Rotate the component X-axis aligned
                    var a1 = xForm.BasisX.AngleTo(Transform.Identity.BasisX);
                    if (!a1.isEqual(0, 0.0001))
                    {
                        var v1 = xForm.BasisX.CrossProduct(Transform.Identity.BasisX);
                        // A zero cross product here means the axes point in opposite directions,
                        // since the zero-angle case was skipped. The turn of pi then goes about
                        // BasisZ instead; for example BasisX = (-1,0,0) flips about Z.
                        if (v1.IsZeroLength())
                        {
                            v1 = xForm.BasisZ;
                        }
                        locPoint0.Rotate(Line.CreateBound(xForm.Origin, xForm.Origin + v1), a1);
                        xForm = instance.GetTransform();
                    }
                    //Rotate the component Y-axis aligned

                    var a2 = xForm.BasisY.AngleTo(Transform.Identity.BasisY);
                    // Once X is aligned, the Y turn uses the same method; when Y points opposite
                    // to world Y, it turns about BasisX, which keeps the aligned X axis fixed.
                    if (!a2.isEqual(0, 0.0001))
                    {
                        var v2 = xForm.BasisY.CrossProduct(Transform.Identity.BasisY);
                        if (v2.IsZeroLength())
                        {
                            v2 = xForm.BasisX;
                        }
                        locPoint0.Rotate(Line.CreateBound(xForm.Origin, xForm.Origin + v2), a2);
                        xForm = instance.GetTransform();
                    }
                    //Rotate the component Z-axis aligned
                    var a3 = xForm.BasisZ.AngleTo(Transform.Identity.BasisZ);
                    // The last Z turn, with BasisY as the fallback axis for opposite directions.
                    // The tolerance 0.0001 is in radians, as returned by AngleTo.
                    if (!a3.isEqual(0, 0.0001))
                    {
                        var v3 = xForm.BasisZ.CrossProduct(Transform.Identity.BasisZ);
                        if (v3.IsZeroLength())
                        {
                            v3 = xForm.BasisY;
                        }
                        locPoint0.Rotate(Line.CreateBound(xForm.Origin, xForm.Origin + v3), a3);
                    }
                }
            }
            if (instance == null)// Create if No Instance
            {
                // Created at the origin with StructuralType.UnknownFraming, through FamilyCreate
                // in a family document and through Create in a project.
                instance = revitDoc.IsFamilyDocument ? revitDoc.FamilyCreate.NewFamilyInstance(XYZ.Zero, symbol, StructuralType.UnknownFraming) : revitDoc.Create.NewFamilyInstance(XYZ.Zero, symbol, StructuralType.UnknownFraming);
            }
            return instance;
        }

        /// <summary>
        /// Generate Loadable Profile Family from given Family
        /// Return the Saved Family File Path
        /// </summary>
        /// <param name="app"></param>
        /// <param name="fam"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string generateLoadableProfile(this Autodesk.Revit.ApplicationServices.Application app, Family fam, string filename = null)
        {
            // By default the file is <working folder>\<family name>.rfa.
            if (string.IsNullOrEmpty(filename))
            {
                string suffix = ".rfa";
                filename = Path.Combine(getWorkingDirectory(app), fam.Name) + suffix;
            }
            try
            {
                var fm = new FamilyDocumentManager();
                // Opens the family for editing through FamilyDocumentManager, saves a copy over
                // any existing file, then closes the opened family document without saving it.
                var rvtFam = fm.editFamily(fam.Document, fam);

                SaveAsOptions saveOptions = new SaveAsOptions();
                saveOptions.OverwriteExistingFile = true;
                saveOptions.MaximumBackups = 1;

                rvtFam.SaveAs(filename, saveOptions);
                rvtFam.Close(false);
            }
            catch
            {
                // Any failure while editing or saving is logged and gives null instead of a path.
                Application.Instance.logError($"Cannot generate loadable family document.");
                filename = null;
            }
            return filename;
        }
        #region Curve
        /// <summary>
        /// Set Graphic Style Id to Given Curve Member
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="id"></param>
        public static void setGraphicsStyle(this IGeoCurve axis, ElementId id)
        {
            // A null or invalid style id does nothing. Only PolyCurve and RvtCurve axes are
            // styled; other IGeoCurve kinds are left unchanged.
            if (id == null || id == ElementId.InvalidElementId) { return; }
            if (axis is PolyCurve curve)
            {
                curve.Curves.ForEach(cv => cv.SetGraphicsStyleId(id));
            }
            else if (axis is RvtCurve rvt)
            {
                rvt.BaseCurve.SetGraphicsStyleId(id);
            }
        }
        /// <summary>
        /// Set Graphic Style Id to Given Curve Member
        /// </summary>
        /// <param name="curves"></param>
        /// <param name="id"></param>
        public static void setGraphicsStyle(IEnumerable<Curve> curves, ElementId id)
        {
            // Same null and invalid id rule as the axis overload, applied to every curve.
            if (id == null || id == ElementId.InvalidElementId) { return; }
            curves.ForEach(cv => cv.SetGraphicsStyleId(id));
        }

        #endregion
        /// <summary>
        /// Screen for GridTypes
        /// </summary>
        /// <param name="revitDoc"></param>
        /// <returns></returns>
        public static List<GridType> findGridTypes(Document revitDoc)
        {
            List<GridType> gridTypesInDoc = new List<GridType>();

            FilteredElementCollector collector = new FilteredElementCollector(revitDoc);
            // WhereElementIsElementType keeps type elements only, not placed grids.
            collector.OfClass(typeof(GridType)).WhereElementIsElementType();

            foreach (GridType gridType in collector)
            {
                if (gridType != null)
                {
                    gridTypesInDoc.Add(gridType);
                }
            }

            return gridTypesInDoc;
        }
        /// <summary>
        /// Make Unique Name for Given Revit Element
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="revitDoc"></param>
        /// <param name="baseName"></param>
        /// <param name="collected"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string makeUniqueName<T>(this Document revitDoc, string baseName, List<T> collected = null, int? index = null) where T : Element
        {
            // The names are collected once and passed down each recursion. The first clash adds "
            // (0)", since null + 1 is null and ?? turns it into 0. Example: "Plan" and "Plan (0)"
            // taken gives "Plan (1)".
            var gridTypes = collected ?? revitDoc.collectElements<T>();
            string candidate = index.HasValue ? $"{baseName} ({index})" : baseName;
            if (gridTypes.Any(gr => gr.Name == candidate))
            {
                return makeUniqueName<T>(revitDoc, baseName, gridTypes, index + 1 ?? 0);
            }
            return candidate;
        }
        /// <summary>
        /// Make Unique Name for a view
        /// </summary>
        /// <param name="revitDoc"></param>
        /// <param name="candidate"></param>
        /// <returns></returns>
        public static string makeUniqueViewName(this Document revitDoc, string candidate)
        {
            // Uniqueness is checked against every View, whatever its type.
            return makeUniqueName<View>(revitDoc, candidate);
        }
        /// <summary>
        /// Create a new drafting View
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static ViewDrafting createDraftingView(this Document rvtDoc, string name)
        {
            // Returns null when the document has no drafting view family type. Creation changes
            // the document, so it needs a transaction.
            var vfts = ViewHelper.getViewFamilyTypes(rvtDoc);
            if (!vfts.ContainsKey(ViewFamily.Drafting))
            {
                return null;
            }
            var view = ViewDrafting.Create(rvtDoc, vfts[ViewFamily.Drafting].Id);
            if (view == null) { return null; }
            // The name is made unique only among drafting views.
            view.Name = makeUniqueName<ViewDrafting>(rvtDoc, name);
            return view;
        }
        /// <summary>
        /// Create a new key schedule for the given category
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="category"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static ViewSchedule createKeySchedule(Document rvtDoc, BuiltInCategory category, string name)
        {
            // A key schedule for the given category; its name is made unique among ViewSchedule
            // elements.
            var schedule = ViewSchedule.CreateKeySchedule(rvtDoc, new ElementId(category));
            if (schedule == null) { return null; }
            schedule.Name = makeUniqueName<ViewSchedule>(rvtDoc, name);
            return schedule;
        }
        /// <summary>
        /// Create a new plan View
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="levelId"></param>
        /// <param name="name"></param>
        /// <param name="direction"></param>
        /// <param name="vftype"></param>
        /// <returns></returns>
        public static ViewPlan createPlanView(this Document rvtDoc, ElementId levelId, string name, PlanViewDirection direction = PlanViewDirection.Down, ViewFamilyType vftype = null)
        {
            // A missing type, or one that is not a floor plan type, is replaced by the document's
            // floor plan type from ViewHelper.
            if (vftype == null || vftype.ViewFamily != ViewFamily.FloorPlan)
            {
                var vfts = ViewHelper.getViewFamilyTypes(rvtDoc);
                if (!vfts.ContainsKey(ViewFamily.FloorPlan))
                {
                    return null;
                }
                vftype = vfts[ViewFamily.FloorPlan];
                // When that type looks the other way, a similar type with the requested direction
                // is used; if there is none, the type is duplicated under a unique name such as
                // "<family name>_Up".
                if (vftype.PlanViewDirection != direction)
                {
                    ViewFamilyType type = null;
                    foreach (var id in vftype.GetSimilarTypes())
                    {
                        var vf = rvtDoc.getElement<ViewFamilyType>(id);
                        if (vf == null) { continue; }
                        if (vf.PlanViewDirection != direction) { continue; }
                        type = vf;
                        break;
                    }
                    // Duplicating only copies the type. Nothing shown sets the copy's
                    // PlanViewDirection, so the copy keeps the direction of the type it came from.
                    vftype = type ?? vftype.Duplicate(makeUniqueName<ViewFamilyType>(rvtDoc, $"{vftype.FamilyName}_{direction.ToString()}")) as ViewFamilyType;
                }
            }
            // A duplicate that cannot be cast to ViewFamilyType ends here with null.
            if (vftype == null) { return null; }
            var view = ViewPlan.Create(rvtDoc, vftype.Id, levelId);
            if (view == null) { return null; }
            // The name is made unique among plan views; the view is placed on the given level.
            view.Name = makeUniqueName<ViewPlan>(rvtDoc, name);
            return view;
        }
        
        /// <summary>
        /// Collect ViewFamilyType in document by ViewFamily type
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="family"></param>
        /// <returns></returns>
        public static List<ViewFamilyType> getViewFamilyTypes(Document doc, ViewFamily family)
        {
            // Also returns type elements only, one per view family type that matches.
            var lst = new List<ViewFamilyType>();
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfClass(typeof(ViewFamilyType));
            foreach (ViewFamilyType vf in collector)
            {
                if (vf.ViewFamily != family) { continue; }
                lst.Add(vf);
            }
            return lst;
        }
        public static Level getorCreateLevel(this Document rvtDoc, double elevation)
        {
            var levels = rvtDoc.collectElements<Level>();
            // Matches an existing level with a tolerance of 1e-08 internal length units; otherwise
            // a new level is created, which needs an open transaction.
            var level = levels.FirstOrDefault(lv => lv.Elevation.isEqual(elevation, 1e-08));
            if(level == null)
            {
                level = Level.Create(rvtDoc, elevation);
            }
            return level;
        }
        /// <summary>
        /// Transfer Project Parameters from one documents to another
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public static void transferProjectParameters(Document source, Document target)
        {
            // Only parameters whose names start with BrareRio are copied.
            var parameters = source.collectElements<ParameterElement>().Where(it => it.Name.StartsWith("BrareRio"));
            // Copies are made with the identity transform, and a name clash keeps the target's
            // element.
            CopyPasteOptions copyOptions = new CopyPasteOptions();
            copyOptions.SetDuplicateTypeNamesHandler(new CopyElementsNamesHandler());
            ElementTransformUtils.CopyElements(source, parameters.Select(e => e.Id).ToList(), target, Transform.Identity, copyOptions);
        }
        public static List<ElementId> transferElevationParameters(Document source, Document target, List<string> paramIndexes)
        {
            // Candidates are all parameters with the elevation prefix, so names such as
            // BrareRio_Elevation_Point_Id and BrareRio_Elevation_Axis are among them as well, as
            // the ids "Point_Id" and "Axis".
            var parameters = source.collectElements<ParameterElement>().Where(it => it.Name.StartsWith("BrareRio_Elevation_"));
            CopyPasteOptions copyOptions = new CopyPasteOptions();
            copyOptions.SetDuplicateTypeNamesHandler(new CopyElementsNamesHandler());
            // The id is the name with the prefix removed; for example "BrareRio_Elevation_3" gives
            // "3".
            var paramList = parameters.Select(it => new { id = it.Name.Replace("BrareRio_Elevation_", ""), e = it }).ToList();
            var elementIds = paramList.Where(it => paramIndexes.Contains(it.id)).Select(it => it.e.Id).ToList();
            // All or nothing: null is returned unless the number of matched parameters equals the
            // number of requested indexes, and nothing is copied. Example: asking for "1","2","5"
            // when only _1 and _2 exist copies nothing.
            if(!elementIds.Any() || elementIds.Count() != paramIndexes.Count)
            {
                return null;
            }
            // Returns the ids of the new elements in the target document.
            var copiedElements = ElementTransformUtils.CopyElements(source, elementIds, target, Transform.Identity, copyOptions);
            return copiedElements.ToList();
        }
        public static ElementId transferParameter(Document source, Document target, string name)
        {
            // The first exact name match only; null when the source has no such parameter.
            var parameters = source.collectElements<ParameterElement>().FirstOrDefault(it => it.Name == name);
            if (parameters == null) { return null; }
            CopyPasteOptions copyOptions = new CopyPasteOptions();
            copyOptions.SetDuplicateTypeNamesHandler(new CopyElementsNamesHandler());
            var copiedElements = ElementTransformUtils.CopyElements(source, new List<ElementId> { parameters.Id }, target, Transform.Identity, copyOptions);
            return copiedElements.FirstOrDefault();
        }
        /// <summary>
        /// Transfer the elevation point id parameter to another document
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static ElementId transferElevationPointIdParameter(Document source, Document target) {
            // Wrapper over transferParameter with a fixed parameter name; returns null when the
            // source has no parameter of that name.
            return transferParameter(source, target, "BrareRio_Elevation_Point_Id");
        }
        /// <summary>
        /// Transfer the elevation axis parameter to another document
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static ElementId transferElevationAxisParameter(Document source, Document target)
        {
            return transferParameter(source, target, "BrareRio_Elevation_Axis");
        }
        /// <summary>
        /// Class that filter selection to allow just one the given type of elements
        /// </summary>
        /// <typeparam name="T"></typeparam>
        internal class GeneralElementSelectionFilter<T> : ISelectionFilter where T : Element
        {
            /// <summary>
            /// Filter for Element of Type T
            /// </summary>
            /// <param name="elem"></param>
            /// <returns></returns>
            public bool AllowElement(Element elem)
            {
                if (elem == null) return false;
                return elem is T;
            }
            /// <summary>
            /// Allow all References
            /// </summary>
            /// <param name="r"></param>
            /// <param name="p"></param>
            /// <returns></returns>
            public bool AllowReference(Reference r, XYZ p)
            {
                // Every reference is allowed, so AllowElement alone decides what can be picked.
                return true;
            }
        }
        /// <summary>
        /// UI Point Selection
        /// </summary>
        /// <param name="uiDoc"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static XYZ SelectPoint(UIDocument uiDoc, string message = "")
        {
            Reference pickedRef;
            // PickObject throws when the user cancels, and that case returns null like any other
            // error.
            try
            {
                pickedRef = uiDoc.Selection.PickObject(ObjectType.PointOnElement, message);
            }
            catch (Exception)
            {
                return null;
            }
            // The world point of the pick, or null when the reference has none.
            return (pickedRef?.GlobalPoint);
        }
        /// <summary>
        /// UI Select a single Element 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="uiDoc"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static T SelectElement<T>(UIDocument uiDoc, string message) where T : Element
        {
            // Single-pick mode; null on cancel or error, and also null when the picked element is
            // not a T.
            var sel = UISelect<T>(uiDoc, message, true);
            if (sel == null)
            {
                return null;
            }
            return sel.FirstOrDefault();
        }
        /// <summary>
        /// UI Select Elements
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="uiDoc"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static List<T> SelectElements<T>(UIDocument uiDoc, string message) where T : Element
        {
            // Multiple selection; null on cancel or error, otherwise the list of picked elements
            // that are T.
            return UISelect<T>(uiDoc, message, false);
        }
        /// <summary>
        /// UI Select Elements
        /// </summary>
        /// <param name="uiDoc"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static List<Element> SelectElements(UIDocument uiDoc, string message)
        {
            // Non-generic form with no filter, so any element can be picked.
            return UISelect<Element>(uiDoc, message, false);
        }
        /// <summary>
        /// UI Select Element
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="uiDoc"></param>
        /// <param name="message"></param>
        /// <param name="single"></param>
        /// <returns></returns>
        private static List<T> UISelect<T>(UIDocument uiDoc, string message, bool single) where T : Element
        {
            var lst = new List<T>();
            IList<Reference> references = null;
            try
            {
                // Filtering for Element itself would allow everything, so no filter is passed.
                var filter = typeof(T) == typeof(Element) ? null : new GeneralElementSelectionFilter<T>();
                if (single)
                {
                    Reference reft = uiDoc.Selection.PickObject(ObjectType.Element, filter, message);
                    if (reft != null)
                    {
                        references = new List<Reference> { reft };
                    }
                    
                }
                else
                {
                    // Multiple picks go through SelectionAssistant, which is disposed when the
                    // pick is done.
                    using (var assistant = new SelectionAssistant(uiDoc))
                    {
                        references = assistant.PickObjects(ObjectType.Element, filter, message, true);///multiple select
                    }
                }
            }
            catch (Exception)
            {
                // A cancel or any exception gives null, not an empty list, so callers can tell a
                // cancel apart from an empty pick.
                return null;
            }
            if (references == null) { return null; }
            foreach (var re in references)
            {
                // References that do not resolve to a T are skipped without any message.
                T elem = uiDoc.Document.getElement<T>(re);
                if (elem != null)
                {
                    lst.Add(elem);
                }
            }
            return lst;
        }
        /// <summary>
        /// Class that filter selection to allow just one the given type and given references of elements
        /// </summary>
        private class PlacementSelectionFilter : ISelectionFilter
        {
            /// <summary>
            /// Limits a pick to one axis element and to the kinds of references allowed on it.
            /// </summary>
            private ElementId m_axisId;
            private HashSet<ElementReferenceType> m_validReferences;
            public PlacementSelectionFilter(ElementId axisId, bool pointOnAxis = false)
            {
                this.m_axisId = axisId;
                // Surfaces are always allowed; edges and lines (LINEAR) only when pointOnAxis is
                // set.
                m_validReferences = new HashSet<ElementReferenceType> { ElementReferenceType.REFERENCE_TYPE_SURFACE };
                if (pointOnAxis)
                {
                    m_validReferences.Add(ElementReferenceType.REFERENCE_TYPE_LINEAR);
                }
            }
            /// <summary>
            /// Filter for Element of Same Id
            /// </summary>
            /// <param name="elem"></param>
            /// <returns></returns>
            public bool AllowElement(Element elem)
            {
                if (elem == null) return false;
                // Compares integer values, so any ElementId with the same value counts as the same
                // element.
                return elem.Id.IntegerValue == m_axisId.IntegerValue;
            }
            public bool AllowReference(Reference r, XYZ p)
            {
                return r != null && m_validReferences.Contains(r.ElementReferenceType);
            }
        }
        /// <summary>
        /// UI Select a placement location from Given Axis Geometry, Input Axis and Axis Id
        /// </summary>
        /// <param name="uiDoc"></param>
        /// <param name="axisId"></param>
        /// <param name="axis"></param>
        /// <param name="axisGeo"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static Placement SelectPlacement(UIDocument uiDoc, ElementId axisId, Axis axis, Curve3d axisGeo, string message = "")
        {
            Reference pickedRef;
            try
            {
                bool pointOnAxis = false;
                var axisElement = uiDoc.Document.getElement(axisId);
                if(axisElement != null)
                {
                    var data = AxisModeler.readSupplementaryAxisData(axisElement);
                    if(data != null)
                    {
                        // Axes whose supplementary data says no placement representation is built
                        // can be picked on the axis line itself. Axes without such data allow
                        // surfaces only.
                        pointOnAxis = !data.CreatePlacementRepresentation;
                    }
                }
                var filter = new PlacementSelectionFilter(axisId, pointOnAxis);
                pickedRef = uiDoc.Selection.PickObject(ObjectType.PointOnElement, filter, message);
            }
            catch (Exception)
            {
                return null;
            }
            if (pickedRef == null || pickedRef.GlobalPoint == null) { return null; }

            var elem = uiDoc.Document.getElement(pickedRef);
            if(elem == null) { return null; }
            // s receives the axis parameter; t is needed by intersectWith but is not used
            // afterwards.
            double s = 0.0f, t = 0.0f;

            var p = pickedRef.GlobalPoint.ToPoint();
            var reftype = pickedRef.ElementReferenceType;
            // Picking a planar face cuts the axis with the face's infinite plane. If there is no
            // intersection, or the pick was on an edge or line, the axis parameter nearest the
            // picked point is used instead.
            if(elem.GetGeometryObjectFromReference(pickedRef) is Autodesk.Revit.DB.PlanarFace face)
            {
                InfinitePlane plane = new InfinitePlane(face.Origin.ToPoint(), face.FaceNormal.ToVector());
                if (!axisGeo.intersectWith(plane, ref s,ref t))
                {
                    s = axisGeo.getParamAtPoint(p);
                }
            }
            else
            {
                s = axisGeo.getParamAtPoint(p);
            }
            // Returns the placement whose station is closest to s; for example stations 0, 25 and
            // 50 with s = 31 give the one at 25.
            var pt = axis.placements.MinBy(pl => System.Math.Abs(pl.station - s));
            return pt;
        }

        public static List<Element> getGeometricElements(Document rvtDoc, View view = null)
        {
            // Defaults to the active view. Geometry is read with options bound to that view, so
            // elements with nothing drawn in it are dropped.
            view = view ?? rvtDoc.ActiveView;
            var elementsInView = Filtering.getElementsInView(rvtDoc, view);
            var op = new Autodesk.Revit.DB.Options{View = view};
            List<Element> geoInView = elementsInView.Where(e =>
            {
                GeometryElement geomE = e.get_Geometry(op);
                return geomE != null && geomE.Any();
            }).ToList();
            return geoInView;
        }

        /// <summary>
        /// Collect view based Family in Document
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public static Family getViewBasedFamily(this Document rvtDoc, string location)
        {
            // Searches only the view-based families for the name; a family with that name that is
            // not view-based is not found here, so loading from the file is tried.
            return getOrLoadFamily(rvtDoc, location, getViewBasedFamilies);
        }
        /// <summary>
        /// Collect the Family in document
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public static Family getOrLoadFamily(this Document rvtDoc, string location)
        {
            // Searches all families before loading.
            return getOrLoadFamily(rvtDoc, location, doc => doc.collectElements<Family>());
        }
        static Family getOrLoadFamily(Document rvtDoc, string location, System.Func<Document, List<Family>> collectFamilies)
        {
            // The file name without extension is the expected family name; for example
            // "...\BrareRio_Detail_Grid.rfa" gives "BrareRio_Detail_Grid". A blank path is logged
            // and gives null.
            if (string.IsNullOrEmpty(location))
            {
                Application.Instance.logError("Cannot find default detail family.");
                return null;
            }
            var families = collectFamilies.Invoke(rvtDoc);
            var famName = Path.GetFileNameWithoutExtension(location);
            Family fam = families.FirstOrDefault(fm => fm.Name == famName);
            if (fam != null) { return fam; }
            var fm = new FamilyDocumentManager();
            // Loaded from the file only when no family with that name is present; a failed load is
            // logged and gives null.
            fam = fm.loadIntoDocument(rvtDoc, location);
            if (fam == null)
            {
                Application.Instance.logError("Cannot load detail family in document.");
            }
            return fam;
        }

        /// <summary>
        /// Encode ASCII string to int for creation parameter
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static int encodeASCII(this string code)
        {
            // Reads the first four ASCII bytes as an Int32, padding shorter strings with zero
            // bytes. On a little-endian machine "AB" gives 65 + 66 × 256 = 16961. Characters after
            // the fourth are ignored, and characters outside ASCII become '?'. A null string
            // throws inside the try and gives 0.
            int res = 0;/// 0 mean no id
            try
            {
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(code);
                if(bytes.Length < 4)
                {
                    Array.Resize(ref bytes, 4);
                }
                res = BitConverter.ToInt32(bytes, 0);
            }
            catch
            {
                Application.Instance.logError("Cannot encode AxisId " + code);
                res = 0;
            }
            return res;
        }
        public static int packASCII(string code)
        {
            // Packs the code with BrarerioInterface.packId; any exception is logged and 0 is
            // returned.
            int res = 0;/// 0 mean no id
            try
            {
                res = BrarerioInterface.packId(code);
            }
            catch
            {
                Application.Instance.logError("Cannot encode AxisId " + code);
                res = 0;
            }
            return res;
        }
        /// <summary>
        /// Encode alphanumeric to int for creation parameter
        /// <see cref="decodeAxisId(int)"/>
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static int encodeAxisId(this string code)
        {
            // Blank codes and codes longer than four characters give 0, the value for "no id",
            // without calling packASCII.
            if(string.IsNullOrWhiteSpace(code) || code.Length > 4)
            {
                return 0;
            }

            return packASCII(code);
        }
        /// <summary>
        /// Decode int id to string 
        ///  and <see cref="encodeAxisId(string)"/>
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string decodeAxisId(this int code)
        {
            // Zero and negative codes give an empty string.
            if(code <= 0) { return string.Empty; }
            string id = string.Empty;
            try
            {
                id = BrarerioInterface.unpackString(code);
                // Spaces are removed from the unpacked text, so a code padded with spaces comes
                // back short; for example "A" padded to "A   " returns "A".
                id = id.Replace(" ","");

            }
            catch
            {
                Application.Instance.logError($"Cannot decode AxisId {code}");
                id = string.Empty;
            }
            // Results longer than four characters are rejected with an empty string, the same
            // limit encodeAxisId sets.
            if(id.Length > 4)
            {
                return string.Empty;
            }
            return id;
        }
        /// <summary>
        /// Make a valid variable name <see cref="BrarerioInterface.IsValidVariableName(string)"/>
        /// </summary>
        /// <param name="candidate"></param>
        /// <returns></returns>
        public static string MakeValidVariableName(string candidate)
        {
            if (BrarerioInterface.IsValidVariableName(candidate))
            {
                return candidate;
            }
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("^([A-Za-z]+[A-Za-z0-9_]{0,15})$");
            // Checks one character at a time against a pattern that must start with a letter, so
            // only ASCII letters and digits from the first 16 characters survive; underscores and
            // other signs are dropped. Example: "1st span-A" gives "1stspanA". If
            // BrarerioInterface still rejects the result, an empty string is returned.
            string valide = new string(candidate.Take(16).Where(s => char.IsDigit(s) || reg.IsMatch(s.ToString())).ToArray());
            if (BrarerioInterface.IsValidVariableName(valide))
            {
                return valide;
            }
            return string.Empty;
        }
        /// <summary>
        /// Get the Property Title from resource file
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string GetPropertyTitle(string id)
        {
            // Looks the id up in the shared InfraResources provider.
            return InfraResources.Instance.Provider.GetString(id);
        }
        /// <summary>
        /// Get the property title from property descriptor <see cref="PropertyContext"/> from resource file
        /// </summary>
        /// <param name="descriptor"></param>
        /// <returns></returns>
        public static string GetPropertyTitle(this PropertyDescriptor descriptor)
        {
            if (descriptor == null) { return null; }
            // Uses the id of the first PropertyContext attribute; a property without one gives
            // null.
            var attrs = descriptor.Attributes.OfType<PropertyContext>();
            if (attrs == null || !(attrs.Any())) { return null; }
            PropertyContext attr = attrs.First();
            return InfraExtension.GetPropertyTitle(attr.Id);
        }
        /// <summary>
        /// Get the <see cref="Enum" /> Name from Resource
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string GetEnumLabel(string id)
        {
            // Resource keys carry the prefix "SIX_ENUM_LABEL_"; for example id "X" is looked up as
            // "SIX_ENUM_LABEL_X".
            return InfraResources.Instance.Provider.GetString("SIX_ENUM_LABEL_" + id);
        }
        public static T? GetEnumFromLabel<T>(string source) where T : struct
        {
            // For each enum value the key is <enum type name>_<name from EnumNames.declaredName>.
            // The first value whose label equals source exactly is returned, or null when none
            // does.
            foreach (T e in Enum.GetValues(typeof(T)))
            {
                string v = InfraExtension.GetEnumLabel($"{typeof(T).Name}_{EnumNames.declaredName((Enum)(object)e)}");
                if (source == v) { return e; }
            }
            return null;
        }

        /// <summary>
        /// Get Display Name for Axis retrieving from Model helper
        /// </summary>
        /// <param name="axis"></param>
        /// <returns></returns>
        public static string getAxisName(this Axis axis)
        {
            // The decoded short id is preferred; the axis uid is used only when decoding gives
            // nothing.
            var idstr = decodeAxisId(axis.id);
            if (!string.IsNullOrWhiteSpace(idstr))
            {
                return idstr;
            }
            return axis.uid;
        }
        /// <summary>
        /// Get a Valid name for a new Axis
        /// </summary>
        /// <param name="rvtDoc"></param>
        /// <returns></returns>
        public static string getNewAxisName(this Document rvtDoc)
        {
            var alpha = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
            var directshapes = rvtDoc.collectElements<DirectShape>();
            var alignNames = (directshapes.Select(ds =>
            {
                // Only DirectShapes with the add-in's application id and the axis data id are read
                // as axes; others give null and are filtered out.
                if(ds.ApplicationId != StructuralHelper.s_AppID ||  ds.ApplicationDataId != AxisFactory.GeoID)                 { return null; }
                var axis = AxisModeler.readAxisData(ds);
                if (axis == null) { return null; }
                return getAxisName(axis);
            }).Where(s => !string.IsNullOrEmpty(s))).ToList();
            // Tries A to Z, then A1 to Z1, and so on. For example, when all single letters are
            // taken the result is "A1". The suffix 1000 is the last one tried; after it an empty
            // string is returned.
            int j = 0;
            while (true)
            {
                foreach (char ch in alpha)
                {
                    string candidate = j == 0 ? ch.ToString() : $"{ch}{j}";
                    if (!alignNames.Any(name => name == candidate))
                    {
                        return candidate;
                    }
                }
                if (j == 1000)
                {
                    return string.Empty;
                }
                ++j;
            }
        }
        public static string getNewGirderSystemName(Document rvtDoc,string axisId = null)
        {
            var directshapes = rvtDoc.collectElements<DirectShape>();
            var alignNames = (directshapes.Select(ds =>
            {
                // Existing names are read from DirectShapes with the add-in's application id and
                // the girder system data id.
                if (ds.ApplicationId != StructuralHelper.s_AppID || ds.ApplicationDataId != "GirderSystem_SiX") { return null; }
                var axis = GirderSystem.ReadGirderSytemData(ds);
                if (axis == null) { return null; }
                return axis.Name;
            }).Where(s => !string.IsNullOrEmpty(s))).ToList();
            
            // Counts up from 0 until a name is free: "0", "1", ... without an axis, or
            // "<axisId>.0", "<axisId>.1", ... with one. For example axisId "A" with "A.0" taken
            // gives "A.1". The count has no upper limit.
            int j = 0;
            while (true)
            {
                string candidate = string.IsNullOrEmpty(axisId)? j.ToString(): $"{axisId}.{ j }";
                if (!alignNames.Any(name => name == candidate))
                {
                    return candidate;
                }
                ++j;
            }
        }
        /// <summary>
        /// Get the distance position for given location raised by station in local convention. 
        /// Retruns a Tuple of integer for kilometer or milles and double for internal distance (feet or meter) 
        /// </summary>
        /// <param name="start"></param>
        /// <param name="station"></param>
        /// <returns></returns>
        public static (int km, double internalDistance) defineStationMembers(this int start, double station, Autodesk.Revit.DB.Units units)
        {
            // The length display unit chooses metres/kilometres or feet/miles; any unit not listed
            // in getRelatedIncrementUnit is treated as metric.
            var format = units.GetFormatOptions(UnitType.UT_Length);
            var displayUnit = format.DisplayUnits;
            
            var related = getRelatedIncrementUnit(displayUnit);
            DisplayUnitType dut = related == IncrementUnits.Kilometers? DisplayUnitType.DUT_METERS: DisplayUnitType.DUT_DECIMAL_FEET;
            double convFromInternal2increments = related == IncrementUnits.Kilometers ? c_m2km:c_ft2mi;
            // The station is rounded to 8 decimals, converted to metres or feet, and divided by
            // 1000 or 5280 to get whole kilometres or miles plus a fraction.
            double meterDistance = BrareRio.Utils.Units.fromInternal(System.Math.Round(station, 8), dut) / convFromInternal2increments;
            var km = (int)System.Math.Floor(meterDistance);
            // Example: a station of 2350.5 m gives 2.3505 km, so km = 2 and the remainder is 350.5
            // m, returned in internal feet (about 1149.93), with start + 2 as the kilometre. A
            // station of -200 m floors to km = -1 with a remainder of 800 m.
            var absoluteMeter = (meterDistance - km) * convFromInternal2increments;
            double distance = BrareRio.Utils.Units.toInternal(absoluteMeter, dut);
            return (start + km, distance);
        }

        public static double toStationingBase(int km, Autodesk.Revit.DB.Units units)
        {
            var format = units.GetFormatOptions(UnitType.UT_Length);
            var displayUnit = format.DisplayUnits;

            var related = getRelatedIncrementUnit(displayUnit);
            DisplayUnitType dut = related == IncrementUnits.Kilometers ? DisplayUnitType.DUT_METERS : DisplayUnitType.DUT_DECIMAL_FEET;
            double convFromInternal2increments = related == IncrementUnits.Kilometers ? c_m2km : c_ft2mi;
            // The reverse of the kilometre part: 3 becomes 3000 m, or 3 × 5280 ft for imperial
            // units, returned in internal length units.
            double distance = BrareRio.Utils.Units.toInternal(km* convFromInternal2increments, dut);
            return distance;
        }

        /// <summary>
        /// Shares the value UnsuportedUnits + 1 with Brarerio1Ration, but one is cast to
        /// DisplayUnitType and the other to UnitId, so the two do not meet in one dictionary.
        /// </summary>
        public static DisplayUnitType DUT_KILOMETER => (DisplayUnitType)(InfraExtension.UnsuportedUnits + 1);

        /// <summary>
        /// Get Related increment unit  <see cref="IncrementUnits"/> 
        /// </summary>
        /// <param name="units"></param>
        /// <returns></returns>
        internal static IncrementUnits getRelatedIncrementUnit(DisplayUnitType units)
        {
            // Metric lengths and the acre and hectare units go to kilometres; feet and inch units
            // go to miles.
            switch(units)
            {
                case DisplayUnitType.DUT_METERS:
                    return IncrementUnits.Kilometers;
                case DisplayUnitType.DUT_CENTIMETERS:
                    return IncrementUnits.Kilometers;
                case DisplayUnitType.DUT_MILLIMETERS:
                    return IncrementUnits.Kilometers;
                case DisplayUnitType.DUT_DECIMAL_FEET:
                    return IncrementUnits.Miles;
                case DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES:
                    return IncrementUnits.Miles;
                case DisplayUnitType.DUT_FRACTIONAL_INCHES:
                    return IncrementUnits.Miles;
                case DisplayUnitType.DUT_DECIMAL_INCHES:
                    return IncrementUnits.Miles;
                case DisplayUnitType.DUT_ACRES:
                    return IncrementUnits.Kilometers;
                case DisplayUnitType.DUT_HECTARES:
                    return IncrementUnits.Kilometers;
                case DisplayUnitType.DUT_METERS_CENTIMETERS:
                    return IncrementUnits.Kilometers;
            }
            // Any other display unit falls back to kilometres.
            return IncrementUnits.Kilometers;
        }

        /// <summary>
        /// Mapping From Revit DisplayUnitType to <see cref="sof.units.UnitId"/>
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static sof.units.UnitId getBrarerioUnits(DisplayUnitType source)
        {
            // A Revit unit that is not in the map becomes id 1, the same id that DUT_GENERAL maps
            // to.
            if(!Revit2QuametecUnitsMap.TryGetValue(source, out var unit))
            {
                unit = (sof.units.UnitId)1;
            }
            return unit;
        }

        /// <summary>
        /// Mapping From <see cref="sof.units.UnitId"/> to <see cref="DisplayUnitType" />
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static DisplayUnitType getRevitUnits(sof.units.UnitId source)
        {
            // An id that is not in the map becomes DUT_GENERAL.
            if (!Quametec2RevitUnitsMap.TryGetValue(source, out var unit))
            {
                unit = DisplayUnitType.DUT_GENERAL;
            }
            return unit;
        }
        /// <summary>
        /// Mapping From <see cref="sof.units.UnitId"/> to <see cref="DisplayUnitType" />
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static DisplayUnitType getRevitUnits(this int source)
        {
            // Integer form for stored unit ids; the integer is cast to sof.units.UnitId, so
            // unknown values get the same fallback.
            return getRevitUnits((sof.units.UnitId)source);
        }
        /// <summary>
        /// Mapping From <see cref="DisplayUnitType"/> to <see cref="UnitType"/>
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static UnitType getUnitType(DisplayUnitType unit)
        {
            // Returns the first of Length, Angle, Slope and Number that accepts the display unit;
            // if none does, UT_Undefined.
            foreach (var u in s_unitTypes)
            {
                if (UnitUtils.IsValidDisplayUnit(u, unit))
                {
                    return u;
                }
            }
            return UnitType.UT_Undefined;

        }
        /// <summary>
        /// Mapping From <see cref="sof.units.UnitId"/> to <see cref="UnitType"/>
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static UnitType getUnitType(sof.units.UnitId unit)
        {
            // Unknown ids become DUT_GENERAL first, and the result then depends on which unit type
            // Revit accepts for DUT_GENERAL.
            var dut = getRevitUnits(unit);
            foreach (var u in s_unitTypes)
            {
                if (UnitUtils.IsValidDisplayUnit(u, dut))
                {
                    return u;
                }
            }
            return UnitType.UT_Undefined;
        }
        /// <summary>
        /// Mapping From <see cref="sof.units.UnitId"/> to <see cref="DisplayUnitType"/>
        /// use only for internal member
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static DisplayUnitType getInternalCdbUnitType(this int source)
        {
            // Integer form; the integer is cast to sof.units.UnitId.
            return getInternalCdbUnitType((sof.units.UnitId)source);
        }
        /// <summary>
        /// Mapping From <see cref="sof.units.UnitId"/> to <see cref="DisplayUnitType"/>
        /// use only for internal member
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static DisplayUnitType getInternalCdbUnitType(sof.units.UnitId source)
        {
            // Only ids 1 and 0 count as unitless; every other id, including angle or area ids,
            // gives DUT_METERS.
            if (source == (sof.units.UnitId)1 || source == InfraExtension.UndefinedBrarerioUnit) { return DisplayUnitType.DUT_GENERAL; }
            return DisplayUnitType.DUT_METERS;
        }

        #region UI Generic

        internal static int GetLinearReferenceIndex(string representation)
        {
            // Reads the number just before ":LINEAR" in a reference's stable representation; for
            // example "x:0:12:LINEAR" gives 12. Returns -1 when ":LINEAR" is missing or at the
            // start, when no colon comes before it, or when the text is not an integer.
            int index = -1;
            int refLinear = representation.IndexOf(":LINEAR");
            if (refLinear > 0)
            {
                string sub1 = representation.Substring(0,refLinear);
                int referenceIndex = sub1.LastIndexOf(":");
                if(referenceIndex > 0)
                {
                    string id = sub1.Substring(referenceIndex+1, sub1.Length - referenceIndex - 1);
                    if (!int.TryParse(id, out index))
                    {
                        index = -1;
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Define the Section from the whole element as viewed in Elevation XY
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static ElevationSection defineSectionFromProfile(this Element instance)
        {
            // A null result (a non-adaptive element with no curves) ends with null before any
            // ordering.
            var associated = collectAssociateCurves(instance);
            if (associated == null) { return null; }
            var linearCurveIndexed = associated.Select(cv => { return new { n = cv.Id, e = cv }; }).ToList();
            List<Curve> profileCurves = new List<Curve>();
            // If any curve has a negative Id, all curves are ordered by the text of
            // StableRepresentation instead, which keeps the order fixed. Otherwise they are
            // ordered by Id. The curves are cloned, so the section never holds the element's own
            // geometry objects.
            if (linearCurveIndexed.Any(it => it.n < 0))
            {
                profileCurves = linearCurveIndexed.OrderBy(it => it.e.StableRepresentation)
                                     .Select(it => it.e.GeometryCurve.Clone()).ToList();
            }
            else
            {
                profileCurves = linearCurveIndexed.OrderBy(it => it.n).Select(it => it.e.GeometryCurve.Clone()).ToList();
            }
            return defineSectionFromProfile(profileCurves);
        }

        /// <summary>
        /// Collect Associate curves in instance as the are viewed in elevation
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static List<AssociatedCurve> collectAssociateCurves(Element instance)
        {
            // Reads curves in symbol coordinates (no conversion to instance coordinates), with
            // references computed so that AssociatedCurve can use them, and without objects that
            // are not visible.
            var collector = new CurveCollector(false);
            collector.setConvertFromSymbolToInstanceCoordinates(false);
            Autodesk.Revit.DB.Options geomOpt = new Autodesk.Revit.DB.Options();
            geomOpt.ComputeReferences = true;
            geomOpt.IncludeNonVisibleObjects = false;
            var associated = collector.collectGeometryObjects(instance.get_Geometry(geomOpt)).Select(it => new AssociatedCurve(it as Curve, instance.Document)).ToList();
            if (!associated.Any())
            {
                // Falling back to edges makes sense only for adaptive instances; any other element
                // without curves gives null.
                if (!AdaptiveComponentInstanceUtils.IsAdaptiveComponentInstance(instance as FamilyInstance))
                {
                    return null; //No profile source found
                }
                var transform = InfraCurveFactory.SofGeoCoordinateSystem;
                // Edges are projected onto the plane through the origin of InfraCurveFactory's
                // coordinate system whose normal is its X axis, using the add-in's fusion
                // tolerance. Projections that fail are dropped, and each Id is the edge's index.
                var plane = Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(transform.BasisX, transform.Origin);
                var collector2 = new EdgeCollector();
                collector2.setConvertFromSymbolToInstanceCoordinates(false);
                var edges = collector2.collectGeometryObjects(instance.get_Geometry(geomOpt)).Select(ed => ed as Edge).ToList();
                if (!edges.Any())
                {
                    var fm = instance as FamilyInstance;
                    var isNested = fm?.GetSubComponentIds();
                    bool isNestedComponent = isNested != null ? isNested.Any() : false;
                    // With neither curves nor edges, the curves of each nested subcomponent are
                    // collected with the first collector and added; ids that do not resolve or
                    // give no curves are skipped.
                    if (!associated.Any() && isNestedComponent)
                    {
                        foreach (var id in isNested)
                        {
                            var instanceNested = instance.Document.getElement(id);
                            if (instanceNested == null) { continue; }
                            var curvesNested = collector.collectGeometryObjects(instanceNested.get_Geometry(geomOpt)).OfType<Curve>().ToList();
                            if (curvesNested == null || !(curvesNested.Any())) { continue; }
                            associated.AddRange(curvesNested.Select(it => new AssociatedCurve(it, instance.Document)));
                        }
                    }
                }
                else
                {
                    var profileCurves = edges.Select((e, i) =>
                    {
                        var cv = GeomFunc.ProjectToPlane(e.AsCurve(), plane, Application.FusionTolerance);
                        if (cv == null) { return null; }
                        return new ExtendedEdge { ed = e, cv = cv, Id = i };
                    }).Where(e => e != null).ToList();
                    associated = profileCurves.Select(mc => new AssociatedCurve(mc, instance.Document)).ToList();
                }
            }
            return associated;
        }

        /// <summary>
        /// Define Section from given adaptice family document
        /// </summary>
        /// <param name="familyDocument"></param>
        /// <returns></returns>
        public static ElevationSection defineSectionFromProfile(this Document familyDocument)
        {
            var associated = collectAssociateCurves(familyDocument);
            // Curves are ordered by Id before cloning, so the section's curve order follows the
            // ids. An empty collection gives null.
            associated = associated.OrderBy(cv => cv.Id).ToList();
            if (!associated.Any()) { return null; }
            var profileCurves = associated.Select(cv => cv.GeometryCurve.Clone()).ToList();
            return defineSectionFromProfile(profileCurves);
        }

        /// <summary>
        /// Collect all the visible curve elements in profile
        /// </summary>
        /// <param name="famDoc"></param>
        /// <returns></returns>
        public static List<AssociatedCurve> collectAssociateCurves(this Document famDoc)
        {
            // The first source is the visible curve elements that belong to no view (the
            // FAMILY_VISIBILITY_PARAM test); view-specific detail curves are left out.
            var detailCurves = famDoc.collectCurveElements().Where(it => IsVisible(it) && (it.OwnerViewId == null || it.OwnerViewId.IntegerValue == ElementId.InvalidElementId.IntegerValue));
            if (!detailCurves.Any())
            {
                ///Search by forms
                var items = famDoc.collectElements<Form>();
                // With no curves and no forms, the curves of each visible nested family instance
                // are combined; an empty document gives an empty list.
                if (!items.Any())
                {
                    var elements = famDoc.collectElements<FamilyInstance>();
                    if (!elements.Any())
                    {
                        return new List<AssociatedCurve>();
                    }
                    var localResult = new List<AssociatedCurve>();
                    foreach (var item in elements)
                    {
                        if (!IsVisible(item)) { continue; }
                        var res = collectAssociateCurves(item);
                        if (res == null || !res.Any()) { continue; }
                        localResult.AddRange(res);
                    }
                    return localResult;
                }
                // Forms are cut against a plane through the adaptive placement point with the
                // lowest number, with the X axis of its coordinate system as the normal. Without
                // placement points an empty list is returned.
                var placements = famDoc.collectElements<ReferencePoint>().Where(pt => AdaptiveComponentFamilyUtils.IsAdaptivePlacementPoint(famDoc, pt.Id));
                if (!placements.Any())
                {
                    return new List<AssociatedCurve>();
                }
                var pt1 = placements.OrderBy(pt => AdaptiveComponentFamilyUtils.GetPlacementNumber(famDoc, pt.Id)).First();
                var transform = pt1.GetCoordinateSystem();
                var plane = Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(transform.BasisX, transform.Origin);
                Autodesk.Revit.DB.Options geomOpt = new Autodesk.Revit.DB.Options();
                geomOpt.ComputeReferences = true;
                geomOpt.IncludeNonVisibleObjects = false;
                EdgeCollector collector2 = new EdgeCollector();
                collector2.UseInstanceGeometry = true;
                var profileCurves1 = new List<ExtendedEdge>();
                foreach (var it in items)
                {
                    var edges = collector2.collectGeometryObjects(it.get_Geometry(geomOpt)).Select(ed => ed as Edge).ToList();
                    if (!edges.Any()) { continue; }
                    var rest = edges.Select((e, i) =>
                    {

                        // Projection here uses a fixed tolerance of 0.0001 instead of the fusion
                        // tolerance used for instances.
                        var cv = GeomFunc.ProjectToPlane(e.AsCurve(), plane, 0.0001);
                        if (cv == null) { return null; }
                        // The Id is the form's index plus the edge's index; for example the third
                        // edge (i = 2) of the second form gives 1 + 2 = 3.
                        return new ExtendedEdge { ed = e, cv = cv, Id =  items.IndexOf(it) + i };
                    }).Where(e => e != null);
                    if (rest.Any())
                    {
                        profileCurves1.AddRange(rest);
                    }
                }
                return profileCurves1.Select(mc => new AssociatedCurve(mc, famDoc)).ToList();
            }
            return detailCurves.Select(mc => new AssociatedCurve(mc, famDoc)).ToList();
        }

        /// <summary>
        /// Counts an element as visible only when it has the family visibility parameter and the
        /// value is not 0; elements without the parameter count as hidden.
        /// </summary>
        public static bool IsVisible(Element ce)
        {
            var param = ce.get_Parameter(BuiltInParameter.FAMILY_VISIBILITY_PARAM);
            return param != null && param.AsInteger() != 0;
        }

        public static ElevationSection defineSectionFromProfile(this List<Curve> curves)
        {
            // Uses the fixed XY-to-YZ transform of InfraCurveFactory, with station 0 and an empty
            // id; the curves are passed on without being transformed here.
            var xForm = InfraCurveFactory.XY2YZ();
            var s = ElevationSection.CreateSection(curves, xForm, 0, "");
            return s;
        }

        public static ElevationSection defineSectionFromProfile(this List<Curve> curves, Transform sys, double s, string id)
        {
            // Each curve is first moved into the section system with deformCurve, then the section
            // is built at station s with the given id.
            var elevation = ElevationSection.CreateSection(curves.Select(cv => deformCurve(cv, sys)).ToList(), sys, s, id);
            return elevation;
        }

        public static Curve deformCurve(Curve cv, Transform xForm)
        {
            // Conformal transforms (rotation, move, uniform scale) keep the curve's type, so
            // CreateTransformed is enough.
            if (xForm.IsConformal)
            {
                return cv.CreateTransformed(xForm);
            }
            // Any other transform, such as a scale that differs by axis, is applied to the
            // tessellated points, and a new curve is fitted through them with
            // GeomFunc.approximateCurve. The result is an approximation and can be null if fitting
            // fails.
            IList<XYZ> indexes = cv.Tessellate();
            var tessellate = indexes.Select(pt => xForm.OfPoint(pt)).ToList();
            Curve reset = GeomFunc.approximateCurve(tessellate, 1e-08, false, 0.001);
            return reset;
        }
        /// <summary>
        /// Find the UI parent from child
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="child"></param>
        /// <returns></returns>
        public static T findParent<T>(this DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = System.Windows.Media.VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            // The search starts at the parent, so the child itself is never returned even if it is
            // a T. It climbs the visual tree recursively and returns null at the root.
            if (parent != null)
            {
                return parent;
            }
            else
            {
                return findParent<T>(parentObject);
            }
        }
        #endregion
        #region Serialize, Deserialize
        /// <summary>
        /// Read CDB Axis from file
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static Axis ReadCdbAxisFromFile(string filepath)
        {
            // Reads the file as Bond simple JSON; a missing or bad file is logged and gives null.
            Axis axis = null;
            try
            {
                using (System.IO.FileStream ins = new System.IO.FileStream(filepath, System.IO.FileMode.Open))
                {
                    
                    var reader = new Bond.Protocols.SimpleJsonReader(ins);
                    axis = Bond.Deserialize<Axis>.From(reader);
                    ins.Close();
                }
            }
            catch(Exception ex)
            {
                Application.Instance.logError($"Cannot deserialize From Json. {ex.Message}");
            }
            return axis;
        }

        /// <summary>
        /// Read CDB Model from File
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static BridgeDataList ReadCdbModelFromFile(this string file)
        {
            
            // Unlike ReadCdbAxisFromFile, a missing file or a parse error is not caught here and
            // reaches the caller.
            BridgeDataList dataList;
            using (System.IO.FileStream ins = new System.IO.FileStream(file, System.IO.FileMode.Open))
            {

                var reader = new Bond.Protocols.SimpleJsonReader(ins);
                dataList = Bond.Deserialize<BridgeDataList>.From(reader);
            }
            return dataList;
        }
        #endregion Serialize, Deserialize

        /// <summary>
        /// True if Parameter is value identifable
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public static bool IsValid4Evaluation(this FamilyParameter param)
        {
            // True only for instance parameters that store doubles, have no formula, are not
            // read-only and are not reporting parameters; these are the ones whose values can be
            // set directly.
            return
                !param.IsDeterminedByFormula
                  && !param.IsReadOnly
                  && param.StorageType == StorageType.Double
                  && !(param.IsReporting)
                  && string.IsNullOrEmpty(param.Formula)
                  && param.IsInstance;
        }
    }
}
