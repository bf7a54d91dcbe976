// Stand-in for Dropbox.Api (not served here): a client over a local folder, $DROPBOX_STANDIN_DIR
// (default $CARDMANAGER_HOME/data/dropbox). Only tokens issued by the Xamarin.Essentials stand-in's
// WebAuthenticator (listed in $CARDMANAGER_HOME/data/dropbox_tokens) are accepted.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Dropbox.Api.Files;

namespace Dropbox.Api
{
    public class DropboxException : Exception
    {
        public DropboxException(string message) : base(message) { }
    }

    public class AuthException : DropboxException
    {
        public AuthException(string message) : base(message) { }
    }

    // A route error; the message starts with the error tag, e.g. "path/not_found/".
    public class ApiException : DropboxException
    {
        public ApiException(string message) : base(message) { }
    }

    public class DropboxClientConfig
    {
        public HttpClient HttpClient { get; set; }
    }

    public class DropboxClient : IDisposable
    {
        public DropboxClient(string oauth2AccessToken) : this(oauth2AccessToken, new DropboxClientConfig()) { }

        /// <summary>
        /// The config, including its HttpClient, is ignored in this stub, while the Dropbox SDK
        /// sends its requests through the HttpClient set in the config.
        /// </summary>
        public DropboxClient(string oauth2AccessToken, DropboxClientConfig config)
        {
            Files = new FilesUserRoutes(oauth2AccessToken);
        }

        public FilesUserRoutes Files { get; }

        /// <summary>
        /// Dispose does nothing in this stub, while the SDK's client disposes the HttpClient it
        /// created itself.
        /// </summary>
        public void Dispose() { }
    }

    internal static class StandIn
    {
        static string Home
        {
            get
            {
                var home = Environment.GetEnvironmentVariable("CARDMANAGER_HOME");
                return string.IsNullOrEmpty(home)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cardmanager")
                    : home;
            }
        }

        internal static string Root
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("DROPBOX_STANDIN_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Home, "data", "dropbox");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        internal static void CheckToken(string token)
        {
            var file = Path.Combine(Home, "data", "dropbox_tokens");
            if (string.IsNullOrWhiteSpace(token) || !File.Exists(file) || !File.ReadAllLines(file).Contains(token))
                throw new AuthException("invalid_access_token/");
        }
    }
}
