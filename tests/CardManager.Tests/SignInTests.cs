using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CardManager.Config;
using CardManager.Database;
using CardManager.Features.LogOn;
using CardManager.Standard.Resx;
using CardManager.Views.Cards.DisplayPages.ListPages;
using Xamarin.Forms;
using Xunit;

namespace CardManager.Tests
{
    // Runs stubs/B2CSignIn with https on a free loopback port for the class, signing in User.
    public sealed class B2CSignInFixture : IDisposable
    {
        // B2CConstants builds its authorities once per process, so the port is chosen as the tests load.
        static readonly int port = StandInServer.FreePort();
        readonly Process server;
        public string User { get; } = "pat@cardmanager.example";
        // The stand-in's id for User: sub and oid of its tokens.
        public string UserId => new Guid(SHA256.HashData(Encoding.UTF8.GetBytes("user:" + User)).AsSpan(0, 16)).ToString();

        [ModuleInitializer]
        internal static void PointTheAppAtIt() => Environment.SetEnvironmentVariable("CARDMANAGER_B2C_HOST", $"127.0.0.1:{port}");

        public B2CSignInFixture() => server = StandInServer.Start("B2CSignIn", port, null, "--user", User);

        public void Dispose() => StandInServer.Stop(server);
    }

    // Sign-in, server backup, log out and the forced re-login through the app's own code against
    // the sign-in stand-in and CardService.
    public class SignInTests : IClassFixture<CardServiceFixture>, IClassFixture<B2CSignInFixture>, IAsyncLifetime
    {
        readonly CardServiceFixture service;
        readonly B2CSignInFixture signIn;
        static DbManager Db => DbManager.Instance;
        Application app;

        public SignInTests(CardServiceFixture service, B2CSignInFixture signIn)
        {
            this.service = service;
            this.signIn = signIn;
        }

        public async Task InitializeAsync()
        {
            await TestApp.NewHomeAsync();
            TestApp.UseApi(service.Url);
            // MSAL's token cache lives as long as the process: each test signs in through the browser.
            await B2CAuthenticationService.Instance.SignOutAsync();
        }

        public Task DisposeAsync() => Task.CompletedTask;

        // The cards CardService keeps in the signed-in user's profile.
        System.Text.Json.Nodes.JsonObject ProfileCards() => service.Store()?["Profiles"]?[signIn.UserId]?["CardModels"]?.AsObject();

        async Task SignInThroughTheLoginPageAsync()
        {
            app = await TestApp.StartAsync();
            var page = new AzureLoginPage();
            app.MainPage = page;
            var button = ((StackLayout)page.Content).Children.OfType<Button>().Single(b => b.Text == AppResources.ExistingLogin);
            ((IButtonController)button).SendClicked();
            // The spinner stops once the profile's data is loaded from the server.
            await TestApp.Until(() => TestApp.CurrentPage is CardsPage && !page.VM.HideLoginObjects);
        }

        [Fact]
        public async Task ExistingAccountSignsInAndOpensTheCardListUnderServerBackup()
        {
            await SignInThroughTheLoginPageAsync();

            Assert.Equal(BackupStrategyEnum.ServerBackup, Db.CurrentBackupStrategy);
            Assert.Equal(Guid.Parse(signIn.UserId), await SystemServices.GetB2CId());
            Assert.Equal(signIn.User, await Xamarin.Essentials.SecureStorage.GetAsync(global::Config.CardManager.Constants.EMAILADDRESS));
            // The new profile holds no card types: the phone keeps its three.
            Assert.Equal(3, (await Db.GetAllCardTypes()).Count);
        }

        [Fact]
        public async Task ACardSavedWhileSignedInReachesTheUsersProfile()
        {
            await SignInThroughTheLoginPageAsync();

            await TestApp.AddCardAsync("Signed-in Grocer");

            await TestApp.Until(() => ProfileCards()
                .Any(c => (string)c.Value["Merchant"] == "Signed-in Grocer") == true);
        }

        [Fact]
        public async Task SignInFromTheFlyoutKeepsThePhonesCardsWithTheAccounts()
        {
            await SignInThroughTheLoginPageAsync();
            await TestApp.AddCardAsync("Account Grocer");
            await TestApp.Until(() => ProfileCards()
                .Any(c => (string)c.Value["Merchant"] == "Account Grocer") == true);
            // A phone without an account, with two cards of its own.
            await TestApp.StartOnCardListAsync();
            TestApp.UseApi(service.Url);
            await B2CAuthenticationService.Instance.SignOutAsync();
            // The start ends by giving the phone its offline id, which its cards then carry.
            await TestApp.Until(async () => await SystemServices.GetPassPhrase() != null);
            await TestApp.AddCardAsync("Phone Bakery");
            await TestApp.AddCardAsync("Phone Books");
            UserDialogs.Answers.Enqueue(AppResources.Continue);

            ((IMenuItemController)((Shell)Application.Current.MainPage).Items.Single(i => i.Title == AppResources.ExistingLogin)).Activate();

            // The phone's cards are sent first, then the profile's cards are listed with them.
            await TestApp.Until(() => ProfileCards()
                .Count(c => ((string)c.Value["Merchant"]).StartsWith("Phone ")) == 2);
            await TestApp.Until(() => Db.AvailableCards.Any(c => c.Merchant == "Account Grocer"));
            Assert.Contains(Db.AvailableCards, c => c.Merchant == "Phone Bakery");
            Assert.Contains(Db.AvailableCards, c => c.Merchant == "Phone Books");
        }

        [Fact]
        public async Task LogOutFromTheFlyoutReturnsToTheLoginPage()
        {
            await SignInThroughTheLoginPageAsync();
            var logOut = ((Shell)app.MainPage).Items.Single(i => i.Title == AppResources.LogOut);
            Assert.True(Shell.GetFlyoutItemIsVisible(logOut));
            UserDialogs.Answers.Enqueue(AppResources.LogOut);

            ((IMenuItemController)logOut).Activate();

            await TestApp.Until(() => TestApp.CurrentPage is AzureLoginPage);
            Assert.False(await B2CAuthenticationService.Instance.CanGetAccount());
            Assert.Equal(BackupStrategyEnum.NoBackup, Db.CurrentBackupStrategy);
        }

        [Fact]
        public async Task LogOutAfterTheMapWasOpenedNeedsNoSecondConfirm()
        {
            await SignInThroughTheLoginPageAsync();
            await CardPageTests.OpenAsync(await TestApp.AddCardAsync("Mapped Grocer"));
            // Opening the map links the card to merchant info, which is sent to the profile.
            CardPageTests.Click(AppResources.Map);
            await TestApp.Until(() => service.Store()?["Profiles"]?[signIn.UserId]?["CardsMerchantInfo"]?.AsObject().Count > 0);
            UserDialogs.Answers.Enqueue(AppResources.LogOut);

            ((IMenuItemController)((Shell)app.MainPage).Items.Single(i => i.Title == AppResources.LogOut)).Activate();

            // The merchant info's send counts as done, so no "not synced" confirm stops the log out.
            await TestApp.Until(() => TestApp.CurrentPage is AzureLoginPage);
        }

        [Fact]
        public async Task AStartUnderServerBackupWithNoTokenAsksForLoginAndSignsInAgain()
        {
            Xamarin.Essentials.Preferences.Set("AcceptedEULA", true);
            Xamarin.Essentials.Preferences.Set("CurrentBackupStrategy", (int)BackupStrategyEnum.ServerBackup);

            app = await TestApp.StartAsync();

            await TestApp.Until(() => UserContext.User.IsAuthenticated && TestApp.CurrentPage is CardsPage);
            Assert.Contains(UserDialogs.Shown, d => d.Title == AppResources.LoginRequiredTitle);
            Assert.Equal(BackupStrategyEnum.ServerBackup, Db.CurrentBackupStrategy);
        }
    }
}
