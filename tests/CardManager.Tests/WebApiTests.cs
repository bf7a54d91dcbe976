/*
 * Runs the CardService program from stubs on a free loopback port and checks three app jobs that
 * call the web API through the app's own code. CardServiceFixture starts the server once per test
 * class and passes it a unique JSON store path through CARDSERVICE_STORE. Store reads that file
 * back. StandInServer finds the built server beside the solution, starts it with dotnet, drains
 * its output and polls the port until a TCP connect succeeds. Before each test, InitializeAsync
 * makes a fresh data folder and then points the API at the fixture's URL. The tests then check
 * DbManager's in-memory lists, its SQLite tables or the server's store.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using CardManager.Config;
using CardManager.Database;
using CardManager.Headless;
using CardManager.Models;
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using Syncfusion.SfRating.XForms;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xunit;
using static Cm.Common.CardServices;

namespace CardManager.Tests
{
    // Runs stubs/CardService on a free loopback port for the class; what it is sent lands in Store.
    public sealed class CardServiceFixture : IDisposable
    {
        readonly Process server;
        public string Url { get; }
        /// <summary>
        /// A new GUID per fixture keeps classes that run at once from sharing a store file. The
        /// file need not exist until the server writes it.
        /// </summary>
        public string StorePath { get; } = Path.Combine(Path.GetTempPath(), "cm-cardservice-" + Guid.NewGuid().ToString("N") + ".json");

        public CardServiceFixture()
        {
            var port = StandInServer.FreePort();
            Url = $"http://127.0.0.1:{port}/";
            // The store path reaches the server only through this environment variable.
            server = StandInServer.Start("CardService", port, ("CARDSERVICE_STORE", StorePath));
        }

        public JsonObject Store()
        {
            // A missing file, an IO error or JSON that does not parse yields null rather than an
            // exception. That lets callers chain with ?.
            try { return File.Exists(StorePath) ? JsonNode.Parse(File.ReadAllText(StorePath))?.AsObject() : null; }
            catch (Exception e) when (e is IOException || e is System.Text.Json.JsonException) { return null; }
        }

        public void Dispose()
        {
            StandInServer.Stop(server);
            // File.Delete does not throw when the server never created the file.
            File.Delete(StorePath);
        }
    }

    // Starts a stand-in server of stubs/ (built beside the tests) on a loopback port and waits until it answers.
    static class StandInServer
    {
        public static int FreePort()
        {
            // Port 0 lets the OS pick an unused port. Stopping the listener frees it for the
            // server to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static Process Start(string name, int port, (string Name, string Value)? environment = null, params string[] args)
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "CardManager.sln"))) root = root.Parent;
            // The server is looked for under the same build configuration as the test assembly, or
            // under Debug when the attribute is absent.
            var config = typeof(StandInServer).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration ?? "Debug";
            // The runner's host from DOTNET_HOST_PATH is used when that variable is set, otherwise
            // dotnet from PATH.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                ArgumentList = { Path.Combine(root.FullName, "stubs", name, "bin", config, "net10.0", name + ".dll"), "--port", port.ToString() },
            };
            foreach (var arg in args) start.ArgumentList.Add(arg);
            // Only one extra environment variable can be passed, and only when one is given.
            if (environment is { } e) start.Environment[e.Name] = e.Value;
            var server = Process.Start(start);
            // Both streams are redirected and read asynchronously, with the lines discarded, so
            // the server does not stall on a full output pipe.
            server.OutputDataReceived += (s, a) => { };
            server.ErrorDataReceived += (s, a) => { };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();

            // Up to 100 tries, 200 ms apart, allow about 20 s. Each try first fails fast, naming
            // the server, if the process has already exited.
            for (var i = 0; i < 100; i++)
            {
                Assert.False(server.HasExited, name + " exited");
                try
                {
                    // A connect that succeeds shows the server is listening. The client is
                    // disposed at once, so the probe uses no request.
                    using var c = new TcpClient();
                    c.Connect(IPAddress.Loopback, port);
                    return server;
                }
                catch (SocketException) { System.Threading.Thread.Sleep(200); }
            }
            // The process is killed before the timeout is thrown so it does not outlive the test
            // run.
            Stop(server);
            throw new TimeoutException($"{name} did not answer on port {port}");
        }

        public static void Stop(Process server)
        {
            // The whole process tree is killed only if the server is still running. The wait is
            // capped at 5 s before the handle is disposed.
            if (!server.HasExited) server.Kill(entireProcessTree: true);
            server.WaitForExit(5000);
            server.Dispose();
        }
    }

    // The three jobs that reach the web API, through the app's own code against CardService.
    public class WebApiTests : IClassFixture<CardServiceFixture>, IAsyncLifetime
    {
        readonly CardServiceFixture service;
        static DbManager Db => DbManager.Instance;
        Application app;

        /// <summary>
        /// xUnit hands every test in the class the same fixture, so they share one server and one
        /// store file.
        /// </summary>
        public WebApiTests(CardServiceFixture service) => this.service = service;

        public async Task InitializeAsync()
        {
            // The order matters: NewHomeAsync points the API at port 1, and UseApi then replaces
            // that with the fixture's URL.
            await TestApp.NewHomeAsync();
            TestApp.UseApi(service.Url);
        }

        public Task DisposeAsync() => Task.CompletedTask;


        [Fact]
        public async Task StartWithoutAnAccountFetchesTheCardUrls()
        {
            app = await TestApp.StartAsync();
            var page = new AzureLoginPage();
            app.MainPage = page;
            // DbManager is one instance per process: drop what an earlier test's app loaded.
            Db.CardUrls.Clear();
            Db.MerchanIdGroupId.Clear();

            // Both lists were emptied just above, so counts of 3 below can come only from this
            // command.
            page.VM.ContinueNoSigninCommand.Execute(null);

            await TestApp.Until(() => Db.CardUrls.Count == 3 && Db.MerchanIdGroupId.Count == 3);
            Assert.Contains(Db.CardUrls, u => u.UrlString == "https://order.contoso-coffee.example/" && u.MerchantGroupId == 2);
            // Counting the SQLite tables shows the fetched rows were stored, not only held in
            // memory.
            Assert.Equal(3, await Db.Connection.Table<CardUrlsModel>().CountAsync());
            Assert.Equal(3, await Db.Connection.Table<MerchanIdGroupId>().CountAsync());
        }

        [Fact]
        public async Task SavingACardAsksForItsCardRules()
        {
            // Accepting the terms before the start matches what StartOnCardListAsync does for the
            // card list.
            Xamarin.Essentials.Preferences.Set("AcceptedEULA", true);
            app = await TestApp.StartAsync();
            AppData.LoadBarCodeEnums();
            // The view model is taken straight from CoreDependencyService, and SetArgs gives it
            // the arguments a navigation to the add page would give.
            var addEdit = CoreDependencyService.GetViewModel<AddEditCardViewModel>();
            addEdit.SetArgs(new AddEditCardArgs(SourceEnum.CardsPage, false, null,
                new CardModel { PassTypeId = (int)PassType.StoreCardOriginal, CardTypeId = (int)Category.Loyalty }));
            addEdit.ActiveCardMerchant = "Northwind Grocers";
            addEdit.ActiveCardCardNumber = "4006381333931";

            addEdit.SaveCardCommand.Execute(null);

            // The wait needs both the rules with id 1 on the view model and the saved card in the
            // list before the asserts read them.
            await TestApp.Until(() => addEdit.CardRules?.CardRulesId == 1 && Db.AvailableCards.Any(c => c.Merchant == "Northwind Grocers"));
            Assert.Equal(101, addEdit.CardRules.MerchantId);
            Assert.Contains(Db.CardRules, r => r.CardRulesId == 1 && r.BarcodeLength == 13);
            Assert.Equal(1, await Db.Connection.Table<CardRulesModel>().CountAsync());
            var card = Db.AvailableCards.Single(c => c.Merchant == "Northwind Grocers");
            // Reading the card back by its device GUID checks the number stored in the database.
            Assert.Equal("4006381333931", (await Db.GetCardModel(card.CardGuidDevice)).CardNumber);
        }

        [Fact]
        public async Task FeedbackIsPostedToTheService()
        {
            app = await TestApp.StartAsync();
            app.MainPage = new AppShell();
            await Shell.Current.GoToAsync(nameof(FeedbackPage));
            var shown = HeadlessPlatform.Descendants(HeadlessPlatform.CurrentPage(app)).ToList();
            Assert.Contains(shown.OfType<Label>(), l => l.Text == AppResources.EmailNeededPrompt);
            // Single makes the test fail unless the page shows exactly one rating, one editor and
            // one entry.
            shown.OfType<SfRating>().Single().Value = 5;
            shown.OfType<Editor>().Single().Text = "Posted, not kept";
            shown.OfType<Entry>().Single().Text = "ann@example.com";

            ((IButtonController)shown.OfType<Button>().Single(b => b.Text == AppResources.SendFeedback)).SendClicked();

            await TestApp.Until(() => HeadlessPlatform.CurrentPage(app) is ConfirmationPage);
            // The store holds a Feedback array whose items carry a Model. The matching comment
            // picks this post out of any earlier ones in the class's shared store.
            var posted = service.Store()?["Feedback"]?.AsArray().Select(f => f["Model"]).SingleOrDefault(m => (string)m["Comments"] == "Posted, not kept");
            Assert.NotNull(posted);
            Assert.Equal(5, (double)posted["Rating"]);
            Assert.Equal("ann@example.com", (string)posted["EmailAddress"]);
            // An empty FeedbackModel table shows the feedback was sent without being kept on the
            // device.
            Assert.Empty(await Db.Connection.Table<FeedbackModel>().ToListAsync());
        }
    }
}
