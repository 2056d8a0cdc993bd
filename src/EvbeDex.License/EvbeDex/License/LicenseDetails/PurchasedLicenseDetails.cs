using System;
using System.Runtime.Serialization;
using EvbeDex.License.Activation;

namespace EvbeDex.License.LicenseDetails
{
	[Serializable]
	[DataContract]
	public class PurchasedLicenseDetails : LicenseDetailsBase
	{
		/// <summary>
		/// Date that maintenance expires and the license is only valid for the product version &lt;= the build date.
		/// </summary>
		[DataMember]
		public DateTime MaintenanceExpiresUtc { get; set; }

		/// <summary>
		/// Max build date supported (not all licenses are time based anymore)
		/// </summary>
		[DataMember]
		public int? MaxBuildNumber { get; set; }

		/// <summary>
		/// Use this property to find out the actual max build date supported
		/// </summary>
		public int MaxBuildNumberSupported => MaxBuildNumber ?? DateBasedBuildNumber.MaintenanceExpiresUtcToBuildNumber(MaintenanceExpiresUtc);

		public override ValidateLicenseResult ValidateLicense(string productName, Version productBuild)
		{
			var result = base.ValidateLicense(productName, productBuild);
			if (!result.Valid) return result;

			if (productBuild.Build > MaxBuildNumberSupported)
				return new ValidateLicenseResult { Valid = false, ResultCode = ActivationResultCodes.WrongVersion };

			return new ValidateLicenseResult { Valid = true, ResultCode = ActivationResultCodes.OK };
		}
	}
}
