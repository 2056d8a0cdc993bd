/*
 * Outcome of a license check: whether it is valid, plus its result code.
 */
using EvbeDex.License.Activation;

namespace EvbeDex.License.LicenseDetails
{
	public class ValidateLicenseResult
	{
		public bool Valid { get; set; }
		public ActivationResultCodes ResultCode { get; set; }
	}
}
