/*
 * Builds the app, its shell and several pages on the headless platform in a single test. It checks
 * the view model each one binds to, and fails if any binding or style complaint was logged while
 * they were created. The shell is then moved through the routes the app navigates to. A log
 * listener gathers every Xamarin.Forms log line as category and message, because missing binding
 * paths only log and would otherwise pass unnoticed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CardManager.CustomControls;
using CardManager.Headless;
using CardManager.ViewModels;
using CardManager.ViewModels.OnBoarding;
using CardManager.Views.Cards.DisplayPages;
using CardManager.Views.Cards.DisplayPages.ListPages;
using CardManager.Views.OnBoarding;
using CardManager.Views.Purchases;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace CardManager.Tests
{
    // The pages and the App/AppShell XAML, each created with its view model on the
    // headless platform: a missing resource key or x:Name field throws, a missing binding path is
    // logged. Then the shell routes the code navigates to.
    public class PagesTests
    {
        [Fact]
        public async Task EachPageIsCreatedWithItsViewModelAndTheShellRoutesResolve()
        {
            await TestApp.NewHomeAsync();
            var logged = new List<string>();
            // The listener is never removed. Each line is stored as "category: message", so the
            // check below matches on the category prefix.
            Log.Listeners.Add(new DelegateLogListener((category, message) => logged.Add($"{category}: {message}")));
            var app = HeadlessPlatform.StartApp(() => new App());
            // With a new home, the app opens on the walkthrough page.
            Assert.IsType<OnBoardingAnimationPage>(app.MainPage);

            var shell = new AppShell();
            var onBoarding = new OnBoardingAnimationPage();
            var faq = new FAQPage();
            Assert.IsType<MasterDetailViewModel>(shell.BindingContext);
            Assert.IsType<DisplayCardViewModel>(new DisplayCardPage().BindingContext);
            Assert.IsType<AddEditCardViewModel>(new UpdateBalancePage().BindingContext);
            Assert.IsType<NamiLinkedPaywallViewModel>(new NamiLinkedPaywallPage().BindingContext);
            Assert.Equal("Next", ((OnBoardingAnimationViewModel)onBoarding.BindingContext).NextButtonText);
            Assert.NotEmpty(((FAQViewModel)faq.BindingContext).Questions);
            Assert.NotNull(new LoginPage("Sign in again").Content);
            Assert.NotNull(new PaywallRenderer());
            Assert.DoesNotContain(logged, line => line.StartsWith("Binding") || line.StartsWith("Styles"));

            app.MainPage = shell;
            await shell.GoToAsync("//ArchivedCards");
            // Both tab routes show a CardsPage told apart only by CardsFilter: 1 for archived
            // cards, 0 for active ones.
            Assert.Equal(1, ((CardsPage)shell.CurrentPage).CardsFilter);
            await shell.GoToAsync("//ActiveCards");
            Assert.Equal(0, ((CardsPage)shell.CurrentPage).CardsFilter);
            await shell.GoToAsync("//CardsPage/DisplayCardPage");
            Assert.IsType<DisplayCardPage>(shell.CurrentPage);
            // The first shell item must hold exactly these two tabs, in this order.
            Assert.Equal(new[] { "ActiveCards", "ArchivedCards" }, shell.Items[0].Items.Select(tab => tab.CurrentItem.Route));
        }
    }
}
