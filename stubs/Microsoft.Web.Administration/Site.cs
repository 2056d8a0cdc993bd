// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which is not served here and needs IIS.
// It keeps IIS's configuration in the applicationHost.config file named by IIS_APPLICATIONHOST_CONFIG.
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class Site : ConfigurationElement
    {
        internal Site(XElement element) : base(element)
        {
        }

        public string Name => (string)this["name"];

        public ApplicationCollection Applications => new ApplicationCollection(Element);

        public BindingCollection Bindings => new BindingCollection(Element.Element("bindings") ?? new XElement("bindings"));
    }
}
