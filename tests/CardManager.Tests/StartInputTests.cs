using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CardManager.Database;
using CardManager.Headless;
using CardManager.ViewModels.OnBoarding;
using CardManager.Views.Cards.DisplayPages;
using Xamarin.Forms.CommonCore;
using Xunit;

namespace CardManager.Tests
{
    // The start's input lines: a new user's session, line by line as Program reads them.
    public class StartInputTests
    {
        [Fact]
        public async Task ANewUserAddsACardAndOpensIt()
        {
            await TestApp.NewHomeAsync();
            var app = await TestApp.StartAsync();
            var session = new[]
            {
                "tap Next", "tap Next", "tap Get Started", "tap Get Started", "tap Add Pass",
                "type #1 = Market", "type #1 = Lakeview Market", "tap Not found? Add it manually",
                "type Card/Barcode Number = 123456789012", "tap Save", "item Lakeview Market",
            };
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
            finally
            {
                Console.SetOut(output);
                // View models live as long as the process: the next test's walkthrough starts on its first slide.
                CoreDependencyService.GetViewModel<OnBoardingAnimationViewModel>().SelectedIndex = 0;
            }

            Assert.DoesNotContain("nothing to", printed.ToString());
            Assert.Equal("123456789012", DbManager.Instance.AvailableCards.Single(c => c.Merchant == "Lakeview Market").CardNumber);
            Assert.IsType<DisplayCardPage>(TestApp.CurrentPage);
        }
    }
}
