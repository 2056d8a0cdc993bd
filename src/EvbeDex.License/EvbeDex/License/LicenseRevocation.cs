/*
 * Checks a license key against DNS TXT records. Each query puts the key between two table strings
 * to form a host name and asks for TXT records. It returns true only if an answer's text equals a
 * table prefix followed by the key. Revocation reads the record's first text string, while the
 * conflict check reads its ToString(0) form. A blank key, an error response or any exception gives
 * false.
 */
using System;
using System.Linq;
using DnsClient;
using InternalLicensingDnsClient = DnsClient;

namespace EvbeDex.License
{
	public class LicenseRevocation
	{
		/// <summary>
		/// Checks to see if the license key has been revoked
		/// </summary>
		public static bool IsLicenseRevoked(string licenseKey)
		{
			return QueryRevocation(licenseKey);
		}

		/// <summary>
		/// Checks to see if the support has been warned of a specific conflict with this license key
		/// </summary>
		public static bool IsLicenseWarnedOfConflict(string licenseKey)
		{
			return QueryConflictWarning(licenseKey);
		}

		internal static bool QueryRevocation(string licenseKeySerial)
		{
			// A blank or whitespace key returns false without sending any DNS query.
			if (string.IsNullOrWhiteSpace(licenseKeySerial))
			{
				return false;
			}

			try
			{
				var lookup = StringTable.a("8p66p666n9o2r0p0o0877p7565365s517660p18p#425r.unhxn.pbz", 58920) + licenseKeySerial + StringTable.a("q417qp0sop3q642s4111oq4275855p3746902689or4oo66.abhva.qr", 61092);

				var client = new LookupClient();
				var response = client.Query(lookup, QueryType.TXT, QueryClass.IN);

				// An error response is skipped without any exception, so it falls through to
				// false.
				if (!response.HasError)
				{
					var records = response.Answers.Where(x => x.RecordType == InternalLicensingDnsClient.Protocol.ResourceRecordType.TXT);
					foreach (var answer in records)
					{
						// The whole string is compared without regard to case, so any extra
						// characters after the key make the match fail.
						if (((InternalLicensingDnsClient.Protocol.TxtRecord)answer).Text.First().Equals(StringTable.a(";stg=Pcync", 61281) + licenseKeySerial, StringComparison.OrdinalIgnoreCase))
						{
							return true;
						}
					}
				}
			}
			catch
			{
				// Do nothing
			}

			// Reached when no record matched, the response had an error, or the lookup threw.
			return false;
		}

		internal static bool QueryConflictWarning(string licenseKeySerial)
		{
			if (string.IsNullOrWhiteSpace(licenseKeySerial))
			{
				return false;
			}

			try
			{
				string url = StringTable.a("1o50s666o9o2r0p0o0877OssO7565365n5n5917oO5pp3#3633rs9.fnyrr.bet", 60004) + licenseKeySerial + StringTable.a("0ssOn426q0rr361s21514pn675o6srqr83025526q62mm.qngn.cny", 61895);
				var lookupClient = new LookupClient();
				var response = lookupClient.Query(url, QueryType.TXT, QueryClass.IN);
				if (!response.HasError)
				{
					var records = response.Answers.Where(x => x.RecordType == InternalLicensingDnsClient.Protocol.ResourceRecordType.TXT);
					foreach (var answer in records)
					{
						if (((InternalLicensingDnsClient.Protocol.TxtRecord)answer).ToString(0).Equals(StringTable.a("`gw=;mj4k358", 59225) + licenseKeySerial, StringComparison.OrdinalIgnoreCase))
						{
							return true;
						}
					}
				}
			}
			catch
			{
				// Do nothing
			}
			return false;
		}

		internal static int MapCodeToConstant(int code)
		{
			// The code is offset by 20. For example, 31 gives case 11 and returns -46, and any
			// unlisted code returns -1.
			switch (code - 20)
			{
				case 0:
					return -52;
				case 11:
					return -46;
				case 1:
					return -6;
				case 7:
					return -3;
				case 3:
					return -4;
				case 4:
					return -5;
				case 13:
					return -8;
				case 12:
					return -7;
				case 8:
					return -18;
				case 14:
					return -22;
				case 5:
					return -16;
				default:
					return -1;
			}
		}
	}
}
