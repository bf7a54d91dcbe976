/*
 * Drives the card's display page by finding buttons and entries among the current page's
 * descendants and sending clicks to them. CardJobsTests reuses Click, Entries and OpenAsync. The
 * tests cover the info page, archiving and marking active, a store location that survives a
 * restart, and balance updates with unreadable input and with a comma-decimal culture. A click
 * starts work that ends later, so every outcome is polled with TestApp.Until against the database
 * or the current page.
 */
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CardManager.Config;
using CardManager.Database;
using CardManager.Headless;
using CardManager.Models;
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using CardManager.Views.Cards.DisplayPages;
using CardManager.Views.Cards.DisplayPages.ListPages;
using CardManager.Views.Cards.ListPages;
using CardManager.Views.Maps;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xunit;
using static Cm.Common.CardServices;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace CardManager.Tests
{
    // The card's page (DisplayCardPage): its buttons clicked as the user's taps would.
    public class CardPageTests : IAsyncLifetime
    {
        static DbManager Db => DbManager.Instance;
        static CardsViewModel Cards => CoreDependencyService.GetViewModel<CardsViewModel>();
        static DisplayCardViewModel Display => CoreDependencyService.GetViewModel<DisplayCardViewModel>();

        public async Task InitializeAsync() => await TestApp.StartOnCardListAsync();

        public Task DisposeAsync() => Task.CompletedTask;

        /// <summary>
        /// Throws when no button with this text is shown. When two buttons share a text, the first
        /// in descendant order is taken.
        /// </summary>
        internal static Button ButtonOf(string text) =>
            HeadlessPlatform.Descendants(TestApp.CurrentPage).OfType<Button>().First(b => b.Text == text);

        /// <summary>
        /// SendClicked raises the button's Clicked event and runs its Command, as a platform tap
        /// does.
        /// </summary>
        internal static void Click(string text) => ((IButtonController)ButtonOf(text)).SendClicked();

        /// <summary>
        /// Read again on each access, so it always reflects the page current at that moment. Tests
        /// index the entries by their order on the page.
        /// </summary>
        internal static Entry[] Entries => HeadlessPlatform.Descendants(TestApp.CurrentPage).OfType<Entry>().ToArray();

        // The card, tapped in the shown list once the save has opened it on the card's category, shown on
        // its page; tapped again while the list is still shown (the save's own navigation may still end).
        internal static async Task OpenAsync(CardModel card)
        {
            // Precondition for the tap: the list is showing, filtered to the card's category, and
            // the card is loaded. Without this the tap command could be given a card the list does
            // not hold yet.
            await TestApp.Until(() => TestApp.CurrentPage is CardsPage && Cards.CardTypeFilter == card.CardTypeId
                && Db.AvailableCards.Any(c => c.CardGuidDevice == card.CardGuidDevice));
            var polls = 0;
            await TestApp.Until(() =>
            {
                // The tap is sent only on polls 0, 10, 20 and so on, and only while the list is
                // showing. A navigation already under way is not doubled by a tap on every poll,
                // yet a tap lost to the save's own navigation is sent again.
                if (polls++ % 10 == 0 && TestApp.CurrentPage is CardsPage)
                    Cards.DisplaySelectedCardCommand.Execute(new ItemTappedEventArgs(card));
                // The guid check keeps a display page left over from a different card from
                // counting as opened.
                return TestApp.CurrentPage is DisplayCardPage && Display.DisplayedCard.CardGuidDevice == card.CardGuidDevice;
            });
        }

        [Fact]
        public async Task DetailsOpenTheInfoPageOfAStoreCard()
        {
            await OpenAsync(await TestApp.AddCardAsync("Info Mart"));

            Click(AppResources.Information);

            await TestApp.Until(() => TestApp.CurrentPage is CardInfoPage);
            Assert.Contains(HeadlessPlatform.Descendants(TestApp.CurrentPage).OfType<Label>(), l => l.Text == AppResources.CardOrBarcodeNumber);
        }

        [Fact]
        public async Task ArchivedCardIsMarkedActiveFromItsPage()
        {
            var card = await TestApp.AddCardAsync("Book Nook");
            await OpenAsync(card);
            // The answer is queued before the click, so it is already waiting when the options
            // dialog asks for a choice.
            Dialogs.Enqueue(AppResources.Archive);
            Click(AppResources.Options);
            await TestApp.Until(async () => (await Db.GetCardModel(card.CardGuidDevice)).IsCompleted);

            await Shell.Current.Navigation.PopAsync();
            // The archive's and the list's own reloads of the active cards end first, as before a user's next tap.
            await HeadlessPlatform.SettleAsync();
            // OpenAsync waits again on this route until the card is among Db.AvailableCards before
            // it taps the card.
            await Shell.Current.GoToAsync("//ArchivedCards");
            await OpenAsync(card);
            Assert.True(ButtonOf(AppResources.MarkActive).IsVisible);
            Click(AppResources.MarkActive);

            await TestApp.Until(async () => TestApp.CurrentPage is CardsPage && !(await Db.GetCardModel(card.CardGuidDevice)).IsCompleted);
            // Filtering to active cards explicitly makes the Contains check independent of
            // whichever filter the list's reload left in place.
            await SystemServices.FilterCardsAsync(AvailableCardsFilterEnum.ShowActiveOnly);
            Assert.Contains(Db.AvailableCards, c => c.CardGuidDevice == card.CardGuidDevice);
        }

        [Fact]
        public async Task StoreLocationSetFromTheCardsPageIsThereAfterARestart()
        {
            var card = await TestApp.AddCardAsync("Cafe Uno");
            await OpenAsync(card);
            // Only this one placemark is offered to geocoding while the address is entered. The
            // set is cleared again after the save, under the same lock, so later steps see none.
            lock (Geocoding.Places)
            {
                Geocoding.Places.Clear();
                Geocoding.Places.Add(new Placemark { Location = new Location(40.1, -75.2), Thoroughfare = "Main St", SubThoroughfare = "12",
                    Locality = "Springfield", CountryName = "United States" });
            }
            Click(AppResources.Map);
            // The user types once the page has loaded the card's merchant info (its snapshot taken).
            var map = CoreDependencyService.GetViewModel<MerchantMapViewModel>();
            // Typing waits until the page has a non-default merchant info guid and a snapshot
            // carrying the same guid. Typed text would otherwise be set before the load and could
            // be overwritten by it.
            await TestApp.Until(() => TestApp.CurrentPage is MerchantMap && map.CurrentCard.CardMerchantInfoGuid is System.Guid g && g != default
                && map.OriginalCardMerchantInfo?.CardMerchantInfoGuid == g);
            // Street goes in the first entry and city in the second, by their order on the page.
            Entries[0].Text = "Main St";
            Entries[1].Text = "Springfield";
            Click(AppResources.Save);
            // Polled until a merchant info row for Springfield has MerchantLocationsManual set,
            // which shows the save's write has ended.
            await TestApp.Until(async () => (await Db.GetCardsMerchantInfoByQueryAsync(x => x.City == "Springfield", false))?.FirstOrDefault()?.MerchantLocationsManual != null);
            lock (Geocoding.Places) Geocoding.Places.Clear();

            // The app started again on the same data folder, as after a restart.
            await Db.CloseConnectionAsync(Db.Connection);
            await TestApp.StartAsync();
            await SystemServices.FilterCardsAsync(AvailableCardsFilterEnum.ShowActiveOnly);
            await OpenAsync(card);
            Click(AppResources.Map);
            await TestApp.Until(() => TestApp.CurrentPage is MerchantMap && Entries[1].Text == "Springfield");
            // The saved manual location text carries the placemark's latitude, 40.1.
            Assert.Contains("40.1", CoreDependencyService.GetViewModel<MerchantMapViewModel>().CurrentCardMerchantInfo.MerchantLocationsManual);
            // The map pins the saved spot.
            await TestApp.Until(() => CoreDependencyService.GetViewModel<MerchantMapViewModel>().Map.Pins.Any(p => p.Position.Latitude == 40.1));
        }

        [Fact]
        public async Task UnreadableAmountLeavesTheBalance()
        {
            var card = await TestApp.AddCardAsync("Gift Hut", Category.Gift, "30.00");
            await OpenAsync(card);
            Click(AppResources.UpdateBalance);
            await TestApp.Until(() => TestApp.CurrentPage is UpdateBalancePage);

            Entries.Single().Text = "abc";
            Click(AppResources.UpdateBalance);

            await TestApp.Until(() => !(TestApp.CurrentPage is UpdateBalancePage));
            // "abc" cannot be read as an amount, so the balance stays at the 30 it was created
            // with.
            Assert.Equal(30m, decimal.Parse((await Db.GetCardModel(card.CardGuidDevice)).Balance));
        }

        [Fact]
        public async Task AmountSpentOnAPhoneWithDecimalCommasIsTakenOffTheBalance()
        {
            var culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so "5,50" reads as 5.50. Taken off
            // 30.00, that gives 24.50, which is compared using the same culture's currency format.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var card = await TestApp.AddCardAsync("Gift Hut", Category.Gift, "30.00");
                await OpenAsync(card);
                Click(AppResources.UpdateBalance);
                await TestApp.Until(() => TestApp.CurrentPage is UpdateBalancePage);

                Entries.Single().Text = "5,50";
                Click(AppResources.UpdateBalance);

                await TestApp.Until(() => !(TestApp.CurrentPage is UpdateBalancePage));
                Assert.Equal(24.5m.ToString("C"), Display.DisplayedCard.FormattedBalance);
            }
            finally
            {
                // Restored in finally so a failed assertion does not leave de-DE in place for the
                // tests that run after it.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
