// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which is not served here and needs IIS.
// It keeps IIS's configuration in the applicationHost.config file named by IIS_APPLICATIONHOST_CONFIG.
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class Application : ConfigurationElement
    {
        internal Application(XElement element) : base(element)
        {
        }

        /// <summary>
        /// Read-only here, unlike Microsoft.Web.Administration.
        /// </summary>
        public string Path => (string)this["path"];

        public string ApplicationPoolName
        {
            get => (string)this["applicationPool"];
            set => this["applicationPool"] = value;
        }

        public VirtualDirectoryCollection VirtualDirectories => new VirtualDirectoryCollection(Element);
    }
}
