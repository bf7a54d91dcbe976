// Stand-in for Xamarin.Essentials WebAuthenticator (the Dropbox sign-in): no browser here, so the
// sign-in succeeds with a new random access token, recorded in $CARDMANAGER_HOME/data/dropbox_tokens
// where the Dropbox.Api stand-in accepts it, and hands back the sign-in address's state value; or,
// when a test sets UserCancels, it ends as cancelled, as when the user closes the sign-in page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class WebAuthenticatorResult
    {
        public string AccessToken { get; set; }

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    public static class WebAuthenticator
    {
        static readonly object gate = new object();

        public static bool UserCancels { get; set; }

        public static Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            if (UserCancels)
                return Task.FromCanceled<WebAuthenticatorResult>(new System.Threading.CancellationToken(true));
            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            var token = BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
            lock (gate) File.AppendAllText(Path.Combine(AppHome.Folder("data"), "dropbox_tokens"), token + "\n");
            Console.WriteLine($"[WebAuthenticator] signed in at {url} -> {callbackUrl}");
            var result = new WebAuthenticatorResult { AccessToken = token };
            var state = url.Query.TrimStart('?').Split('&').FirstOrDefault(x => x.StartsWith("state="));
            if (state != null) result.Properties["state"] = Uri.UnescapeDataString(state.Substring("state=".Length));
            return Task.FromResult(result);
        }
    }
}
