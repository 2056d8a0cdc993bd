/*
 * Decodes an activation string or checks its signature, choosing the path by comparing a method
 * name, case-insensitively, with table strings. An empty method name is replaced by a table
 * default first. Any exception in either path becomes null or false.
 */
using System;
using System.Text;

internal static partial class ActivationDecoder
{
	internal static string DecodeActivation(string activationStringMethod, string activationString)
	{
		if (string.IsNullOrEmpty(activationString)) return null;
		if (string.IsNullOrEmpty(activationStringMethod)) activationStringMethod = StringTable.a("", 57582);

		try
		{
			if (activationStringMethod.Equals(StringTable.a("", 58700), StringComparison.OrdinalIgnoreCase))
			{
				return DecodePlainTextActivationKey(activationString);
			}
			return DecryptActivationKey(activationString);
		}
		catch
		{
			// Could be deserialization or decryption issues
			return null;
		}
	}

	private static string DecodePlainTextActivationKey(string activationString)
	{
		// The text is decoded from base64 and the bytes are read as UTF-8; bad base64 throws, so
		// DecodeActivation returns null.
		return Encoding.UTF8.GetString(Convert.FromBase64String(activationString));
	}

	internal static bool VerifyActivationSignature(string activationSignatureMethod, string activationSignature, string activationString)
	{
		if (string.IsNullOrEmpty(activationSignatureMethod)) activationSignatureMethod = StringTable.a("", 62774);
		try
		{
			if (activationSignatureMethod.Equals(StringTable.a("", 57865), StringComparison.OrdinalIgnoreCase))
			{
				return (VerifySignatureRsaSha1Exponential(activationSignature, activationString));
			}
			// This call passes the activation string first, the reverse of the call above.
			return (VerifySignatureRsaSha256Modular(activationString, activationSignature));
		}
		catch
		{
			return false;
		}
	}
}
