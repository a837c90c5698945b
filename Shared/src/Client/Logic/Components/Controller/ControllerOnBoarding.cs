/*
 * Builds the keys that onboarding cookies are stored under. The key is made from a prefix derived
 * from the CA certificate's SHA-256 fingerprint, the provider's own key and, optionally, the
 * device id.
 */
using System;
using System.Text.RegularExpressions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Provider;
using Shared.Client.DeviceClaims.Interfaces;

namespace Shared.Client.Logic.Components.Controller
{
    public static class ControllerOnBoarding
    {
        public static string DistinguishedOnBoardingCookieKey(string caCertificate, IdentityProvider provider,
            DeviceInfo deviceInfo, bool includeDeviceId)
        {
            // The identity provider supplies its part of the key. A null or empty part means no
            // cookie key at all.
            var onBoardingProviderKey = provider.CreateDistinguishedOnBoardingCookieKey();

            if (string.IsNullOrEmpty(onBoardingProviderKey))
            {
                return null;
            }

            var onBoardingPrefix = GetOnBoardingPrefix(caCertificate);

            // Without the device id the key is "prefix-providerKey", and with it the key is
            // "prefix-providerKey-deviceId".
            if (!includeDeviceId)
            {
                return onBoardingPrefix + "-" + onBoardingProviderKey;
            }
            return onBoardingPrefix + "-" + onBoardingProviderKey + "-" + deviceInfo.DeviceId;
        }


        public static string GetOnBoardingPrefix(string caCertificate)
        {
            var fingerPrint = OpenSslProvider.GetCertificateFingerprintSha256(caCertificate);
            // The fingerprint is lowercased, and a colon is placed after every pair of characters
            // except the final one. For example, "AB12CD" becomes "ab:12:cd" and the prefix
            // becomes "onboardingcookie-ab:12:cd".
            fingerPrint = Regex.Replace(fingerPrint.ToLower(), "(..(?!$))", "$1:");
            return "onboardingcookie-" + fingerPrint;
        }

    }
}
