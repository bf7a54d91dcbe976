using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CardManager.Config;
using CardManager.Database;
using CardManager.Headless;
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xunit;

namespace CardManager.Tests
{
    // Runs stubs/OutsideServices (company logos, UTC time) on a free loopback port for the class.
    public sealed class OutsideServicesFixture : IDisposable
    {
        readonly Process server;
        public string Url { get; }

        public OutsideServicesFixture()
        {
            var port = StandInServer.FreePort();
            Url = $"http://127.0.0.1:{port}";
            server = StandInServer.Start("OutsideServices", port);
        }

        public void Dispose() => StandInServer.Stop(server);
    }

    // The two jobs that call the outside web services, through the start's input lines, with the app
    // pointed at the stand-in. The web API is served too: the app's calls share one WebApiHelper, whose
    // CurrentException a failing call beside them would set.
    public class OutsideServicesTests : IClassFixture<OutsideServicesFixture>, IClassFixture<CardServiceFixture>, IAsyncLifetime
    {
        readonly OutsideServicesFixture services;
        readonly CardServiceFixture api;

        public OutsideServicesTests(OutsideServicesFixture services, CardServiceFixture api) => (this.services, this.api) = (services, api);

        public async Task InitializeAsync()
        {
            Environment.SetEnvironmentVariable("CARDMANAGER_OUTSIDE_SERVICES_URL", services.Url);
            await TestApp.NewHomeAsync();
            TestApp.UseApi(api.Url);
            Xamarin.Essentials.Preferences.Set("AcceptedEULA", true);
            await TestApp.StartAsync();
        }

        public Task DisposeAsync()
        {
            Environment.SetEnvironmentVariable("CARDMANAGER_OUTSIDE_SERVICES_URL", null);
            return Task.CompletedTask;
        }

        static async Task InputAsync(params string[] lines)
        {
            foreach (var line in lines)
            {
                await UserInput.HandleAsync(Application.Current, line);
                await HeadlessPlatform.SettleAsync();
            }
        }

        [Fact]
        public async Task AMerchantPickedFromThePlaceSearchIsSavedWithItsCompanysLogo()
        {
            await InputAsync("tap Add Pass", "type #1 = Bluebird", "item Bluebird Coffee House",
                "type Card/Barcode Number = 123456789012", "tap Save");

            await TestApp.Until(() => DbManager.Instance.AvailableCards.Any(c => c.Merchant == "Bluebird Coffee House"));
            var card = await DbManager.Instance.GetCardModel(DbManager.Instance.AvailableCards.Single(c => c.Merchant == "Bluebird Coffee House").CardGuidDevice);
            Assert.Equal(services.Url + "/logo/bluebirdcoffee.example", card.LogoSource);
        }

        [Fact]
        public async Task DropboxSyncTurnsOnWithNoClockWarningWhenTheTimeServerAgrees()
        {
            // View models live as long as the process, and this one checks the clock when it is made:
            // drop an earlier test's, as a new start has none.
            TestApp.ForgetViewModels(typeof(BackupOptionsViewModel));
            await InputAsync("flyout " + AppResources.Backup);
            await TestApp.Until(() => AppData.AppHistory.IsTimeCorrect == true.ToString());

            await InputAsync("answer " + AppResources.Continue, "pick SfSegmentedControl = 1");

            await TestApp.Until(() => DbManager.Instance.CurrentBackupStrategy == BackupStrategyEnum.DropboxSync);
            var shown = Acr.UserDialogs.UserDialogs.Shown;
            Assert.Contains(shown, d => d.Title == AppResources.DropBoxSyncConfirmTitle);
            Assert.DoesNotContain(shown, d => d.Title == AppResources.SyncTimeWarningTitle);
        }
    }
}
