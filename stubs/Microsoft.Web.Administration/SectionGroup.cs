// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which is not served here and needs IIS.
// It keeps IIS's configuration in the applicationHost.config file named by IIS_APPLICATIONHOST_CONFIG.
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class SectionGroup
    {
        private readonly XElement _element;

        internal SectionGroup(XElement element)
        {
            _element = element;
        }

        public SectionGroupCollection SectionGroups => new SectionGroupCollection(_element);

        public SectionDefinitionCollection Sections => new SectionDefinitionCollection(_element);
    }
}
