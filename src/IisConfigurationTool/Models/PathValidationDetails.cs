namespace IisConfigurationTool.Models
{
    /// <summary>
    /// Entries use backslashes, which SiteValidation converts before checking them.
    /// </summary>
    public class PathValidationDetails
    {
        /// <summary>
        /// Files, relative to the install path, that a valid install holds
        /// </summary>
        public string[] FileArray { get; set; }
    }
}
