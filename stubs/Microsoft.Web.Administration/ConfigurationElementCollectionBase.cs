// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which is not served here and needs IIS.
// It keeps IIS's configuration in the applicationHost.config file named by IIS_APPLICATIONHOST_CONFIG.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public abstract class ConfigurationElementCollectionBase<T> : ConfigurationElement, IEnumerable<T> where T : ConfigurationElement
    {
        private readonly string _itemName;
        private readonly Func<XElement, T> _wrap;

        internal ConfigurationElementCollectionBase(XElement element, string itemName, Func<XElement, T> wrap) : base(element)
        {
            _itemName = itemName;
            _wrap = wrap;
        }

        public int Count => Element.Elements(_itemName).Count();

        public T CreateElement(string elementTagName) => _wrap(new XElement(elementTagName));

        public T Add(T element)
        {
            Element.Add(element.Element);
            return element;
        }

        public IEnumerator<T> GetEnumerator() => Element.Elements(_itemName).Select(_wrap).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
