/*
 * Checks which first page the real app shows on start, depending on two preferences. With neither
 * set it shows the walkthrough, with CompletedOnboarding the login page, and with AcceptedEULA as
 * well the card list inside AppShell. Each test starts on a new data folder before it sets the
 * preferences.
 */
using System.Threading.Tasks;
using CardManager.Headless;
using CardManager.Views.Cards.DisplayPages.ListPages;
using CardManager.Views.OnBoarding;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace CardManager.Tests
{
    // The start: the real App on the headless platform shows the first page its data folder's
    // history calls for, and the start prints it.
    public class HeadlessStartTests
    {
        [Fact]
        public async Task ANewDataFolderStartsOnTheWalkthrough()
        {
            await TestApp.NewHomeAsync();
            var app = await TestApp.StartAsync();
            Assert.IsType<OnBoardingAnimationPage>(TestApp.CurrentPage);
            // The printed description begins with the shown page's full type name.
            Assert.StartsWith("Page: CardManager.Views.OnBoarding.OnBoardingAnimationPage", HeadlessPlatform.Describe(HeadlessPlatform.CurrentPage(app)));
        }

        [Fact]
        public async Task AfterTheWalkthroughTheLoginPageIsShown()
        {
            await TestApp.NewHomeAsync();
            Preferences.Set("CompletedOnboarding", true);
            await TestApp.StartAsync();
            Assert.IsType<AzureLoginPage>(TestApp.CurrentPage);
            // The description lists the page's buttons by their text.
            Assert.Contains("button: Get Started", HeadlessPlatform.Describe(TestApp.CurrentPage));
        }

        [Fact]
        public async Task AcceptedTermsStartOnTheCardList()
        {
            await TestApp.NewHomeAsync();
            Preferences.Set("CompletedOnboarding", true);
            Preferences.Set("AcceptedEULA", true);
            var app = await TestApp.StartAsync();
            Assert.IsType<AppShell>(app.MainPage);
            Assert.IsType<CardsPage>(TestApp.CurrentPage);
        }
    }
}
