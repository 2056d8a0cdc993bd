using System;

namespace EvbeDex.License
{
	[Serializable]
	public class LicenseFile
	{
		/// <summary>
		/// The license key (ex. TRAL-123E-aBCD-e1Cd-23F4-2345)
		/// </summary>
		public string license_key { get; set; }
		/// <summary>
		/// The method to use to obtain the raw activation value (ex. PlainText)
		/// </summary>
		public string activation_string_method { get; set; }
		/// <summary>
		/// The base64 representation of the the activation object
		/// </summary>
		public string activation_string { get; set; }
		/// <summary>
		/// The method to use to verify the signature (ex. SHA256)
		/// </summary>
		public string signature_method { get; set; }
		/// <summary>
		/// The signature of the activation object as encrypted by the private key held by EvbeDex
		/// </summary>
		public string signature { get; set; }
	}
}
