/*
 * Covers balance updates, copying a card number and the FAQ page by running view model commands
 * and clicking page buttons on the headless app, then polling the database, clipboard or current
 * page until the expected state appears. Each test starts on the card list. Opening a card and
 * clicking buttons come from CardPageTests, so those helpers' waits decide when each click lands.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CardManager.Config;
using CardManager.Database;
using CardManager.Headless;
using CardManager.Models;
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xunit;
using static Cm.Common.CardServices;

namespace CardManager.Tests
{
    // Balance, copy and FAQ jobs (the store location: CardPageTests), driven through the view models as the user's taps would.
    public class CardJobsTests : IAsyncLifetime
    {
        static DbManager Db => DbManager.Instance;
        static DisplayCardViewModel Display => CoreDependencyService.GetViewModel<DisplayCardViewModel>();

        public async Task InitializeAsync()
        {
            await TestApp.StartOnCardListAsync();
        }

        public Task DisposeAsync() => Task.CompletedTask;

        [Fact]
        public async Task UpdatedBalanceIsSavedWithItsHistoryEntry()
        {
            var card = await TestApp.AddCardAsync("Gift Hut", Category.Gift, "25");
            await CardPageTests.OpenAsync(card);

            CardPageTests.Click(AppResources.UpdateBalance);
            await TestApp.Until(() => TestApp.CurrentPage is UpdateBalancePage);
            CardPageTests.Entries.Single().Text = "5";
            CardPageTests.Click(AppResources.UpdateBalance);

            CardModel saved = null;
            // The save finishes after the click returns, so the balance is polled rather than read
            // once. decimal.Parse compares values, not text, so "20" and "20.00" both match: the
            // card starts at 25, the typed amount is 5, and 25 minus 5 gives 20.
            await TestApp.Until(async () => (saved = await Db.GetCardModel(card.CardGuidDevice))?.Balance is { } b && decimal.Parse(b) == 20m);
            // The history is checked on the model read back from the database, so it shows what
            // was saved rather than what is held in memory.
            saved.DeserializeToBalanceHistoryList();
            Assert.Equal(5m, Assert.Single(saved.BalanceHistoryList).TransactionAmount);
        }

        [Fact]
        public async Task CopiedCardNumberIsOnTheClipboard()
        {
            await CardPageTests.OpenAsync(await TestApp.AddCardAsync("Copy Corner"));

            Display.CopyBarcodeCommand.Execute(null);

            // The number expected here is the card number that TestApp.AddCardAsync saves, as
            // CardViewModelTests also asserts.
            await TestApp.Until(async () => await Clipboard.GetTextAsync() == "123456789012");
        }

        [Fact]
        public async Task FaqPageShowsTheQuestionsFromTheEmbeddedFile()
        {
            CoreDependencyService.GetViewModel<MasterDetailViewModel>().PushFAQPageCommand.Execute(null);

            await TestApp.Until(() => TestApp.CurrentPage is CardManager.Views.OnBoarding.FAQPage);
            var faq = (FAQViewModel)TestApp.CurrentPage.BindingContext;
            Assert.NotEmpty(faq.Questions);
            Assert.All(faq.Questions, q => Assert.False(string.IsNullOrWhiteSpace(q.Question)));
        }
    }
}
