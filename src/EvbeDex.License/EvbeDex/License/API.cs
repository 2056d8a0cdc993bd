/*
 * Checks license keys, posts activation requests as JSON to the License API, and turns signed
 * activation data into license details. The API's base address comes from an environment variable.
 * Normal activation and reactivation both go through Request, which rejects a missing or malformed
 * key before any network call and reports every exception as Other after logging it. Manual
 * activation decodes a base64 JSON license file, reads it with GetLicense, validates it and echoes
 * its fields back as a success. GetLicense returns FreeLicenseDetails whenever the signature fails
 * or reading throws.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EvbeDex.License.Activation;
using EvbeDex.License.LicenseDetails;
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;

namespace EvbeDex.License
{
	/// <summary>
	/// The calls behind LicenseActivator: license keys, the EvbeDex License API and the reading of activations
	/// </summary>
	internal static class API
	{
		/// <summary>
		/// The environment variable that holds the base address of the EvbeDex License API
		/// </summary>
		internal const string ApiUrlVariable = "EVBEDEX_LICENSE_API_URL";

		/// <summary>
		/// Six groups of four ASCII letters or digits joined by hyphens, e.g.
		/// AB12-CD34-EF56-GH78-IJ90-KL12, 29 characters in all.
		/// </summary>
		private static readonly Regex KeyForm = new Regex("^[A-Za-z0-9]{4}(-[A-Za-z0-9]{4}){5}$");

		internal static string CleanLicenseKey(string licenseKey)
		{
			// Keeps letters, digits and hyphens, so " ab12-cd34 " becomes "ab12-cd34", and null
			// becomes "". char.IsLetterOrDigit also keeps non-ASCII letters, which VerifyKey then
			// rejects.
			return new string((licenseKey ?? "").Where(c => char.IsLetterOrDigit(c) || c == '-').ToArray());
		}

		internal static bool VerifyKey(string licenseKey)
		{
			return KeyForm.IsMatch(licenseKey);
		}

		internal static ActivationApiOutputs DoNormalActivate(string masterProductName, Version version, string licenseKey, string email, string password)
		{
			// The key is passed uncleaned here, so a key with surrounding spaces fails VerifyKey.
			return Request("activate", masterProductName, version, licenseKey, new JObject { ["EmailAddress"] = email, ["Password"] = password });
		}

		internal static ActivationApiOutputs DoReactivate(string masterProductName, Version version, LicenseDetailsBase data)
		{
			// A null data object or stored key cleans to "", which Request answers with
			// NoLicenseKey.
			return Request("reactivate", masterProductName, version, CleanLicenseKey(data?.LicenseKey), new JObject { ["ReactivationToken"] = data?.ReactivationToken });
		}

		private static ActivationApiOutputs Request(string operation, string masterProductName, Version version, string licenseKey, JObject request)
		{
			if (string.IsNullOrWhiteSpace(licenseKey))
				return Failed(ActivationResultCodes.NoLicenseKey);
			if (!VerifyKey(licenseKey))
				return Failed(ActivationResultCodes.LicenseKeyInvalid);

			// The shared fields are added to the caller's operation-specific object, so both sets
			// travel in one JSON body.
			request["MasterProductName"] = masterProductName;
			request["Version"] = version?.ToString();
			request["LicenseKey"] = licenseKey;
			request["MachineName"] = LicenseActivator.MachineNameOverride ?? Environment.MachineName;

			string url = Environment.GetEnvironmentVariable(ApiUrlVariable);
			try
			{
				// Thrown inside the try so a missing address is logged and reported as Other, like
				// a network failure.
				if (string.IsNullOrWhiteSpace(url))
					throw new InvalidOperationException("The license API address (" + ApiUrlVariable + ") is not set.");

				using (HttpClient client = new HttpClient())
				{
					HttpResponseMessage response = client.PostAsync(url.TrimEnd('/') + "/" + operation, new StringContent(request.ToString(), Encoding.UTF8, "application/json")).GetAwaiter().GetResult();
					string reply = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
					// The body is deserialized whatever the HTTP status. A body that deserializes
					// to null throws and is caught below.
					return JsonConvert.DeserializeObject<ActivationApiOutputs>(reply) ?? throw new FormatException("The license API sent an empty reply.");
				}
			}
			catch (Exception e)
			{
				LicenseActivator.LogActivationOperation(operation, "Error: " + e.Message, "Url=" + url + "\r\nLicenseKey=" + licenseKey);
				return Failed(ActivationResultCodes.Other);
			}
		}

		internal static ActivationApiOutputs DoManualActivate(string masterProductName, Version version, string activationBlock)
		{
			LicenseFile file;
			try
			{
				// Base64, then UTF-8, then JSON. Any failure in that chain leaves file null.
				file = JsonConvert.DeserializeObject<LicenseFile>(Encoding.UTF8.GetString(Convert.FromBase64String(activationBlock)));
			}
			catch
			{
				file = null;
			}
			if (file == null)
				return Failed(ActivationResultCodes.UnknownLicenseFormat);

			LicenseDetailsBase license = GetLicense(file.activation_string_method, file.activation_string, file.signature_method, file.signature);
			// A Free result means the signature failed, the activation could not be read, or its
			// type was not a paid one, and manual activation refuses all three.
			if (license is FreeLicenseDetails)
				return Failed(ActivationResultCodes.UnknownLicenseFormat);

			ValidateLicenseResult validation = license.ValidateLicense(masterProductName, version);
			if (!validation.Valid)
				return Failed(validation.ResultCode);

			return new ActivationApiOutputs
			{
				Result = true,
				ActivationResult = ActivationResultCodes.OK,
				ActivationString = file.activation_string,
				ActivationStringMethod = file.activation_string_method,
				ActivationSignature = file.signature,
				ActivationSignatureMethod = file.signature_method
			};
		}

		internal static LicenseDetailsBase GetLicense(string encryptedActivationKeyMethod, string encryptedActivationKey, string activationSignatureMethod, string activationSignature)
		{
			try
			{
				// The signature is checked over the still-encrypted activation key before anything
				// is decrypted.
				if (!LicenseParsing.VerifySignature(activationSignatureMethod, activationSignature, encryptedActivationKey))
					return new FreeLicenseDetails();

				JObject activation = JObject.Parse(LicenseParsing.ExtractActivation(encryptedActivationKeyMethod, encryptedActivationKey));
				LicenseDetailsBase license;
				// A missing or unknown LicenseType falls to the default branch and gives
				// FreeLicenseDetails.
				switch ((string)activation["LicenseType"])
				{
					case "Purchased":
						license = activation.ToObject<PurchasedLicenseDetails>();
						break;
					case "Trial":
						license = activation.ToObject<TrialLicenseDetails>();
						break;
					case "Leased":
						license = activation.ToObject<LeasedLicenseDetails>();
						break;
					default:
						license = activation.ToObject<FreeLicenseDetails>();
						break;
				}
				// The raw activation and signature, with their methods, are kept on the license
				// object alongside the decoded fields.
				license.EncryptedActivationKeyMethod = encryptedActivationKeyMethod;
				license.EncryptedActivationKey = encryptedActivationKey;
				license.ActivationSignatureMethod = activationSignatureMethod;
				license.ActivationSignature = activationSignature;
				return license;
			}
			catch (Exception e)
			{
				// Any exception, including one from decryption or JSON parsing, is logged and ends
				// in a free license.
				LicenseActivator.LogActivationOperation("Load License", "Could not read the activation. Error: " + e.Message, "");
				return new FreeLicenseDetails();
			}
		}

		private static ActivationApiOutputs Failed(ActivationResultCodes code)
		{
			return new ActivationApiOutputs { Result = false, ActivationResult = code };
		}
	}
}
