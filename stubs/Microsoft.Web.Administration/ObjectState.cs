// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which is not served here and needs IIS.
// It keeps IIS's configuration in the applicationHost.config file named by IIS_APPLICATIONHOST_CONFIG.
namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Started,
        Stopped
    }
}
