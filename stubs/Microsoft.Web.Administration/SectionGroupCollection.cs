// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which is not served here and needs IIS.
// It keeps IIS's configuration in the applicationHost.config file named by IIS_APPLICATIONHOST_CONFIG.
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class SectionGroupCollection
    {
        private readonly XElement _element;

        internal SectionGroupCollection(XElement element)
        {
            _element = element;
        }

        public SectionGroup this[string name] => _element.Elements("sectionGroup").Where(e => (string)e.Attribute("name") == name).Select(e => new SectionGroup(e)).FirstOrDefault();
    }
}
