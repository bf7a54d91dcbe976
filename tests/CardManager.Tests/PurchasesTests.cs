/*
 * Drives the purchase page, the store's recorded purchases and the paywall, each test starting
 * from the card list. CrossInAppBilling's recorded purchases are cleared before and after every
 * test, and the fingerprint sensor is reset afterwards, because both persist for the whole
 * process. A test records a purchase just before the step that needs it, so the store reports it
 * as owned from then on. Buttons, PriceButtons and OpenPurchasesPageAsync find visible controls in
 * the current page's tree, and SettingsJobsTests uses the last two as well.
 */
using System.Linq;
using System.Threading.Tasks;
using CardManager.Extensions;
using CardManager.Headless;
using CardManager.Models;
using CardManager.Services;
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using CardManager.Views.Purchases;
using CardManager.Views.Purchases.Controls;
using Config.CardManager;
using Plugin.Fingerprint;
using Plugin.InAppBilling;
using Plugin.LocalNotification;
using Xamarin.Forms;
using Xunit;

namespace CardManager.Tests
{
    // The purchase page, the store's purchases and the paywall, driven through the pages' controls.
    public class PurchasesTests : IAsyncLifetime
    {
        public Task InitializeAsync()
        {
            CrossInAppBilling.ClearPurchasesForTest();
            return Task.CompletedTask;
        }

        public Task DisposeAsync()
        {
            CrossInAppBilling.ClearPurchasesForTest();
            // Resets the sensor that the auto-lock test turns on with (true, true).
            CrossFingerprint.SetSensorForTest(false, false);
            return Task.CompletedTask;
        }

        /// <summary>
        /// First throws when no flyout item has exactly this title.
        /// </summary>
        static void TapFlyout(string title) =>
            ((IMenuItemController)Shell.Current.Items.First(i => i.Title == title)).Activate();

        /// <summary>
        /// An element counts as shown when it and each of its ancestors is either not a
        /// VisualElement or visible. The recursion ends at a null parent, so a hidden container
        /// hides every button inside it.
        /// </summary>
        static bool Shown(Element element) => element == null || (!(element is VisualElement v) || v.IsVisible) && Shown(element.Parent);

        static Button[] Buttons(Page page) => HeadlessPlatform.Descendants(page).OfType<Button>().Where(Shown).ToArray();

        /// <summary>The price buttons of the listed products.</summary>
        internal static Button[] PriceButtons(Page page) => Buttons(page).Where(b => b.BindingContext is InAppBillingProductModel).ToArray();

        /// <summary>The purchase page opened from the flyout, once it lists its products.</summary>
        internal static async Task<Page> OpenPurchasesPageAsync()
        {
            TapFlyout(AppResources.Purchases);
            // The wait needs at least one price button as well as the page, because the products
            // are listed after the page appears.
            await TestApp.Until(() => TestApp.CurrentPage is PurchasesPage page && PriceButtons(page).Any());
            return TestApp.CurrentPage;
        }

        [Fact]
        public async Task PurchasePageListsTheProductsAndRestore()
        {
            await TestApp.StartOnCardListAsync();

            var page = await OpenPurchasesPageAsync();

            var rows = PriceButtons(page);
            // The ids are compared in sorted order, so the order of the page's rows does not
            // matter. The price check pairs each price with the same sorted ids; remove_ads sorts
            // last and must show $2.49.
            Assert.Equal(new[] { "apple_wallet_support", "fifty_card_pictures", "one_thousand_card_pictures_no_ads", "remove_ads" },
                rows.Select(b => ((InAppBillingProductModel)b.BindingContext).ProductId).OrderBy(id => id));
            // The store's prices (the billing stand-in's catalogue), not the app's own placeholders.
            Assert.Equal(new[] { "$2.99", "$4.99", "$7.99", "$2.49" }, rows.OrderBy(b => ((InAppBillingProductModel)b.BindingContext).ProductId).Select(b => b.Text));
            Assert.Contains(Buttons(page), b => b.Text == AppResources.RestorePurchasesTitle);
        }

        [Fact]
        public async Task OwnedStorePurchaseMakesTheAppProSoAutoLockTurnsOn()
        {
            // The owned remove-ads purchase is enough for pro, so the auto-lock item turns
            // biometric lock on instead of opening the purchase page, as it does without pro in
            // SettingsJobsTests.
            CrossInAppBilling.RecordPurchaseForTest(Constants.RemoveAdsProductId);
            CrossFingerprint.SetSensorForTest(true, true);
            await TestApp.StartOnCardListAsync();
            // This answer is queued for the dialog raised by the auto-lock flyout item.
            Acr.UserDialogs.UserDialogs.Answers.Enqueue("true");

            // The menu title is the format string filled with an empty argument.
            TapFlyout(string.Format(AppResources.BiometricAutoLockMenu, ""));

            await TestApp.Until(() => AppSecureStorage.Instance.IsBioMetricAuthEnabled);
            // The owned product must also appear in secure storage's OneTimePurchases.
            Assert.Contains(Constants.RemoveAdsProductId, AppSecureStorage.Instance.OneTimePurchases);
        }

        [Fact]
        public async Task PaywallContinueAfterARecordedPurchaseOpensTheTrialReminder()
        {
            await TestApp.StartOnCardListAsync();
            // Opens the paywall directly, with CardsPage as its source, instead of through the
            // Upgrade Now button.
            await AppExtensions.PopToOrCreateAsync<NamiLinkedPaywallPage, NamiLinkedPaywallViewModel>(new DefaultArgs(SourceEnum.CardsPage, null));
            await TestApp.Until(() => TestApp.CurrentPage is NamiLinkedPaywallPage);
            var page = TestApp.CurrentPage;
            // Single requires exactly one reminder control in the paywall's tree.
            var reminder = HeadlessPlatform.Descendants(page).OfType<ReminderNotificationRequest>().Single();
            var continueButton = Buttons(page).Single(b => b.Text == AppResources.Continue);
            await TestApp.Until(() => continueButton.IsEnabled && continueButton.CommandParameter != null);

            // Unpaid: the purchase is cancelled and the paywall stays.
            ((IButtonController)continueButton).SendClicked();
            // IsPurchasing going false marks the end of the cancelled purchase. Only then are the
            // hidden reminder and the unchanged current page checked.
            await TestApp.Until(() => !PurchasesService.Instance.IsPurchasing);
            Assert.False(reminder.IsVisible);
            Assert.Same(page, TestApp.CurrentPage);

            // The annual plan is recorded as a subscription, so the same Continue now completes
            // and the reminder becomes visible.
            CrossInAppBilling.RecordPurchaseForTest(Constants.AnnualUnlimited, ItemType.Subscription);
            ((IButtonController)continueButton).SendClicked();
            await TestApp.Until(() => reminder.IsVisible);

            ((IButtonController)Buttons(page).Single(b => b.Text == "Remind me")).SendClicked();
            await TestApp.Until(() => NotificationCenter.Current.ScheduledRequests.Any(r => r.NotificationId == 100));
        }
    }
}
