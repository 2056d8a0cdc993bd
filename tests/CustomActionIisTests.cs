/*
 * Drives the IIS-related installer custom actions and the site logic they call, against a test
 * folder and the applicationHost.config that InstallIis provides. Until InstallIis runs, IIS
 * counts as absent, so several tests assert the missing-IIS answer first and the installed answer
 * after, in that order. Run takes an action, its data string and optional name=value session
 * properties, and returns the result, the properties set and the log text. Where the saved XML
 * matters, the test loads the config file itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;
using ZenveTo;
using ZenveTo.IISConfiguration.Logic;

namespace Tests
{
    public class CustomActionIisTests : TestEnvironment
    {
        [Fact]
        public void IISPreInstallAndIsIISInstalled_FindIisOrTryToInstallIt()
        {
            // With no config file yet, IIS counts as missing: HAS_IIS is "0", and the pre-install
            // step logs its failure to install IIS but still reports success.
            var missing = Run(CustomActions.IsIISInstalled, "");
            Assert.Equal("0", missing.Properties["HAS_IIS"]);
            var install = Run(CustomActions.IISPreInstall, "");
            Assert.Equal(ActionResult.Success, install.Result);
            Assert.Contains("Exception installing IIS.", install.Log);

            // Once a config file exists, detection gives "1" and the pre-install step writes
            // nothing to the log.
            InstallIis();
            Assert.Equal("1", Run(CustomActions.IsIISInstalled, "").Properties["HAS_IIS"]);
            Assert.Equal("", Run(CustomActions.IISPreInstall, "").Log);
        }

        [Fact]
        public void CheckForNeededModules_ReadsTheIisConfigAndTheDotnetRuntimes()
        {
            // Names the running .NET major version as the hosting version; for example, major 8
            // gives "DOTNET_HOSTING_VERSION=8.0", so that version counts as present once IIS is.
            string runtime = "DOTNET_HOSTING_VERSION=" + Environment.Version.Major + ".0";
            // Points the config variable at a file that does not exist, so reading IIS config
            // fails and every module is reported as needed.
            Set("IIS_APPLICATIONHOST_CONFIG", Path.Combine(Folder, "missing.config"));
            var props = Run(CustomActions.CheckForNeededModules, "", runtime).Properties;
            Assert.Equal(("1", "1", "1"), (props["NEEDS_HOSTING_BUNDLE"], props["NEEDS_REWRITE_MODULE"], props["NEEDS_ARR_MODULE"]));
            Assert.Equal("1", Run(CustomActions.CheckInstalledDotnetVersion, "", runtime).Properties["NEEDS_HOSTING_BUNDLE"]);

            // With the config installed, the hosting bundle and rewrite module count as present
            // while ARR is still needed; asking for version 99.0 makes the hosting bundle needed
            // again.
            InstallIis();
            props = Run(CustomActions.CheckForNeededModules, "", runtime).Properties;
            Assert.Equal(("0", "0", "1"), (props["NEEDS_HOSTING_BUNDLE"], props["NEEDS_REWRITE_MODULE"], props["NEEDS_ARR_MODULE"]));
            Assert.Equal("1", Run(CustomActions.CheckForNeededModules, "", "DOTNET_HOSTING_VERSION=99.0").Properties["NEEDS_HOSTING_BUNDLE"]);
            Assert.Equal("0", Run(CustomActions.CheckInstalledDotnetVersion, "", runtime).Properties["NEEDS_HOSTING_BUNDLE"]);
            // The version can also come in the data string rather than a session property.
            Assert.Equal("1", Run(CustomActions.CheckInstalledDotnetVersion, "99.0").Properties["NEEDS_HOSTING_BUNDLE"]);
        }

        [Fact]
        public async Task StopAndStartAppPool_ActOnThePoolsServingTheSitesFolder()
        {
            InstallIis();
            // The argument is a site name or a site/application path, and the pool serving it is
            // stopped or started; an unknown site or application is reported in the log as an
            // exception.
            Assert.Contains("Stopped app pool.", Run(CustomActions.StopAppPool, "SmarterMail").Log);
            Assert.Contains("Stopped app pool.", Run(CustomActions.StopAppPool, "Default Web Site/SmarterTrack").Log);
            Assert.Contains("Started app pool.", Run(CustomActions.StartAppPool, "Default Web Site/SmarterTrack").Log);
            Assert.Contains("Exception stopping app pool.", Run(CustomActions.StopAppPool, "NoSuchSite").Log);
            Assert.Contains("Exception starting app pool.", Run(CustomActions.StartAppPool, "SmarterMail/NoSuchApp").Log);

            // Only one pool serves a folder containing the given path.
            Assert.Equal(new[] { "SmarterTrack" }, SiteActions.FindAllAppPoolsContainingInstallDir(@"\SmarterTrack\mrs"));
            // Recycling by name completes without throwing even when one of the names matches no
            // pool.
            await SiteActions.RecycleSelectedAppPoolsByName(new[] { "SmarterTrack", "NoSuchPool" });
            await SiteActions.RecycleApplicationPool("SmarterMail");
        }

        [Fact]
        public async Task RecycleApplicationPool_LogsWhereIisIsMissing()
        {
            // Notes the log's length first, so that only text appended by this call is searched.
            string log = Path.Combine(Path.GetTempPath(), "IisConfigurationTool.log");
            long before = File.Exists(log) ? new FileInfo(log).Length : 0;
            // IIS is missing here, so the recycle writes the not-installed message to the log in
            // the temp folder instead of throwing.
            await SiteActions.RecycleApplicationPool("SmarterMail");
            Assert.Contains("IIS is not installed", File.ReadAllText(log).Substring((int)before));
        }

        [Fact]
        public void SetAvailableIpsToComboBoxAndIISCreationDefaultsSet_FillTheDialog()
        {
            // The IP combo box gets the wildcard "*" as its value, and the populate step is
            // logged.
            var ips = Run(CustomActions.SetAvailableIpsToComboBox, "EC_IPADDRESS");
            Assert.Equal("*", ips.Properties["EC_IPADDRESS"]);
            Assert.Equal("SUCCESS", ips.Properties["AI_COMBOBOX_DATA"]);
            Assert.Contains("Action PopulateComboBox: EC_IPADDRESS|*", ips.Log);

            // Defaults depend on the product code: one gets a site name, an empty host and port
            // 9999, another gets port 9998, and an unknown code is not executed.
            var defaults = Run(CustomActions.IISCreationDefaultsSet, "BridaNix").Properties;
            Assert.Equal(("SmarterStats", "", "9999"), (defaults["EC_SITENAME"], defaults["EC_HOSTNAME"], defaults["EC_PORT"]));
            Assert.Equal("9998", Run(CustomActions.IISCreationDefaultsSet, "ZallaLio").Properties["EC_PORT"]);
            Assert.Equal(ActionResult.NotExecuted, Run(CustomActions.IISCreationDefaultsSet, "None").Result);
        }

        /// <summary>
        /// The data is site name|IP|port. Each row breaks one rule and expects its message with the
        /// bad value echoed in brackets; for example, 65536 is past the 1-65535 range. An empty
        /// message means SUCCESS.
        /// </summary>
        [Theory]
        [InlineData("Site|*|80a", "Port is incorrectly formatted. (80a)")]
        [InlineData("Site|*|65536", "Port is out of bounds, use 1-65535. (65536)")]
        [InlineData(" |*|80", "Site name is empty. ( )")]
        [InlineData("Site||80", "IP Address is empty. ()")]
        [InlineData("Site|1.2.3.x|80", "IP Address format is incorrect. (1.2.3.x)")]
        [InlineData("Site|192.0.2.10|80", "")]
        public void ValidateSiteSettingsNoIis_ChecksEachInput(string data, string error)
        {
            var props = Run(CustomActions.ValidateSiteSettingsNoIis, data).Properties;
            Assert.Equal((error, error == "" ? "SUCCESS" : "FAILED"), (props["IIS_CREATE_ERROR_TEXT"], props["VERIFY_SITE_RESULT"]));
        }

        /// <summary>
        /// Names clash regardless of case. A binding with the same IP and port clashes on both. A
        /// "*" wildcard on either side with the same port clashes on the port. A specific IP on a
        /// port that another site binds to a different specific IP passes.
        /// </summary>
        [Theory]
        [InlineData("smartermail|*|9100", "An existing IIS site named SmarterMail already exists.")]
        [InlineData("Site|127.0.0.1|9998", "The IP Address and Port bindings overlap bindings set by SmarterMail.")]
        [InlineData("Site|*|9998", "The Port bindings overlap bindings set by SmarterMail.")]
        [InlineData("Site|192.0.2.10|80", "The Port bindings overlap bindings set by Default Web Site.")]
        [InlineData("Site|192.0.2.10|9998", "")]
        public void ValidateSiteSettings_FindsNameAndBindingClashes(string data, string error)
        {
            InstallIis();
            var props = Run(CustomActions.ValidateSiteSettings, data).Properties;
            // An empty expected text is a prefix of any message, so the success row rests on
            // VERIFY_SITE_RESULT.
            Assert.StartsWith(error, props["IIS_CREATE_ERROR_TEXT"]);
            Assert.Equal(error == "" ? "SUCCESS" : "FAILED", props["VERIFY_SITE_RESULT"]);
        }

        [Fact]
        public void ValidateSiteSettings_FailsWhereIisIsMissing()
        {
            // Without IIS, the check cannot run: the action is not executed and the result is
            // FAILED.
            var result = Run(CustomActions.ValidateSiteSettings, "Site|*|9100");
            Assert.Equal((ActionResult.NotExecuted, "FAILED"), (result.Result, result.Properties["VERIFY_SITE_RESULT"]));
        }

        [Fact]
        public void CheckForExistingSiteAndListCurrentWebsites_FindTheProductsSite()
        {
            // Before IIS exists, the site lookup is not executed and the site count is -1.
            Assert.Equal(ActionResult.NotExecuted, Run(CustomActions.CheckForExistingSite, "ZallaLio").Result);
            Assert.Equal("-1", Run(CustomActions.ListCurrentWebsites, "").Properties["FOUND_SITES_COUNT"]);

            InstallIis();
            // Each product code maps to a site or to a site/application path; a code with no site
            // clears FOUND_SITE and selects the create option.
            Assert.Equal("SmarterMail", Run(CustomActions.CheckForExistingSite, "ZallaLio").Properties["FOUND_SITE"]);
            Assert.Equal("Default Web Site/SmarterTrack", Run(CustomActions.CheckForExistingSite, "RalveLia").Properties["FOUND_SITE"]);
            var none = Run(CustomActions.CheckForExistingSite, "BridaNix").Properties;
            Assert.Equal(("", "IISCONFIG_CREATE"), (none["FOUND_SITE"], none["IISCONFIG_RBGROUP"]));

            // The found site is listed first and the rest follow; the count covers all three
            // entries, the application included.
            var list = Run(CustomActions.ListCurrentWebsites, "", "FOUND_SITE=SmarterMail");
            Assert.Equal(ActionResult.Success, list.Result);
            Assert.Equal(("3", "SmarterMail"), (list.Properties["FOUND_SITES_COUNT"], list.Properties["LISTBOX_IISWEBSITES"]));
            Assert.Contains("LISTBOX_IISWEBSITES|SmarterMail|Default Web Site|Default Web Site/SmarterTrack", list.Log);
            var application = Run(CustomActions.ListCurrentWebsites, "", "FOUND_SITE=Default Web Site/SmarterTrack");
            Assert.Equal("3", application.Properties["FOUND_SITES_COUNT"]);
            Assert.Contains("LISTBOX_IISWEBSITES|Default Web Site/SmarterTrack|Default Web Site|SmarterMail", application.Log);
        }

        [Fact]
        public void IisInstallAction_CreatesASiteAndWritesTheRewriteAndProxySettings()
        {
            // Creating a site builds the binding from the IP, port and host fields as
            // "*:9100:mail.example.com", and adds a pool named after the site and the given
            // physical path.
            string config = InstallIis();
            string create = "ZallaLio|IISCONFIG_CREATE|||NewMail|mail.example.com|9100|*|/srv/newmail|/srv/newmail";
            Assert.Equal(ActionResult.Success, Run(CustomActions.IisInstallAction, create).Result);

            XElement root = XDocument.Load(config).Root;
            XElement site = root.Descendants("site").Single(s => (string)s.Attribute("name") == "NewMail");
            Assert.Equal("*:9100:mail.example.com", (string)site.Descendants("binding").Single().Attribute("bindingInformation"));
            Assert.Equal("/srv/newmail", (string)site.Descendants("virtualDirectory").Single().Attribute("physicalPath"));
            Assert.Equal("NewMail", (string)site.Element("application").Attribute("applicationPool"));
            Assert.Contains(root.Descendants("applicationPools").Elements("add"), p => (string)p.Attribute("name") == "NewMail");

            // The proxy section has to be declared in the system.webServer section group before it
            // can be read, since GetSection throws for an undeclared section; the declaration
            // carries Deny/AppHostOnly.
            XElement proxyDeclaration = root.Element("configSections").Elements("sectionGroup").Single(g => (string)g.Attribute("name") == "system.webServer")
                .Elements("section").Single(s => (string)s.Attribute("name") == "proxy");
            Assert.Equal(("Deny", "AppHostOnly"), ((string)proxyDeclaration.Attribute("overrideModeDefault"), (string)proxyDeclaration.Attribute("allowDefinition")));
            XElement proxy = root.Element("system.webServer").Element("proxy");
            Assert.Equal(("true", "00:20:00", "PassThrough"), ((string)proxy.Attribute("enabled"), (string)proxy.Attribute("timeout"), (string)proxy.Attribute("httpVersion")));
            Assert.Equal("false", (string)proxy.Element("cache").Attribute("enabled"));
            // Server variables go in a location element whose path is the site name; GetSection
            // adds that element when none exists. Four variables are allowed.
            XElement variables = root.Elements("location").Single(l => (string)l.Attribute("path") == "NewMail").Descendants("allowedServerVariables").Single();
            Assert.Equal(4, variables.Elements("add").Count());
            Assert.Contains(variables.Elements("add"), a => (string)a.Attribute("name") == "HTTP_X_FORWARDED_FOR");

            // A second create for the site, which now exists, is not executed, while the none mode
            // succeeds with empty site fields.
            Assert.Equal(ActionResult.NotExecuted, Run(CustomActions.IisInstallAction, create).Result);
            Assert.Equal(ActionResult.Success, Run(CustomActions.IisInstallAction, "ZallaLio|IISCONFIG_NONE||||||||").Result);
        }

        [Fact]
        public void IisInstallAction_PointsAnExistingSiteAtTheInstallOnceItsFilesAreThere()
        {
            // Using an existing site is not executed until the install folder holds the interface
            // files. Once they exist, the site is pointed at the MRS folder under the install.
            string config = InstallIis();
            string existing = "ZallaLio|IISCONFIG_EXISTING||SmarterMail||||||" + Folder;
            Assert.Equal(ActionResult.NotExecuted, Run(CustomActions.IisInstallAction, existing).Result);

            foreach (string file in new[] { "site.js", "all.min.css" })
                WriteFile(Path.Combine("MRS", "Interface", "output", file), "");
            WriteFile(Path.Combine("MRS", "Interface", "app", "root", "main.html"), "");
            Assert.Equal(ActionResult.Success, Run(CustomActions.IisInstallAction, existing).Result);

            // Site detection reads the new path back, both by name with the root application and
            // through the listed sites.
            Assert.Equal(Path.Combine(Folder, "MRS"), IisConfigurationTool.Logic.SiteDetection.UseExistingSite("SmarterMail", "/").InstallPath);
            var listed = IisConfigurationTool.Logic.SiteDetection.ListExistingSitesInIis(out _).Single(s => s.Name == "SmarterMail");
            Assert.Equal(Path.Combine(Folder, "MRS"), IisConfigurationTool.Logic.SiteDetection.UseExistingSite(listed.Name, listed.Application).InstallPath);
            // Pointing at the site also adds a location element for it.
            Assert.Contains(XDocument.Load(config).Root.Elements("location"), l => (string)l.Attribute("path") == "SmarterMail");
        }
    }
}
