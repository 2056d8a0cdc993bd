using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EvbeDex.License.Activation;
using EvbeDex.License.LicenseDetails;
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace EvbeDex.License
{
    /// <summary>
    /// A tool for performing license activations using the EvbeDex License API
    /// </summary>
    public class LicenseActivator
    {
        /// <summary>
        /// Gets or sets a custom logger function used to log license operations. It is safe to not set this value, and will resolve in no logging performed.
        /// </summary>
        public static Action<string> LogFunction = null;

        /// <summary>
        /// The machine name that is overriding the default machine name as reported by the local machine
        /// </summary>
        public static string MachineNameOverride { get => _MachineNameOverride; set => _MachineNameOverride = value; }
        private static string _MachineNameOverride = null;

        private static readonly object _LoadFileToken = new object();

        /// <summary>
        /// Loads a license file from the given path. Returns a free license object in the event of an error.
        /// </summary>
        /// <param name="path">The path to the license file</param>
        /// <returns>The LicenseDetailsBase object</returns>
        public static LicenseDetailsBase LoadFromFile(string path)
        {
            try
            {
                lock (_LoadFileToken)
                {
                    if (!File.Exists(path))
                        return new FreeLicenseDetails();

                    LicenseFile license = JsonConvert.DeserializeObject<LicenseFile>(File.ReadAllText(path));
                    if (license == null)
                        return new FreeLicenseDetails();

                    return LoadLicense(license.activation_string_method, license.activation_string, license.signature_method, license.signature);
                }
            }
            catch (Exception e)
            {
                LogActivationOperation("Load License File", "Could not load license file. Error: " + e.ToString(), path);
                return new FreeLicenseDetails();
            }
        }

        /// <summary>
        /// Saves a license to a license file
        /// </summary>
        /// <param name="path">The path of the saved file</param>
        /// <param name="license">The license to save to the file</param>
        public static void SaveToFile(string path, LicenseDetailsBase license)
        {
            lock (_LoadFileToken)
            {
                LicenseFile saveLicense = new LicenseFile()
                {
                    license_key = license.LicenseKey,
                    activation_string = license.EncryptedActivationKey,
                    activation_string_method = license.EncryptedActivationKeyMethod,
                    signature = license.ActivationSignature,
                    signature_method = license.ActivationSignatureMethod
                };
                if (!string.IsNullOrEmpty(Path.GetDirectoryName(path)) && !Directory.Exists(Path.GetDirectoryName(path)))
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(saveLicense, Newtonsoft.Json.Formatting.Indented));
            }
        }

        /// <summary>
        /// Removes any unwanted characters from a submitted license key.
        /// </summary>
        /// <param name="licenseKey">The license key to clean</param>
        /// <returns>The cleaned license key</returns>
        public static string CleanLicenseKey(string licenseKey)
        {
            return API.CleanLicenseKey(licenseKey);
        }

        /// <summary>
        /// Verifies a license key to ensure it is valid and has a signature check correctly
        /// </summary>
        /// <param name="licenseKey">The license key to verify</param>
        /// <returns>True, if the license key is valid</returns>
        public static bool VerifyLicenseKey(string licenseKey)
        {
            return API.VerifyKey(CleanLicenseKey(licenseKey));
        }

        /// <summary>
        /// Searches various easily-accessable locations on the system for any stored license keys associated with the given master product name.
        /// </summary>
        /// <param name="masterProductName">The master product name to search for</param>
        /// <param name="installFolder">The installation folder to search, if necessary</param>
        /// <returns>A license key, if one can be found</returns>
        public static string SearchForLicenseKey(string masterProductName, string installFolder = null)
        {
            switch ((masterProductName ?? "").ToUpperInvariant())
            {
                case "POWERSHELL":
                    return SearchForPSLicenseKey(installFolder ?? Path.Combine(Environment.GetEnvironmentVariable("USERPROFILE"), "PowerShell", "SmarterMail"));
                case "SM":
                    return SearchForSMLicenseKey(installFolder ?? Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), "Evbedex"));
            }
            return null;
        }
        private static string SearchForPSLicenseKey(string path)
        {
            try
            {
                string jsonPath = Path.Combine(new string[] { path, "Config", "data", "tools", "licensekey.json" });
                if (File.Exists(jsonPath))
                {
                    var data = JObject.Parse(File.ReadAllText(jsonPath));
                    string key = (string)data["LicenseKey"];
                    if (!string.IsNullOrWhiteSpace(key) && VerifyLicenseKey(key))
                        return key;
                }
            }
            catch { }
            try
            {
                string configPath = Path.Combine(new string[] { path, "Config", "data", "config.xml" });
                if (File.Exists(configPath))
                {
                    using (XmlReader reader = XmlReader.Create(configPath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        XPathDocument doc = new XPathDocument(reader);
                        XPathNavigator navi = doc.CreateNavigator();
                        string key = (navi.Evaluate("string(//SystemSettings/Licensing/Key)") ?? "").ToString();
                        if (!string.IsNullOrWhiteSpace(key) && VerifyLicenseKey(key))
                            return key;
                    }
                }
            }
            catch { }
            return null;
        }
        private static string SearchForSMLicenseKey(string path)
        {
            try
            {
                string jsonPath = Path.Combine(new string[] { path, "productSecrets", "SmarterMail", "Config", "data", "tools", "licensekey.json" });
                if (File.Exists(jsonPath))
                {
                    var data = JObject.Parse(File.ReadAllText(jsonPath));
                    string key = (string)data["licenseKey"];
                    if (!string.IsNullOrWhiteSpace(key) && VerifyLicenseKey(key))
                        return key;
                }
            }
            catch { }
            try
            {
                string configPath = Path.Combine(new string[] { path, "productSecrets", "SmarterMail", "Config", "data", "settings.xml" });
                if (File.Exists(configPath))
                {
                    using (XmlReader reader = XmlReader.Create(configPath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        XPathDocument doc = new XPathDocument(reader);
                        XPathNavigator navi = doc.CreateNavigator();
                        string key = (navi.Evaluate("string(//settings/licensekey)") ?? "").ToString();
                        if (!string.IsNullOrWhiteSpace(key) && VerifyLicenseKey(key))
                            return key;
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Performs manual activation based on a given activation block and license key.
        /// </summary>
        /// <param name="masterProductName">The Master Product Name of the product being activated</param>
        /// <param name="version">The version of the product being activated</param>
        /// <param name="activationBlock">The activation block to activate against</param>
        public static ActivationApiOutputs ManualActivation(string masterProductName, Version version, string activationBlock)
        {
            return API.DoManualActivate(masterProductName, version, activationBlock);
        }

        /// <summary>
        /// Activates a license based on a given license key, email address, password, and version.
        /// </summary>
        /// <param name="masterProductName">The name of the software, used such as "SM" or "PowerShell"</param>
        /// <param name="version">The version of the software being activated</param>
        /// <param name="licenseKey">The license key to activate</param>
        /// <param name="email">The email associated with your registered account</param>
        /// <param name="password">The password to the registered account</param>
        /// <returns>The activation details from the activation procedure</returns>
        public static ActivationApiOutputs Activate(string masterProductName, Version version, string licenseKey, string email = null, string password = null)
        {
            return API.DoNormalActivate(masterProductName, version, CleanLicenseKey(licenseKey), email, password);
        }

        /// <summary>
        /// Reactivates a license.
        /// </summary>
        /// <param name="masterProductName">The Master Product Name of the License to Reactivate</param>
        /// <param name="version">The version of the software to reactivate the license for</param>
        /// <param name="data">The previously activated LicenseDetails info</param>
        /// <returns>The activation details from the activation process</returns>
        public static ActivationApiOutputs Reactivate(string masterProductName, Version version, LicenseDetailsBase data)
        {
            return API.DoReactivate(masterProductName, version, data);
        }

        /// <summary>
        /// Loads a license based on the activation data available
        /// </summary>
        /// <param name="encryptedActivationKeyMethod">The activation key method</param>
        /// <param name="encryptedActivationKey">The encrypted activation key</param>
        /// <param name="activationSignatureMethod">The signature method</param>
        /// <param name="activationSignature">The activation signature</param>
        public static LicenseDetailsBase LoadLicense(string encryptedActivationKeyMethod, string encryptedActivationKey, string activationSignatureMethod, string activationSignature)
        {
            return API.GetLicense(encryptedActivationKeyMethod, encryptedActivationKey, activationSignatureMethod, activationSignature);
        }

        /// <summary>
        /// Logs an activation operation
        /// </summary>
        /// <param name="operationType">The operation type that was performed</param>
        /// <param name="operationResult">The result of the operation</param>
        /// <param name="keyVals">Other notes to log</param>
        public static void LogActivationOperation(string operationType, string operationResult, string keyVals)
        {
            LogFunction?.Invoke("License operation '" + operationType + "' occured.\r\nResult=" + operationResult + "\r\n" + keyVals + "\r\n");
        }

        /// <summary>
        /// Generates a friendly activation result string with a message of its own for the 'other' code
        /// </summary>
        public static string ActivationResultFriendlyString(ActivationResultCodes code, string customMessage)
        {
            switch (code)
            {
                case ActivationResultCodes.Other: return customMessage;
                case ActivationResultCodes.WrongVersion: return "LICENSE_KEY_FOR_WRONG_VERSION";
                case ActivationResultCodes.EmailAddressInvalid:
                case ActivationResultCodes.PasswordInvalid: return "LICENSE_INVALID_CREDENTIALS";
                case ActivationResultCodes.NoLicenseKey:
                case ActivationResultCodes.LicenseKeyInvalid:
                case ActivationResultCodes.LicenseKeyDisabled: return "LICENSE_INVALID_LICENSE_KEY";
                case ActivationResultCodes.LicenseKeyExpired: return "LICENSE_EXPIRED";
                case ActivationResultCodes.NoMoreActivations: return "LICENSE_NO_MORE_ACTIVATIONS";
                case ActivationResultCodes.OverServerLimit: return "LICENSE_OVER_SERVER_LIMIT";
                case ActivationResultCodes.OverSiteLimit: return "LICENSE_OVER_SITE_LIMIT";
                case ActivationResultCodes.OverUserLimit: return "LICENSE_OVER_USER_LIMIT";
                case ActivationResultCodes.WrongProduct: return "LICENSE_KEY_FOR_WRONG_PRODUCT";
            }
            return "LICENSE_PROBLEM_ACTIVATING";
        }
    }
}
