using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CardManager.Config;
using CardManager.Database;
using CardManager.Headless;
using CardManager.Models;
using CardManager.ViewModels;
using CardManager.Services;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xunit;
using static Cm.Common.CardServices;

namespace CardManager.Tests
{
    // Each test gets its own data folder (CARDMANAGER_HOME) and starts the app as the
    // headless platform does; the database connection of the last test is closed first. Tests
    // run on the platform's main thread (AssemblyInfo.cs), as the app's code does on a phone.
    static class TestApp
    {
        // The app rethrows unobserved task errors, which ends the process as on a phone. Tests
        // close the database under work the app left running, so they keep that handler off.
        static Timer detacher;

        public static async Task<string> NewHomeAsync()
        {
            detacher = detacher ?? new Timer(_ => RemoveAppHandlers(), null, 0, 5);
            // The last test's app may still be loading (a page's appearing starts work it does
            // not await): let it finish before its database is closed.
            var home = Path.Combine(Path.GetTempPath(), "cm-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("CARDMANAGER_HOME", home);
            await Task.Delay(1000);
            var db = DbManager.Instance;
            try { await db.CloseConnectionAsync(db.Connection); } catch (Exception) { }
            GC.Collect();
            GC.WaitForPendingFinalizers();

            Acr.UserDialogs.UserDialogs.Reset();
            HeadlessPlatform.Init();
            // Nothing listens on port 1, so a call to the web API fails at once unless a test serves it.
            UseApi("http://127.0.0.1:1/");
            return home;
        }

        /// <summary>Starts the real App on the headless platform and waits for its database.</summary>
        public static async Task<Application> StartAsync()
        {
            var app = HeadlessPlatform.StartApp(() => new App());
            await HeadlessPlatform.WaitForDatabaseAsync(TimeSpan.FromSeconds(20));
            return app;
        }

        static bool AppHandlerRegistered() => ((Delegate)typeof(TaskScheduler).GetField(nameof(TaskScheduler.UnobservedTaskException), BindingFlags.Static | BindingFlags.NonPublic)
            .GetValue(null))?.GetInvocationList().Any(h => h.Method.Name == nameof(AppData.TaskSchedulerOnUnobservedTaskException)) ?? false;

        // Every app a test started registered it once.
        static void RemoveAppHandlers()
        {
            while (AppHandlerRegistered())
                TaskScheduler.UnobservedTaskException -= AppData.TaskSchedulerOnUnobservedTaskException;
        }

        /// <summary>Drops the view models of these types, which live as long as the process, as a new start has none.</summary>
        public static void ForgetViewModels(params Type[] types)
        {
            var viewModels = (System.Collections.IDictionary)typeof(CoreDependencyService).GetField("viewModels", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            foreach (var type in types) viewModels.Remove(type);
        }

        /// <summary>Points the app's web API at url; RestService caches its base address in a static nothing in the app resets.</summary>
        public static void UseApi(string url)
        {
            Environment.SetEnvironmentVariable("CARDMANAGER_API_URL", url);
            AppData.ApiService = null;
            typeof(RestService).GetField("_restClientBaseUrl", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        /// <summary>A new data folder whose terms are accepted, the app started on it and its active cards listed.</summary>
        public static async Task<string> StartOnCardListAsync()
        {
            var home = await NewHomeAsync();
            Xamarin.Essentials.Preferences.Set("AcceptedEULA", true);
            await StartAsync();
            AppData.LoadBarCodeEnums();
            await SystemServices.FilterCardsAsync(AvailableCardsFilterEnum.ShowActiveOnly);
            return home;
        }

        /// <summary>A new store card filled in on the add page (its entries' Text) and saved with its Save button.</summary>
        public static async Task<CardModel> AddCardAsync(string merchant, Category category = Category.Loyalty, string balance = null)
        {
            await Navigator.NavigateToAddEditPage(SourceEnum.CardsPage, false, null,
                new CardModel { PassTypeId = (int)PassType.StoreCardOriginal, CardTypeId = (int)category, Balance = balance });
            await Until(() => CurrentPage is Views.Cards.AddEditCardPage);
            IEnumerable<Element> Tree(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Tree));
            var views = Tree(CurrentPage).ToList();
            // The fields' TabIndex: 1 merchant, 2 card number.
            views.OfType<Entry>().First(e => e.TabIndex == 1).Text = merchant;
            views.OfType<Entry>().First(e => e.TabIndex == 2).Text = "123456789012";
            ((IButtonController)views.OfType<Button>().First(b => b.AutomationId == "btnSave")).SendClicked();
            await Until(() => DbManager.Instance.AvailableCards.Any(c => c.Merchant == merchant));
            // The save's navigation back to the list is posted after the card is listed: let it end,
            // as a user's next tap comes after it (else it pops the next page opened).
            await Until(() => CurrentPage is Views.Cards.DisplayPages.ListPages.CardsPage);
            await HeadlessPlatform.SettleAsync();
            return DbManager.Instance.AvailableCards.Single(c => c.Merchant == merchant);
        }

        /// <summary>Waits up to 10 s for what the app does in the background.</summary>
        public static Task Until(Func<bool> done) => Until(() => Task.FromResult(done()));

        /// <summary>The same, for a check that awaits the app (tests run on its main thread, where blocking on it would hang).</summary>
        public static async Task Until(Func<Task<bool>> done)
        {
            for (var i = 0; i < 200 && !await done(); i++)
                await Task.Delay(50);
            Assert.True(await done());
        }

        public static Page CurrentPage => HeadlessPlatform.CurrentPage(Application.Current);
    }
}
