/*
 * Covers reading and writing license files and finding license keys on disk, with each test
 * working inside the temporary folder from TestEnvironment. UnverifiedLicenseFile builds a JSON
 * license file whose signature does not verify. LoadFromFile must turn that into the free license,
 * and must do the same for a missing or unparsable file. The remaining tests pin down key
 * cleaning, the six-groups-of-four format, and the order in which a product's folders are searched
 * for a key.
 */
using System;
using System.IO;
using System.Text;
using EvbeDex.License;
using EvbeDex.License.LicenseDetails;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class LicenseFileTests : TestEnvironment
    {
        public const string Key = "ABCD-1234-EFGH-5678-IJKL-9012";

        /// <summary>
        /// A license file holding a purchased license for this machine in plain text, signed with a signature that no key verifies
        /// </summary>
        public static string UnverifiedLicenseFile(string signatureMethod)
        {
            // Lists this machine's name so the activation content itself matches this machine,
            // leaving the signature as the part that does not hold.
            string activation = "{\"LicenseType\":\"Purchased\",\"Product\":\"SM\",\"MaxBuildNumber\":99999,\"MachineNames\":[\"" + Environment.MachineName + "\"]}";
            return JsonConvert.SerializeObject(new LicenseFile
            {
                license_key = Key,
                activation_string_method = "PlainText",
                activation_string = Convert.ToBase64String(Encoding.UTF8.GetBytes(activation)),
                signature_method = signatureMethod,
                signature = Convert.ToBase64String(new byte[256])
            });
        }

        [Fact]
        public void LoadFromFile_GivesTheFreeLicenseForAMissingUnreadableOrUnverifiedFile()
        {
            string logged = "";
            LicenseActivator.LogFunction = message => logged += message;
            try
            {
                Assert.IsType<FreeLicenseDetails>(LicenseActivator.LoadFromFile(Path.Combine(Folder, "missing.json")));
                // A missing file falls back to the free license without logging, while an
                // unparsable one logs the 'Load License File' operation.
                Assert.Equal("", logged);

                Assert.IsType<FreeLicenseDetails>(LicenseActivator.LoadFromFile(WriteFile("broken.json", "{ not json")));
                Assert.Contains("License operation 'Load License File' occured.", logged);

                // SHA256, SHA1 and a null method each give the free license with no key, so none
                // of them yields the purchased license the file describes.
                foreach (string method in new[] { "SHA256", "SHA1", null })
                {
                    LicenseDetailsBase license = LicenseActivator.LoadFromFile(WriteFile("license.json", UnverifiedLicenseFile(method)));
                    Assert.IsType<FreeLicenseDetails>(license);
                    Assert.Equal(EditionType.Free, license.EditionType);
                    Assert.Null(license.LicenseKey);
                }
            }
            finally
            {
                LicenseActivator.LogFunction = null;
            }
        }

        [Fact]
        public void SaveToFile_CreatesTheFolderAndWritesTheActivation()
        {
            // SaveToFile is expected to copy these five values into the file's fields unchanged,
            // creating the not-yet-existing Service and Settings folders on the way.
            var license = new PurchasedLicenseDetails
            {
                LicenseKey = Key,
                EncryptedActivationKeyMethod = "PlainText",
                EncryptedActivationKey = "e30=",
                ActivationSignatureMethod = "SHA256",
                ActivationSignature = "c2lnbmF0dXJl"
            };
            string path = Path.Combine(Folder, "Service", "Settings", "license.json");

            LicenseActivator.SaveToFile(path, license);

            LicenseFile saved = JsonConvert.DeserializeObject<LicenseFile>(File.ReadAllText(path));
            Assert.Equal((Key, "PlainText", "e30=", "SHA256", "c2lnbmF0dXJl"), (saved.license_key, saved.activation_string_method, saved.activation_string, saved.signature_method, saved.signature));
            // The saved signature does not verify, so loading the saved file gives the free
            // license again.
            Assert.IsType<FreeLicenseDetails>(LicenseActivator.LoadFromFile(path));
        }

        [Fact]
        public void CleanAndVerifyLicenseKey_KeepSixGroupsOfFour()
        {
            // Surrounding spaces, the tab and the trailing '!' are removed, and null becomes an
            // empty string rather than null.
            Assert.Equal(Key, LicenseActivator.CleanLicenseKey(" ABCD-1234-EFGH-5678-IJKL-9012!\t"));
            Assert.Equal("", LicenseActivator.CleanLicenseKey(null));
            // Verification ignores case and surrounding spaces but rejects five groups or a last
            // group of five.
            Assert.True(LicenseActivator.VerifyLicenseKey(" abcd-1234-efgh-5678-ijkl-9012 "));
            Assert.False(LicenseActivator.VerifyLicenseKey("ABCD-1234-EFGH-5678-IJKL"));
            Assert.False(LicenseActivator.VerifyLicenseKey("ABCD-1234-EFGH-5678-IJKL-90123"));
            Assert.False(LicenseActivator.VerifyLicenseKey(null));
        }

        [Fact]
        public void SearchForLicenseKey_TakesTheJsonFileFirstThenTheXmlConfig()
        {
            string smData = Path.Combine("sm", "productSecrets", "SmarterMail", "Config", "data");
            WriteFile(Path.Combine(smData, "settings.xml"), "<settings><licensekey>WXYZ-1234-EFGH-5678-IJKL-9012</licensekey></settings>");
            // Only the XML settings file exists at first, so its licensekey element is used, even
            // with the product code given in lower case.
            Assert.Equal("WXYZ-1234-EFGH-5678-IJKL-9012", LicenseActivator.SearchForLicenseKey("sm", Path.Combine(Folder, "sm")));

            WriteFile(Path.Combine(smData, "tools", "licensekey.json"), "{\"licenseKey\":\"" + Key + "\"}");
            // Once tools/licensekey.json exists it takes priority over the XML key, even though
            // both hold valid keys.
            Assert.Equal(Key, LicenseActivator.SearchForLicenseKey("SM", Path.Combine(Folder, "sm")));

            WriteFile(Path.Combine("ps", "Config", "data", "tools", "licensekey.json"), "{\"LicenseKey\":\"not a key\"}");
            // A JSON key that fails the format check is not returned, and with no other source the
            // answer is null.
            Assert.Null(LicenseActivator.SearchForLicenseKey("PowerShell", Path.Combine(Folder, "ps")));
            WriteFile(Path.Combine("ps", "Config", "data", "config.xml"), "<SystemSettings><Licensing><Key>" + Key + "</Key></Licensing></SystemSettings>");
            // The invalid JSON key is still on disk, so an invalid JSON key falls through to the
            // XML config.
            Assert.Equal(Key, LicenseActivator.SearchForLicenseKey("PowerShell", Path.Combine(Folder, "ps")));

            Assert.Null(LicenseActivator.SearchForLicenseKey("ST", Folder));
        }
    }
}
