/*
 * Checks both licence managers where no entitlement exists for the name "SIX". The BrareRio
 * manager refuses login and reports the name. The Infra check returns G_OTHER_ERROR, with a
 * message that carries the application's long name.
 */
using BrareRio.Revit;
using BrareRio.Revit.Entitlement;
using BrareRio.Revit.Infra;
using Xunit;
using LicenseStatus = BrareRio.Revit.LicenseManagerBrareRio.LicenseStatus;

namespace BrareRio.Tests
{
    public class LicenseManagerBrareRioTests
    {
        [Fact]
        public void LoginIsRefusedAndTryLoginOnUnknownLicenceLeavesTheMessage()
        {
            var manager = LicenseManagerBrareRio.Instance;
            string message = string.Empty;
            Assert.Equal(LicenseStatus.NoEntitilement, manager.login("SIX", ref message));
            Assert.Contains("SIX", message);
            Assert.Contains("SIX", manager.DebugMessage);
            // With the login refused, there is no expiration date, and an empty string is
            // returned.
            Assert.Equal(string.Empty, manager.tryGetExpirationDate());

            message = "unchanged";
            // tryLogin returns the same refusal as login but leaves the message as it was.
            Assert.Equal(LicenseStatus.NoEntitilement, manager.tryLogin("SIX", ref message, 1));
            Assert.Equal("unchanged", message);
        }

        [Fact]
        public void InfraLicenceCheckRefusesAndNamesTheApp()
        {
            string message = string.Empty, date = string.Empty;

            var status = LicenseManagerInfra.Create().checkLicense(ref message, ref date);

            Assert.Equal(LicenseManager.LicenseStatus.G_OTHER_ERROR, status);
            Assert.Contains(InfraResources.Instance.Provider.GetString("SIX_APP_NAME_LONG") + ":\n", message);
        }
    }
}
