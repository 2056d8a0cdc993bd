/*
 * Maps a product type to its fixed setup values: install folder, detection string, site name,
 * default port, an empty hostname and a list of files for checking a path. ForProduct is the
 * lookup entry point; it switches on the product and returns one of three properties. Each
 * property builds a new SetupConfig on every read, so a caller can change the returned object
 * without affecting later lookups.
 */
using IisConfigurationTool.Models;
using IisConfigurationTool.Models.Enums;

namespace IisConfigurationTool.Config
{
    public class SetupConfiguration
    {
        private static CurrentConfigurationItem _current { get; set; }

        /// <summary>
        /// The setup configuration of a product; null for a product without one
        /// </summary>
        public static SetupConfig ForProduct(ProductType product)
        {
            // Any product value without its own case falls to default and yields null, so callers
            // must check the result before using it.
            switch (product)
            {
                case ProductType.ZallaLio:
                    return ZallaLioConfiguration;
                case ProductType.RalveLia:
                    return RalveLiaConfiguration;
                case ProductType.BridaNix:
                    return BridaNixConfiguration;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Expression-bodied with `new`, so each access returns a separate instance instead of a
        /// shared one.
        /// </summary>
        public static SetupConfig ZallaLioConfiguration => new SetupConfig()
        {
            InstallPath = @"C:\Program Files (x86)\SmarterTools\SmarterMail\MRS",
            InstallDetectionString = "\\smartermail\\mrs",
            SiteName = "SmarterMail",
            DefaultPort = 9998,
            Hostname = "",
            PathValidationDetails = new PathValidationDetails() { FileArray = new string[] { @"Interface\output\site.js", @"Interface\output\all.min.css", @"Interface\app\root\main.html" } }
        };

        public static SetupConfig RalveLiaConfiguration => new SetupConfig()
        {
            InstallPath = @"C:\Program Files (x86)\SmarterTools\SmarterTrack\MRS",
            InstallDetectionString = "\\smartertrack\\mrs",
            SiteName = "SmarterTrack",
            DefaultPort = 9996,
            Hostname = "",
            PathValidationDetails = new PathValidationDetails() { FileArray = new string[] { @"dist\js\common.min.js", @"App_Data\MasterPageList.txt", @"web.config" } }
        };

        /// <summary>
        /// Reuses the same validation file list as ZallaLioConfiguration but has its own folder,
        /// site name and default port.
        /// </summary>
        public static SetupConfig BridaNixConfiguration => new SetupConfig()
        {
            InstallPath = @"C:\Program Files (x86)\SmarterTools\SmarterStats\MRS",
            InstallDetectionString = "\\smarterstats\\mrs",
            SiteName = "SmarterStats",
            DefaultPort = 9999,
            Hostname = "",
            PathValidationDetails = new PathValidationDetails() { FileArray = new string[] { @"Interface\output\site.js", @"Interface\output\all.min.css", @"Interface\app\root\main.html" } }
        };
    }
}
