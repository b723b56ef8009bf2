/*
 * Runs start-up steps when the assembly loads into Revit. It reads the MELVOZA_AQS environment
 * variable and, depending on conditions, starts Qt and a C# evaluator. It then initializes the
 * contextual panel, the DLL layer and the failure definitions, in that order.
 */
using System;
using Autodesk.Revit.UI;
using BrareRio.UI.Qt;

namespace BrareRio.Revit.Infra.Infra_dll
{
    public class AssemblyInitializer : AssemblyInitializerBase
    {
        protected override void subOnAssemblyLoaded(UIControlledApplication application)
        {
            // Assigned before the IsAQS check below, which decides whether Qt is started.
            AQS.sof_rvt_aqs = Environment.GetEnvironmentVariable("MELVOZA_AQS");

            if (!AQS.IsAQS)
            {
                // The Qt application key includes the running Revit version number.
                QtInitializer.initializeQtApp("SYNOFEN\\" + application.ControlledApplication.VersionNumber);
            }

            // The evaluator is only initialized when Registry.Is47NetOrLater returns true.
            if (Registry.Is47NetOrLater())
            {
                CSharpEvaluator.Initialize();
            }

            ContextualPanelManager.Instance.Initiallize(application);

            DllInitializer.InitSofDll();

            InfraFailureHandler.Instance.CreateAndRegisterFailureDefinitions();
        }
    }
}
