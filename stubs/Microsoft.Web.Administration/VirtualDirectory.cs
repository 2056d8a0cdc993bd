// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which is not served here and needs IIS.
// It keeps IIS's configuration in the applicationHost.config file named by IIS_APPLICATIONHOST_CONFIG.
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class VirtualDirectory : ConfigurationElement
    {
        internal VirtualDirectory(XElement element) : base(element)
        {
        }

        public string Path => (string)this["path"];

        public string PhysicalPath
        {
            get => (string)this["physicalPath"];
            set => this["physicalPath"] = value;
        }
    }
}
