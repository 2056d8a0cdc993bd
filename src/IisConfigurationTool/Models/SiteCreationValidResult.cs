/*
 * Enumerates the results a site-creation check can report, from success to binding errors.
 */
namespace IisConfigurationTool.Models
{
    public enum SiteCreationValidResult
    {
        Successful,
        Exception,
        DuplicateSiteName,
        BindingError_PORT,
        BindingError_IP_PORT
    }
}
