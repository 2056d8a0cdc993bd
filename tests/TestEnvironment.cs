using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using LicenseServer;
using Microsoft.Deployment.WindowsInstaller;

namespace Tests
{
    /// <summary>
    /// A temporary folder, environment variables set for the test, and the license server stand-in where a test starts it; all undone on Dispose
    /// </summary>
    public class TestEnvironment : IDisposable
    {
        /// <summary>
        /// Holds each variable's value from before its first Set, for Dispose to restore.
        /// </summary>
        private readonly Dictionary<string, string> _previous = new Dictionary<string, string>();
        private HttpListener _server;

        public TestEnvironment()
        {
            Folder = Directory.CreateTempSubdirectory("zenveto-tests-").FullName;
            // Cleared so that settings from the host machine cannot reach the tests.
            Set("EVBEDEX_LICENSE_API_URL", null);
            Set("IIS_APPLICATIONHOST_CONFIG", null);
        }

        public string Folder { get; }

        public void Set(string variable, string value)
        {
            // Only the first Set records the old value, so repeated calls still restore the
            // pre-test value.
            if (!_previous.ContainsKey(variable))
                _previous[variable] = Environment.GetEnvironmentVariable(variable);
            Environment.SetEnvironmentVariable(variable, value);
        }

        public string WriteFile(string relativePath, string text)
        {
            string path = Path.Combine(Folder, relativePath);
            // Creates parent folders so relative paths may include subfolders.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// A loopback address on which nothing listens
        /// </summary>
        public static string UnusedAddress()
        {
            // Port 0 lets the OS choose a free port. It is released before returning so the caller
            // can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        /// <summary>
        /// Starts the license server stand-in and points the library at it
        /// </summary>
        public void StartLicenseServer()
        {
            string address = UnusedAddress();
            _server = RefusingLicenseServer.Start(address);
            Set("EVBEDEX_LICENSE_API_URL", address);
        }

        /// <summary>
        /// Points the IIS stand-in at a copy of the example applicationHost.config
        /// </summary>
        public string InstallIis()
        {
            string path = Path.Combine(Folder, "applicationHost.config");
            // Each test edits its own copy. File.Copy does not overwrite, so a second call in the
            // same environment throws.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "applicationHost.config"), path);
            Set("IIS_APPLICATIONHOST_CONFIG", path);
            return path;
        }

        /// <summary>
        /// Runs a custom action as Windows Installer does, with the given CustomActionData and NAME=value properties
        /// </summary>
        public static (ActionResult Result, Dictionary<string, string> Properties, string Log) Run(Func<Session, ActionResult> action, string data, params string[] properties)
        {
            var values = new Dictionary<string, string> { ["CustomActionData"] = data };
            foreach (string property in properties)
                values[property.Substring(0, property.IndexOf('='))] = property.Substring(property.IndexOf('=') + 1);
            TextWriter console = Console.Out;
            var log = new StringWriter();
            // The custom action's console output becomes the returned log. Console.Out is restored
            // even if the action throws.
            Console.SetOut(log);
            try
            {
                // The log is read before the finally block restores the console.
                return (action(new Session(values)), values, log.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        public void Dispose()
        {
            _server?.Close();
            foreach (var variable in _previous)
                Environment.SetEnvironmentVariable(variable.Key, variable.Value);
            Directory.Delete(Folder, true);
        }
    }
}
