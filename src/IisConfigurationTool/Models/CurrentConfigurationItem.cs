/*
 * One site's settings as the tool uses them. Port is text and is parsed with int.Parse when a site
 * is created.
 */
using IisConfigurationTool.Models.Enums;

namespace IisConfigurationTool.Models
{
    public class CurrentConfigurationItem
    {
        public ProductType Product { get; set; }
        public string SiteName { get; set; }
        public string Hostname { get; set; }
        public string InstallPath { get; set; }
        public string IpAddress { get; set; }
        public string Port { get; set; }
    }
}
