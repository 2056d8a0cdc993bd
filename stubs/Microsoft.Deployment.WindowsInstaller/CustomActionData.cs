// Stand-in for Windows Installer's managed API (WiX DTF, Microsoft.Deployment.WindowsInstaller), which is not served here
// and needs Windows Installer: it does the installer's part for the custom actions and no more.
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// The CustomActionData property as Windows Installer passes it: key=value entries split on ';', an entry without '=' being a key with an empty value
    /// </summary>
    public sealed class CustomActionData : Dictionary<string, string>
    {
        public CustomActionData(string keyValueList)
        {
            foreach (string entry in (keyValueList ?? "").Split(';'))
            {
                if (entry.Length == 0)
                    continue;
                int equals = entry.IndexOf('=');
                if (equals < 0)
                    this[entry] = "";
                else
                    this[entry.Substring(0, equals)] = entry.Substring(equals + 1);
            }
        }
    }
}
