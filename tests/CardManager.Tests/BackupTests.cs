/*
 * These tests run the backup jobs through the backup view model's commands, in the way a user's
 * taps would. Each command returns before its work is done, so every test polls with TestApp.Until
 * for a dialog title, a finished task or a database state. InitializeAsync starts the app on the
 * card list and keeps the returned home folder, and the expected backup paths are built from it.
 * The view model and DbManager are both reached through shared singletons.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CardManager.Config;
using CardManager.Database;
using CardManager.Models;
using CardManager.Services.FileServices;
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using CardManager.Views.Cards.DisplayPages.ListPages;
using Xamarin.Forms.CommonCore;
using Xunit;
using static Cm.Common.CardServices;
using UserDialogs = Acr.UserDialogs.UserDialogs;

namespace CardManager.Tests
{
    // The backup jobs driven through BackupOptionsViewModel's commands, as the user's taps would.
    public class BackupTests : IAsyncLifetime
    {
        /// <summary>
        /// The folder returned by StartOnCardListAsync; the expected data/backup and data/dropbox
        /// paths are built under it.
        /// </summary>
        string home;
        static DbManager Db => DbManager.Instance;
        /// <summary>
        /// Resolved again from CoreDependencyService on every access rather than cached in a field.
        /// </summary>
        static BackupOptionsViewModel Backup => CoreDependencyService.GetViewModel<BackupOptionsViewModel>();
        static readonly string[] EncFiles = { AppData.Strings.databaseFileNameEnc, AppData.Strings.databaseWalNameEnc, AppData.Strings.databaseShmNameEnc };

        public async Task InitializeAsync()
        {
            home = await TestApp.StartOnCardListAsync();
        }

        public Task DisposeAsync() => Task.CompletedTask;


        /// <summary>
        /// True once any dialog recorded in UserDialogs.Shown has the backup success title.
        /// </summary>
        static bool Saved() => UserDialogs.Shown.Any(d => d.Title == AppResources.BackupSuccessTitle);


        [Fact]
        public async Task LocalSaveWritesTheEncryptedBackupFiles()
        {
            await TestApp.AddCardAsync("Corner Grocer");
            // The view model outlives the last test's data folder: the location is asked for again, as its constructor does.
            var dir = Path.Combine(home, "data", "backup");
            Assert.Equal(dir, await LocalFileService.Instance.GetFileBackupLocation());
            Assert.Equal(dir, Backup.LocalFileBackupLocation);

            // Execute returns at once and the save carries on asynchronously, so the test polls
            // for the success dialog instead of awaiting the command.
            Backup.LocalSaveCommand.Execute(null);
            await TestApp.Until(Saved);
            // Only checks that the main encrypted database file exists with a non-zero length; its
            // contents are not decrypted.
            Assert.True(new FileInfo(Path.Combine(dir, AppData.Strings.databaseFileNameEnc)).Length > 0);
        }

        [Fact]
        public async Task ASecondLocalSaveAsksBeforeItOverwrites()
        {
            // Sets the backup location before the first save, as the other local tests do.
            await LocalFileService.Instance.GetFileBackupLocation();
            Backup.LocalSaveCommand.Execute(null);
            await TestApp.Until(Saved);

            // The first save's files are now in the folder, so this save must raise the overwrite
            // warning; no answer is queued because the test only waits for that dialog.
            Backup.LocalSaveCommand.Execute(null);

            await TestApp.Until(() => UserDialogs.Shown.Any(d => d.Title == AppResources.OverwriteBackupWarningTitle));
        }

        [Fact]
        public async Task DropboxSaveUploadsTheEncryptedBackupFiles()
        {
            await TestApp.AddCardAsync("Shoe Shed");
            Backup.DropboxSaveCommand.Execute(null);
            await TestApp.Until(Saved);

            // The upload folder is the directory named by the environment variable when it is set,
            // else home/data/dropbox, with a subfolder named after the app.
            var dir = Path.Combine(Environment.GetEnvironmentVariable("DROPBOX_STANDIN_DIR") ?? Path.Combine(home, "data", "dropbox"), global::Config.CardManager.Constants.AppName);
            Assert.True(new FileInfo(Path.Combine(dir, AppData.Strings.databaseFileNameEnc)).Length > 0);
        }

        [Fact]
        public async Task ADropboxSignInTheUserCancelsEndsTheAutomaticBackupAsFailed()
        {
            // A static flag that makes sign-in report a cancel; the finally block clears it so
            // later tests get a normal sign-in.
            Xamarin.Essentials.WebAuthenticator.UserCancels = true;
            try
            {
                var backup = Services.DropboxService.Instance.PerformDropboxAutoBackupAsync();
                await TestApp.Until(() => backup.IsCompleted);
                // The task has already completed here, so this await only reads its result, which
                // must be false.
                Assert.False(await backup);
            }
            finally
            {
                Xamarin.Essentials.WebAuthenticator.UserCancels = false;
            }
        }

        [Fact]
        public async Task LocalRestoreBringsBackTheBackedUpCardsOnly()
        {
            await TestApp.AddCardAsync("Corner Grocer");
            await TestApp.AddCardAsync("Shoe Shed");
            await LocalFileService.Instance.GetFileBackupLocation();
            Backup.LocalSaveCommand.Execute(null);
            await TestApp.Until(Saved);
            // Added after the backup, so a correct restore must drop this card.
            await TestApp.AddCardAsync("Book Nook");

            // The local backup warning, then Continue on the overwrite warning.
            UserDialogs.Answers.Enqueue("OK");
            // Answers are taken in queue order: OK for the local backup warning first, then
            // Continue for the overwrite warning.
            UserDialogs.Answers.Enqueue(AppResources.Continue);
            Backup.LocalRestoreCommand.Execute(null);
            // Waits both for the restored count of two and for the card list's loading overlay to
            // clear, so the list is final before it is compared.
            await TestApp.Until(() => Db.AvailableCards.Count == 2 && !CoreDependencyService.GetViewModel<CardsViewModel>().IsLoadingOverlay);
            Assert.Equal(new[] { "Corner Grocer", "Shoe Shed" }, Db.AvailableCards.Select(c => c.Merchant).OrderBy(m => m));
            Assert.IsType<CardsPage>(TestApp.CurrentPage);
        }
    }
}
