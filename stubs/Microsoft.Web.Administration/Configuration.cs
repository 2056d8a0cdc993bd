// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which is not served here and needs IIS.
// It keeps IIS's configuration in the applicationHost.config file named by IIS_APPLICATIONHOST_CONFIG.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class Configuration
    {
        private readonly XElement _root;

        internal Configuration(XElement root)
        {
            _root = root;
        }

        public SectionGroup RootSectionGroup => new SectionGroup(ConfigurationElement.Child(_root, "configSections"));

        public ConfigurationSection GetSection(string sectionPath) => GetSection(sectionPath, null);

        /// <summary>
        /// The section at the path, in the location path's location element where one is given; the section must be declared in configSections
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            string[] names = sectionPath.Split('/');
            SectionGroup group = RootSectionGroup;
            for (int i = 0; i < names.Length - 1 && group != null; i++)
                group = group.SectionGroups[names[i]];
            if (group?.Sections[names.Last()] == null)
                throw new InvalidOperationException("The configuration section '" + sectionPath + "' cannot be read because it is missing a section declaration.");

            XElement element = _root;
            if (!string.IsNullOrEmpty(locationPath))
            {
                element = _root.Elements("location").FirstOrDefault(l => (string)l.Attribute("path") == locationPath);
                if (element == null)
                {
                    element = new XElement("location", new XAttribute("path", locationPath));
                    _root.Add(element);
                }
            }
            foreach (string name in names)
                element = ConfigurationElement.Child(element, name);
            return new ConfigurationSection(element);
        }
    }
}
