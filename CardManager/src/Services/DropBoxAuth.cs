/*
 * Runs Dropbox sign-in with the Xamarin.Essentials WebAuthenticator. It builds the authorize URL
 * with a fresh state value and waits for the redirect. When the returned state matches, it passes
 * the access token and the success callback to DropboxService.SaveDropboxToken. On any exception,
 * blank token or mismatch it clears Authenticating on BackupOptionsViewModel and runs
 * signInFailed. The work is queued to the main thread, so GetDropBoxAccessToken returns before
 * sign-in completes.
 */
using System;
using CardManager.ViewModels;
using Config.CardManager;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager.Services
{
    public class DropBoxAuth : IDisposable
    {
        public void GetDropBoxAccessToken(Action callBack, Action signInFailed)
        {
            var token = string.Empty;
            try
            {
                token = AndroidAuth(callBack, token, signInFailed);
            }
            catch (Exception)
            {
                // Covers failures raised while queuing the sign-in work itself.
                CoreDependencyService.GetViewModel<BackupOptionsViewModel>().Authenticating = false;
                signInFailed?.Invoke();
            }
        }

        static string AndroidAuth(Action callBack, string token, Action signInFailed)
        {
            // Sign-in runs on the main thread. A failure or a blank token clears Authenticating on
            // the backup options view model so the UI leaves its busy state, and runs signInFailed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    Uri callBackUri = new Uri("com.astrumcomputing.cardmanager.your-dropbox-redirect-id://dropboxredirect");
                    // Format "N" gives 32 hex digits without hyphens. A new value is made per
                    // attempt so the redirect can be matched to this request.
                    var state = Guid.NewGuid().ToString("N");
                    // response_type=token asks Dropbox to return the access token directly in the
                    // redirect rather than an authorization code.
                    var loginUrl = Constants.DropboxAuthUri + "?client_id=" + Constants.DropboxClientId + string.Format("&response_type=token&state={0}&redirect_uri={1}", state, callBackUri);
                    var authResult = await WebAuthenticator.AuthenticateAsync(new Uri(loginUrl), callBackUri);
                    token = authResult?.AccessToken;
                    // The token is dropped if the result or its properties are missing, or if the
                    // returned state is not an exact ordinal match of the one sent.
                    if (authResult == null || authResult.Properties == null || !authResult.Properties.TryGetValue("state", out var returnedState) || !string.Equals(returnedState, state, StringComparison.Ordinal))
                        token = null;

                    if (!string.IsNullOrWhiteSpace(token))
                    {
                        await DropboxService.Instance.SaveDropboxToken(token, callBack);
                    }
                    else
                    {
                        CoreDependencyService.GetViewModel<BackupOptionsViewModel>().Authenticating = false;
                        signInFailed?.Invoke();
                    }
                }
                catch (Exception)
                {
                    CoreDependencyService.GetViewModel<BackupOptionsViewModel>().Authenticating = false;
                    signInFailed?.Invoke();
                }
            });
            return token;
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
