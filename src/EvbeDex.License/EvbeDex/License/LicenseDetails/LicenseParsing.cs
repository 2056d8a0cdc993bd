/*
 * Exposes the internal activation decoder to outside callers. Both methods pass their arguments
 * straight through, so empty method names get defaults and failures come back as null or false.
 */
namespace EvbeDex.License.LicenseDetails
{
	public static class LicenseParsing
	{
		public static string ExtractActivation(string activationStringMethod, string activationString)
		{
			return ActivationDecoder.DecodeActivation(activationStringMethod, activationString);
		}

		public static bool VerifySignature(string activationSignatureMethod, string activationSignature, string activationString)
		{
			return ActivationDecoder.VerifyActivationSignature(activationSignatureMethod, activationSignature, activationString);
		}
	}
}
