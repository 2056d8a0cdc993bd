// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which is not served here and needs IIS.
// It keeps IIS's configuration in the applicationHost.config file named by IIS_APPLICATIONHOST_CONFIG.
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ApplicationPoolCollection : ConfigurationElementCollectionBase<ApplicationPool>
    {
        internal ApplicationPoolCollection(XElement element) : base(element, "add", e => new ApplicationPool(e))
        {
        }

        public ApplicationPool Add(string name) => Add(new ApplicationPool(new XElement("add", new XAttribute("name", name))));
    }
}
