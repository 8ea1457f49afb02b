// Stand-in for Plugin.Fingerprint: the phone's fingerprint reader answers as the host set it (MauiStubs.Phone.Finger).
using MauiStubs;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAuthenticationResultStatus { Unknown, Succeeded, FallbackRequested, Failed, Canceled, TooManyAttempts, UnknownError, NotAvailable }

    public class AuthenticationRequestConfiguration(string title, string reason)
    {
        public string Title { get; } = title;
        public string Reason { get; } = reason;
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
        public FingerprintAuthenticationResultStatus Status { get; set; }
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; } = new Reader();

        /// <summary>
        /// Empty in this stub, whereas the plugin keeps the resolver to find the activity for its
        /// dialog.
        /// </summary>
        public static void SetCurrentActivityResolver(Func<global::Android.App.Activity> resolver) { }

        sealed class Reader : IFingerprint
        {
            public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(Phone.Finger != Finger.None);

            /// <summary>
            /// Shows no dialog and ignores the request and the token; the status comes from
            /// Phone.Finger alone.
            /// </summary>
            public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default) =>
                Task.FromResult(new FingerprintAuthenticationResult
                {
                    Status = Phone.Finger switch
                    {
                        Finger.Match => FingerprintAuthenticationResultStatus.Succeeded,
                        Finger.NoMatch => FingerprintAuthenticationResultStatus.Failed,
                        _ => FingerprintAuthenticationResultStatus.NotAvailable,
                    },
                });
        }
    }
}
