using System;
using System.Runtime.Serialization;

namespace EvbeDex.License.LicenseDetails
{
	[Serializable]
	[DataContract]
	public class LeasedLicenseDetails : LicenseDetailsBase
	{
		/// <summary>
		/// The next date to validate the license (normally 30 days after the last one)
		/// </summary>
		[DataMember]
		public DateTime NextRefreshUtc { get; set; }
		/// <summary>
		/// The date that the license expires
		/// </summary>
		[DataMember]
		public DateTime LeaseEndsUtc { get; set; }

		public override ValidateLicenseResult ValidateLicense(string productName, Version productBuild)
		{
			var result = base.ValidateLicense(productName, productBuild);
			if (!result.Valid) return result;

			if (LeaseEndsUtc < DateTime.UtcNow)
				return new ValidateLicenseResult { Valid = false, ResultCode = Activation.ActivationResultCodes.LicenseKeyExpired };

			return new ValidateLicenseResult { Valid = true, ResultCode = Activation.ActivationResultCodes.OK };
		}
	}
}
