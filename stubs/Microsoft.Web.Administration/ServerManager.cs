// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which is not served here and needs IIS.
// It keeps IIS's configuration in the applicationHost.config file named by IIS_APPLICATIONHOST_CONFIG.
// IIS counts as not installed where the variable is unset or the file is missing: the first use then throws.
using System;
using System.IO;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class ServerManager : IDisposable
    {
        private XDocument _document;
        private string _path;

        private XElement Root
        {
            get
            {
                if (_document == null)
                {
                    _path = Environment.GetEnvironmentVariable("IIS_APPLICATIONHOST_CONFIG");
                    if (string.IsNullOrEmpty(_path) || !File.Exists(_path))
                        throw new FileNotFoundException("IIS is not installed: applicationHost.config was not found.", _path);
                    _document = XDocument.Load(_path);
                }
                return _document.Root;
            }
        }

        private XElement ApplicationHost => ConfigurationElement.Child(Root, "system.applicationHost");

        public SiteCollection Sites => new SiteCollection(ConfigurationElement.Child(ApplicationHost, "sites"));

        public ApplicationPoolCollection ApplicationPools => new ApplicationPoolCollection(ConfigurationElement.Child(ApplicationHost, "applicationPools"));

        public Configuration GetApplicationHostConfiguration() => new Configuration(Root);

        public void CommitChanges()
        {
            _document?.Save(_path);
        }

        public void Dispose()
        {
        }
    }
}
