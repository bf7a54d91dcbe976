/*
 * Checks that continuing without an account on the login page ends in the shell, with no backup
 * chosen and the EULA accepted. Each test starts the app from a new home. ShowLoginPage then
 * replaces the main page with a new AzureLoginPage, so that page's view model command can be
 * executed directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CardManager.Config;
using CardManager.Database;
using CardManager.Features.LogOn;
using CardManager.Headless;
using CardManager.Models;
using CardManager.Standard.Resx;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xunit;

namespace CardManager.Tests
{
    // The welcome page's way in without an account, through its view model's command
    // on the headless platform and a temporary CARDMANAGER_HOME (sign-in: SignInTests).
    public class SignInFeedbackTests : IAsyncLifetime
    {
        static DbManager Db => DbManager.Instance;
        Application app;

        public async Task InitializeAsync()
        {
            await TestApp.NewHomeAsync();
            app = await TestApp.StartAsync();
        }

        public Task DisposeAsync() => Task.CompletedTask;


        AzureLoginPage ShowLoginPage()
        {
            var page = new AzureLoginPage();
            app.MainPage = page;
            return page;
        }

        [Fact]
        public async Task StartWithoutAnAccountSetsNoBackupAndOpensTheShell()
        {
            var page = ShowLoginPage();

            page.VM.ContinueNoSigninCommand.Execute(null);

            // The command switches the main page to AppShell. The backup strategy and EULA flag
            // are read only after that.
            await TestApp.Until(() => app.MainPage is AppShell);
            Assert.Equal(BackupStrategyEnum.NoBackup, Db.CurrentBackupStrategy);
            Assert.True(AppData.AppHistory.AcceptedEULA);
        }
    }
}
