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
    // The welcome page's two ways in and the feedback form, through their view models' commands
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
        public async Task FeedbackSentIsKeptWhenItCannotBePostedAndThanksAreShown()
        {
            app.MainPage = new AppShell();
            await Shell.Current.GoToAsync(nameof(FeedbackPage));
            var feedback = ((FeedbackPage)HeadlessPlatform.CurrentPage(app)).VM;
            feedback.Rating = 4;
            feedback.Comments = "More card colours, please";

            feedback.SendFeedbackCommand.Execute(null);

            await TestApp.Until(() => HeadlessPlatform.CurrentPage(app) is ConfirmationPage);
            var kept = await Db.Connection.Table<FeedbackModel>().ToListAsync();
            Assert.Equal(4, kept.Single().Rating);
            Assert.Equal("More card colours, please", kept.Single().Comments);
        }
    }
}
