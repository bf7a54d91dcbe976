// Part of the stand-in phone platform (see HeadlessPlatform.cs):
// The phone's browser for MSAL's interactive sign-in (MSAL's ICustomWebUi, handed to it by
// B2CAuthenticationService): it opens the authorize address and follows the sign-in page's
// redirects, as the system browser does, until one reaches the app's redirect address, which it
// returns to MSAL with the code and state it carries.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;

namespace CardManager.Headless
{
    public class BrowserWebUi : ICustomWebUi
    {
        public async Task<Uri> AcquireAuthorizationCodeAsync(Uri authorizationUri, Uri redirectUri, CancellationToken cancellationToken)
        {
            var app = redirectUri.GetLeftPart(UriPartial.Path).TrimEnd('/');
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            var address = authorizationUri;
            for (var hops = 0; hops < 10; hops++)
            {
                using var response = await http.GetAsync(address, cancellationToken);
                if (response.Headers.Location == null)
                    throw new MsalClientException(MsalError.AuthenticationUiFailedError, $"The sign-in page answered {(int)response.StatusCode} without a redirect.");
                address = new Uri(address, response.Headers.Location);
                if (address.GetLeftPart(UriPartial.Path).TrimEnd('/') == app)
                {
                    var authority = authorizationUri.GetLeftPart(UriPartial.Path);
                    Console.WriteLine($"[browser] signed in at {authority.Substring(0, authority.IndexOf("oauth2/", StringComparison.Ordinal))}");
                    return address;
                }
            }
            throw new MsalClientException(MsalError.AuthenticationUiFailedError, "The sign-in page redirected too often.");
        }
    }
}
