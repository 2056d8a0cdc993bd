/*
 * Validates a trial license. The base machine-name and product checks run first, then it fails
 * with an expired code once the trial end is before the current UTC time.
 */
using System;
using System.Runtime.Serialization;

namespace EvbeDex.License.LicenseDetails
{
	[Serializable]
	[DataContract]
	public class TrialLicenseDetails : LicenseDetailsBase
	{
		[DataMember]
		public DateTime TrialEndsUtc { get; set; }

		public override ValidateLicenseResult ValidateLicense(string productName, Version productBuild)
		{
			var result = base.ValidateLicense(productName, productBuild);
			if (!result.Valid) return result;

			// The comparison is strict, so a trial ending at this exact moment still passes.
			if (TrialEndsUtc < DateTime.UtcNow)
				return new ValidateLicenseResult { Valid = false, ResultCode = Activation.ActivationResultCodes.LicenseKeyExpired };

			return new ValidateLicenseResult { Valid = true, ResultCode = Activation.ActivationResultCodes.OK };
		}
	}
}
