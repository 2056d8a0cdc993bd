using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace EvbeDex.License.LicenseDetails
{
	[Serializable]
	[DataContract]
	public class AddOnDetails
	{
		/// <summary>
		/// The name of the add-on. Mail Essentials, SmarterTrack, etc.
		/// </summary>
		[DataMember]
		public string MasterProductName { get; set; }

		/// <summary>
		/// The display name of the add-on Mail Essentials, SmarterTrack, etc.
		/// </summary>
		[DataMember]
		public string DisplayName { get; set; }

		/// <summary>
		/// The type of license: Trial, Eval, Purchased, Maintenance, Free, etc.
		/// </summary>
		[DataMember]
		public string LicenseType { get; set; }

		/// <summary>
		/// A list of the flags for additional add-ons to a product
		/// </summary>
		[DataMember]
		public readonly List<string> Flags = new List<string>();

		/// <summary>
		/// The expiration date in UTC (if it has one)
		/// </summary>
		[DataMember]
		public DateTime? ExpiresUtc { get; set; }

		/// <summary>
		/// The max number of licenses (mailboxes) for licensing
		/// </summary>
		[DataMember]
		public int MaxUsers { get; set; } = 0;

		/// <summary>
		/// The internal license key for the specific add-on
		/// </summary>
		[DataMember]
		public string InternalLicenseKey { get; set; }
		
		/// <summary>
		/// The URL to purchase the add-on
		/// </summary>
		[DataMember]
		public string BuyNowUrl { get; set; }

		/// <summary>
		/// The URL to learn about the add-on
		/// </summary>
		[DataMember]
		public string InformationUrl { get; set; }

		//
		// Below are items that are NOT sent over the wire, but are determined based on the above (or external sources)
		//

		/// <summary>
		/// Checks if flags contain the trial flag
		/// </summary>
		public bool IsTrialAvailable => AddonIsTrialAvailable(); 

		/// <summary>
		/// Checks if flags contain the hidden flag
		/// </summary>
		public bool IsHidden => AddonIsHidden();
		
		/// <summary>
		/// Checks license type is not null/empty && (expiration is null or expiration is today or forward)
		///
		/// Is currently enabled on the license
		///
		/// If no expiration is set it is always enabled
		/// 
		/// ex.. Exchange 1 year from free and it is set to eval and the end date is one week
		/// </summary>
		public bool IsActive =>IsEffective();

		private bool AddonIsTrialAvailable() =>
			Flags.Contains(StringTable.a("", 61977), StringComparer.OrdinalIgnoreCase);

		private bool AddonIsHidden() =>
			Flags.Contains(StringTable.a("", 60642), StringComparer.OrdinalIgnoreCase);

		private bool IsEffective()
		{
			if (string.IsNullOrEmpty(this.LicenseType))
				return false;

			if (this.ExpiresUtc == null)
				return true;
			return this.ExpiresUtc.Value >= DateTime.UtcNow;
		}
	}
}
