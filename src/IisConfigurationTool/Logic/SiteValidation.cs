/*
 * Checks that a folder holds every file the product's configuration lists, then points an
 * application's root virtual directory at it and commits. The first missing file throws
 * FileNotFoundException before IIS is touched. An unknown site or application throws from
 * SiteDetection.
 */
using IisConfigurationTool.Config;
using IisConfigurationTool.Models;
using Microsoft.Web.Administration;
using System;
using System.IO;
using System.Linq;

namespace IisConfigurationTool.Logic
{
    public class SiteValidation
    {
        /// <summary>
        /// Checks that the path holds the product's files, then points the application's root virtual directory at it
        /// </summary>
        public static void ValidateSite(CurrentConfigurationItem item, string application, string path)
        {
            // Backslashes in configured names become the platform separator, so bin\App.dll is
            // checked as bin/App.dll on Unix.
            string missing = SetupConfiguration.ForProduct(item.Product).PathValidationDetails.FileArray
                .FirstOrDefault(file => !File.Exists(Path.Combine(path, file.Replace('\\', Path.DirectorySeparatorChar))));
            if (missing != null)
                throw new FileNotFoundException($"The file {missing} was not found in {path}.");

            using (ServerManager serverManager = new ServerManager())
            {
                // The new path is saved only by the commit that follows.
                SiteDetection.RootDirectory(SiteDetection.FindSite(serverManager, item.SiteName), application).PhysicalPath = path;
                serverManager.CommitChanges();
            }
        }
    }
}
