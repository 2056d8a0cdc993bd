/*
 * Holds activation string and signature values, each paired with a companion method string.
 */
namespace ZenveTo.Models
{
    public class LicenseData
    {
        public string ActivationSignature { get; set; }
        public string ActivationSignatureMethod { get; set; }
        public string ActivationString { get; set; }
        public string ActivationStringMethod { get; set; }
    }
}
