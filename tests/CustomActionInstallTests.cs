/*
 * Drives the installer custom actions for build naming, moving settings out of an earlier data
 * folder, and license lookup, validation and saving. Each action takes a |-separated data string,
 * often product code, folder and version, and the tests check the ActionResult and the session
 * properties it sets. An unknown product code or an unparsable version such as "build" gives
 * NotExecuted.
 */
using System;
using System.IO;
using EvbeDex.License.Activation;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;
using ZenveTo;

namespace Tests
{
    public class CustomActionInstallTests : TestEnvironment
    {
        [Fact]
        public void GetBuildCode_NamesTheBuildAndItsDate()
        {
            // The third part of the version is the build number, and the expected date is
            // formatted with the current culture's short date.
            Assert.Equal($"Build 8000 ({new DateTime(2021, 11, 26).ToShortDateString()})", Run(CustomActions.GetBuildCode, "17.0.8000").Properties["VERSION_STRING"]);
            Assert.Equal(ActionResult.NotExecuted, Run(CustomActions.GetBuildCode, "build").Result);
        }

        [Fact]
        public void InstallActionMove17BetaFolders_MovesTheBetaSettingsIntoTheInstall()
        {
            // The test deletes this shared folder in its finally block, so it first asserts that
            // nothing was there before.
            string evbedex = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EvbeDex");
            Assert.False(Directory.Exists(evbedex), evbedex + " is left from elsewhere");
            string data = "ZallaLio|" + Folder;
            // With no earlier folder there is nothing to move.
            Assert.Equal(ActionResult.NotExecuted, Run(CustomActions.InstallActionMove17BetaFolders, data).Result);

            // Settings and a domain file are placed for one product, while an older copy of the
            // domain file already sits in the install.
            Directory.CreateDirectory(Path.Combine(evbedex, "ZallaLio", "Domains"));
            File.WriteAllText(Path.Combine(evbedex, "ZallaLio", "settings.json"), "{}");
            File.WriteAllText(Path.Combine(evbedex, "ZallaLio", "Domains", "example.com.json"), "{}");
            WriteFile(Path.Combine("Service", "Settings", "Domains", "example.com.json"), "old");
            try
            {
                // Another product code finds nothing to move. The matching code moves the files
                // and overwrites the older domain file, and a second move into a new install
                // folder creates its Service\Settings path.
                Assert.Equal(ActionResult.NotExecuted, Run(CustomActions.InstallActionMove17BetaFolders, "RalveLia|" + Folder).Result);
                Assert.Equal(ActionResult.Success, Run(CustomActions.InstallActionMove17BetaFolders, data).Result);
                Directory.CreateDirectory(Path.Combine(evbedex, "ZallaLio"));
                File.WriteAllText(Path.Combine(evbedex, "ZallaLio", "settings.json"), "{}");
                Assert.Equal(ActionResult.Success, Run(CustomActions.InstallActionMove17BetaFolders, "ZallaLio|" + Path.Combine(Folder, "New")).Result);
            }
            finally
            {
                // Cleans up even when an assert fails.
                if (Directory.Exists(evbedex))
                    Directory.Delete(evbedex, true);
            }
            Assert.Equal("{}", File.ReadAllText(Path.Combine(Folder, "Service", "Settings", "Domains", "example.com.json")));
            Assert.True(File.Exists(Path.Combine(Folder, "New", "Service", "Settings", "settings.json")));
            // Once the folder is gone, the move has nothing to do again.
            Assert.Equal(ActionResult.NotExecuted, Run(CustomActions.InstallActionMove17BetaFolders, data).Result);
        }

        [Fact]
        public void HasLicense_AcceptsOnlyAValidLicenseFile()
        {
            // No license file gives Success with HAS_LICENSE "0", and a license file that is not
            // verified also gives "0".
            var none = Run(CustomActions.HasLicense, "ZallaLio|" + Folder + "|17.0.8000");
            Assert.Equal((ActionResult.Success, "0"), (none.Result, none.Properties["HAS_LICENSE"]));
            WriteFile(Path.Combine("MRS", "App_Data", "Config", "license.json"), LicenseFileTests.UnverifiedLicenseFile("SHA256"));
            Assert.Equal("0", Run(CustomActions.HasLicense, "RalveLia|" + Folder + "|17.0.8000").Properties["HAS_LICENSE"]);
            Assert.Equal(ActionResult.NotExecuted, Run(CustomActions.HasLicense, "BridaNix|" + Folder + "|build").Result);
        }

        [Fact]
        public void SearchForLicenseKey_FindsTheStoredKey()
        {
            // The key file is looked up under ALLUSERSPROFILE, redirected here to the test folder.
            // With no file the found key is empty, and once the file is written the key fills both
            // properties.
            Set("ALLUSERSPROFILE", Folder);
            Assert.Equal("", Run(CustomActions.SearchForLicenseKey, "SM").Properties["FOUND_LICENSE_KEY"]);
            WriteFile(Path.Combine("Evbedex", "productSecrets", "SmarterMail", "Config", "data", "tools", "licensekey.json"), "{\"licenseKey\":\"" + LicenseFileTests.Key + "\"}");
            var props = Run(CustomActions.SearchForLicenseKey, "SM").Properties;
            Assert.Equal((LicenseFileTests.Key, LicenseFileTests.Key), (props["FOUND_LICENSE_KEY"], props["LI_LICENSEKEY"]));
        }

        [Fact]
        public void LicenseKeyValidate_ReportsTheLicenseApisAnswer()
        {
            // The data is product|key|version|email|password. A blank key gives code 2, an
            // unreachable license API gives 3, and a key the test server refuses gives 2 with
            // L_SET_LICENSE "0".
            var blank = Run(CustomActions.LicenseKeyValidate, "SM| |17.0.8000||").Properties;
            Assert.Equal(("2", "License key is blank."), (blank["LK_VALIDATE"], blank["LK_KEY_ERROR"]));
            var unreachable = Run(CustomActions.LicenseKeyValidate, "SM|" + LicenseFileTests.Key + "|17.0.8000||").Properties;
            Assert.Equal(("3", "There was an unknown error with activation."), (unreachable["LK_VALIDATE"], unreachable["LK_KEY_ERROR"]));

            StartLicenseServer();
            var refused = Run(CustomActions.LicenseKeyValidate, "SM|" + LicenseFileTests.Key + "|17.0.8000|admin@example.com|secret");
            Assert.Equal((ActionResult.Success, "2", "This license key is invalid.", "0"), (refused.Result, refused.Properties["LK_VALIDATE"], refused.Properties["LK_KEY_ERROR"], refused.Properties["L_SET_LICENSE"]));
            Assert.Equal(ActionResult.NotExecuted, Run(CustomActions.LicenseKeyValidate, "SM|" + LicenseFileTests.Key + "|build||").Result);
        }

        [Fact]
        public void LicenseManualValidate_RefusesABlankOrUnverifiedBlock()
        {
            // The activation block comes from a session property, and a block that is not a valid
            // license is refused with code 2.
            Assert.Equal("Manual activation input is blank.", Run(CustomActions.LicenseManualValidate, "SM|17.0.8000").Properties["LK_KEY_ERROR"]);
            var refused = Run(CustomActions.LicenseManualValidate, "SM|17.0.8000", "LI_MANUAL_ACTIVATION=bm90IGEgbGljZW5zZQ==").Properties;
            Assert.Equal(("2", "This license key is invalid."), (refused["LK_VALIDATE"], refused["LK_KEY_ERROR"]));
        }

        [Fact]
        public void SaveLicenseDetails_SavesTheActivationKeptByHandleActivationResult()
        {
            // Saving before any activation is kept has nothing to save.
            Assert.Equal(ActionResult.NotExecuted, Run(CustomActions.SaveLicenseDetails, "BridaNix|" + Folder).Result);

            // HandleActivationResult keeps a successful activation in a temp file named by
            // L_TEMP_PATH. Saving then writes license.json into the install and removes the temp
            // file, and HasLicense still reports "0" for that saved file.
            var activated = Run(session => CustomActions.HandleActivationResult(session, "BridaNix", new ActivationApiOutputs
            {
                Result = true,
                ActivationString = "e30=",
                ActivationStringMethod = "PlainText",
                ActivationSignature = "c2lnbmF0dXJl",
                ActivationSignatureMethod = "SHA256"
            }), "").Properties;
            Assert.Equal("0", activated["LK_VALIDATE"]);
            Assert.True(File.Exists(activated["L_TEMP_PATH"]));

            Assert.Equal(ActionResult.Success, Run(CustomActions.SaveLicenseDetails, "BridaNix|" + Folder).Result);
            Assert.True(File.Exists(Path.Combine(Folder, "MRS", "App_Data", "Config", "license.json")));
            Assert.False(File.Exists(activated["L_TEMP_PATH"]));
            Assert.Equal("0", Run(CustomActions.HasLicense, "BridaNix|" + Folder + "|17.0.8000").Properties["HAS_LICENSE"]);
        }
    }
}
