/*
 * Checks the card list page through its own controls: the category bar's filter after a restart,
 * opening a card by a row tap sent through UserInput, and Upgrade Now hiding after a purchase.
 * Controls are found by walking the logical tree with All and One. Recorded purchases are cleared
 * both before and after each test, so a "remove_ads" purchase never reaches the next test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CardManager.Database;
using CardManager.Headless;
using CardManager.Models;
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using CardManager.Views.Cards.DisplayPages;
using CardManager.Views.Cards.DisplayPages.ListPages;
using Plugin.InAppBilling;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xunit;
using static Cm.Common.CardServices;

namespace CardManager.Tests
{
    // The card list's category bar, its rows and Upgrade Now, through the card list page's controls.
    public class CardListTests : IAsyncLifetime
    {
        public async Task InitializeAsync()
        {
            CrossInAppBilling.ClearPurchasesForTest();
            await TestApp.StartOnCardListAsync();
        }

        public Task DisposeAsync()
        {
            CrossInAppBilling.ClearPurchasesForTest();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Single throws when there are zero or several matches, so an extra control of the same
        /// type fails the test instead of letting it read the wrong one.
        /// </summary>
        static T One<T>(Element e) where T : Element => All<T>(e).Single();

        /// <summary>
        /// Depth-first and the element itself first, over LogicalChildren only, so a control
        /// outside the logical tree is not found.
        /// </summary>
        static IEnumerable<T> All<T>(Element e) =>
            (e is T t ? new[] { t } : new T[0]).Concat(((IElementController)e).LogicalChildren.SelectMany(All<T>));

        // A restart is a new process: the last run's card list and card form view models are gone with it.
        internal static async Task RestartAsync()
        {
            TestApp.ForgetViewModels(typeof(CardsViewModel), typeof(AddEditCardViewModel));
            await TestApp.StartAsync();
        }

        [Fact]
        public async Task CategoryBarFiltersAfterARestart()
        {
            await TestApp.AddCardAsync("Corner Gym", Category.Membership);
            await TestApp.AddCardAsync("Coffee Club", Category.Loyalty);

            await RestartAsync();
            // Waiting for both saved cards keeps the filter check from running on a list that is
            // only half reloaded.
            await TestApp.Until(() => TestApp.CurrentPage is CardsPage && DbManager.Instance.AvailableCards.Count == 2);
            var page = TestApp.CurrentPage;
            var bar = One<SfSegmentedControl>(page);
            // Four segments are expected. SelectedIndex is then set to the Category value cast to
            // int, which assumes the segment order follows the enum.
            Assert.Equal(4, bar.ItemsSource.Cast<SfSegmentItem>().Count());
            bar.SelectedIndex = (int)Category.Membership;

            Assert.Equal(new[] { "Corner Gym" }, One<SfListView>(page).ItemsSource.Cast<CardModel>().Select(c => c.Merchant));
        }

        // The row's own tap (CardLayoutControl), as `tap <merchant>` gives it.
        [Fact]
        public async Task TappingACardsRowOpensTheCard()
        {
            var card = await TestApp.AddCardAsync("Row Bakery");
            await TestApp.Until(() => TestApp.CurrentPage is CardsPage);

            await UserInput.HandleAsync(Application.Current, "tap Row Bakery");

            await TestApp.Until(() => TestApp.CurrentPage is DisplayCardPage);
            Assert.Equal(card.CardGuidDevice, CoreDependencyService.GetViewModel<DisplayCardViewModel>().DisplayedCard.CardGuidDevice);
        }

        [Fact]
        public async Task UpgradeNowHidesOnceTheAppIsPro()
        {
            // This reads the page shown by InitializeAsync, with no purchase recorded, so the
            // button must start out visible.
            var upgrade = All<SfButton>(TestApp.CurrentPage).Single(b => b.Text == AppResources.UpgradeNow);
            Assert.True(upgrade.IsVisible);

            // The purchase goes into the test billing store before the command runs; DisposeAsync
            // clears it again.
            CrossInAppBilling.RecordPurchaseForTest("remove_ads");
            CoreDependencyService.GetViewModel<PurchasesViewModel>().PurchaseItemCommand.Execute(new InAppBillingProductModel { ProductId = "remove_ads" });

            await TestApp.Until(() => !upgrade.IsVisible);
        }
    }
}
