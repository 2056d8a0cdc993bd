/*
 * Parses the arguments, then calls in a fixed order: the log hook first, then loading and
 * validating against the product and version, and activation only when a fourth argument is given.
 * A missing argument or an unparsable version exits with code 2.
 */
using System;
using EvbeDex.License;
using EvbeDex.License.Activation;
using EvbeDex.License.LicenseDetails;

// Loads a license file and prints its class, edition and validation; with a license key, activates it too.
if (args.Length < 3 || !Version.TryParse(args[2], out Version version))
{
	Console.Error.WriteLine("Usage: LicenseExample <license file> <product> <version> [license key]");
	return 2;
}

// Set before loading, so any log output from the load and activation calls reaches the console.
LicenseActivator.LogFunction = Console.WriteLine;

LicenseDetailsBase license = LicenseActivator.LoadFromFile(args[0]);
ValidateLicenseResult validation = license.ValidateLicense(args[1], version);
Console.WriteLine($"License: {license.GetType().Name}, edition {license.EditionType}");
Console.WriteLine($"Valid for {args[1]} {version}: {validation.Valid} ({validation.ResultCode})");

if (args.Length > 3)
{
	ActivationApiOutputs result = LicenseActivator.Activate(args[1], version, args[3]);
	Console.WriteLine($"Activation: {result.ActivationResult} {LicenseActivator.ActivationResultFriendlyString(result.ActivationResult, "LICENSE_API_UNREACHABLE")}");
}
return 0;
