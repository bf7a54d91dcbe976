/*
 * Runs iOS-only user flows against the headless app: a pass made from a template, the upgrade and
 * paywall pages, iCloud backup, restore and sync, and adding a card to the wallet. Before each
 * test, InitializeAsync sets the platform variable to iOS and starts on the card list. Each test
 * then clicks buttons found by their text in the current page's element tree and polls
 * TestApp.Until for the expected page, dialog, database row or file. Recorded store purchases are
 * cleared before and after each test, so a purchase made in one test cannot change the pages
 * another sees.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using CardManager.Config;
using Config.CardManager;
using CardManager.CustomControls;
using CardManager.Database;
using CardManager.Headless;
using CardManager.Models;
using CardManager.Standard.Resx;
using CardManager.Views.Cards;
using CardManager.Views.Cards.DisplayPages;
using CardManager.Views.Cards.DisplayPages.ListPages;
using CardManager.Views.FileServices;
using CardManager.Views.Purchases;
using CardManager.Views.TemplateSearch;
using Plugin.InAppBilling;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using CardManager.ViewModels.OnBoarding;
using Xamarin.Forms.CommonCore;
using Xunit;
using static Cm.Common.CardServices;

namespace CardManager.Tests
{
    // The jobs only iOS has, with the platform set to iOS (CARDMANAGER_PLATFORM) and driven through the pages' controls.
    public class IosJobsTests : IClassFixture<CardServiceFixture>, IAsyncLifetime
    {
        /// <summary>
        /// The single process-wide database. Tests read it after the UI acts, to check cards and
        /// the backup strategy.
        /// </summary>
        static DbManager Db => DbManager.Instance;
        /// <summary>
        /// Kept for its Url, which the wallet test passes to TestApp.UseApi.
        /// </summary>
        readonly CardServiceFixture service;
        /// <summary>
        /// The home folder returned by the start. The iCloud sync and wallet tests look for their
        /// written files under it.
        /// </summary>
        string home;

        public IosJobsTests(CardServiceFixture service) => this.service = service;

        public async Task InitializeAsync()
        {
            // AppData and AppStyles read the platform once per process, in their static initialisers, and the
            // walkthrough's view model (one per process) in its constructor: they keep the Android default.
            HeadlessPlatform.Init();
            // This must run before the variable is set below. Otherwise the first test class to
            // touch these types would fix the iOS platform into them for the rest of the process.
            RuntimeHelpers.RunClassConstructor(typeof(AppData).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(AppStyles).TypeHandle);
            CoreDependencyService.GetViewModel<OnBoardingAnimationViewModel>();
            // Starting with no recorded purchase makes Upgrade Now lead to the paywall rather than
            // to the full-version page.
            CrossInAppBilling.ClearPurchasesForTest();
            // Set only after the one-time reads above, so only code that reads the variable during
            // the start and the tests sees iOS.
            Environment.SetEnvironmentVariable("CARDMANAGER_PLATFORM", "iOS");
            home = await TestApp.StartOnCardListAsync();
        }

        public Task DisposeAsync()
        {
            // Unsetting the variable lets test classes that run later in the same process see the
            // default platform again.
            Environment.SetEnvironmentVariable("CARDMANAGER_PLATFORM", null);
            CrossInAppBilling.ClearPurchasesForTest();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Searches the descendants of root, or of the current page when root is null, and returns
        /// the first T that passes match; a null match accepts any T. First throws when nothing
        /// matches, so a missing control fails the test at once.
        /// </summary>
        static T Find<T>(Func<T, bool> match = null, Element root = null) where T : Element =>
            HeadlessPlatform.Descendants(root ?? TestApp.CurrentPage).OfType<T>().First(match ?? (_ => true));

        /// <summary>
        /// Finds the first Button whose Text equals text and raises its click through
        /// IButtonController, without any renderer.
        /// </summary>
        static void Click(string text, Element root = null) => ((IButtonController)Find<Button>(b => b.Text == text, root)).SendClicked();

        // A card saved (the save ends by going to the card list), then the Backup flyout item tapped.
        static async Task AddCardThenOpenBackupAsync(string merchant)
        {
            // The handler is attached before the save starts, so the navigation cannot be missed.
            // It is never removed, so each call adds another; TrySetResult keeps later navigations
            // from throwing on a task that is already complete.
            var listed = new TaskCompletionSource<bool>();
            Shell.Current.Navigating += (s, e) => { if (e.Target.Location.OriginalString == "//ActiveCards") listed.TrySetResult(true); };
            await TestApp.AddCardAsync(merchant);
            // WaitAsync throws TimeoutException after ten seconds, which fails the test if the
            // save never reaches the list.
            await listed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            ((IShellController)Shell.Current).OnFlyoutItemSelected(Shell.Current.Items.First(i => i.Route == "Backup"));
            // Selecting the flyout item only starts navigation, so callers wait here until
            // BackupOptionsPage is current before clicking its buttons.
            await TestApp.Until(() => TestApp.CurrentPage is BackupOptionsPage);
        }

        [Fact]
        public async Task CovidPassFromATemplateIsListed()
        {
            // The answer is queued before the click, so it is waiting when a dialog asks. The page
            // that follows is the template search.
            Dialogs.Enqueue("Covid Pass");
            Click(AppResources.AddPass);
            await TestApp.Until(() => TestApp.CurrentPage is TemplateSearchPage);
            var templates = Find<SfListView>();
            // Single throws unless exactly one listed template has that name.
            templates.RaiseItemTapped(templates.ItemsSource.Cast<CardModel>().Single(t => t.TemplateName == "EU Covid Passport"));
            await TestApp.Until(() => TestApp.CurrentPage is AddEditCardPage);
            // Entries whose binding context is not an ExtendedPassField give a null Key through
            // the ?. operator and are passed over.
            Find<Entry>(e => (e.BindingContext as ExtendedPassField)?.Key == "fullName").Text = "Jane Doe";

            // Save sits in the page's title view rather than in its content, so the title view is
            // the search root.
            Click(AppResources.Save, Shell.GetTitleView(TestApp.CurrentPage));

            await TestApp.Until(() => TestApp.CurrentPage is CardsPage page
                && Find<SfListView>(root: page).ItemsSource.Cast<CardModel>().Any(c => c.TemplateId == Constants.CovidTemplateEUId));
            // The card is reloaded from the database by its device guid, so the check below reads
            // what was stored rather than what the page holds.
            var saved = await Db.GetCardModel(Db.AvailableCards.Single(c => c.TemplateId == Constants.CovidTemplateEUId).CardGuidDevice);
            // PassFieldsJson is a JSON array of field objects. The fullName entry's
            // AttributedValue must hold exactly the text typed above.
            Assert.Equal("Jane Doe", (string)JsonNode.Parse(saved.PassFieldsJson).AsArray().Single(f => (string)f["Key"] == "fullName")["AttributedValue"]);
        }

        [Fact]
        public async Task UpgradeNowOpensThePaywallOrWithAPurchaseTheFullVersionPage()
        {
            Click(AppResources.UpgradeNow);
            await TestApp.Until(() => TestApp.CurrentPage is NamiLinkedPaywallPage);

            // With the unlimited purchase recorded, Restore on the paywall returns to the card
            // list. Upgrade Now then opens the full-version page instead of the paywall.
            CrossInAppBilling.RecordPurchaseForTest(Constants.UnlimitedNoAds);
            Click(AppResources.Restore);
            await TestApp.Until(() => TestApp.CurrentPage is CardsPage);
            Click(AppResources.UpgradeNow);

            await TestApp.Until(() => TestApp.CurrentPage is HasFullVersionPage);
        }

        [Fact]
        public async Task ThePaywallOffersTheAnnualPlansFreeTrial()
        {
            Click(AppResources.UpgradeNow);

            await TestApp.Until(() => TestApp.CurrentPage is NamiLinkedPaywallPage page
                && HeadlessPlatform.Descendants(page).OfType<Label>().Any(l => l.Text == "Try it free for 7 days, then $8.99 per year"));
        }

        [Fact]
        public async Task ThePaywallAfterTheWalkthroughClosesOnTheCardList()
        {
            // A new home and a fresh start bring up the walkthrough instead of the card list, and
            // Skip on it leads to the paywall.
            await TestApp.NewHomeAsync();
            await TestApp.StartAsync();
            Click(AppResources.Skip);
            await TestApp.Until(() => TestApp.CurrentPage is NamiLinkedPaywallPage);

            ((IButtonController)Find<ImageButton>(b => b.AutomationId == "btnClose")).SendClicked();

            await TestApp.Until(() => TestApp.CurrentPage is CardsPage);
        }

        [Fact]
        public async Task ICloudBackupThenRestoreBringsBackTheBackedUpCards()
        {
            await AddCardThenOpenBackupAsync("Cloud Mart");
            Click(AppResources.iCloudBackup);
            // The backup must show its success dialog before the second card is added. Otherwise
            // that card could end up in the backup.
            await TestApp.Until(() => Acr.UserDialogs.UserDialogs.Shown.Any(d => d.Title == AppResources.BackupSuccessTitle));
            // This card exists only after the backup, so a true restore must remove it.
            await AddCardThenOpenBackupAsync("Later Shop");

            // Queued so that Continue answers the confirmation the restore asks for.
            Dialogs.Enqueue(AppResources.Continue);
            Click(AppResources.iCloudRestore);

            // Both conditions together show that the database was replaced by the backed-up one
            // rather than merged with it. For example, after the restore Cloud Mart is present and
            // Later Shop is gone.
            await TestApp.Until(() => Db.AvailableCards.Any(c => c.Merchant == "Cloud Mart") && Db.AvailableCards.All(c => c.Merchant != "Later Shop"));
        }

        [Fact]
        public async Task ICloudSyncWritesItsFiles()
        {
            await AddCardThenOpenBackupAsync("Sync Stop");
            // The clock check's warning (its time server is not reached here), then the sync's own confirmation.
            Dialogs.Enqueue(AppResources.Continue);
            Dialogs.Enqueue(AppResources.Continue);

            // The segments are Off, Dropbox and iCloud.
            Find<SfSegmentedControl>().SelectedIndex = 2;

            // The sync writes to the icloud folder under the test's home. The wait needs the sync
            // file and at least one non-empty file whose name starts with the encrypted database
            // file name.
            var icloud = Path.Combine(home, "icloud");
            await TestApp.Until(() => File.Exists(Path.Combine(icloud, AppData.Strings.synchFileName))
                && Directory.GetFiles(icloud, AppData.Strings.databaseFileNameEnc + "*").Any(f => new FileInfo(f).Length > 0));
            // Choosing the segment also switches the stored backup strategy to iCloudSync.
            Assert.Equal(Config.BackupStrategyEnum.iCloudSync, Db.CurrentBackupStrategy);
        }

        [Fact]
        public async Task AddToWalletKeepsThePassAndMarksTheCard()
        {
            TestApp.UseApi(service.Url);
            // AddCardAsync returns the saved card model, which is then tapped in the list to open
            // its display page.
            var card = await TestApp.AddCardAsync("Wallet Works");
            await TestApp.Until(() => TestApp.CurrentPage is CardsPage);
            Find<SfListView>().RaiseItemTapped(card);
            await TestApp.Until(() => TestApp.CurrentPage is DisplayCardPage);
            // Queued so that PassOnly answers the dialog raised after the wallet button fires.
            Dialogs.Enqueue(AppResources.PassOnly);

            // The wallet's own button raises this event when tapped.
            var wallet = Find<ApplePayButton>(b => b.IsVisible);
            wallet.InvokeAddToAppleWalletEvent(wallet, EventArgs.Empty);

            // The card is reloaded from the database until its IsCardInWallet is true, so the flag
            // must have been stored and not only set on the page's copy.
            await TestApp.Until(async () => (await Db.GetCardModel(card.CardGuidDevice)).IsCardInWallet == true);
            // The pass is a zip archive in the wallet folder under home. Single requires exactly
            // one file there, and the archive must hold both pass.json and manifest.json.
            using var pass = ZipFile.OpenRead(Directory.GetFiles(Path.Combine(home, "wallet")).Single());
            var json = JsonNode.Parse(pass.GetEntry("pass.json").Open());
            Assert.Equal("123456789012", (string)json["barcodes"][0]["message"]);
            Assert.NotNull(pass.GetEntry("manifest.json"));
        }
    }
}
