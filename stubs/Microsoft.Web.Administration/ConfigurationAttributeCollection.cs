// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which is not served here and needs IIS.
// It keeps IIS's configuration in the applicationHost.config file named by IIS_APPLICATIONHOST_CONFIG.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ConfigurationAttributeCollection : IEnumerable<ConfigurationAttribute>
    {
        private readonly XElement _element;

        internal ConfigurationAttributeCollection(XElement element)
        {
            _element = element;
        }

        public IEnumerator<ConfigurationAttribute> GetEnumerator() => _element.Attributes().Select(a => new ConfigurationAttribute(a.Name.LocalName, a.Value)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
