// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which is not served here and needs IIS.
// It keeps IIS's configuration in the applicationHost.config file named by IIS_APPLICATIONHOST_CONFIG.
using System;
using System.Globalization;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class ConfigurationElement
    {
        internal ConfigurationElement(XElement element)
        {
            Element = element;
        }

        internal XElement Element { get; }

        public ConfigurationAttributeCollection Attributes => new ConfigurationAttributeCollection(Element);

        public object this[string attributeName]
        {
            // Returns the raw attribute string, or null when the attribute is absent, unlike IIS,
            // which gives the schema's typed value or its default.
            get => Element.Attribute(attributeName)?.Value;
            set => Element.SetAttributeValue(attributeName, value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public void SetAttributeValue(string attributeName, object value)
        {
            this[attributeName] = value;
        }

        public ConfigurationElement GetChildElement(string elementName) => new ConfigurationElement(Child(Element, elementName));

        public ConfigurationElementCollection GetCollection() => new ConfigurationElementCollection(Element);

        internal static XElement Child(XElement parent, string name)
        {
            XElement child = parent.Element(name);
            if (child == null)
            {
                child = new XElement(name);
                parent.Add(child);
            }
            return child;
        }
    }
}
