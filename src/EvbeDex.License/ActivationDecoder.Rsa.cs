/*
 * Checks RSA PKCS#1 signatures over activation strings and recovers activation text with the raw
 * RSA public operation, both using the public key imported from LicensePublicKey.PublicKeyBytes as
 * a CSP blob. The two named verifiers differ only in hash algorithm. The SHA-1 one takes the
 * signature first and swaps the arguments back before calling VerifySignature. Decryption exports
 * the key's modulus and exponent and works in BigInteger, so ToUnsigned turns big-endian byte
 * arrays into non-negative numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

internal static partial class ActivationDecoder
{
	private static bool VerifySignatureRsaSha256Modular(string activationString, string activationSignature)
	{
		return VerifySignature(activationString, activationSignature, HashAlgorithmName.SHA256);
	}

	private static bool VerifySignatureRsaSha1Exponential(string activationSignature, string activationString)
	{
		return VerifySignature(activationString, activationSignature, HashAlgorithmName.SHA1);
	}

	private static bool VerifySignature(string activationString, string activationSignature, HashAlgorithmName hashAlgorithm)
	{
		using (RSA rsa = LoadPublicKey())
		{
			// The activation string is signed as its UTF-8 bytes. A signature that is not valid
			// base64 throws FormatException here rather than returning false.
			return rsa.VerifyData(Encoding.UTF8.GetBytes(activationString), Convert.FromBase64String(activationSignature), hashAlgorithm, RSASignaturePadding.Pkcs1);
		}
	}

	/// <summary>
	/// Recovers the text of an activation string encrypted with the vendor's private key: the raw RSA public operation on each base64 block, PKCS#1 type-1 padding removed
	/// </summary>
	private static string DecryptActivationKey(string activationString)
	{
		RSAParameters key;
		using (RSA rsa = LoadPublicKey())
		{
			key = rsa.ExportParameters(false);
		}
		BigInteger modulus = ToUnsigned(key.Modulus);
		BigInteger exponent = ToUnsigned(key.Exponent);

		List<byte> text = new List<byte>();
		// Split with a null separator splits on whitespace. Each block is decrypted on its own and
		// the texts are joined in order.
		foreach (string block in activationString.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
		{
			// ToByteArray is little-endian and may end in a sign byte. Reversing it gives
			// big-endian, and SkipWhile drops leading zeros, including the 00 that a full PKCS#1
			// block starts with.
			byte[] padded = BigInteger.ModPow(ToUnsigned(Convert.FromBase64String(block)), exponent, modulus).ToByteArray().Reverse().SkipWhile(b => b == 0).ToArray();
			// Big-endian without the leading zero: 01 FF .. FF 00 data
			int separator = Array.IndexOf(padded, (byte)0);
			if (padded.Length == 0 || padded[0] != 1 || separator < 1)
				throw new CryptographicException("Activation block is not PKCS#1 type-1 padded.");
			// Everything after the first zero byte is data, so 01 FF FF 00 41 42 yields the bytes
			// 41 42.
			text.AddRange(padded.Skip(separator + 1));
		}
		return Encoding.UTF8.GetString(text.ToArray());
	}

	private static RSA LoadPublicKey()
	{
		RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
		rsa.ImportCspBlob(LicensePublicKey.PublicKeyBytes);
		return rsa;
	}

	private static BigInteger ToUnsigned(byte[] bigEndian)
	{
		// The BigInteger constructor reads little-endian two's complement. The appended zero high
		// byte keeps the value non-negative, so {0x80} becomes 128 rather than -128.
		return new BigInteger(bigEndian.Reverse().Concat(new byte[] { 0 }).ToArray());
	}
}
