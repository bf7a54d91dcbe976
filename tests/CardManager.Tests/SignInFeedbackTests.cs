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
    // The welcome page's two ways in, through its view model's commands
    // on the headless platform and a temporary CARDMANAGER_HOME.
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

            await TestApp.Until(() => app.MainPage is AppShell);
            Assert.Equal(BackupStrategyEnum.NoBackup, Db.CurrentBackupStrategy);
            Assert.True(AppData.AppHistory.AcceptedEULA);
        }

        [Fact]
        public async Task LoginGoesToTheB2CServiceAndItsFailureShowsUnableToLogIn()
        {
            var page = ShowLoginPage();

            page.VM.LoginCommand.Execute(null);

            // MSAL's interactive sign-in can't run here, so B2C reports the sign-in unsuccessful.
            await TestApp.Until(() => UserDialogs.Shown.Any(d => d.Title == AppResources.UnableToLoginTitle));
            Assert.Equal(SignInStatusEnum.UnsuccessfulSignIn, UserContext.User.SignInStatus);
            Assert.False(page.VM.HideLoginObjects);
            Assert.Same(page, app.MainPage);
        }
    }
}
