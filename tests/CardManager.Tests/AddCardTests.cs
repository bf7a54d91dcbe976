/*
 * Adds cards and passes the way a user does, by driving the app's pages headlessly and then
 * reading what the app saved in DbManager. Before each test, the app is started on the card list.
 * A test walks the logical element tree from the current page to find controls by type,
 * AutomationId, TabIndex, bound command or text. It then sets their values, raises clicks and taps
 * directly, and waits with TestApp.Until for the next page or the saved row. Dialog answers are
 * put on UserDialogs.Answers before the tap that asks. The coupon tests type text commands through
 * UserInput instead and settle the headless platform after each line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CardManager.CustomControls;
using CardManager.Database;
using CardManager.Extensions;
using CardManager.Headless;
using CardManager.Models;
using CardManager.Pages.Places;
using CardManager.Views.Cards;
using CardManager.Views.TemplateSearch;
using DurianCode.PlacesSearchBar;
using Newtonsoft.Json.Linq;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xunit;

namespace CardManager.Tests
{
    // Adding a card from the card list as a user does: the merchant search, the add page's fields
    // and its Save button; and a template pass's time, category and fields, also when reopened.
    public class AddCardTests : IAsyncLifetime
    {
        /// <summary>
        /// Cards are looked up by merchant name with Single, so each test saves under a name no
        /// other test uses; two cards with one name would make Single throw.
        /// </summary>
        static DbManager Db => DbManager.Instance;

        /// <summary>
        /// xUnit runs this before every test, on a fresh instance of the class.
        /// </summary>
        public async Task InitializeAsync() => await TestApp.StartOnCardListAsync();

        public Task DisposeAsync() => Task.CompletedTask;

        /// <summary>
        /// Pre-order walk: the element first, then its logical children, depth first. Only logical
        /// children are followed, which is why the title-view Save button is searched with the
        /// title view as root.
        /// </summary>
        static IEnumerable<Element> Tree(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Tree));

        /// <summary>
        /// Gives the first match in tree order (any element of type T when match is null) and
        /// throws if nothing matches; the root defaults to the current page.
        /// </summary>
        static T Find<T>(Func<T, bool> match = null, Element root = null) where T : Element =>
            Tree(root ?? TestApp.CurrentPage).OfType<T>().First(x => match?.Invoke(x) ?? true);

        /// <summary>
        /// Goes through Xamarin.Forms' own click path, so a disabled button ignores it, as it would
        /// a real tap.
        /// </summary>
        static void Click(Button button) => ((IButtonController)button).SendClicked();

        // The card list's Add Pass button opens the merchant search; the text is typed into its bar.
        static async Task<ListControl> SearchAsync(string text)
        {
            // On a second call the search page is already open, so only the text is retyped.
            if (TestApp.CurrentPage is not PlacesSearchBarPage)
                Click(Find<Button>(b => b.AutomationId == "btnAdd"));
            await TestApp.Until(() => TestApp.CurrentPage is PlacesSearchBarPage);
            // Setting Text stands for typing; results arrive later, so callers wait on the
            // returned list.
            Find<PlacesBar>().Text = text;
            return Find<ListControl>();
        }

        [Fact]
        public async Task StoreCardTypedOnTheAddPageIsStoredWithAllFiveFields()
        {
            var results = await SearchAsync("coffee");
            await TestApp.Until(() => results.IsVisible && results.ItemsSource.Cast<AutoCompletePrediction>().Any());
            // The row is tapped by its index in the list. The wait above only ensures some
            // prediction exists, not this one.
            results.NotifyRowTapped(results.ItemsSource.Cast<AutoCompletePrediction>().ToList().FindIndex(p => p.Description == "Bluebird Coffee House"), null);
            await TestApp.Until(() => TestApp.CurrentPage is AddEditCardPage);

            // Entries are told apart by TabIndex: 2 holds the number, 3 the PIN, 4 the balance, as
            // the assertion below reads them back.
            Find<Entry>(e => e.TabIndex == 2).Text = "4006381333931";
            Find<Entry>(e => e.TabIndex == 3).Text = "1234";
            Find<Entry>(e => e.TabIndex == 4).Text = "25";
            Find<NullableDatePicker>().Date = new DateTime(2031, 5, 1);
            Click(Find<Button>(b => b.AutomationId == "btnSave"));

            await TestApp.Until(() => Db.AvailableCards.Any(c => c.Merchant == "Bluebird Coffee House"));
            var card = await Db.GetCardModel(Db.AvailableCards.Single(c => c.Merchant == "Bluebird Coffee House").CardGuidDevice);
            // Balance is saved as text and parsed, so "25" and "25.00" both equal 25m. A missing
            // expiry gives null and fails the comparison.
            Assert.Equal(("4006381333931", "1234", 25m, new DateTime(2031, 5, 1)), (card.CardNumber, card.Pin, decimal.Parse(card.Balance), card.ExpirationDate?.Date));
        }

        [Fact]
        public async Task MerchantAddedManuallySavesOnlyOnceANumberIsTyped()
        {
            await SearchAsync("market");
            // The manual-add button is found by the command it is bound to.
            var manual = Find<Button>(b => b.Command == ((PlacesSearchBarPage)TestApp.CurrentPage).VM.ManualAddCommand);
            await TestApp.Until(() => manual.IsVisible);
            // The bar's text at the moment of the tap becomes the merchant, as the later lookup by
            // "Zed's Corner Shop" shows.
            Find<PlacesBar>().Text = "Zed's Corner Shop";
            Click(manual);
            await TestApp.Until(() => TestApp.CurrentPage is AddEditCardPage);
            var save = Find<Button>(b => b.AutomationId == "btnSave");

            // The form's own check refuses it (Save stays disabled), not the save's alert.
            Click(save);
            // An absence has no event to wait on, so a fixed second is given; a save slower than
            // that would not be seen.
            await Task.Delay(1000);
            Assert.DoesNotContain(Db.AvailableCards, c => c.Merchant == "Zed's Corner Shop");
            Assert.False(save.IsEnabled);
            // No alert means the refusal came from the form's disabled Save, not from an error
            // raised while saving.
            Assert.DoesNotContain(Acr.UserDialogs.UserDialogs.Shown, d => d.Kind == "alert");

            Find<Entry>(e => e.TabIndex == 2).Text = "123456";
            Click(save);
            await TestApp.Until(() => Db.AvailableCards.Any(c => c.Merchant == "Zed's Corner Shop"));
        }

        // An Event Ticket from the template list (the app's own navigation to it), its logo text,
        // time and expiry filled in, its category set to Membership, saved with the page's Save button.
        [Fact]
        public async Task EventTicketKeepsItsTimeExpiryAndCategory()
        {
            await AppExtensions.PopToOrCreateAsync<TemplateSearchPage>(false, null, true, null);
            var templates = Find<SfListView>();
            // Single throws unless exactly one template is named "Event Ticket".
            templates.RaiseItemTapped(templates.ItemsSource.Cast<CardModel>().Single(t => t.TemplateName == "Event Ticket"));
            await TestApp.Until(() => TestApp.CurrentPage is AddEditCardPage);

            var panel = Find<CardManager.Views.Cards.AddEditPages.AddEditPassPanel>();
            // FindByName looks the x:Name up within the panel's name scope.
            panel.FindByName<Entry>("entry").Text = "Spring Concert";
            panel.FindByName<NullableDatePicker>("expDateentry").Date = new DateTime(2031, 6, 1);
            Find<NullableTimePicker>().Time = new TimeSpan(19, 30, 0);
            // Queued before the tap so the category prompt takes "Membership" as the user's
            // choice.
            Acr.UserDialogs.UserDialogs.Answers.Enqueue("Membership");
            // Taken to be the category row: the first StackLayout in tree order with any gesture
            // recognizer, which must hold exactly one TapGestureRecognizer.
            Find<StackLayout>(s => s.GestureRecognizers.Any()).GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(null);
            // Saving only after the label shows the pick makes sure the category is set before
            // Save reads it.
            await TestApp.Until(() => Tree(TestApp.CurrentPage).OfType<Label>().Any(l => l.Text == "Membership"));
            Click(Find<Button>(b => b.Text == "Save", Shell.GetTitleView(TestApp.CurrentPage)));

            await TestApp.Until(() => Db.AvailableCards.Any(c => c.Merchant == "Spring Concert"));
            var card = await Db.GetCardModel(Db.AvailableCards.Single(c => c.Merchant == "Spring Concert").CardGuidDevice);
            // The category is stored as the integer value of the Category enum.
            Assert.Equal(((int)Cm.Common.CardServices.Category.Membership, new DateTime(2031, 6, 1)), (card.CardTypeId, card.ExpirationDate?.Date));
            var time = JArray.Parse(card.PassFieldsJson).Single(f => (string)f["Key"] == "time");
            // The time is kept in PassFieldsJson as the AttributedValue text of the field keyed
            // "time", e.g. "19:30:00".
            Assert.Equal(new TimeSpan(19, 30, 0), TimeSpan.Parse((string)time["AttributedValue"]));
        }

        static async Task InputAsync(params string[] lines)
        {
            foreach (var line in lines)
            {
                // Settling after each line lets the next line act on the page the previous one
                // left.
                await UserInput.HandleAsync(Application.Current, line);
                await HeadlessPlatform.SettleAsync();
            }
        }

        // A Coupon from the template list: its name, code and discount typed, its category picked, saved.
        static async Task SaveCouponAsync(string name, string category)
        {
            await AppExtensions.PopToOrCreateAsync<TemplateSearchPage>(false, null, true, null);
            var templates = Find<SfListView>();
            templates.RaiseItemTapped(templates.ItemsSource.Cast<CardModel>().Single(t => t.TemplateName == "Coupon"));
            await TestApp.Until(() => TestApp.CurrentPage is AddEditCardPage);
            // The category answer must be queued before the "tap Category" line runs.
            Acr.UserDialogs.UserDialogs.Answers.Enqueue(category);
            await InputAsync("type Pass Name = " + name, "type #3 = SPRING25", "type Discount % = 25", "tap Category", "tap Save");
            await TestApp.Until(() => Db.AvailableCards.Any(c => c.Merchant == name));
        }

        [Fact]
        public async Task CouponShowsItsCodeAndDiscountWhenReopened()
        {
            await SaveCouponAsync("Spring Sale", "Loyalty");

            await InputAsync("item Spring Sale");

            await TestApp.Until(() => TestApp.CurrentPage is AddEditCardPage);
            // Only presence is checked; the order of the entries does not matter.
            var texts = Tree(TestApp.CurrentPage).OfType<Entry>().Select(e => e.Text).ToList();
            Assert.Contains("SPRING25", texts);
            Assert.Contains("25", texts);
        }

        [Fact]
        public async Task PassShowsItsCategoryWhenReopenedAfterARestart()
        {
            await SaveCouponAsync("Autumn Sale", "Loyalty");
            // The category is checked only after this restart, so it must come back from what was
            // saved.
            await CardListTests.RestartAsync();

            await InputAsync("item Autumn Sale");

            await TestApp.Until(() => TestApp.CurrentPage is AddEditCardPage && Tree(TestApp.CurrentPage).OfType<Label>().Any(l => l.Text == "Loyalty"));
        }
    }
}
