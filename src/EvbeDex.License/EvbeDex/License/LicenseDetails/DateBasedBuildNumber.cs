/*
 * Converts between a date and a count of whole days since 1 January 2000, shifting by seven hours
 * each way.
 */
using System;

namespace EvbeDex.License.LicenseDetails
{
	public class DateBasedBuildNumber
	{
		public static readonly DateTime BuildEpoch = new DateTime(2000, 1, 1);

		public static int MaintenanceExpiresUtcToBuildNumber(DateTime dt)
		{
			// Example: 2000-01-03 07:00 minus seven hours is exactly 2 days, giving 2; under one
			// day gives 0.
			TimeSpan diff = dt.AddHours(-7) - BuildEpoch;
			return diff.TotalDays >= 1 ? (int)diff.TotalDays : 0;
		}

		public static DateTime BuildNumberToMaintenanceExpiresUtc(int maxBuild)
		{
			if (maxBuild < 1) return BuildEpoch;
			DateTime dt = BuildEpoch.AddDays(maxBuild);
			return dt.AddHours(7);
		}

		
	}
}
