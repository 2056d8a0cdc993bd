using IisConfigurationTool.Models;

namespace IisConfigurationTool.Config
{
    public class SetupConfiguration
    {
        private static CurrentConfigurationItem _current { get; set; }

        public static SetupConfig SmarterMailConfiguration => new SetupConfig()
        {
            InstallPath = @"C:\Program Files (x86)\SmarterTools\SmarterMail\MRS",
            InstallDetectionString = "\\smartermail\\mrs",
            SiteName = "SmarterMail",
            DefaultPort = 9998,
            Hostname = "",
            PathValidationDetails = new PathValidationDetails() { FileArray = new string[] { @"Interface\output\site.js", @"Interface\output\all.min.css", @"Interface\app\root\main.html" } }
        };

        public static SetupConfig SmarterTrackConfiguration => new SetupConfig()
        {
            InstallPath = @"C:\Program Files (x86)\SmarterTools\SmarterTrack\MRS",
            InstallDetectionString = "\\smartertrack\\mrs",
            SiteName = "SmarterTrack",
            DefaultPort = 9996,
            Hostname = "",
            PathValidationDetails = new PathValidationDetails() { FileArray = new string[] { @"dist\js\common.min.js", @"App_Data\MasterPageList.txt", @"web.config" } }
        };

        public static SetupConfig SmarterStatsConfiguration => new SetupConfig()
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
