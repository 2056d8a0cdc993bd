/*
 * Checks the local rules of the license detail classes, with no server or temporary folder. These
 * cover validation by product, build, machine and end date, editions and server limits from the
 * functionality key and flags, add-ons from their name, type, flags and expiry, and build-number
 * and maintenance-date conversion. ForThisMachine gives each license the product code SM and this
 * machine's name, so a test fails only on the rule it sets up.
 */
using System;
using System.Collections.Generic;
using EvbeDex.License;
using EvbeDex.License.Activation;
using EvbeDex.License.LicenseDetails;
using Xunit;

namespace Tests
{
    public class LicenseValidationTests
    {
        private static readonly Version Build8000 = new Version(17, 0, 8000);

        private static T ForThisMachine<T>(T license) where T : LicenseDetailsBase
        {
            license.Product = "SM";
            license.MachineNames = new HashSet<string> { Environment.MachineName };
            return license;
        }

        [Fact]
        public void ValidateLicense_ChecksMachineProductAndBuild()
        {
            Assert.True(new FreeLicenseDetails().ValidateLicense("anything", Build8000).Valid);

            var purchased = ForThisMachine(new PurchasedLicenseDetails { MaxBuildNumber = 8000 });
            // Product codes match regardless of case, and MaxBuildNumber 8000 admits build 8000
            // but not 8001.
            Assert.Equal((true, ActivationResultCodes.OK), Result(purchased.ValidateLicense("sm", Build8000)));
            Assert.Equal((false, ActivationResultCodes.WrongVersion), Result(purchased.ValidateLicense("SM", new Version(17, 0, 8001))));
            Assert.Equal((false, ActivationResultCodes.WrongProduct), Result(purchased.ValidateLicense("ST", Build8000)));

            purchased.MaxBuildNumber = null;
            // Without MaxBuildNumber the limit comes from the maintenance expiry, and the date
            // converted from build 7999 lies before build 8000.
            purchased.MaintenanceExpiresUtc = DateBasedBuildNumber.BuildNumberToMaintenanceExpiresUtc(7999);
            Assert.Equal((false, ActivationResultCodes.WrongVersion), Result(purchased.ValidateLicense("SM", Build8000)));

            // Only the machine name now differs, and a build of 0 keeps the build limit met, so
            // the code is NoMoreActivations.
            purchased.MachineNames = new HashSet<string> { "ANOTHER-MACHINE" };
            Assert.Equal((false, ActivationResultCodes.NoMoreActivations), Result(purchased.ValidateLicense("SM", new Version(1, 0, 0))));
            // The override replaces the machine name used in the check, and because it is static
            // it is restored in finally.
            LicenseActivator.MachineNameOverride = "ANOTHER-MACHINE";
            try
            {
                Assert.True(purchased.ValidateLicense("SM", new Version(1, 0, 0)).Valid);
            }
            finally
            {
                LicenseActivator.MachineNameOverride = null;
            }
            purchased.MachineNames = null;
            // Build 8000 fails the maintenance limit here, yet the code is NoMoreActivations, so
            // the machine check comes before the build check.
            Assert.Equal(ActivationResultCodes.NoMoreActivations, purchased.ValidateLicense("SM", Build8000).ResultCode);
        }

        [Fact]
        public void ValidateLicense_EndsTrialsAndLeases()
        {
            Assert.True(ForThisMachine(new TrialLicenseDetails { TrialEndsUtc = DateTime.UtcNow.AddDays(1) }).ValidateLicense("SM", Build8000).Valid);
            Assert.Equal((false, ActivationResultCodes.LicenseKeyExpired), Result(ForThisMachine(new TrialLicenseDetails { TrialEndsUtc = DateTime.UtcNow.AddDays(-1) }).ValidateLicense("SM", Build8000)));
            Assert.True(ForThisMachine(new LeasedLicenseDetails { LeaseEndsUtc = DateTime.UtcNow.AddDays(1) }).ValidateLicense("SM", Build8000).Valid);
            Assert.Equal((false, ActivationResultCodes.LicenseKeyExpired), Result(ForThisMachine(new LeasedLicenseDetails { LeaseEndsUtc = DateTime.UtcNow.AddDays(-1) }).ValidateLicense("SM", Build8000)));
            // An expired lease for the wrong product reports WrongProduct, so the product check
            // comes before the end date.
            Assert.Equal(ActivationResultCodes.WrongProduct, ForThisMachine(new LeasedLicenseDetails { LeaseEndsUtc = DateTime.UtcNow.AddDays(-1) }).ValidateLicense("ST", Build8000).ResultCode);
        }

        [Fact]
        public void Editions_FollowTheFunctionalityKeyAndServerLimitTheFlags()
        {
            Assert.Equal(EditionType.Free, new FreeLicenseDetails().EditionType);
            // The functionality key decides the edition and the failover and load-balancing flags,
            // and "ent-fo" gives failover only.
            var license = new PurchasedLicenseDetails { FunctionalityKey = "ent-fo" };
            Assert.Equal(EditionType.Enterprise, license.EditionType);
            Assert.True(license.HasFailoverFunctionality);
            Assert.False(license.HasLoadBalancingFunctionality);
            license.FunctionalityKey = "PRO";
            Assert.Equal(EditionType.Professional, license.EditionType);

            // With no flags the limit is 1. A servers=N flag in any case sets it, and a value that
            // is not a number leaves 1.
            Assert.Equal(1, license.ServerLimit);
            license.Flags = new List<string> { "OTHER", "servers=5" };
            Assert.Equal(5, license.ServerLimit);
            license.Flags = new List<string> { "SERVERS=many" };
            Assert.Equal(1, license.ServerLimit);
        }

        [Fact]
        public void AddOns_AreReadFromTheirFlagsTypeAndExpiry()
        {
            var license = new PurchasedLicenseDetails();
            Assert.False(license.ActiveSyncEnabled);
            Assert.Equal(DateTime.MinValue, license.ActiveSyncExpiration);

            // With the "trial" flag, an expired trial add-on makes the trial available and
            // supplies its 5 mailboxes, yet ActiveSync stays disabled.
            var expired = new AddOnDetails { MasterProductName = "activesync", LicenseType = "Trial", ExpiresUtc = DateTime.UtcNow.AddDays(-1), MaxUsers = 5 };
            expired.Flags.Add("trial");
            license.Addons.Add(expired);
            Assert.True(license.ActiveSyncTrialAvailable);
            Assert.False(license.ActiveSyncEnabled);
            Assert.Equal(5, license.ActiveSyncMailboxes);

            // A second, unexpired purchased add-on named in upper case enables ActiveSync, becomes
            // ActiveSyncAddon and supplies 50 mailboxes, and its "HIDDEN" flag sets IsHidden.
            var later = new AddOnDetails { MasterProductName = "ACTIVESYNC", LicenseType = "Purchased", ExpiresUtc = DateTime.UtcNow.AddDays(30), MaxUsers = 50 };
            later.Flags.Add("HIDDEN");
            license.Addons.Add(later);
            Assert.True(license.ActiveSyncEnabled);
            Assert.True(license.ActiveSyncAddon.IsHidden);
            Assert.Equal(50, license.ActiveSyncMailboxes);

            // A purchased add-on without ExpiresUtc counts as enabled with DateTime.MaxValue as
            // its expiry, while one with no license type is inactive.
            license.Addons.Add(new AddOnDetails { MasterProductName = "MessageSniffer", LicenseType = "Purchased" });
            Assert.True(license.MessageSnifferEnabled);
            Assert.Equal(DateTime.MaxValue, license.MessageSnifferExpiration);
            Assert.False(new AddOnDetails { MasterProductName = "MessageSniffer" }.IsActive);
        }

        [Fact]
        public void LicenseRevocation_AnswersFalseForABlankKeyWithoutALookUp()
        {
            Assert.False(LicenseRevocation.IsLicenseRevoked(" "));
            Assert.False(LicenseRevocation.IsLicenseWarnedOfConflict(null));
        }

        [Fact]
        public void DateBasedBuildNumber_ConvertsBuildsAndMaintenanceDates()
        {
            // Build 8000 survives the round trip to a maintenance date and back, build 0 maps to
            // BuildEpoch, and an early date gives 0 rather than a negative build.
            Assert.Equal(8000, DateBasedBuildNumber.MaintenanceExpiresUtcToBuildNumber(DateBasedBuildNumber.BuildNumberToMaintenanceExpiresUtc(8000)));
            Assert.Equal(new DateTime(2021, 11, 26, 7, 0, 0), DateBasedBuildNumber.BuildNumberToMaintenanceExpiresUtc(8000));
            Assert.Equal(DateBasedBuildNumber.BuildEpoch, DateBasedBuildNumber.BuildNumberToMaintenanceExpiresUtc(0));
            Assert.Equal(0, DateBasedBuildNumber.MaintenanceExpiresUtcToBuildNumber(new DateTime(1999, 1, 1)));
        }

        private static (bool, ActivationResultCodes) Result(ValidateLicenseResult result) => (result.Valid, result.ResultCode);
    }
}
