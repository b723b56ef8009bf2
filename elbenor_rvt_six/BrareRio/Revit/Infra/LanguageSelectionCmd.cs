/*
 * Lets the user choose the add-in's UI language and stores the choice in the current user's
 * registry. The dialog is modal and owned by the current Revit window. Nothing changes unless the
 * dialog is confirmed and the chosen code differs from the language read from the registry.
 * Choosing the Revit option removes the stored Language value; any other choice writes its code
 * there.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using BrareRio;
using BrareRio.Revit.Infra;
using BrareRio.Revit.Infra.Dialogs;
using System.Windows.Interop;
using BrareRio.Revit;

namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.ReadOnly)]
    [ExternalCommandBase.HelpResource(
        "https://docs.vendor.example/documentation/2020/en/bridge_modeler/cmdref/other/other.html", "en", true)]
    [ExternalCommandBase.HelpResource(
        "https://docs.vendor.example/documentation/2020/de/bridge_modeler/cmdref/other/other.html", "de")]
    public class LanguageSelectionCmd : NoLicCommand
    {
        protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            LaguageSelectionWindow dlg = new LaguageSelectionWindow();

            if (null == dlg)
            {
                return Result.Failed;
            }

            System.Windows.Interop.WindowInteropHelper winInteropHelper = new WindowInteropHelper(dlg);
            WindowHandle hWnd = WindowHandle.getCurrentWindowHandle();
            // Setting the owner keeps the WPF dialog above the Revit window that owns it.
            winInteropHelper.Owner = hWnd.Handle;

            // Cancelling, or confirming the code already stored, leaves the registry untouched,
            // and the command still returns Succeeded.
            if (dlg.ShowDialog() == true && BrareRio.Registry.readBrarerioLanguage(ResourceProvider.RevitAddin.Unknown) != dlg.CurrentLanguageCode)
            {
                if (dlg.CurrentLanguage != LaguageSelectionWindow.UILanguage.Revit)
                {
                    setBrarerioLanguage(dlg.CurrentLanguageCode);
                }
                else
                {
                    removeBrarerioLanguage();
                }
            }

            return Result.Succeeded;
        }

        private static void setBrarerioLanguage(string str)
        {
            try
            {
                // CreateSubKey opens the key for writing and creates it if it is absent. Reading,
                // writing and removing all pass RevitAddin.Unknown.
                string key = BrareRio.Registry.RegistryKeyPath(ResourceProvider.RevitAddin.Unknown);
                using (RegistryKey newKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key))
                {
                    if (null != newKey)
                    {
                        newKey.SetValue("Language", str, RegistryValueKind.String);
                    }
                }
            }
            catch (Exception exc)
            {
                // Registry errors are reported through Debug.rvt_assert and swallowed, so the
                // command still returns Succeeded.
                Debug.rvt_assert(false, exc.Message);
            }
        }

        private static void removeBrarerioLanguage()
        {
            try
            {
                string key = BrareRio.Registry.RegistryKeyPath(ResourceProvider.RevitAddin.Unknown);
                using (RegistryKey newKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key))
                {
                    // The value is deleted only if it exists, because DeleteValue throws when the
                    // name is missing.
                    if (null != newKey && null != newKey.GetValue("Language"))
                    {
                        newKey.DeleteValue("Language");
                    }
                }
            }
            catch (Exception exc)
            {
                Debug.rvt_assert(false, exc.Message);
            }
        }
    }
}
