/*
 * Keeps one shared DropboxService that obtains a Dropbox access token, from stored settings or a
 * fresh sign-in, and then runs a supplied callback. The token is held in
 * DropboxFileService.AccessToken and persisted through SystemServices. Automatic backup builds on
 * this flow: its callback creates a BackupService over the Dropbox file service, uploads the
 * database and reports the result through a TaskCompletionSource.
 */
using CardManager.Database;
using CardManager.Extensions;
using CardManager.Services.FileServices;
using System;
using System.Threading.Tasks;

namespace CardManager.Services
{
    public class DropboxService
    {
        /// <summary>
        /// Lazy creates the single instance on first access.
        /// </summary>
        private static readonly Lazy<DropboxService> instance = new Lazy<DropboxService>(() => new DropboxService());

        public static DropboxService Instance => instance.Value;

        public DropboxFileService DropboxFileService => DropboxFileService.Instance;

        /// <summary>
        /// The result arrives through the TaskCompletionSource: the callback's result, or false
        /// when the sign-in is cancelled, fails or gives no token.
        /// </summary>
        public async Task<bool> PerformDropboxAutoBackupAsync(long? newVersionNumber = null)
        {
            // The callback is an async lambda passed as an Action, so AuthorizeDropBoxAsync can
            // return before the upload finishes; awaiting this source is what waits for it.
            var completionSource = new TaskCompletionSource<bool>();

            await AuthorizeDropBoxAsync(async () =>
            {
                try
                {
                    await BackupService.CheckAcceptBackupChangeAsync();
                    // Constructing BackupService here also switches its shared static file service
                    // to Dropbox for every BackupService.
                    var bfs = new BackupService(DropboxFileService.Instance);
                    var pin = await bfs?.GetOrEnterPin();
                    var bResult = await bfs?.SaveBackupFileAndDatabase(pin, newVersionNumber);
                    completionSource.TrySetResult(bResult);
                }
                catch (Exception exc)
                {
                    // An exception stored here is rethrown to the caller by the final await.
                    completionSource.TrySetException(exc);
                }
            }, () => completionSource.TrySetResult(false));

            return await completionSource.Task;
        }

        /// <summary>
        /// A stored token that fails validation starts sign-in again, and the callback then depends
        /// on the sign-in flow; signInFailed runs instead when that sign-in gives no token.
        /// </summary>
        public async Task AuthorizeDropBoxAsync(Action callBack, Action signInFailed = null)
        {
            // With a stored token that passes validation, the callback runs straight away and
            // signInFailed is never invoked on this path.
            if (IsAccessTokenInSettings())
            {
                if (!await DropboxFileService.IsAccessTokenValid())
                {
                    AuthenticateDropbox(callBack, signInFailed);
                    return;
                }
                else
                {
                    callBack?.Invoke();
                    return;
                }
            }

            AuthenticateDropbox(callBack, signInFailed);
        }

        private static void AuthenticateDropbox(Action callBack, Action signInFailed)
        {
            // The using declaration disposes the auth object when this method returns.
            using var dropBoxAuth = new DropBoxAuth();
            dropBoxAuth.GetDropBoxAccessToken(callBack, signInFailed);

        }

        public async Task SaveDropboxToken(string token, Action callBack)
        {
            // A null token returns without running the callback; an empty string is saved like any
            // other value.
            if (token == null)
                return;

            try
            {
                // The token is set in memory before it is persisted. If the save throws, the token
                // is still set in memory for this session, but the callback is skipped.
                DropboxFileService.AccessToken = token;
                await SystemServices.SaveDropBoxToken(token);
                callBack?.Invoke();
            }
            catch (Exception error)
            {
                Console.WriteLine(error.Message);
            }
        }

        public async Task ClearDropBoxToken()
        {
            // Sets the in-memory token to null but stores an empty string.
            DropboxFileService.AccessToken = null;
            await SystemServices.SaveDropBoxToken(string.Empty);
        }

        private bool IsAccessTokenInSettings()
        {
            try
            {
                // Blocks the calling thread until the stored token is read, and overwrites the
                // in-memory token with it. Only null counts as missing.
                DropboxFileService.AccessToken = SystemServices.GetDropBoxToken().Result;

                if (DropboxFileService.AccessToken != null)
                    return true;

                return false;
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
                return false;
            }
        }

    }
}
