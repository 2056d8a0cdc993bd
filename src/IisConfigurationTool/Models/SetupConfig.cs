/*
 * A product's setup defaults: install path, site name, port and hostname, plus a detection string
 * and the files a valid install holds.
 */
namespace IisConfigurationTool.Models
{
    public class SetupConfig
    {
        public string InstallPath { get; set; }
        public string InstallDetectionString { get; set; }
        public string SiteName { get; set; }
        public int DefaultPort { get; set; }
        public string Hostname { get; set; }
        public PathValidationDetails PathValidationDetails { get; set; }
    }
}
