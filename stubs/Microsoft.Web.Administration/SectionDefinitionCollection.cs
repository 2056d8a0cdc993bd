// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which is not served here and needs IIS.
// It keeps IIS's configuration in the applicationHost.config file named by IIS_APPLICATIONHOST_CONFIG.
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class SectionDefinitionCollection
    {
        private readonly XElement _element;

        internal SectionDefinitionCollection(XElement element)
        {
            _element = element;
        }

        public SectionDefinition this[string name] => _element.Elements("section").Where(e => (string)e.Attribute("name") == name).Select(e => new SectionDefinition(e)).FirstOrDefault();

        public SectionDefinition Add(string sectionName)
        {
            XElement section = new XElement("section", new XAttribute("name", sectionName));
            _element.Add(section);
            return new SectionDefinition(section);
        }
    }
}
