/*
 * Represents a free license whose validation always returns valid and OK, without the base
 * machine-name and product checks. Its constructor sets the functionality key to FREE, which the
 * base class counts as enterprise functionality.
 */
using System;
using System.Runtime.Serialization;
using EvbeDex.License.Activation;

namespace EvbeDex.License.LicenseDetails
{
	[Serializable]
	[DataContract]
	public class FreeLicenseDetails : LicenseDetailsBase
	{
#pragma warning disable MEN001 // Missing XML comment for publicly visible type or member
		public FreeLicenseDetails()
#pragma warning restore MEN001 // Missing XML comment for publicly visible type or member
		{
			FunctionalityKey = "FREE";
		}

#pragma warning disable MEN001 // Missing XML comment for publicly visible type or member
		public override ValidateLicenseResult ValidateLicense(string productName, Version productBuild)
#pragma warning restore MEN001 // Missing XML comment for publicly visible type or member
		{
			return new ValidateLicenseResult { Valid = true, ResultCode = ActivationResultCodes.OK };
		}
	}
}
