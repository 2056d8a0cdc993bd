// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which is not served here and needs IIS.
// It keeps IIS's configuration in the applicationHost.config file named by IIS_APPLICATIONHOST_CONFIG.
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class SectionDefinition
    {
        private readonly XElement _element;

        internal SectionDefinition(XElement element)
        {
            _element = element;
        }

        public string OverrideModeDefault
        {
            get => (string)_element.Attribute("overrideModeDefault");
            set => _element.SetAttributeValue("overrideModeDefault", value);
        }

        public string AllowDefinition
        {
            get => (string)_element.Attribute("allowDefinition");
            set => _element.SetAttributeValue("allowDefinition", value);
        }
    }
}
