using System;
using System.Text;
using EvbeDex.License;
using EvbeDex.License.Activation;
using EvbeDex.License.LicenseDetails;
using Xunit;

namespace Tests
{
    public class LicenseActivationTests : TestEnvironment
    {
        private static readonly Version Version = new Version(17, 0, 8000);

        [Fact]
        public void Activate_AnswersKeysLocallyAndSendsTheRestToTheLicenseApi()
        {
            StartLicenseServer();
            // A key of only spaces counts as no key, while a key of two groups fails the
            // six-groups-of-four rule that VerifyLicenseKey applies in LicenseFileTests.
            Assert.Equal(ActivationResultCodes.NoLicenseKey, LicenseActivator.Activate("SM", Version, "  ").ActivationResult);
            Assert.Equal(ActivationResultCodes.LicenseKeyInvalid, LicenseActivator.Activate("SM", Version, "ABCD-1234").ActivationResult);

            ActivationApiOutputs refused = LicenseActivator.Activate("SM", Version, LicenseFileTests.Key, "admin@example.com", "secret");
            Assert.False(refused.Result);
            Assert.Equal(ActivationResultCodes.NotFound, refused.ActivationResult);
            Assert.Null(refused.ActivationString);
        }

        [Fact]
        public void Activate_GivesOtherAndLogsWhereTheApiCannotBeReached()
        {
            string logged = "";
            LicenseActivator.LogFunction = message => logged += message;
            try
            {
                // The TestEnvironment constructor cleared the API address, so activation gives
                // Other and the log names the missing variable.
                Assert.Equal(ActivationResultCodes.Other, LicenseActivator.Activate("SM", Version, LicenseFileTests.Key).ActivationResult);
                Assert.Contains("EVBEDEX_LICENSE_API_URL", logged);

                // UnusedAddress returns a port with no listener, so the request fails, the result
                // is still Other and the log names the 'activate' operation.
                Set("EVBEDEX_LICENSE_API_URL", UnusedAddress());
                ActivationApiOutputs unanswered = LicenseActivator.Activate("SM", Version, LicenseFileTests.Key);
                Assert.False(unanswered.Result);
                Assert.Equal(ActivationResultCodes.Other, unanswered.ActivationResult);
                Assert.Contains("License operation 'activate' occured.", logged);
            }
            finally
            {
                // LogFunction is static, so it is cleared even when an assertion throws, leaving
                // later tests unaffected.
                LicenseActivator.LogFunction = null;
            }
        }

        [Fact]
        public void Reactivate_SendsTheStoredKeyToTheLicenseApi()
        {
            Assert.Equal(ActivationResultCodes.NoLicenseKey, LicenseActivator.Reactivate("SM", Version, new FreeLicenseDetails()).ActivationResult);
            // A valid stored key gives Other here because no server address is set until the next
            // step.
            Assert.Equal(ActivationResultCodes.Other, LicenseActivator.Reactivate("SM", Version, new PurchasedLicenseDetails { LicenseKey = LicenseFileTests.Key }).ActivationResult);

            StartLicenseServer();
            Assert.Equal(ActivationResultCodes.LicenseKeyInvalid, LicenseActivator.Reactivate("SM", Version, new PurchasedLicenseDetails { LicenseKey = "WXYZ" }).ActivationResult);
            Assert.Equal(ActivationResultCodes.NotFound, LicenseActivator.Reactivate("SM", Version, new PurchasedLicenseDetails { LicenseKey = LicenseFileTests.Key, ReactivationToken = "token" }).ActivationResult);
        }

        [Fact]
        public void ManualActivation_RefusesUnreadableAndUnverifiedBlocks()
        {
            string unverified = Convert.ToBase64String(Encoding.UTF8.GetBytes(LicenseFileTests.UnverifiedLicenseFile("SHA256")));
            // A null block, non-base64 text, base64 of a JSON array and a file whose signature
            // does not verify must each give UnknownLicenseFormat.
            foreach (string block in new[] { null, "not base64!", Convert.ToBase64String(Encoding.UTF8.GetBytes("[1,2]")), unverified })
            {
                ActivationApiOutputs result = LicenseActivator.ManualActivation("SM", Version, block);
                Assert.False(result.Result);
                Assert.Equal(ActivationResultCodes.UnknownLicenseFormat, result.ActivationResult);
            }
        }

        [Fact]
        public void ActivationResultFriendlyString_NamesEachCode()
        {
            // Only Other returns the caller's text. Every other code maps to a fixed name whatever
            // the second argument, and NoLicenseKey shares the invalid-key name.
            Assert.Equal("No answer", LicenseActivator.ActivationResultFriendlyString(ActivationResultCodes.Other, "No answer"));
            Assert.Equal("LICENSE_KEY_FOR_WRONG_VERSION", LicenseActivator.ActivationResultFriendlyString(ActivationResultCodes.WrongVersion, "x"));
            Assert.Equal("LICENSE_INVALID_CREDENTIALS", LicenseActivator.ActivationResultFriendlyString(ActivationResultCodes.PasswordInvalid, "x"));
            Assert.Equal("LICENSE_INVALID_LICENSE_KEY", LicenseActivator.ActivationResultFriendlyString(ActivationResultCodes.NoLicenseKey, "x"));
            Assert.Equal("LICENSE_OVER_SERVER_LIMIT", LicenseActivator.ActivationResultFriendlyString(ActivationResultCodes.OverServerLimit, "x"));
            Assert.Equal("LICENSE_PROBLEM_ACTIVATING", LicenseActivator.ActivationResultFriendlyString(ActivationResultCodes.NotFound, "x"));
        }
    }
}
