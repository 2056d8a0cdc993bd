/// <summary>
/// Holds a static byte array; readonly fixes the reference, not its contents.
/// </summary>
internal class LicensePublicKey
{
	internal static readonly byte[] PublicKeyBytes = new byte[] { };
}
