/*
 * Drives the app through typed input lines, as a user would in a session, then checks the
 * database, the current page or the printed screen. RunAsync captures console output while it
 * hands each line to UserInput.HandleAsync, calls HeadlessPlatform.SettleAsync before the next
 * line, and then restores the console and returns the captured text. Each test first sets up a
 * fresh data folder and app through TestApp. The first test uses NewHomeAsync and StartAsync, so
 * its session begins with the walkthrough taps. The others start on the card list through
 * StartOnCardListAsync.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CardManager.Database;
using CardManager.Headless;
using CardManager.ViewModels.OnBoarding;
using CardManager.Views.Cards.DisplayPages;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xunit;

namespace CardManager.Tests
{
    // The start's input lines: a user's session, line by line as Program reads them.
    public class StartInputTests
    {
        // Runs the lines as Program does and returns what they printed.
        static async Task<string> RunAsync(Application app, params string[] session)
        {
            // The previous writer is kept and put back in finally, even when a line throws, so
            // later tests do not print into this test's buffer.
            var output = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                foreach (var line in session)
                {
                    await UserInput.HandleAsync(app, line);
                    await HeadlessPlatform.SettleAsync();
                }
            }
            finally { Console.SetOut(output); }
            // Any "nothing to" text in the output fails the test, and the whole session's output
            // becomes the failure message.
            Assert.False(printed.ToString().Contains("nothing to"), printed.ToString());
            return printed.ToString();
        }

        [Fact]
        public async Task ANewUserAddsACardAndOpensIt()
        {
            await TestApp.NewHomeAsync();
            var app = await TestApp.StartAsync();
            try
            {
                // The first field is typed twice, first "Market" and then the full name, before
                // the manual-add link. The number goes into the entry named Card/Barcode Number.
                await RunAsync(app, "tap Next", "tap Next", "tap Get Started", "tap Get Started", "tap Add Pass",
                    "type #1 = Market", "type #1 = Lakeview Market", "tap Not found? Add it manually",
                    "type Card/Barcode Number = 123456789012", "tap Save", "item Lakeview Market");
            }
            finally
            {
                // View models live as long as the process: the next test's walkthrough starts on its first slide.
                CoreDependencyService.GetViewModel<OnBoardingAnimationViewModel>().SelectedIndex = 0;
            }

            // Single also fails if the session saved no card, or two cards, for that merchant.
            Assert.Equal("123456789012", DbManager.Instance.AvailableCards.Single(c => c.Merchant == "Lakeview Market").CardNumber);
            Assert.IsType<DisplayCardPage>(TestApp.CurrentPage);
        }

        [Fact]
        public async Task TheSortToolbarItemSortsAndGroupsTheCardList()
        {
            await TestApp.StartOnCardListAsync();
            // AddCardAsync gives each card the number 123456789012. The two names put Zeta Books
            // first only when the sort runs Z to A.
            foreach (var merchant in new[] { "Apple Grove", "Zeta Books" }) await TestApp.AddCardAsync(merchant);

            // The second toolbar item is tapped before each of the two choices. The final show
            // prints the screen that the assertion reads.
            var printed = await RunAsync(Application.Current, "tap toolbar#2", "tap Sort by Name (Z to A)", "tap toolbar#2", "tap Group by Merchant", "show");

            // Zeta first; a grouped row shows its merchant's card count.
            Assert.Contains("item: Zeta Books | 1 Card\n    item: Apple Grove | 1 Card", printed.Replace("\r", ""));
        }

        [Fact]
        public async Task AScannedBarcodeIsSavedWithItsFormat()
        {
            await TestApp.StartOnCardListAsync();

            await RunAsync(Application.Current, "tap Add Pass", "type #1 = Market", "type #1 = Lakeview Market", "tap Not found? Add it manually",
                "tap ImageButton#1", "scan EAN_13 4006381333931", "tap Save");

            var card = DbManager.Instance.AvailableCards.Single(c => c.Merchant == "Lakeview Market");
            // Comparing one tuple checks the number and the format in a single assert. The enum is
            // cast to int because the card's BarcodeFormat holds an int.
            Assert.Equal(("4006381333931", (int)ZXing.BarcodeFormat.EAN_13), (card.CardNumber, card.BarcodeFormat));
        }

        [Fact]
        public async Task ACategoryGetsAnIconFromThePopup()
        {
            await TestApp.StartOnCardListAsync();

            // The second row's icon opens the chooser, whose fifth icon is picked.
            await RunAsync(Application.Current, "flyout Categories", "tap ImageButton#2", "tap ImageButton#5", "tap Save");

            // Ordering by Order makes ElementAt(1) the second row, whose icon button the session
            // tapped.
            Assert.Equal("\uDB83\uDFEF", (await DbManager.Instance.GetAllCardTypes()).OrderBy(t => t.Order).ElementAt(1).IconString);
        }

        [Fact]
        public async Task TheFaqSearchNarrowsTheShownQuestions()
        {
            await TestApp.StartOnCardListAsync();

            var printed = await RunAsync(Application.Current, "flyout Help and Feedback", "flyout FAQ", "type #1 = backup", "show");

            // Removing carriage returns lets the \n-joined expected text match output written with
            // CRLF line endings.
            Assert.Contains("list Questions: 1 items\n    item: How do I back up my cards?", printed.Replace("\r", ""));
        }
    }
}
