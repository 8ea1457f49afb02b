/*
 * Runs a biometric prompt and returns whether the user passed it. An error is shown on
 * Settings.CurrentPage when biometrics are unavailable or the user is not recognised.
 */
using VirtualCard.Helpers;
using VirtualCard.Resources.Texts;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;

namespace VirtualCard.Services
{
    public static class BiometricService
    {
        public static async Task<bool> AuthenticateAsync()
        {
            // No prompt is shown when unavailable. IsAvailableAsync has already displayed the
            // error, so this path only returns false.
            if (!await IsAvailableAsync()) return false;

            var conf = new AuthenticationRequestConfiguration("Biometrics", Texts.BiometricService_Request);
            var result = await CrossFingerprint.Current.AuthenticateAsync(conf);

            if (!result.Authenticated) Settings.CurrentPage.ShowError(Texts.BiometricService_UserNotRecognized);

            return result.Authenticated;
        }
        private static async Task<bool> IsAvailableAsync()
        {
            bool res = await CrossFingerprint.Current.IsAvailableAsync();
            if (!res) Settings.CurrentPage.ShowError(Texts.BiometricService_BiometricNotAvaible);

            return res;
        }
    }
}
