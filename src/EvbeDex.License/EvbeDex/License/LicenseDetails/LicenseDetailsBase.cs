using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using EvbeDex.License.Activation;
using System.Linq;

namespace EvbeDex.License.LicenseDetails
{
	[Serializable]
	[DataContract]
	public abstract class LicenseDetailsBase
	{
		/// <summary>
		/// Max allowed mailboxes for MES
		/// </summary>
		[DataMember]
		public int UserLimit { get; set; } = -1;

		/// <summary>
		/// Max domain alloed
		/// </summary>
		[DataMember]
		public int DomainLimit { get; set; } = -1;

		[DataMember]
		public string ProductDisplayName { get; set; }

		[DataMember]
		public string EmailAddress { get; set; }

		[DataMember]
		public List<AddOnDetails> Addons { get; set; } = new List<AddOnDetails>();

		/// <summary>
		/// the Licensing key that's used to decode and validate.  this will never change version to version
		/// </summary>
		[DataMember]
		public string LicenseKey { get; set; }
		
		/// <summary>
		/// Decryption method used for activation object
		/// </summary>
		[DataMember]
		public string EncryptedActivationKeyMethod { get; set; }

		/// <summary>
		/// DigEncrypted license activation key
		/// </summary>
		[DataMember]
		public string EncryptedActivationKey { get; set; }

		/// <summary>
		/// Method used to sign activation key
		/// </summary>
		[DataMember]
		public string ActivationSignatureMethod { get; set; }

		/// <summary>
		/// Licensing activation signature
		/// </summary>
		[DataMember]
		public string ActivationSignature { get; set; }

		/// <summary>
		/// reactivation token. In Licensing, used for refreshing the activation key.
		/// </summary>
		[DataMember]
		public string ReactivationToken { get; set; }

		/// <summary>
		/// the product.  ex.. "MailEssentials"
		/// </summary>
		[DataMember]
		public string Product { get; set; }

		/// <summary>
		/// functionality key driven by the edition
		/// </summary>
		[DataMember]
		public string FunctionalityKey { get; set; }

		/// <summary>
		/// licensed machine name(s), and will be checked each time.
		/// </summary>
		[DataMember]
		public HashSet<string> MachineNames { get; set; }

		/// <summary>
		/// A list of flags that are first presented on leased licenses
		/// </summary>
		[DataMember]
		public List<string> Flags { get; set; }


		public EditionType EditionType
		{
			get
			{
				return this is FreeLicenseDetails ? EditionType.Free :
					HasEnterpriseFunctionality ? EditionType.Enterprise : EditionType.Professional;
			}
		}
			

		public bool HasEnterpriseFunctionality => 
			FunctionalityKey != null &&
				(FunctionalityKey.StartsWith("ENT", StringComparison.OrdinalIgnoreCase)
					|| FunctionalityKey.Equals("FREE", StringComparison.OrdinalIgnoreCase));

		public bool HasFailoverFunctionality =>
			(this.FunctionalityKey != null && this.FunctionalityKey.Equals("ENT-FO", StringComparison.OrdinalIgnoreCase));

		public bool HasLoadBalancingFunctionality =>
			this.FunctionalityKey != null && FunctionalityKey.Equals("ENT-LB", StringComparison.OrdinalIgnoreCase);
		

		//
		//  CLOUD ADDONS
		//

		// Mail Essentials
		/// <summary>
		/// The Cyren Anti-Spam addon
		/// </summary>
		public AddOnDetails CyrenAntiSpamAddon => GetAddon(name: "COMMTOUCH");
		
		/// <summary>
		/// The Cyren Anti-Virus Addon
		/// </summary>
		public AddOnDetails CyrenAntiVirusAddon => GetAddon("COMMTOUCHAV");

		/// <summary>
		/// ActiveSync Addon
		/// </summary>
		public AddOnDetails ActiveSyncAddon => GetAddon("ACTIVESYNC");

		/// <summary>
		/// MAPI/EWS Addon
		/// </summary>
		public AddOnDetails MapiEwsAddon =>GetAddon("EXCHANGEWEBSERVICES");

		// SmarterStats
		/// <summary>
		/// SmarterTrack Communicator Addon
		/// </summary>
		public AddOnDetails SmarterTrackCommunicatorAddon => GetAddon("SmarterTrackCommunicator");

		public AddOnDetails MessageSnifferAddon => GetAddon("MessageSniffer");
		
		


		/// <summary>
		/// Is the ActiveSync addon enabled on the license
		/// 
		/// if eval or trial, is it active / available
		/// </summary>
		public bool ActiveSyncTrialAvailable => ActiveSyncAddon?.IsTrialAvailable??false;

		/// <summary>
		/// Is the MAPI/EWS addon enabled on the license
		/// 
		/// if eval or trial, is it active / available
		/// </summary>
		public bool MapiEwsTrialAvailable => MapiEwsAddon?.IsTrialAvailable ?? false;

		/// <summary>
		/// Is the CyrenSpamAddon addon enabled on the license
		/// 
		/// if eval or trial, is it active / available
		/// </summary>
		public bool CyrenAntiSpamTrialAvailable => CyrenAntiSpamAddon?.IsTrialAvailable ?? false;

		/// <summary>
		/// Is the CyrenAntiVirus addon enabled on the license
		/// 
		/// if eval or trial, is it active / available
		/// </summary>
		public bool CyrenAntiVirusTrialAvailable => CyrenAntiVirusAddon?.IsTrialAvailable ?? false;

		public bool MessageSnifferTrialAvailable => MessageSnifferAddon?.IsTrialAvailable ?? false;







		/// <summary>
		/// Is the ActiveSync addon enabled on the license
		/// 
		/// this could be a trial or evaluation license
		/// </summary>
		public bool ActiveSyncEnabled => ActiveSyncAddon?.IsActive??false;

		/// <summary>
		/// Is the MAPI/EWS addon enabled on the license
		/// 
		/// this could be a trial or evalaution license
		/// </summary>
		public bool MapiEwsEnabled => MapiEwsAddon?.IsActive ?? false;

		/// <summary>
		/// Is the CyrenSpamAddon enabled on the license
		/// 
		/// this could be a trial or evalaution license
		/// </summary>
		public bool CyrenAntiSpamEnabled => CyrenAntiSpamAddon?.IsActive ?? false;
		
		/// <summary>
		/// Is the CyrenAntiVirus  enabled on the license
		/// 
		/// this could be a trial or evalaution license
		/// </summary>
		public bool CyrenAntiVirusEnabled => CyrenAntiVirusAddon?.IsActive ?? false;

		/// <summary>
		/// Is the Message/Message Sniffer  enabled on the license
		/// 
		/// this could be a trial or evalaution license
		/// </summary>
		public bool MessageSnifferEnabled => MessageSnifferAddon?.IsActive ?? false;


		
		

		/// <summary>
		/// The expiration of the ActiveSync license
		///
		/// MinValue if there is no add-on, MaxValue if it does not expire
		/// </summary>
		public DateTime ActiveSyncExpiration => ActiveSyncAddon != null ? ActiveSyncAddon.ExpiresUtc ?? DateTime.MaxValue : DateTime.MinValue;
		

		/// <summary>
		/// The expiration of the MAPI/EWS license
		/// 
		/// MinValue if there is no add-on, MaxValue if it does not expire
		/// </summary>
		public DateTime MapiEwsExpiration => MapiEwsAddon != null ? MapiEwsAddon.ExpiresUtc ?? DateTime.MaxValue : DateTime.MinValue;

		/// <summary>
		/// The expiration of the Cyren Anti-Spam license
		/// 
		/// MinValue if there is no add-on, MaxValue if it does not expire
		/// </summary>
		public DateTime CyrenAntiSpamExpiration => CyrenAntiSpamAddon != null ? CyrenAntiSpamAddon.ExpiresUtc ?? DateTime.MaxValue : DateTime.MinValue;

		/// <summary>
		/// The expiration of the Cyren Anti-Virus license
		/// 
		/// MinValue if there is no add-on, MaxValue if it does not expire
		/// </summary>
		public DateTime CyrenAntiVirusExpiration => CyrenAntiVirusAddon != null ? CyrenAntiVirusAddon.ExpiresUtc ?? DateTime.MaxValue : DateTime.MinValue;

		public DateTime MessageSnifferExpiration => MessageSnifferAddon != null ? MessageSnifferAddon.ExpiresUtc ?? DateTime.MaxValue : DateTime.MinValue;








		/// <summary>
		/// The max number of ActiveSync mailboxes
		/// </summary>
		public int ActiveSyncMailboxes => ActiveSyncAddon?.MaxUsers??0;

		/// <summary>
		/// Get the number of licensed SmarterStats servers from the flags.  Returns DEFAULT value if not found.
		/// </summary>
		public int ServerLimit
		{
			get
			{
				string flag = Flags?.FirstOrDefault(p => p.StartsWith("SERVERS=", StringComparison.OrdinalIgnoreCase));

				if (flag == null || flag.Length == "SERVERS=".Length)
					return 1;

				if (!int.TryParse(flag.Substring("SERVERS=".Length), out int serverCount))
					return 1;

				return serverCount;
			}
		} 

		/// <summary>
		/// Validates the license for a specific usage
		/// </summary>
		/// <param name="productName"></param>
		/// <param name="productBuild"></param>
		/// <returns></returns>
		public virtual ValidateLicenseResult ValidateLicense(string productName, Version productBuild)
		{
			return ValidateLicenseMachineAndProduct(productName);
		}

		private ValidateLicenseResult ValidateLicenseMachineAndProduct(string productName)
		{
			// Check the product machine locks and edition
			if (MachineNames == null 
				|| !MachineNames.Contains(LicenseActivator.MachineNameOverride ?? Environment.MachineName)
				&& !MachineNames.Contains(Environment.MachineName))
			{
				return new ValidateLicenseResult { Valid = false, ResultCode = ActivationResultCodes.NoMoreActivations };
			}

			//Ensure the product match (ex. Mail Essentials == Mail Essentials
			if (!productName.Equals(Product, StringComparison.OrdinalIgnoreCase))
				return new ValidateLicenseResult { Valid = false, ResultCode = ActivationResultCodes.WrongProduct };

			return new ValidateLicenseResult { Valid = true, ResultCode = ActivationResultCodes.OK };
		}


		private AddOnDetails GetAddon(string name)
		{
			//Get the add-on
			var matchingAddons = Addons.Where
			(
				ao => ao.MasterProductName.Equals(name, StringComparison.InvariantCultureIgnoreCase)
			).ToList();

			// No matches
			if (matchingAddons.Count == 0) return null;
			if (matchingAddons.Count == 1) return matchingAddons[0];

			//If there is more than one, move through each and return the one that has the LATER expiration date:
			AddOnDetails selectedAddon = matchingAddons[0];
			foreach (AddOnDetails addon in matchingAddons)
			{
				if (addon.ExpiresUtc > selectedAddon.ExpiresUtc)
				{
					selectedAddon = addon;
				}
			}

			return selectedAddon;
		}
	}
}
