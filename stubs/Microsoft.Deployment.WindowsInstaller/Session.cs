// Stand-in for Windows Installer's managed API (WiX DTF, Microsoft.Deployment.WindowsInstaller), which is not served here
// and needs Windows Installer: it does the installer's part for the custom actions and no more.
using System;
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
    public sealed class Session
    {
        private readonly IDictionary<string, string> _properties;

        /// <summary>
        /// A session over the given installer properties, which it reads and writes in place
        /// </summary>
        public Session(IDictionary<string, string> properties)
        {
            _properties = properties;
        }

        public string this[string property]
        {
            get => _properties.TryGetValue(property, out string value) ? value : "";
            set => _properties[property] = value ?? "";
        }

        public CustomActionData CustomActionData => new CustomActionData(this["CustomActionData"]);

        public void Log(string msg)
        {
            Console.WriteLine(msg);
        }

        /// <summary>
        /// Logs the action; the list and combo population actions answer SUCCESS in their data property, as the installer does
        /// </summary>
        public void DoAction(string action)
        {
            string dataProperty = action == "PopulateListBox" ? "AI_LISTBOX_DATA" : action == "PopulateComboBox" ? "AI_COMBOBOX_DATA" : null;
            Log("Action " + action + (dataProperty == null ? "" : ": " + this[dataProperty]));
            if (dataProperty != null)
                this[dataProperty] = "SUCCESS";
        }
    }
}
