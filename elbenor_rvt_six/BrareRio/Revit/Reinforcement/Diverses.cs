using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;
using LicenseStatus = BrareRio.Revit.LicenseManager.LicenseStatus;

namespace BrareRio.Revit.Reinforcement
{
    /// <summary>
    /// Diverse Utility funktions
    /// </summary>
    public static class Diverses
    {
        /// <summary>
        /// checks, whether results from BrareRio FEM computation are available
        /// </summary>
        public static bool isResultsImportAvailable()
        {
            // Both the COM results assembly and the Revit import assembly must be loaded; either
            // one alone reports no results.
            bool bBuilderCom = false; //check COM dll
            bool bBuilderRvt = false; //check Revit dll
            System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (System.Reflection.Assembly ass in assemblies)
            {
                string name = ass.GetName().Name;
                // Only assemblies already loaded into the current AppDomain count; nothing is
                // loaded from disk here.
                if (name == "ResultsBuilder") //assembly from BrareRio COM interface
                {
                    bBuilderCom = true;
                    // Stop scanning once both names have been seen; the order they appear in does
                    // not matter.
                    if (bBuilderRvt)
                        break;
                }
                if (name == "melvoza_import_rcg") //assembly from Revit interface
                {
                    bBuilderRvt = true;
                    if (bBuilderCom)
                        break;
                }
            }
            return bBuilderCom && bBuilderRvt;
        }

        /// <summary>
        /// Checks whether the Reinforcement-Detailing-Module is available (existing and not expired)
        /// </summary>
        public static bool isReinforcementDetaillingAvailable(Document rvtDoc)
        {
            // Get Reinforcement-Detailing-Module (Dll)
            var assembly = getReinforcementDetailingAssembly();
            if (assembly == null)
                return false;

            // Get licence module
            var callingApp = assembly.GetType("BrareRio.Revit.Reinforcement.RCDLicCommand", true);
            if (callingApp == null)
                return false;

            // Get method for license check
            var checkRCDLicense = callingApp.GetMethod("checkRCDLicense");
            if (checkRCDLicense == null)
                return false;

            // check license
            string ErrMessage = string.Empty;
            string caption = string.Empty;
            UIApplication uiApp = new UIApplication(rvtDoc.Application);
            // ErrMessage and caption are passed by value in the array, so any message the licence
            // check writes back stays in args2 and is not read here.
            object[] args2 = { ErrMessage, caption, uiApp };

            // The name is invoked as a static method; the empty string serves as target and is
            // ignored for static calls. The return value is unboxed as LicenseStatus, so a
            // different return type throws.
            LicenseStatus enmState = (LicenseStatus)callingApp.InvokeMember(
                    "checkRCDLicense", System.Reflection.BindingFlags.InvokeMethod,   //invoke static method
                    System.Type.DefaultBinder, "", args2);

            // Any state other than Ok, including expired, counts as unavailable.
            return (enmState == LicenseStatus.Ok);
        }

        /// <summary>
        /// Returns the Reinforcement-Generator-Module assembly (Dll) if this module is available
        /// </summary>
        public static System.Reflection.Assembly getReinforcementGeneratorAssembly()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            System.Reflection.Assembly assemblyRequired = null; //assembly from Revit interface 
            foreach (System.Reflection.Assembly ass in assemblies)
            {
                string name = ass.GetName().Name;
                // Matches the exact simple assembly name; the first match wins.
                if (name == "melvoza_rcg") //RCG
                {
                    assemblyRequired = ass;
                    break;
                }
            }
            return assemblyRequired;
        }

        /// <summary>
        /// Returns the Reinforcement-Detailing-Module assembly (Dll) if this module is available
        /// </summary>
        private static System.Reflection.Assembly getReinforcementDetailingAssembly()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            System.Reflection.Assembly assemblyRequired = null; //assembly from Revit interface 
            foreach (System.Reflection.Assembly ass in assemblies)
            {
                string name = ass.GetName().Name;
                if (name == "melvoza_rcd") //RCD
                {
                    assemblyRequired = ass;
                    break;
                }
            }
            return assemblyRequired;
        }

        /// <summary>
        /// Activates or deactivates the Detailing-Updater if the Reinforcement-Detailing module is available
        /// </summary>
        public static bool setDetailingUpdaterEnable(Document revitDoc, bool enable)
        {
            // Get Reinforcement-Detailing-Module (Dll)
            var assembly = Diverses.getReinforcementDetailingAssembly();
            if (assembly == null)
                return false;

            // Get Reinforcement-Detailing-Module class DetailUpdater
            var detUpdater = assembly.GetType("BrareRio.Revit.Reinforcement.DetailUpdater", true);

            // Get method for EnableUpdater / DisableUpdater
            var method = detUpdater.GetMethod("EnableUpdater"); //method for obey updater
            if (method == null)
                return false;

            if (enable)
            {
                // EnableUpdater takes the document, while DisableUpdater takes no arguments.
                object[] args2 = { revitDoc };
                object retVal = detUpdater.InvokeMember(
                    "EnableUpdater", System.Reflection.BindingFlags.InvokeMethod,   //invoke static method
                    System.Type.DefaultBinder, "", args2);
            }
            else
            {
                object[] args2 = new object[] { };
                object retVal = detUpdater.InvokeMember(
                    "DisableUpdater", System.Reflection.BindingFlags.InvokeMethod,   //invoke static method
                    System.Type.DefaultBinder, "", args2);
            }
            // True means the module was found and the call made, not that the updater state
            // changed.
            return true;
        }


        /// <summary>
        /// Calls createAndGetContainer-mehtod in detailing dll
        /// </summary>
        public static bool createRebarContainer(Document revitDoc, IEnumerable<ElementArray> elemArrArr,
            ref string msg, ref List<ElementId> createdRfc)
        {
            // Get Reinforcement-Detailing-Module (Dll)
            var assembly = Diverses.getReinforcementDetailingAssembly();
            if (assembly == null)
                return false;

            // Get Reinforcement-Detailing-Module class CreateRebarContainer
            var crteCtr = assembly.GetType("BrareRio.Revit.Reinforcement.CreateRebarContainer", true);

            // Get method
            String methodName = "CreateAndGetContainer";
            // The newer entry point is preferred; Create is the fallback and cannot report the
            // containers it made.
            var method = crteCtr.GetMethod(methodName);
            if (method == null)
            {
                methodName = "Create";
                method = crteCtr.GetMethod(methodName);
            }
            if (method == null) return false;

            Result retVal = Result.Failed;
            if (methodName == "Create")
            {
                // The Create overload takes a spacing of 0.0 and a Single layout rule in addition
                // to the element arrays and document.
                object[] args = { elemArrArr, revitDoc, 0.0, RebarLayoutRule.Single };
                retVal = (Result)crteCtr.InvokeMember(
                    methodName, System.Reflection.BindingFlags.InvokeMethod,   //invoke static method
                    System.Type.DefaultBinder, "", args);
            }
            else
            {
                // The module fills this list; its ids are only copied out on success.
                List<RebarContainer> rfcCont = new List<RebarContainer>();
                object[] args = { elemArrArr, revitDoc, rfcCont };
                retVal = (Result)crteCtr.InvokeMember(
                    methodName, System.Reflection.BindingFlags.InvokeMethod,   //invoke static method
                    System.Type.DefaultBinder, "", args);
                if (retVal == Result.Succeeded && rfcCont.Any())
                {
                    // createdRfc is appended to, never cleared, so ids from earlier calls are
                    // kept.
                    createdRfc.AddRange(rfcCont.Select(ct => ct.Id));
                }
            }
            // msg is always cleared, even on failure.
            msg = string.Empty;
            return retVal == Result.Succeeded;
        }

        /// <summary>
        /// Checks whether the Generator-Module is available (existing and not expired)
        /// </summary>
        public static bool isReinforcementGeneratorAvailable()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (System.Reflection.Assembly ass in assemblies)
            {
                string name = ass.GetName().Name;
                if (name == "melvoza_rcg") //assembly from Revit interface 
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Activates or deactivates the platereinforcement updaters
        /// </summary>
        public static bool activateGeneratorUpdaters(bool enable)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            System.Reflection.Assembly assemblyRequired = null; //assembly from Revit interface 
            foreach (System.Reflection.Assembly ass in assemblies)
            {
                string name = ass.GetName().Name;
                if (name == "melvoza_rcg") //RCG
                {
                    assemblyRequired = ass;
                    break;
                }
            }

            if (assemblyRequired == null)
                return false;

            // Throws if the updater type is missing, rather than returning false.
            var clsPltRfc = assemblyRequired.GetType("BrareRio.Reinforcement3D.PlateReinforcementUpdater", true);

            //invoke static method
            object retVal = clsPltRfc.InvokeMember(
                "setEnabled", System.Reflection.BindingFlags.InvokeMethod,
                System.Type.DefaultBinder, "", new object[] { enable });

            return true;
        }

        /// <summary>
        /// skips the following dynamic model update to avoid surface regeneration on next regeneration
        /// </summary>
        [Obsolete]
        public static bool skipGeneratorUpdaters(string docPath)
        {
            // Does nothing and always reports success.
            return true;
        }

        /// <summary>
        /// Update elements in Reinforcement-Detailing-Module (if available)
        /// </summary>
        public static bool updateElementsRCD(Document revitDoc,
            List<ElementId> ids, View view)
        {
            // Get Reinforcement-Detailing-Module (Dll)
            var assembly = Diverses.getReinforcementDetailingAssembly();
            if (assembly == null)
                return false;
            // Throws if RCD_Utils is missing; a missing updateElements method returns false
            // instead.
            var rcdUtils = assembly.GetType("BrareRio.Revit.Reinforcement.RCD_Utils", true);
            // Get method for updating elements
            var method = rcdUtils.GetMethod("updateElements",
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            if (method == null)
                return false;
            // Argument order is ids, document, view, which differs from this method's parameter
            // order.
            object[] args2 = { ids, revitDoc, view };
            var retVal = rcdUtils.InvokeMember(
                    "updateElements", System.Reflection.BindingFlags.InvokeMethod,   //invoke static method
                    System.Type.DefaultBinder, "", args2);

            return true;
        }

        public struct BoxDefinition
        {
            public XYZ origin;
            public XYZ xVector;
            public XYZ yVector;
        }

        /// <summary>
        /// Find the positions of Box-Edges from the boundery of a planar area.
        /// </summary>
        public static BoxDefinition findBoxEdges(IList<Curve> prfCurves, double cover = 0.0)
        {
            BoxDefinition retVal = new BoxDefinition();
            var geomFace = Geometry.GeomFunc.createFace(prfCurves);

            BoundingBoxUV box = geomFace.GetBoundingBox();
            // The UV corner with maximum U and minimum V; together with Min and Max it gives two
            // edges of the face's parameter box.
            UV MinMaxPoint = new UV(box.Max.U, box.Min.V);

            var maxPoint = geomFace.Evaluate(box.Max);
            var minPoint = geomFace.Evaluate(box.Min);
            var mmpoint = geomFace.Evaluate(MinMaxPoint);
            // Both edge vectors are shortened by twice the cover so that the cover is taken off
            // each side. For example, a 5.0 edge with cover 0.25 becomes 4.5.
            retVal.xVector = (minPoint - mmpoint).Normalize() * (mmpoint.DistanceTo(minPoint) - 2 * cover);
            retVal.yVector = (maxPoint - mmpoint).Normalize() * (mmpoint.DistanceTo(maxPoint) - 2 * cover);
            retVal.origin = mmpoint;
            // The origin is moved inward by the cover along both edge directions, before yVector
            // is flipped.
            retVal.origin = BrareRio.Revit.Geometry.GeomFunc.OffsetPoint(retVal.origin, retVal.xVector.Normalize(), cover);
            retVal.origin = BrareRio.Revit.Geometry.GeomFunc.OffsetPoint(retVal.origin, retVal.yVector.Normalize(), cover);
            // The origin is moved to the far end of the y edge and yVector is then reversed, so
            // origin plus yVector returns to the cover-offset corner.
            retVal.origin = retVal.origin + retVal.yVector;

            retVal.yVector = retVal.yVector.Negate();

            return retVal;
        }
    }
}
