// Stand-in for Xamarin.Essentials WebAuthenticator (the Dropbox sign-in): no browser here, so the
// sign-in succeeds with a new random access token, recorded in $CARDMANAGER_HOME/data/dropbox_tokens
// where the Dropbox.Api stand-in accepts it.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class WebAuthenticatorResult
    {
        public string AccessToken { get; set; }
    }

    public static class WebAuthenticator
    {
        static readonly object gate = new object();

        public static Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            var token = BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
            lock (gate) File.AppendAllText(Path.Combine(AppHome.Folder("data"), "dropbox_tokens"), token + "\n");
            Console.WriteLine($"[WebAuthenticator] signed in at {url} -> {callbackUrl}");
            return Task.FromResult(new WebAuthenticatorResult { AccessToken = token });
        }
    }
}
