// Stand-in for Windows Installer's managed API (WiX DTF, Microsoft.Deployment.WindowsInstaller), which is not served here
// and needs Windows Installer: it does the installer's part for the custom actions and no more.
using System;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// Unlike DTF, takes no name argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }
}
