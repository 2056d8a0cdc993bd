// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which is not served here and needs IIS.
// It keeps IIS's configuration in the applicationHost.config file named by IIS_APPLICATIONHOST_CONFIG.
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ConfigurationElementCollection : ConfigurationElementCollectionBase<ConfigurationElement>
    {
        internal ConfigurationElementCollection(XElement element) : base(element, "add", e => new ConfigurationElement(e))
        {
        }
    }
}
