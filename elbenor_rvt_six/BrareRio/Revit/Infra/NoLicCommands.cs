/*
 * Two abstract command bases whose license checks never block: NoLicCommand accepts outright, and
 * NoLicCdbCommand attempts a login under "SIX", calls freeAccess on any status other than Ok, and
 * still returns true.
 */
using BrareRio.Revit;

namespace BrareRio.Revit.Infra
{
    public abstract class NoLicCommand : BrareRio.ExternalCommandBase
    {
        protected override bool checkLicense(ref string message)
        {
            return true;
        }
    }

    public abstract class NoLicCdbCommand : BrareRio.ExternalCommandBase
    {
        protected override bool checkLicense(ref string message)
        {
            LicenseManagerBrareRio licManager = LicenseManagerBrareRio.Instance;
            string loginMessage = string.Empty;
            LicenseManagerBrareRio.LicenseStatus status = licManager.login("SIX", ref loginMessage);
            if (status != LicenseManagerBrareRio.LicenseStatus.Ok)
            {
                licManager.freeAccess();
            }
            return true;
        }
    }
}
