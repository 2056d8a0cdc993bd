/*
 * Adds IIS sites after checking that the name and binding are free. VerifySiteCreationValid opens
 * a ServerManager, checks site names case-insensitively, then compares every existing binding's IP
 * and port through SiteDetection.SplitBinding. CreateSite runs that check first, then opens a
 * second ServerManager to add a pool named after the site and the site with an http binding, and
 * commits. Both catch exceptions, log them through IisConfigLog and report failure instead of
 * throwing.
 */
using IisConfigurationTool.Models;
using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace IisConfigurationTool.Logic
{
    public class SiteCreation
    {
        /// <summary>
        /// This machine's IPv4 addresses, on interfaces that are up, loopback left out
        /// </summary>
        public static List<string> GetAvailableIps()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString())
                .ToList();
        }

        /// <summary>
        /// Whether a site of that name and binding can be added, and the name of the site it would clash with
        /// </summary>
        public static (SiteCreationValidResult, string) VerifySiteCreationValid(string siteName, string ipAddress, int port)
        {
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    List<Site> sites = serverManager.Sites.ToList();
                    Site sameName = sites.FirstOrDefault(s => string.Equals(s.Name, siteName, StringComparison.OrdinalIgnoreCase));
                    if (sameName != null)
                        return (SiteCreationValidResult.DuplicateSiteName, sameName.Name);

                    foreach (Site site in sites)
                    {
                        foreach (Binding binding in site.Bindings)
                        {
                            string[] parts = SiteDetection.SplitBinding(binding.BindingInformation);
                            // Ports are compared as text, so a binding port "80" matches port 80
                            // and never port 8080. The hostname part is not compared.
                            if (parts[1] != port.ToString())
                                continue;
                            if (parts[0] == ipAddress)
                                return (SiteCreationValidResult.BindingError_IP_PORT, site.Name);
                            if (parts[0] == "*" || ipAddress == "*")
                                return (SiteCreationValidResult.BindingError_PORT, site.Name);
                        }
                    }
                }
                // Success carries no clashing name.
                return (SiteCreationValidResult.Successful, null);
            }
            catch (Exception ex)
            {
                IisConfigLog.AppendException(ex);
                return (SiteCreationValidResult.Exception, null);
            }
        }

        /// <summary>
        /// Adds the site, with an application pool named after it, once its name and binding are verified
        /// </summary>
        public static Task<(bool Success, string Message)> CreateSite(CurrentConfigurationItem item)
        {
            try
            {
                // A non-numeric Port makes int.Parse throw, and the catch below returns the
                // exception's message.
                var (result, existingSiteName) = VerifySiteCreationValid(item.SiteName, item.IpAddress, int.Parse(item.Port));
                if (result != SiteCreationValidResult.Successful)
                    return Task.FromResult((false, $"{result} {existingSiteName}".Trim()));

                using (ServerManager serverManager = new ServerManager())
                {
                    // An existing pool of that exact name is reused rather than added twice.
                    if (!serverManager.ApplicationPools.Any(p => p.Name == item.SiteName))
                        serverManager.ApplicationPools.Add(item.SiteName);
                    // The binding is ip:port:host; an empty hostname gives e.g. "*:8080:".
                    Site site = serverManager.Sites.Add(item.SiteName, "http", $"{item.IpAddress}:{item.Port}:{item.Hostname}", item.InstallPath);
                    // The site's first application, normally its root, is assigned the pool named
                    // after the site.
                    site.Applications.First().ApplicationPoolName = item.SiteName;
                    // Nothing reaches the configuration until this commit.
                    serverManager.CommitChanges();
                }
                return Task.FromResult((true, $"Site {item.SiteName} created."));
            }
            catch (Exception ex)
            {
                IisConfigLog.AppendException(ex);
                return Task.FromResult((false, ex.Message));
            }
        }
    }
}
