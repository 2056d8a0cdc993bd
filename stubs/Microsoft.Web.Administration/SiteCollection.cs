// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which is not served here and needs IIS.
// It keeps IIS's configuration in the applicationHost.config file named by IIS_APPLICATIONHOST_CONFIG.
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class SiteCollection : ConfigurationElementCollectionBase<Site>
    {
        internal SiteCollection(XElement element) : base(element, "site", e => new Site(e))
        {
        }

        public Site Add(string name, string bindingProtocol, string bindingInformation, string physicalPath)
        {
            int id = this.Select(s => int.TryParse((string)s["id"], out int n) ? n : 0).DefaultIfEmpty().Max() + 1;
            return Add(new Site(new XElement("site", new XAttribute("name", name), new XAttribute("id", id),
                new XElement("application", new XAttribute("path", "/"),
                    new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", physicalPath))),
                new XElement("bindings",
                    new XElement("binding", new XAttribute("protocol", bindingProtocol), new XAttribute("bindingInformation", bindingInformation))))));
        }
    }
}
