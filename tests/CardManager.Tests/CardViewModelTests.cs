/*
 * Runs the add, archive, restore, delete and open jobs through CardsViewModel commands instead of
 * page buttons. Results are checked in Db.AvailableCards and by reading each card back by its
 * device guid. AddCardAsync waits for the list to show the new card, so every test begins with the
 * card visible.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CardManager.Config;
using CardManager.Database;
using CardManager.Headless;
using CardManager.Models;
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xunit;
using static Cm.Common.CardServices;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace CardManager.Tests
{
    // The card jobs driven through the view models' commands, as the user's taps would, on the
    // headless platform and a temporary CARDMANAGER_HOME.
    public class CardViewModelTests : IAsyncLifetime
    {
        /// <summary>
        /// The data folder path returned by the start.
        /// </summary>
        string home;
        static DbManager Db => DbManager.Instance;
        static CardsViewModel Cards => CoreDependencyService.GetViewModel<CardsViewModel>();

        public async Task InitializeAsync()
        {
            home = await TestApp.StartOnCardListAsync();
        }

        public Task DisposeAsync() => Task.CompletedTask;


        // A new store card filled in on the add page and saved with its Save button.
        static async Task<CardModel> AddCardAsync(string merchant)
        {
            var card = await TestApp.AddCardAsync(merchant);
            // The save ends by opening the list filtered to the card's category.
            await TestApp.Until(() => Cards.CardTypeFilter == (int)Category.Loyalty && Cards.AvailableCardsDisplay.Any(c => c.Merchant == merchant));
            return card;
        }

        [Fact]
        public async Task SavedCardShowsInTheCardList()
        {
            var card = await AddCardAsync("Corner Grocer");

            // Once one card is saved, the first-card add prompt is hidden.
            Assert.False(Cards.InitialAddButtonVisible);
            Assert.Equal("123456789012", (await Db.GetCardModel(card.CardGuidDevice)).CardNumber);
        }

        [Fact]
        public async Task ArchivedCardLeavesTheActiveListAndComesBackWhenMarkedActive()
        {
            var card = await AddCardAsync("Book Barn");

            // The same command archives an active card here and makes the completed card active
            // again below.
            Cards.PrimaryMenuCommand.Execute(card);
            await TestApp.Until(() => Db.AvailableCards.All(c => c.Merchant != "Book Barn"));
            Assert.True((await Db.GetCardModel(card.CardGuidDevice)).IsCompleted);

            // Showing completed cards only brings the archived card back into AvailableCards, so
            // the command can be given the list's own instance of it.
            await SystemServices.FilterCardsAsync(AvailableCardsFilterEnum.ShowCompletedOnly);
            Cards.PrimaryMenuCommand.Execute(Db.AvailableCards.Single(c => c.Merchant == "Book Barn"));
            await TestApp.Until(() => Db.AvailableCards.All(c => c.Merchant != "Book Barn"));
            Assert.False((await Db.GetCardModel(card.CardGuidDevice)).IsCompleted);

            await SystemServices.FilterCardsAsync(AvailableCardsFilterEnum.ShowActiveOnly);
            Assert.Contains(Db.AvailableCards, c => c.Merchant == "Book Barn");
        }

        [Fact]
        public async Task DeletedCardIsGoneAfterTheConfirmation()
        {
            var card = await AddCardAsync("Shoe Shed");

            // Delete is queued as the confirmation answer before the command asks for it.
            Dialogs.Enqueue(AppResources.Delete);
            Cards.DeleteCommand.Execute(card);

            await TestApp.Until(() => Db.AvailableCards.All(c => c.Merchant != "Shoe Shed"));
            // Reading a deleted guid gives null.
            Assert.Null(await Db.GetCardModel(card.CardGuidDevice));
        }

        [Fact]
        public async Task TappedCardOpensOnTheDisplayPage()
        {
            var card = await AddCardAsync("Tea House");

            Cards.DisplaySelectedCardCommand.Execute(new ItemTappedEventArgs(card));

            var display = CoreDependencyService.GetViewModel<DisplayCardViewModel>();
            await TestApp.Until(() => display.DisplayedCard.Merchant == "Tea House");
            Assert.Equal("123456789012", display.DisplayedCard.CardNumber);
            Assert.IsType<CardManager.Views.Cards.DisplayPages.DisplayCardPage>(HeadlessPlatform.CurrentPage(Application.Current));
        }
    }
}
