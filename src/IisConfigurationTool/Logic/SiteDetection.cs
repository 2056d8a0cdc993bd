/*
 * Reads IIS configuration through ServerManager: it finds a site holding a product install, lists
 * sites and applications, and builds a CurrentConfigurationItem from an existing site.
 * SiteCreation and SiteValidation share FindSite, RootDirectory and SplitBinding. FindSite and
 * RootDirectory throw when nothing matches. The two listing methods instead return null and hand
 * the exception back through the out parameter. IIS names a root application "/", and this tool
 * uses "" for it.
 */
using IisConfigurationTool.Config;
using IisConfigurationTool.Models;
using IisConfigurationTool.Models.Enums;
using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IisConfigurationTool.Logic
{
    public class SiteDetection
    {
        /// <summary>
        /// The configuration of an existing site's application: its root physical path and its first binding
        /// </summary>
        public static CurrentConfigurationItem UseExistingSite(string siteName, string application)
        {
            using (ServerManager serverManager = new ServerManager())
            {
                Site site = FindSite(serverManager, siteName);
                // A site with no bindings gives null here, which SplitBinding turns into three
                // empty parts.
                Binding binding = site.Bindings.FirstOrDefault();
                string[] bindingParts = SplitBinding(binding?.BindingInformation);
                return new CurrentConfigurationItem
                {
                    SiteName = site.Name,
                    InstallPath = RootDirectory(site, application).PhysicalPath,
                    IpAddress = bindingParts[0],
                    Port = bindingParts[1],
                    Hostname = bindingParts[2]
                };
            }
        }

        /// <summary>
        /// The first site (with its application, where it is not the root) whose physical path holds the product's detection string; empty where none does
        /// </summary>
        public static string CheckForExistingSite(ProductType product, out Exception exception)
        {
            exception = null;
            try
            {
                string detection = SetupConfiguration.ForProduct(product).InstallDetectionString;
                using (ServerManager serverManager = new ServerManager())
                {
                    foreach (Site site in serverManager.Sites)
                    {
                        // The detection string is matched as a case-insensitive substring of any
                        // virtual directory's physical path.
                        Application match = site.Applications.FirstOrDefault(app => app.VirtualDirectories.Any(dir => (dir.PhysicalPath ?? "").IndexOf(detection, StringComparison.OrdinalIgnoreCase) >= 0));
                        // A root match returns the site name, e.g. "Default Web Site". An
                        // application /shop returns "Default Web Site/shop".
                        if (match != null)
                            return match.Path == "/" ? site.Name : site.Name + match.Path;
                    }
                }
                // An empty string means no site matched; null, further down, means an error
                // occurred.
                return "";
            }
            catch (Exception ex)
            {
                exception = ex;
                return null;
            }
        }

        /// <summary>
        /// Each site's applications: the site's name and the application's path ("" for the root)
        /// </summary>
        public static List<(string Name, string Application)> ListExistingSitesInIis(out Exception exception)
        {
            exception = null;
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    // ToList runs the query before the ServerManager is disposed.
                    return serverManager.Sites.SelectMany(site => site.Applications.Select(app => (site.Name, app.Path == "/" ? "" : app.Path))).ToList();
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                return null;
            }
        }

        internal static Site FindSite(ServerManager serverManager, string siteName)
        {
            return serverManager.Sites.FirstOrDefault(s => string.Equals(s.Name, siteName, StringComparison.OrdinalIgnoreCase))
                ?? throw new Exception($"The IIS site {siteName} does not exist.");
        }

        internal static VirtualDirectory RootDirectory(Site site, string application)
        {
            // An empty application name means the root application "/".
            Application app = site.Applications.FirstOrDefault(a => string.Equals(a.Path, application == "" ? "/" : application, StringComparison.OrdinalIgnoreCase))
                ?? throw new Exception($"The IIS site {site.Name} has no application {application}.");
            // The application's root virtual directory is the one at path "/", and its physical
            // path is the install folder.
            return app.VirtualDirectories.FirstOrDefault(d => d.Path == "/")
                ?? throw new Exception($"The application {application} of {site.Name} has no root virtual directory.");
        }

        /// <summary>
        /// Splits binding information (ip:port:host) into its three parts; the IP may be IPv6 and hold colons itself
        /// </summary>
        internal static string[] SplitBinding(string bindingInformation)
        {
            string info = bindingInformation ?? "";
            // The host comes after the last colon, and the port sits between the last two colons.
            // For example, "*:80:" gives {"*", "80", ""}, and "[fe80::1]:443:site" keeps
            // "[fe80::1]" whole.
            int hostColon = info.LastIndexOf(':');
            int portColon = hostColon > 0 ? info.LastIndexOf(':', hostColon - 1) : -1;
            // Fewer than two colons, as with null or "80", yields three empty strings.
            if (portColon < 0)
                return new[] { "", "", "" };
            return new[] { info.Substring(0, portColon), info.Substring(portColon + 1, hostColon - portColon - 1), info.Substring(hostColon + 1) };
        }
    }
}
