/*
 * Sends feedback from the feedback page after an email is saved, checking that the email field
 * hides and that the stored FeedbackModel carries the saved email. Each test starts on a new data
 * folder. OpenAsync puts a fresh AppShell in MainPage before navigating, so the feedback page
 * becomes the shell's current page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CardManager.Database;
using CardManager.Headless;
using CardManager.Models;
using CardManager.Standard.Resx;
using Syncfusion.SfRating.XForms;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xunit;

namespace CardManager.Tests
{
    // Send Feedback with a saved email, through the feedback page's controls; the web API is unreachable,
    // so the feedback is kept. A typed email's send to the web API: WebApiTests.FeedbackIsPostedToTheService.
    public class FeedbackTests : IAsyncLifetime
    {
        Application app;

        public async Task InitializeAsync()
        {
            await TestApp.NewHomeAsync();
            app = await TestApp.StartAsync();
        }

        public Task DisposeAsync() => Task.CompletedTask;

        static IEnumerable<T> All<T>(Element e) =>
            (e is T t ? new[] { t } : new T[0]).Concat(((IElementController)e).LogicalChildren.SelectMany(All<T>));

        async Task<FeedbackPage> OpenAsync()
        {
            app.MainPage = new AppShell();
            await Shell.Current.GoToAsync(nameof(FeedbackPage));
            return (FeedbackPage)HeadlessPlatform.CurrentPage(app);
        }

        /// <summary>
        /// Fills in the rating and comment, clicks Send Feedback, waits for the confirmation page,
        /// then reads the feedback table. Single fails if the send stored no row or more than one.
        /// </summary>
        static async Task<FeedbackModel> SendAsync(FeedbackPage page)
        {
            All<SfRating>(page).Single().Value = 4;
            All<Editor>(page).Single().Text = "More card colours, please";
            ((IButtonController)All<Button>(page).Single(b => b.Text == AppResources.SendFeedback)).SendClicked();
            await TestApp.Until(() => TestApp.CurrentPage is ConfirmationPage);
            return (await DbManager.Instance.Connection.Table<FeedbackModel>().ToListAsync()).Single();
        }

        [Fact]
        public async Task SavedEmailHidesTheFieldAndGoesWithTheFeedback()
        {
            await SystemServices.SaveEmailAddress("saved@example.com");
            var page = await OpenAsync();
            // Polled because the field hides only after the page has read the saved email.
            await TestApp.Until(() => !All<SfTextInputLayout>(page).Single().IsVisible);

            Assert.Equal("saved@example.com", (await SendAsync(page)).EmailAddress);
        }
    }
}
