// Stand-in for Plugin.Fingerprint (+ .Abstractions) (not served here): written from the app's
// callers. There is no sensor unless a test sets one (CrossFingerprint.SetSensorForTest).
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
        public string CancelTitle { get; set; }
        public string FallbackTitle { get; set; }
        public bool AllowAlternativeAuthentication { get; set; }
        public bool ConfirmationRequired { get; set; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated { get; set; }
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration config);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        static volatile bool available, authenticates;

        public static IFingerprint Current { get; } = new Sensor();

        /// <summary>Test-only: whether a sensor exists and whether it accepts the next prompts.</summary>
        public static void SetSensorForTest(bool available, bool authenticates)
        {
            CrossFingerprint.available = available;
            CrossFingerprint.authenticates = authenticates;
        }

        class Sensor : IFingerprint
        {
            public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication) => Task.FromResult(available);

            /// <summary>
            /// The configuration is ignored and no prompt is shown, unlike the plugin, which shows
            /// the system prompt with the given title and reason.
            /// </summary>
            public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration config) =>
                Task.FromResult(new FingerprintAuthenticationResult { Authenticated = available && authenticates });
        }
    }
}
