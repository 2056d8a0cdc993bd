/*
 * Finds IIS application pools whose applications serve from a given install path, and recycles
 * pools by stopping and then starting them. Each public entry point opens its own ServerManager
 * and uses the pool objects only inside that using block. Stop and start each poll the pool state
 * every 100 ms and throw if the target state is not reached within two minutes, so one recycle can
 * take up to about four minutes per pool.
 */
using IisConfigurationTool.Logic;
using IisConfigurationTool.Models;
using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace ZenveTo.IISConfiguration.Logic
{
    public class SiteActions
    {
        /// <summary>
        /// Matching is a case-insensitive substring test on each virtual directory's physical path,
        /// so "myapp" matches C:\Sites\MyApp\web. Each pool name is added once, in the order it is
        /// first found.
        /// </summary>
        public static List<string> FindAllAppPoolsContainingInstallDir(string installDetectionStr)
        {
            List<string> retAppPools = new List<string>();

            using (var mgr = new ServerManager())
            {
                foreach (var site in mgr.Sites)
                {
                    if (site.Applications != null)
                    {
                        foreach (var app in site.Applications)
                        {
                            if (app.VirtualDirectories != null && app.VirtualDirectories.FirstOrDefault(p => p.PhysicalPath.ToLower().Contains(installDetectionStr.ToLower())) != null && !retAppPools.Contains(app.ApplicationPoolName))
                            {
                                retAppPools.Add(app.ApplicationPoolName);
                            }
                        }
                    }
                }
            }

            return retAppPools;
        }

        /// <summary>
        /// Pools are recycled one after another. Names with no matching pool are skipped, and a
        /// timeout exception from stop or start ends the loop and reaches the caller.
        /// </summary>
        public static async Task RecycleSelectedAppPoolsByName(IEnumerable<string> appPools)
        {
            using (ServerManager sm = new ServerManager())
            {
                foreach (string appPoolName in appPools)
                {
                    var appPool = sm.ApplicationPools.FirstOrDefault(x => x.Name == appPoolName);

                    if (appPool != null)
                    {
                        await StopAppPool(appPool);
                        await StartAppPool(appPool);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the pool whose name equals the site name; any exception is logged rather than
        /// thrown.
        /// </summary>
        public static async Task RecycleApplicationPool(string siteName)
        {
            try
            {
                using (ServerManager sm = new ServerManager())
                {
                    var appPool = sm.ApplicationPools.FirstOrDefault(p => p.Name == siteName);

                    if (appPool != null)
                    {
                        await StopAppPool(appPool);
                        await StartAppPool(appPool);
                    }
                }
            }
            catch (Exception ex)
            {
                IisConfigLog.AppendException(ex);
            }
        }

        public static async Task StopAppPool(ApplicationPool appPool)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // Stop is requested only when the pool is not already stopped, but the wait below
            // always runs to confirm the state.
            if (appPool.State != ObjectState.Stopped)
            {
                appPool.Stop();
            }

            while (appPool.State != ObjectState.Stopped)
            {
                // The elapsed check comes before each 100 ms delay, which caps the wait at about
                // two minutes.
                if (stopWatch.Elapsed >= TimeSpan.FromMinutes(2))
                {
                    break;
                }

                await Task.Delay(100);
            }

            stopWatch.Stop();

            if (appPool.State != ObjectState.Stopped)
            {
                throw new Exception("Error occurred while stopping application pool: took too long to stop.");
            }
        }

        public static async Task StartAppPool(ApplicationPool appPool)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            appPool.Start();

            while (appPool.State != ObjectState.Started)
            {
                if (stopWatch.Elapsed >= TimeSpan.FromMinutes(2))
                {
                    break;
                }

                await Task.Delay(100);
            }

            stopWatch.Stop();

            if (appPool.State != ObjectState.Started)
            {
                throw new Exception("Error occurred while starting application pool: took too long to start.");
            }
        }
    }
}
