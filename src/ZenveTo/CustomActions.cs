/*
 * Implements the Windows Installer custom actions that set up the products under IIS. Each public
 * [CustomAction] method reads its input from session properties or from a pipe-separated string in
 * the first key of CustomActionData. It reports results by writing installer properties, and most
 * paths return Success even when a check fails. Licensing takes two steps: a validate action
 * activates the key and HandleActivationResult writes the result to a temp JSON file named by
 * GetLicenseTempFilePath, then SaveLicenseDetails reads that file and writes license.json into the
 * install folder. The IIS actions detect or create a site, validate settings, stop and start app
 * pools, and apply proxy and rewrite settings through ServerManager.
 */
using IisConfigurationTool.Config;
using IisConfigurationTool.Logic;
using IisConfigurationTool.Models;
using IisConfigurationTool.Models.Enums;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Web.Administration;
using Newtonsoft.Json;
using EvbeDex.License;
using EvbeDex.License.Activation;
using LicenseDetails = EvbeDex.License.LicenseDetails;
using ZenveTo.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace ZenveTo
{
    /// <summary>
    /// These are C# custom actions, registered with MakeSfxCA
    /// All Functions should be marked [CustomAction] and take a Session as their only param
    /// </summary>
    public class CustomActions
    {
        /// <summary>
        /// Installs the IIS web server role through PowerShell when no IIS configuration can be
        /// read. Every path returns Success, including when the install throws, so a failed install
        /// shows only in the log and in later calls to IsIISInstalled.
        /// </summary>
        [CustomAction]
        public static ActionResult IISPreInstall(Session session)
        {
            if (IsIISInstalled())
            {
                return ActionResult.Success;
            }

            try
            {
                // The feature name and the IncludeManagementTools flag go to PowerShell as one
                // command line. ExecutePowerShellCommands blocks until the process exits and
                // returns its trimmed standard output, which is only logged here.
                string response = ExecutePowerShellCommands("Install-WindowsFeature Web-Server -IncludeManagementTools");
                session?.Log($"Installed IIS, response: {response}");
            }
            catch (Exception ex)
            {
                session?.Log($"Exception installing IIS. Message: {ex.Message}");
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// Sets NEEDS_HOSTING_BUNDLE to 0 only when an installed Microsoft.AspNetCore.App runtime
        /// satisfies the expected version and applicationHost.config mentions AspNetCoreModuleV2.
        /// Any missing input, file or match leaves it at 1, and Success is reported whether or not
        /// the check passes.
        /// </summary>
        [CustomAction]
        public static ActionResult CheckInstalledDotnetVersion(Session session)
        {
            // FirstOrDefault on an empty CustomActionData yields a default pair whose Key is null.
            // The coalesce turns that into an empty string, so the DOTNET_HOSTING_VERSION property
            // fallback below is used.
            string actionDataStr = session.CustomActionData.FirstOrDefault().Key ?? string.Empty;
            // Set before any check so that every early return and the catch leave the bundle
            // marked as needed.
            session["NEEDS_HOSTING_BUNDLE"] = "1";
            try
            {
                string hostingVersion = actionDataStr;
                if (string.IsNullOrEmpty(actionDataStr))
                {
                    hostingVersion = session["DOTNET_HOSTING_VERSION"];
                }

                if (string.IsNullOrEmpty(hostingVersion) || !Version.TryParse(hostingVersion, out Version expectedVersion))
                {
                    session?.Log("Missing expected version value, DOTNET_HOSTING_VERSION.");
                    return ActionResult.Success;
                }

                // The environment variable lets the config location be overridden. The sysnative
                // segment lets a 32-bit installer process reach the 64-bit System32 folder instead
                // of being redirected to SysWOW64.
                string iisConfigFilePath = Environment.GetEnvironmentVariable("IIS_APPLICATIONHOST_CONFIG") ?? @"C:\Windows\sysnative\inetsrv\Config\applicationHost.config";
                if (!File.Exists(iisConfigFilePath))
                {
                    session?.Log("IIS config file not found.");
                    return ActionResult.Success;
                }

                string fileContents = File.ReadAllText(iisConfigFilePath);
                // A plain substring test on the raw XML: any occurrence of the module name
                // anywhere in the file counts as present.
                if (!fileContents.Contains("AspNetCoreModuleV2"))
                {
                    session?.Log($"AspNetCoreModuleV2 not found in IIS config file.");
                    return ActionResult.Success;
                }

                // Keeps runtimes with the same major version that are at least the expected
                // version. With an expected 8.0.2, runtimes 8.0.2 and 8.0.10 match, while 8.0.1
                // and 9.0.0 do not. ListDotnetVersions returns an empty list when dotnet cannot be
                // run, which leads into the branch below.
                List<Version> availableVersions = ListDotnetVersions("Microsoft.AspNetCore.App").Where(x => x.Major == expectedVersion.Major && x >= expectedVersion).ToList();
                if (availableVersions.Count == 0)
                {
                    session?.Log($"No versions found in registry that match expected version requirements.");
                    return ActionResult.Success;
                }
                
                session["NEEDS_HOSTING_BUNDLE"] = "0";
                session?.Log($"sharedhost version is valid for this release.");
            }
            catch (Exception ex)
            {
                session?.Log($"Exception installing IIS. Message: {ex.Message}");
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// Computes NEEDS_HOSTING_BUNDLE, NEEDS_REWRITE_MODULE and NEEDS_ARR_MODULE, where 0 means
        /// the prerequisite was found and 1 means it is needed. If anything throws, all three are
        /// set to 1.
        /// </summary>
        [CustomAction]
        public static ActionResult CheckForNeededModules(Session session)
        {
            string actionDataStr = session.CustomActionData.FirstOrDefault().Key ?? string.Empty;

            // Shared by the local functions below so that applicationHost.config is read at most
            // once across the three lookups. It stays null until a lookup finds the file.
            string fileContents = null;

            // Reads the config file on first use, then does a substring test. A missing file
            // returns false, so each module is then reported as needed. An empty file is re-read
            // on every call, because the cache test treats empty as not yet loaded.
            bool IISConfigFileHasText(string textToFind)
            {
                if (string.IsNullOrEmpty(fileContents))
                {
                    string iisConfigFilePath = Environment.GetEnvironmentVariable("IIS_APPLICATIONHOST_CONFIG") ?? @"C:\Windows\sysnative\inetsrv\Config\applicationHost.config";
                    if (!File.Exists(iisConfigFilePath))
                    {
                        session?.Log("IIS config file not found.");
                        return false;
                    }

                    fileContents = File.ReadAllText(iisConfigFilePath);
                }

                if (!fileContents.Contains(textToFind))
                {
                    session?.Log($"{textToFind} not found in IIS config file.");
                    return false;
                }

                return true;
            }

            // The argument is replaced by the DOTNET_HOSTING_VERSION property only when the action
            // data was empty, as in CheckInstalledDotnetVersion. The runtime check runs before the
            // config text check, so the file is not read when no matching runtime exists.
            bool HasHostingBundle(string hostingVersion)
            {
                if (string.IsNullOrEmpty(actionDataStr))
                {
                    hostingVersion = session["DOTNET_HOSTING_VERSION"];
                }

                if (string.IsNullOrEmpty(hostingVersion) || !Version.TryParse(hostingVersion, out Version expectedVersion))
                {
                    session?.Log("Missing expected version value, DOTNET_HOSTING_VERSION.");

                    return false;
                }

                List<Version> availableVersions = ListDotnetVersions("Microsoft.AspNetCore.App").Where(x => x.Major == expectedVersion.Major && x >= expectedVersion).ToList();
                if (availableVersions.Count == 0)
                {
                    session?.Log($"No versions found in registry that match expected version requirements.");
                    return false;
                }

                return IISConfigFileHasText("AspNetCoreModuleV2");
            }

            try
            {
                // The first call that reaches IISConfigFileHasText loads the file, and the two
                // module checks that follow reuse the cached text.
                session["NEEDS_HOSTING_BUNDLE"] = HasHostingBundle(actionDataStr) ? "0" : "1";
                session["NEEDS_REWRITE_MODULE"] = IISConfigFileHasText("RewriteModule") ? "0" : "1";
                session["NEEDS_ARR_MODULE"] = IISConfigFileHasText("ApplicationRequestRouting") ? "0" : "1";
            }
            catch (Exception ex)
            {
                session?.Log($"Exception detecting modules needed for install. Message: {ex.Message}");
                session["NEEDS_HOSTING_BUNDLE"] = "1";
                session["NEEDS_REWRITE_MODULE"] = "1";
                session["NEEDS_ARR_MODULE"] = "1";
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Stops each application pool that serves the install path of the given site or
        /// application. The action data is a site path such as MySite/app. Errors are logged and
        /// Success is returned regardless.
        /// </summary>
        [CustomAction]
        public static ActionResult StopAppPool(Session session)
        {
            string installDir = session.CustomActionData.FirstOrDefault().Key;
            try
            {
                // MySite/app yields (MySite, /app); a bare MySite yields (MySite, /).
                var (siteName, application) = SplitSiteIntoParts(installDir);
                // The install path comes from the existing IIS site, and the SiteActions helper
                // matches pool names against it. Several pools can be stopped when more than one
                // app points into that folder.
                var appPoolList = IISConfiguration.Logic.SiteActions.FindAllAppPoolsContainingInstallDir(SiteDetection.UseExistingSite(siteName, application).InstallPath);
                using (ServerManager serverManager = new ServerManager())
                {
                    foreach (string appPoolName in appPoolList)
                    {
                        // Pool names are looked up in a fresh ServerManager. A name that no longer
                        // exists is skipped rather than ending the loop.
                        ApplicationPool appPool = serverManager.ApplicationPools.FirstOrDefault(x => x.Name == appPoolName);
                        if (appPool != null)
                        {
                            // The async stop is waited on synchronously because the action must
                            // finish before it returns its ActionResult.
                            IISConfiguration.Logic.SiteActions.StopAppPool(appPool).GetAwaiter().GetResult();
                        }
                    }
                }

                session?.Log($"Stopped app pool.");
            }
            catch (Exception ex)
            {
                session?.Log($"Exception stopping app pool. Message: {ex.Message}");
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// Starts the same set of pools that StopAppPool stops, with the same site path input and
        /// the same log-and-succeed handling of errors.
        /// </summary>
        [CustomAction]
        public static ActionResult StartAppPool(Session session)
        {
            string installDir = session.CustomActionData.FirstOrDefault().Key;
            try
            {
                var (siteName, application) = SplitSiteIntoParts(installDir);
                var appPoolList = IISConfiguration.Logic.SiteActions.FindAllAppPoolsContainingInstallDir(SiteDetection.UseExistingSite(siteName, application).InstallPath);
                using (ServerManager serverManager = new ServerManager())
                {
                    foreach (string appPoolName in appPoolList)
                    {
                        ApplicationPool appPool = serverManager.ApplicationPools.FirstOrDefault(x => x.Name == appPoolName);
                        if (appPool != null)
                        {
                            IISConfiguration.Logic.SiteActions.StartAppPool(appPool).GetAwaiter().GetResult();
                        }
                    }
                }

                session?.Log($"Started app pool.");
            }
            catch (Exception ex)
            {
                session?.Log($"Exception starting app pool. Message: {ex.Message}");
            }
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult GetBuildCode(Session session)
        {
            string buildFile = session.CustomActionData.FirstOrDefault().Key;
            if (string.IsNullOrEmpty(buildFile) || !Version.TryParse(buildFile, out Version buildVersion))
            {
                return ActionResult.NotExecuted;
            }

            string buildString = $"Build {buildVersion.Build} ({LicenseDetails.DateBasedBuildNumber.BuildEpoch.AddDays(buildVersion.Build).ToShortDateString()})";
            session["VERSION_STRING"] = buildString;

            return ActionResult.Success;
        }

        /// <summary>
        /// Moves settings from the shared CommonApplicationData location into the install folder,
        /// but only for the ZallaLio product type and only when the install folder has no settings
        /// yet. Action data is productType|installFolder; with fewer than two fields the index
        /// access throws before any check.
        /// </summary>
        [CustomAction]
        public static ActionResult InstallActionMove17BetaFolders(Session session)
        {
            var dataArray = session.CustomActionData.FirstOrDefault().Key.Split('|');
            string productType = dataArray[0];
            string installFolder = dataArray[1];

            if (string.IsNullOrEmpty(productType) || !Enum.TryParse(productType, out ProductType type))
            {
                return ActionResult.NotExecuted;
            }

            if (type != ProductType.ZallaLio)
            {
                return ActionResult.NotExecuted;
            }

            if (File.Exists(Path.Combine(installFolder, "Service", "Settings", "settings.json")))
            {
                // Current install is v17+, no need to move anything
                return ActionResult.NotExecuted;
            }

            if (!File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EvbeDex", "ZallaLio", "settings.json")))
            {
                // Beta 17 install essentially doesn't exist
                return ActionResult.NotExecuted;
            }

            // The whole source folder, including subfolders, is copied into Service\Settings under
            // the install folder, and files of the same name are overwritten.
            string sourceDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EvbeDex", "ZallaLio");
            string destinationDirectory = Path.Combine(installFolder, "Service", "Settings");

            // Deletion happens only after a complete copy. If any file or subfolder fails, nothing
            // is removed and the action returns Failure.
            if (!CloneDirectory(sourceDirectory, destinationDirectory))
            {
                return ActionResult.Failure;
            }

            try
            {
                // This is the parent of the copied source folder, so everything under it is
                // removed, not only the copied product folder.
                string deleteFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EvbeDex");
                DeleteDirectory(deleteFolder);
            }
            catch (Exception)
            {
                return ActionResult.Failure;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Sets HAS_LICENSE to 1 and sets L_PRODUCT_NAME only when an existing, non-free
        /// license.json in the install folder validates for the given product type and version.
        /// Action data is productType|installFolder|version. HAS_LICENSE is reset to 0 first, so
        /// every exit without a valid license leaves 0.
        /// </summary>
        [CustomAction]
        public static ActionResult HasLicense(Session session)
        {
            session["HAS_LICENSE"] = "0";

            var dataArray = session.CustomActionData.FirstOrDefault().Key.Split('|');
            string productType = dataArray[0];
            string installFolder = dataArray[1];
            string inputVersion = dataArray[2];

            if (string.IsNullOrEmpty(productType) || !Enum.TryParse(productType, out ProductType type))
            {
                return ActionResult.NotExecuted;
            }

            if (!Version.TryParse(inputVersion, out Version inputV))
            {
                session.Log("Failed to parse version number for product.");
                return ActionResult.NotExecuted;
            }

            // License locations differ by product. A type not listed in the switch, such as None,
            // keeps an empty path, which File.Exists reports as missing, so the action returns
            // Success with no license.
            string licPath = "";
            switch (type)
            {
                case ProductType.ZallaLio:
                    licPath = Path.Combine(installFolder, "Service", "Settings", "license.json");
                    break;
                case ProductType.BridaNix:
                case ProductType.RalveLia:
                    licPath = Path.Combine(installFolder, "MRS", "App_Data", "Config", "license.json");
                    break;
            }

            if (!System.IO.File.Exists(licPath))
            {
                return ActionResult.Success;
            }

            LicenseDetails.LicenseDetailsBase license = LicenseActivator.LoadFromFile(licPath);
            // A free license counts as no license here, so HAS_LICENSE stays 0.
            if (license is LicenseDetails.FreeLicenseDetails)
            {
                return ActionResult.Success;
            }

            // Validation uses the product type text exactly as given in the action data, together
            // with the parsed installer version.
            bool valid = license.ValidateLicense(productType, inputV).Valid;
            if (!valid)
            {
                return ActionResult.Success;
            }

            session["L_PRODUCT_NAME"] = license.ProductDisplayName;
            session["HAS_LICENSE"] = "1";

            return ActionResult.Success;
        }

        /// <summary>
        /// Looks up a license key for the product named in the first action data field and copies
        /// it into both FOUND_LICENSE_KEY and LI_LICENSEKEY. A null result becomes an empty string.
        /// </summary>
        [CustomAction]
        public static ActionResult SearchForLicenseKey(Session session)
        {
            session["FOUND_LICENSE_KEY"] = "";

            var dataArray = session.CustomActionData.FirstOrDefault().Key.Split('|');
            string productName = dataArray[0];

            string foundKey = LicenseActivator.SearchForLicenseKey(productName) ?? "";
            session["FOUND_LICENSE_KEY"] = foundKey;
            session["LI_LICENSEKEY"] = foundKey;

            return ActionResult.Success;
        }

        /// <summary>
        /// Activates online with a license key; action data is
        /// product|key|version|username|password. LK_VALIDATE starts at 3 and L_SET_LICENSE at 0. A
        /// blank key sets LK_VALIDATE to 2 with a message and returns Success, and an unparsable
        /// version returns NotExecuted. Any other outcome is interpreted by HandleActivationResult.
        /// </summary>
        [CustomAction]
        public static ActionResult LicenseKeyValidate(Session session)
        {
            session["L_SET_LICENSE"] = "0";
            session["LK_VALIDATE"] = "3";
            session["LK_KEY_ERROR"] = "";

            var dataArray = session.CustomActionData.FirstOrDefault().Key.Split('|');
            string productName = dataArray[0];
            string licenseKey = dataArray[1];
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                session["LK_VALIDATE"] = "2";
                session["LK_KEY_ERROR"] = "License key is blank.";
                return ActionResult.Success;
            }

            if (!Version.TryParse(dataArray[2], out Version productVersion))
            {
                session.Log("Failed to parse version number for product.");
                session["LK_VALIDATE"] = "3";
                session["LK_KEY_ERROR"] = "Failed to parse version number for product.";
                return ActionResult.NotExecuted;
            }

            string username = dataArray[3];
            string password = dataArray[4];

            // The activation call gets the product name in upper case. HandleActivationResult gets
            // it unchanged, and there a case-sensitive Enum.TryParse must match a ProductType
            // name, or the temp file falls back to the default name.
            var activateResult = LicenseActivator.Activate(productName.ToUpperInvariant(), productVersion, licenseKey, username, password);
            
            return HandleActivationResult(session, productName, activateResult);
        }

        /// <summary>
        /// Manual variant of LicenseKeyValidate: the activation text comes from the
        /// LI_MANUAL_ACTIVATION property instead of action data, and action data is
        /// product|version. The same LK_VALIDATE and LK_KEY_ERROR conventions apply. Passing
        /// isManualActivation changes only the UsedAllActivations message.
        /// </summary>
        [CustomAction]
        public static ActionResult LicenseManualValidate(Session session)
        {
            session["L_SET_LICENSE"] = "0";
            session["LK_VALIDATE"] = "3";
            session["LK_KEY_ERROR"] = "";

            var dataArray = session.CustomActionData.FirstOrDefault().Key.Split('|');
            string productName = dataArray[0];
            string manualActivation = session["LI_MANUAL_ACTIVATION"];
            if (string.IsNullOrWhiteSpace(manualActivation))
            {
                session["LK_VALIDATE"] = "2";
                session["LK_KEY_ERROR"] = "Manual activation input is blank.";
                return ActionResult.Success;
            }

            if (!Version.TryParse(dataArray[1], out Version productVersion))
            {
                session.Log("Failed to parse version number for product.");
                session["LK_VALIDATE"] = "3";
                session["LK_KEY_ERROR"] = "Failed to parse version number for product.";
                return ActionResult.NotExecuted;
            }

            var activateResult = LicenseActivator.ManualActivation(productName, productVersion, manualActivation);
            
            return HandleActivationResult(session, productName, activateResult, true);
        }

        /// <summary>
        /// Second step of activation: reads the temp JSON that HandleActivationResult wrote and
        /// stores the license as license.json in the product's install location, the same path
        /// HasLicense reads. Action data is productType|installFolder.
        /// </summary>
        [CustomAction]
        public static ActionResult SaveLicenseDetails(Session session)
        {
            var dataArray = session.CustomActionData.FirstOrDefault().Key.Split('|');
            string productType = dataArray[0];
            string installFolder = dataArray[1];
            if (string.IsNullOrEmpty(productType) || !Enum.TryParse(productType, out ProductType type))
            {
                return ActionResult.NotExecuted;
            }

            // The temp file name includes the current UTC day of year. This action finds the file
            // only if it runs on the same UTC day as the activation that wrote it.
            string filePath = GetLicenseTempFilePath(type);

            session.Log($"Loading temp file from {filePath}");

            if (!System.IO.File.Exists(filePath))
            {
                session.Log($"File {filePath} does not exist");
                return ActionResult.NotExecuted;
            }

            // A file with no activation string is treated as unusable and is not saved.
            LicenseData data = JsonConvert.DeserializeObject<LicenseData>(System.IO.File.ReadAllText(filePath));
            if (data == null || string.IsNullOrWhiteSpace(data.ActivationString))
            {
                session.Log("Could not load license data from file");
                return ActionResult.NotExecuted;
            }

            string destPath = "";
            switch (type)
            {
                case ProductType.ZallaLio:
                    destPath = Path.Combine(installFolder, "Service", "Settings", "license.json");
                    break;
                case ProductType.BridaNix:
                case ProductType.RalveLia:
                    destPath = Path.Combine(installFolder, "MRS", "App_Data", "Config", "license.json");
                    break;
            }

            if (string.IsNullOrEmpty(destPath))
            {
                session.Log("Could not save license file, path is blank.");
                return ActionResult.NotExecuted;
            }

            session.Log($"Destination path: {destPath}");

            // The license is rebuilt from the stored activation string and signature pair rather
            // than copied as text, and SaveToFile writes it in the library's own format.
            var license = LicenseActivator.LoadLicense(data.ActivationStringMethod, data.ActivationString, data.ActivationSignatureMethod, data.ActivationSignature);

            try
            {
                session.Log($"Saving {destPath}");
                LicenseActivator.SaveToFile(destPath, license);
                // Removing the temp file is best effort: a failed delete is swallowed and the save
                // still reports Success.
                try
                {
                    session.Log($"Deleting {filePath}");
                    System.IO.File.Delete(filePath);
                } catch { }
                session.Log("Save successful");
                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                session.Log($"Exception saving license to file. Exception: {ex.Message}");
                return ActionResult.Failure;
            }
        }

        /// <summary>
        /// Exposes the IIS probe to the installer as HAS_IIS, set to 1 or 0.
        /// </summary>
        [CustomAction]
        public static ActionResult IsIISInstalled(Session session)
        {
            session["HAS_IIS"] = IsIISInstalled() ? "1" : "0";
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult SetAvailableIpsToComboBox(Session session)
        {
            string propertyName = session.CustomActionData.FirstOrDefault().Key;

            session["AI_COMBOBOX_DATA"] = propertyName;
            session.DoAction("PopulateComboBox");

            List<string> useIps = new List<string>
            {
                "*"
            };
            useIps.AddRange(SiteCreation.GetAvailableIps());

            session["AI_COMBOBOX_DATA"] = propertyName + "|" + string.Join("|", useIps);
            session.DoAction("PopulateComboBox");
            // * is the wildcard that ValidateSiteSettingsNoIis accepts, so the default selection
            // passes validation.
            session[propertyName] = "*";

            return ActionResult.Success;
        }

        /// <summary>
        /// Prefills EC_SITENAME, EC_HOSTNAME and EC_PORT from the product's SetupConfiguration
        /// defaults. The action data is the ProductType name. An unparsable name, or a type with no
        /// configuration, returns NotExecuted and leaves the properties unchanged.
        /// </summary>
        [CustomAction]
        public static ActionResult IISCreationDefaultsSet(Session session)
        {
            string productType = session.CustomActionData.FirstOrDefault().Key;
            if (string.IsNullOrEmpty(productType) || !Enum.TryParse(productType, out ProductType type))
            {
                return ActionResult.NotExecuted;
            }

            SetupConfig config = null;
            switch (type)
            {
                case ProductType.ZallaLio:
                    config = SetupConfiguration.ZallaLioConfiguration;
                    break;
                case ProductType.BridaNix:
                    config = SetupConfiguration.BridaNixConfiguration;
                    break;
                case ProductType.RalveLia:
                    config = SetupConfiguration.RalveLiaConfiguration;
                    break;
                default:
                    break;
            }
            if (config == null)
            {
                return ActionResult.NotExecuted;
            }

            session["EC_SITENAME"] = config.SiteName;
            session["EC_HOSTNAME"] = config.Hostname;
            session["EC_PORT"] = config.DefaultPort.ToString();

            return ActionResult.Success;
        }

        /// <summary>
        /// Checks site input without querying IIS and reports through VERIFY_SITE_RESULT (FAILED or
        /// SUCCESS) and IIS_CREATE_ERROR_TEXT. Action data is siteName|ipAddress|port. Invalid
        /// input still returns Success; only the properties carry the failure.
        /// </summary>
        [CustomAction]
        public static ActionResult ValidateSiteSettingsNoIis(Session session)
        {
            session["VERIFY_SITE_RESULT"] = "WAITING";
            session["IIS_CREATE_ERROR_TEXT"] = "";

            var dataArray = session.CustomActionData.FirstOrDefault().Key.Split('|');
            string siteName = dataArray[0];
            string ipAddress = dataArray[1];
            // Checks run in a fixed order and stop at the first failure: port format, port range,
            // site name, then IP. For example, a port of 0 parses but fails the 1-65535 range,
            // while 8080 passes both.
            if (!int.TryParse(dataArray[2], out int port))
            {
                session["IIS_CREATE_ERROR_TEXT"] = $"Port is incorrectly formatted. ({dataArray[2]})";
                session["VERIFY_SITE_RESULT"] = "FAILED";
                return ActionResult.Success;
            }
            if (port < 1 || port > 65535)
            {
                session["IIS_CREATE_ERROR_TEXT"] = $"Port is out of bounds, use 1-65535. ({port})";
                session["VERIFY_SITE_RESULT"] = "FAILED";
                return ActionResult.Success;
            }
            if (string.IsNullOrWhiteSpace(siteName))
            {
                session["IIS_CREATE_ERROR_TEXT"] = "Site name is empty. (" + siteName + ")";
                session["VERIFY_SITE_RESULT"] = "FAILED";
                return ActionResult.Success;
            }
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                session["IIS_CREATE_ERROR_TEXT"] = "IP Address is empty. (" + ipAddress + ")";
                session["VERIFY_SITE_RESULT"] = "FAILED";
                return ActionResult.Success;
            }
            // * is accepted as is. Any other value must parse as an IPv4 or IPv6 address.
            if (ipAddress != "*" && !IPAddress.TryParse(ipAddress, out IPAddress _))
            {
                session["IIS_CREATE_ERROR_TEXT"] = "IP Address format is incorrect. (" + ipAddress + ")";
                session["VERIFY_SITE_RESULT"] = "FAILED";
                return ActionResult.Success;
            }

            session["IIS_CREATE_ERROR_TEXT"] = "";
            session["VERIFY_SITE_RESULT"] = "SUCCESS";
            return ActionResult.Success;
        }

        /// <summary>
        /// Checks the proposed site against existing IIS sites through
        /// SiteCreation.VerifySiteCreationValid, which returns the kind of conflict and the
        /// conflicting site's name. A conflict sets FAILED with a message and returns Success. An
        /// Exception result sets FAILED but returns NotExecuted.
        /// </summary>
        [CustomAction]
        public static ActionResult ValidateSiteSettings(Session session)
        {
            session["VERIFY_SITE_RESULT"] = "WAITING";
            session["IIS_CREATE_ERROR_TEXT"] = "";

            var dataArray = session.CustomActionData.FirstOrDefault().Key.Split('|');
            string siteName = dataArray[0];
            string ipAddress = dataArray[1];
            // Unlike the no-IIS variant, a bad port returns NotExecuted and leaves
            // VERIFY_SITE_RESULT at WAITING with no error text.
            if (!int.TryParse(dataArray[2], out int port))
            {
                return ActionResult.NotExecuted;
            }

            var (result, existingSiteName) = SiteCreation.VerifySiteCreationValid(siteName, ipAddress, port);
            switch (result)
            {
                case SiteCreationValidResult.DuplicateSiteName:
                    session["IIS_CREATE_ERROR_TEXT"] = "An existing IIS site named " + existingSiteName + " already exists. Please choose another name and try again.";
                    session["VERIFY_SITE_RESULT"] = "FAILED";
                    return ActionResult.Success;
                case SiteCreationValidResult.BindingError_IP_PORT:
                    session["IIS_CREATE_ERROR_TEXT"] = "The IP Address and Port bindings overlap bindings set by " + existingSiteName + ". Please fix the binding issues and try again.";
                    session["VERIFY_SITE_RESULT"] = "FAILED";
                    return ActionResult.Success;
                case SiteCreationValidResult.BindingError_PORT:
                    session["IIS_CREATE_ERROR_TEXT"] = "The Port bindings overlap bindings set by " + existingSiteName + ". Please fix the binding issues and try again.";
                    session["VERIFY_SITE_RESULT"] = "FAILED";
                    return ActionResult.Success;
                case SiteCreationValidResult.Exception:
                    session["IIS_CREATE_ERROR_TEXT"] = "There was an error validating the above settings. Please double check all fields are correct.";
                    session["VERIFY_SITE_RESULT"] = "FAILED";
                    return ActionResult.NotExecuted;
                case SiteCreationValidResult.Successful:
                    session["IIS_CREATE_ERROR_TEXT"] = "";
                    session["VERIFY_SITE_RESULT"] = "SUCCESS";
                    return ActionResult.Success;
                default:
                    return ActionResult.NotExecuted;
            }
        }

        /// <summary>
        /// Finds an existing IIS site for the product and stores it in FOUND_SITE. When none is
        /// found or detection throws, the IISCONFIG_RBGROUP choice is switched to IISCONFIG_CREATE.
        /// When a site is found, that choice is left unchanged.
        /// </summary>
        [CustomAction]
        public static ActionResult CheckForExistingSite(Session session)
        {
            session["FOUND_SITE"] = "";

            string productType = session.CustomActionData.FirstOrDefault().Key;
            if (string.IsNullOrEmpty(productType) || !Enum.TryParse(productType, out ProductType type))
            {
                return ActionResult.NotExecuted;
            }

            string existingSite = SiteDetection.CheckForExistingSite(type, out Exception ex);
            if (ex != null)
            {
                session.Log($"Exception finding existing IIS site. Exception: {ex.Message}");
                session["FOUND_SITE"] = "";
                session["IISCONFIG_RBGROUP"] = "IISCONFIG_CREATE";
                return ActionResult.NotExecuted;
            }
            if (!string.IsNullOrEmpty(existingSite))
            {
                session["FOUND_SITE"] = existingSite;
            }
            else
            {
                session["IISCONFIG_RBGROUP"] = "IISCONFIG_CREATE";
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Fills LISTBOX_IISWEBSITES with existing sites, each shown as site name plus application
        /// path and sorted by name, with FOUND_SITE moved to the top and preselected.
        /// FOUND_SITES_COUNT holds the number of entries, or -1 when listing fails.
        /// </summary>
        [CustomAction]
        public static ActionResult ListCurrentWebsites(Session session)
        {
            string foundSite = session["FOUND_SITE"];

            session["FOUND_SITES_COUNT"] = "0";
            session["AI_LISTBOX_DATA"] = "LISTBOX_IISWEBSITES";
            // This first call passes only the list box property with no items, before any sites
            // are gathered.
            session.DoAction("PopulateListBox");
            string listBoxData = "";

            try
            {
                var result = SiteDetection.ListExistingSitesInIis(out Exception ex)?.OrderBy(x => x.Name).ToList();
                if (result == null)
                {
                    session.Log($"Exception finding IIS sites. {(ex != null ? $"Detection Exception: {ex.Message}" : "")}");
                    session["FOUND_SITES_COUNT"] = "-1";
                    return ActionResult.NotExecuted;
                }

                // The found site is moved to index 0 so it comes first regardless of name order.
                if (!string.IsNullOrWhiteSpace(foundSite))
                {
                    var foundYet = result.FirstOrDefault(x => string.Equals(x.Name + x.Application, foundSite));
                    result.Remove(foundYet);
                    result.Insert(0, foundYet);
                }

                // Each entry joins the name and the application path: Default Web Site with /app
                // becomes Default Web Site/app. SplitSiteIntoParts reverses this when the choice
                // is used.
                listBoxData = string.Join("|", result.Select(s => s.Name + s.Application));

                session["FOUND_SITES_COUNT"] = result.Count.ToString();
            }
            catch (Exception ex)
            {
                session["FOUND_SITES_COUNT"] = "-1";
                session.Log($"Exception finding IIS sites. Exception: {ex.Message}");
                return ActionResult.NotExecuted;
            }

            // With no sites, only the earlier empty call has been made, and the action succeeds
            // with a count of 0.
            if (string.IsNullOrEmpty(listBoxData))
            {
                return ActionResult.Success;
            }

            session["AI_LISTBOX_DATA"] = $"LISTBOX_IISWEBSITES|{listBoxData}";
            session.DoAction("PopulateListBox");
            // Success is judged by AI_LISTBOX_DATA reading SUCCESS after PopulateListBox runs.
            // Only then is the found site selected.
            if (string.Equals(session["AI_LISTBOX_DATA"], "SUCCESS", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(foundSite))
                {
                    session["LISTBOX_IISWEBSITES"] = foundSite;
                }
                return ActionResult.Success;
            }
            else
            {
                return ActionResult.NotExecuted;
            }
        }

        /// <summary>
        /// Runs the chosen IIS configuration. Action data has ten pipe-separated fields: product,
        /// radio choice, found site, chosen existing site, new site name, host name, port, IP, site
        /// path and application folder. IISCONFIG_NONE returns Success at once.
        /// </summary>
        [CustomAction]
        public static ActionResult IisInstallAction(Session session)
        {
            var dataArray = session.CustomActionData.FirstOrDefault().Key.Split('|');
            string productName = dataArray[0];
            string radioButtonValue = dataArray[1];
            string foundSite = dataArray[2];
            string existingSite = dataArray[3];
            string inputSiteName = dataArray[4];
            string inputHostName = dataArray[5];
            string inputPort = dataArray[6];
            string inputIpAddress = dataArray[7];
            string inputFilePath = dataArray[8];
            string appDir = dataArray[9];

            if (radioButtonValue == "IISCONFIG_NONE")
            {
                return ActionResult.Success;
            }

            try
            {
                // The async work is waited on with .Result so it finishes before the action
                // returns. Any exception, including one wrapped in an AggregateException, is
                // logged and gives NotExecuted.
                return PerformIISActions(productName, radioButtonValue, foundSite, existingSite, inputSiteName, inputHostName, inputPort, inputIpAddress, inputFilePath, appDir).Result;
            }
            catch (Exception ex)
            {
                session.Log($"Exception finding IIS sites. Exception: {ex.Message}");
                return ActionResult.NotExecuted;
            }
        }

        /// <summary>
        /// Turns an activation result into installer properties. On success it writes the
        /// activation string and signature pair to the product's temp JSON for SaveLicenseDetails,
        /// sets L_TEMP_PATH and L_PRODUCT_NAME, and sets LK_VALIDATE to 0. On failure LK_VALIDATE
        /// is 1 for credential or login problems, 2 for problems with the key itself and 3
        /// otherwise, and LK_KEY_ERROR holds the message. Both branches return Success.
        /// </summary>
        public static ActionResult HandleActivationResult(Session session, string productName, ActivationApiOutputs activateResult, bool isManualActivation = false)
        {
            if (activateResult.Result)
            {
                session["LK_VALIDATE"] = "0";
                session["LK_KEY_ERROR"] = "";

                string licFilePath;
                // An unrecognised product name still gets a temp file, under the default name used
                // for ProductType.None. SaveLicenseDetails finds the file by product type, so it
                // must be given the same type.
                if (!string.IsNullOrEmpty(productName) && Enum.TryParse(productName, out ProductType productType))
                {
                    licFilePath = GetLicenseTempFilePath(productType);
                }
                else
                {
                    licFilePath = GetLicenseTempFilePath(ProductType.None);
                }

                System.IO.File.WriteAllText(licFilePath, JsonConvert.SerializeObject(new LicenseData()
                {
                    ActivationSignature = activateResult.ActivationSignature,
                    ActivationSignatureMethod = activateResult.ActivationSignatureMethod,
                    ActivationString = activateResult.ActivationString,
                    ActivationStringMethod = activateResult.ActivationStringMethod,
                }));

                session["L_TEMP_PATH"] = licFilePath;

                // The license is decoded again from the same pair only to read its display name.
                LicenseDetails.LicenseDetailsBase license = LicenseActivator.LoadLicense(activateResult.ActivationStringMethod, activateResult.ActivationString, activateResult.ActivationSignatureMethod, activateResult.ActivationSignature);
                session["L_PRODUCT_NAME"] = license.ProductDisplayName;

                return ActionResult.Success;
            }
            else
            {
                int validate;
                string errorText;

                switch (activateResult.ActivationResult)
                {
                    case ActivationResultCodes.VersionMismatch:
                        validate = 2;
                        errorText = "This license is for the wrong version of " + productName + ". Contact sales@vendor.example for assistance.";
                        break;
                    case ActivationResultCodes.InvalidCredentials:
                    case ActivationResultCodes.InvalidAccount:
                        errorText = "The credentials are not valid.";
                        validate = 1;
                        break;
                    case ActivationResultCodes.LoginRequired:
                        errorText = "Please log in.";
                        validate = 1;
                        break;
                    case ActivationResultCodes.Revoked:
                        validate = 2;
                        errorText = "This license key has been disabled.";
                        break;
                    case ActivationResultCodes.Expired:
                        validate = 2;
                        errorText = "This license key is expired.";
                        break;
                    case ActivationResultCodes.NotFound:
                    case ActivationResultCodes.UnknownLicenseFormat:
                        validate = 2;
                        errorText = "This license key is invalid.";
                        break;
                    case ActivationResultCodes.UsedAllActivations:
                        validate = 2;
                        // The message depends on isManualActivation, which only
                        // LicenseManualValidate sets.
                        errorText = isManualActivation ? "This license key is invalid for this computer. Contact sales@vendor.example for assistance." : "There no activations left on this license. Contact sales@vendor.example for assistance.";
                        break;
                    case ActivationResultCodes.ProductMismatch:
                        validate = 2;
                        errorText = "This license is not for " + productName + ". Please ensure that you enter the correct one.";
                        break;
                    default:
                        validate = 3;
                        errorText = "There was an unknown error with activation.";
                        break;
                }

                session.Log("Error: " + errorText);
                session["LK_VALIDATE"] = validate.ToString();
                session["LK_KEY_ERROR"] = errorText;
                return ActionResult.Success;
            }
        }

        /// <summary>
        /// Applies the IIS choice for a product. IISCONFIG_EXISTING validates the chosen existing
        /// site against the MRS folder under appDir, and IISCONFIG_CREATE creates a new site. When
        /// either succeeds with a site name, ARR and rewrite settings are applied to that site.
        /// With a session, ACTION_IIS_PERFORMED stays 0 until every step succeeds, then becomes 1;
        /// any error returns NotExecuted.
        /// </summary>
        public static async Task<ActionResult> PerformIISActions(string productName, string action, string foundSite, string selectedExistingSite, string inputSiteName, string inputHostName, string inputPort, string inputIpAddress, string inputFilePath, string appDir, Session session = null)
        {
            Log($"Performing IIS setup actions.", session);

            if (session != null)
            {
                session["ACTION_IIS_PERFORMED"] = "0";
            }

            if (string.IsNullOrEmpty(productName) || !Enum.TryParse(productName, out ProductType type))
            {
                return ActionResult.NotExecuted;
            }

            bool errored = false;
            string siteName = "";

            // The choice is upper-cased, so matching ignores case. A value that matches no case
            // leaves siteName empty and errored false, so the method returns Success without
            // changing IIS.
            switch (action.ToUpperInvariant())
            {
                case "IISCONFIG_EXISTING":
                    try
                    {
                        var (name, application) = SplitSiteIntoParts(selectedExistingSite);
                        siteName = name;

                        CurrentConfigurationItem currentConfig = SiteDetection.UseExistingSite(name, application);
                        currentConfig.Product = type;
                        // The application argument is the path part from SplitSiteIntoParts, which
                        // is / for a site root.
                        SiteValidation.ValidateSite(currentConfig, application, Path.Combine(appDir, "MRS"));
                    }
                    catch (Exception ex)
                    {
                        errored = true;
                        Log($"Exception validating existing site ({selectedExistingSite}). Exception: {ex.Message}", session);
                    }
                    break;
                case "IISCONFIG_CREATE":
                    try
                    {
                        siteName = inputSiteName;
                        var result = await IisConfigurationTool.Logic.SiteCreation.CreateSite(new CurrentConfigurationItem
                        {
                            Product = type,
                            SiteName = inputSiteName,
                            Hostname = inputHostName,
                            InstallPath = inputFilePath,
                            IpAddress = inputIpAddress,
                            Port = inputPort
                        });
                        
                        // CreateSite can report failure in its result as well as by throwing, and
                        // both paths set errored.
                        if (!result.Success)
                        {
                            Log($"Error creating site ({inputSiteName}). Message: {result.Message}", session);
                            errored = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        errored = true;
                        Log($"Exception creating site ({inputSiteName}). Exception: {ex.Message}", session);
                    }
                    break;
                case "IISCONFIG_NONE":
                    return ActionResult.Success;
            }

            // Module settings are applied only after a clean validate or create, because they need
            // the site name.
            if (!errored && !string.IsNullOrEmpty(siteName))
            {
                try
                {
                    ConfigureARRAndRewriteModules(siteName);
                }
                catch (Exception ex)
                {
                    errored = true;
                    // This message goes to the debug log file rather than to the session log.
                    Log($"Exception applying the Application Request Routing and Rewrite Module settings. Exception: {ex.Message}", session, true);
                }
            }

            if (errored)
            {
                Log($"There was an error while performing the IIS setup actions.", session);
                return ActionResult.NotExecuted;
            }

            if (session != null)
            {
                session["ACTION_IIS_PERFORMED"] = "1";
            }
            return ActionResult.Success;
        }

        public static string LoadLicense(string path)
        {
            return "";
        }

        /// <summary>
        /// Recursively copy all files from the source directory to the destination directory provided.
        /// </summary>
        /// <param name="root">Source Directory path.</param>
        /// <param name="dest">Destination directory path.</param>
        private static bool CloneDirectory(string root, string dest)
        {
            bool success = true;
            try
            {
                Directory.CreateDirectory(dest);
                foreach (var directory in Directory.GetDirectories(root))
                {
                    var dirName = Path.GetFileName(directory);
                    if (!Directory.Exists(Path.Combine(dest, dirName)))
                    {
                        Directory.CreateDirectory(Path.Combine(dest, dirName));
                    }
                    var innerSuccess = CloneDirectory(directory, Path.Combine(dest, dirName));
                    // A failed subfolder marks the result false, but copying continues with the
                    // remaining folders and files. An exception at this level returns false at
                    // once.
                    if (success && !innerSuccess) { success = false; }
                }

                foreach (var file in Directory.GetFiles(root))
                {
                    File.Copy(file, Path.Combine(dest, Path.GetFileName(file)), true);
                }
                return success;
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Splits only at the first /: A/b/c gives (A, /b/c), and input with no slash gives the
        /// whole input plus /. A null input throws.
        /// </summary>
        private static (string, string) SplitSiteIntoParts(string input)
        {
            if (!input.Contains("/"))
            {
                return (input, "/");
            }

            var parts = input.Split(new char[] { '/' }, 2);
            return (parts[0], "/" + parts[1]);
        }

        /// <summary>
        /// Enables needed settings in IIS to make the website work
        /// </summary>
        /// <param name="siteName"></param>
        private static void ConfigureARRAndRewriteModules(string siteName)
        {
            // Runs first in its own ServerManager and commits, so the proxy section is declared in
            // applicationHost.config before this method requests it below.
            EnsureProxySectionExists();

            using (ServerManager serverManager = new ServerManager())
            {
                Configuration config = serverManager.GetApplicationHostConfiguration();

                // Modify "system.webServer/rewrite/allowedServerVariables" settings
                var allowedServerVariablesSection = config.GetSection("system.webServer/rewrite/allowedServerVariables", siteName);
                // The allowed server variables are read with siteName as the location path, so
                // entries are added at that site's level.
                var allowedServerVariablesCollection = allowedServerVariablesSection.GetCollection();

                // Fetch existing names
                var existingNames = new HashSet<string>();
                // Names already in the collection are gathered so that a repeated run adds no
                // duplicates.
                foreach (ConfigurationElement element in allowedServerVariablesCollection)
                {
                    foreach (ConfigurationAttribute attribute in element.Attributes)
                    {
                        var value = attribute.Value?.ToString();
                        if (attribute.Name == "name" && !string.IsNullOrEmpty(value))
                        {
                            existingNames.Add(value);
                        }
                    }
                }

                // Add missing server variables
                var serverVariablesToAdd = new List<string>
                {
                    "HTTP_X_FORWARDED_PROTO",
                    "HTTP_X_FORWARDED_FOR",
                    "HTTP_X_FORWARDED_PREFIX",
                    "HTTP_X_FORWARDED_HOST"
                };

                foreach (var variable in serverVariablesToAdd)
                {
                    if (!existingNames.Contains(variable))
                    {
                        // Each missing variable gets a remove entry followed by an add entry,
                        // which clears any inherited entry of that name before defining it.
                        // Variables already present are left untouched.
                        ConfigurationElement removeElement = allowedServerVariablesCollection.CreateElement("remove");
                        removeElement["name"] = variable;
                        allowedServerVariablesCollection.Add(removeElement);

                        ConfigurationElement addElement = allowedServerVariablesCollection.CreateElement("add");
                        addElement["name"] = variable;
                        allowedServerVariablesCollection.Add(addElement);
                    }
                }

                // Modify "system.webServer/proxy" settings
                var proxySection = config.GetSection("system.webServer/proxy");
                // The proxy section is read without a location path, so these values apply
                // server-wide rather than to siteName. They set a 20 minute timeout, a minimum
                // response buffer of 0, a response buffer limit of 4096, the client port included
                // in X-Forwarded-For, and PassThrough as the HTTP version.
                proxySection.SetAttributeValue("enabled", true);
                proxySection.SetAttributeValue("timeout", new TimeSpan(0, 20, 0));
                proxySection.SetAttributeValue("reverseRewriteHostInResponseHeaders", false);
                proxySection.SetAttributeValue("includePortInXForwardedFor", true);
                proxySection.SetAttributeValue("minResponseBuffer", 0);
                proxySection.SetAttributeValue("responseBufferLimit", 4096);
                proxySection.SetAttributeValue("xForwardedForHeaderName", "X-Forwarded-For");
                proxySection.SetAttributeValue("httpVersion", "PassThrough");

                // Modify proxy cache settings
                var cacheSection = proxySection.GetChildElement("cache");
                // Proxy caching is turned off, with a zero validation interval.
                cacheSection.SetAttributeValue("enabled", false);
                cacheSection.SetAttributeValue("validationInterval", new TimeSpan(0, 0, 0));

                // Commit the changes
                serverManager.CommitChanges();
            }
        }

        /// <summary>
        /// Declares a system.webServer/proxy section in applicationHost.config when none exists,
        /// allowed only at AppHostOnly with overrides denied by default. It commits only when it
        /// adds the declaration, so repeated calls change nothing.
        /// </summary>
        private static void EnsureProxySectionExists()
        {
            using (ServerManager serverManager = new ServerManager())
            {
                // Access the root configuration
                Configuration config = serverManager.GetApplicationHostConfiguration();

                // Access the "system.webServer" section group
                var systemWebServer = config.RootSectionGroup.SectionGroups["system.webServer"];

                // Check if the "proxy" section already exists
                if (systemWebServer.Sections["proxy"] == null)
                {
                    // Add the "proxy" section
                    var proxyDefinition = systemWebServer.Sections.Add("proxy");
                    proxyDefinition.OverrideModeDefault = "Deny"; // Set the default override mode
                    proxyDefinition.AllowDefinition = "AppHostOnly"; // Allow the section at the machine level

                    // Commit the changes
                    serverManager.CommitChanges();
                }
            }
        }

        /// <summary>
        /// Recursively delete all sub folders and files within the directory provided. Used instead of Directory.Delete as it occasionally errors for no discernable reason.
        /// </summary>
        /// <param name="path">Directory path to be deleted.</param>
        private static void DeleteDirectory(string path)
        {
            // Subfolders are deleted depth first, before their parent.
            foreach (var directory in Directory.GetDirectories(path))
            {
                DeleteDirectory(directory);
            }

            // Directory.Delete is retried once after an IOException or an
            // UnauthorizedAccessException. A second failure propagates to the caller, and
            // InstallActionMove17BetaFolders turns it into Failure.
            try
            {
                Directory.Delete(path, true);
            }
            catch (IOException)
            {
                Directory.Delete(path, true);
            }
            catch (UnauthorizedAccessException)
            {
                Directory.Delete(path, true);
            }
        }

        private static string GetLicenseTempFilePath(ProductType type)
        {
            // Split GUID so it doesn't get caught by the big indexers (e.g. Google, Bing, etc)
            string filePath = "";
            // Each listed product type has its own file name prefix, and any other type uses a
            // shared default prefix. The UTC day of year is appended, so a file written on day 45
            // is named with the prefix, then 45, then .json.
            switch (type)
            {
                case ProductType.ZallaLio:
                    filePath = "3a1cbb25-48a5-47f6-876d-";
                    break;
                case ProductType.RalveLia:
                    filePath = "74b1fb79-2526-4df1-a4d0-";
                    break;
                case ProductType.BridaNix:
                    filePath = "e4919b32-97c1-4783-996e-";
                    break;
                default:
                    filePath = "f33555f0-0843-4b4f-8827-";
                    break;
            }
            filePath += DateTime.UtcNow.DayOfYear.ToString();

            string tempDir = null;
            try
            {
                // The machine-level TEMP variable is preferred over the per-user temp path. If
                // reading it throws or yields nothing, Path.GetTempPath is used.
                tempDir = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine);
            }
            catch (Exception) { }

            if (string.IsNullOrEmpty(tempDir))
            {
                tempDir = Path.GetTempPath();
            }

            return Path.Combine(tempDir, filePath + ".json");
        }

        /// <summary>
        /// Detects whether IIS is installed on the server
        /// </summary>
        /// <returns>True if IIS is installed, false otherwise.</returns>
        private static bool IsIISInstalled()
        {
            // Reading Sites.Count makes ServerManager load the IIS configuration, which throws
            // when that configuration cannot be loaded. Any exception is treated as IIS not
            // installed.
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    _ = serverManager.Sites.Count;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the versions of runtimes whose line in the output of dotnet --list-runtimes
        /// starts with the given name. dotnet on the PATH is tried first, then the default Program
        /// Files location. If neither produces output, or anything throws, an empty list is
        /// returned.
        /// </summary>
        private static List<Version> ListDotnetVersions(string dotnetType)
        {
            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = "dotnet",
                    Arguments = "--list-runtimes",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };

                string result = "";
                try
                {
                    using (var process = new Process { StartInfo = startInfo })
                    {
                        process.Start();
                        result = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                    }
                }
                catch (Exception) { }

                // This also covers the case where the first start threw, because result is still
                // empty then.
                if (string.IsNullOrEmpty(result))
                {
                    // dotnet not found in path, try default path
                    startInfo.FileName = "C:\\Program Files\\dotnet\\dotnet.exe";

                    using (var process = new Process { StartInfo = startInfo })
                    {
                        process.Start();
                        result = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                    }
                }

                if (string.IsNullOrEmpty(result))
                {
                    throw new Exception("Unable to find dotnet runtime");
                }

                var versions = new List<Version>();

                // A line looks like Microsoft.AspNetCore.App 8.0.4 [C:\Program
                // Files\dotnet\shared\Microsoft.AspNetCore.App]. The first space-separated part
                // that parses as a Version, here 8.0.4, is kept. Lines for other runtimes, such as
                // Microsoft.NETCore.App, fail the prefix test.
                var all = result.Split('\n').Where(x => x.StartsWith(dotnetType));
                foreach (var version in all)
                {
                    var parts = version.Split(' ');
                    foreach (var check in parts)
                    {
                        if (Version.TryParse(check, out Version v))
                        {
                            versions.Add(v);
                            break;
                        }
                    }
                }

                return versions;
            }
            catch (Exception)
            {
                return new List<Version>();
            }
        }

        /// <summary>
        /// Runs the given commands in one 64-bit Windows PowerShell process, joined with ' ; ', so
        /// commands A and B become -Command "A ; B". It returns the trimmed standard output once
        /// the process exits; only standard output is captured.
        /// </summary>
        private static string ExecutePowerShellCommands(params string[] commands)
        {
            // https://stackoverflow.com/questions/11071211/running-powershell-commands-from-code
            // Join the commands using semicolons(;) and encapsulate within double quotes
            string commandText = $"{String.Join(" ; ", commands)}";

            // Set up the process start info
            ProcessStartInfo std = new ProcessStartInfo
            {
                FileName = @"c:\windows\sysnative\WindowsPowerShell\v1.0\powershell.exe",
                Arguments = $"-NoProfile -ExecutionPolicy Unrestricted -Command \"{commandText}\"",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                Verb = "runas"
            };

            Process p = new Process { StartInfo = std };
            using (p)
            {
                p.Start();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output.Trim();
            }
        }

        /// <summary>
        /// Writes to the installer log, or, when debugLog is set, appends a line to a separate
        /// file. With a session, that file sits next to the MSI log with .log replaced by
        /// _debug.log, so setup.log becomes setup_debug.log. Without a session, a fixed file on C:
        /// is used.
        /// </summary>
        private static void Log(string message, Session session, bool debugLog = false)
        {
            if (debugLog)
            {
                if (session != null)
                {
                    File.AppendAllText($"{session["MsiLogFileLocation"].Replace(".log", "_debug.log")}", message + Environment.NewLine);
                }
                else
                {
                    File.AppendAllText("C:\\iis_debug.log", message + Environment.NewLine);
                }
            }
            else
            {
                session?.Log(message);
            }
        }
    }
}
