// The stand-in phone platform: does for Xamarin.Forms what the Android head project does
// (platform services, device info, system resources, dialogs, the app's platform dependencies),
// with no renderer. Tests and the start both go through Init() and StartApp().
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CardManager.Headless
{
    public static class HeadlessPlatform
    {
        static bool initialised;

        public static void Init()
        {
            if (initialised) return;
            initialised = true;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            PlatformDependencies.Register();
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(HeadlessPlatform), Page.AlertSignalName, (page, a) =>
            {
                var answer = Dialogs.Next();
                Console.WriteLine($"[alert] {a.Title}: {a.Message} [{a.Accept}/{a.Cancel}] -> {answer ?? a.Cancel ?? "dismissed"}");
                a.SetResult(a.Accept != null && answer == a.Accept);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(HeadlessPlatform), Page.ActionSheetSignalName, (page, a) =>
            {
                var answer = Dialogs.Next() ?? a.Cancel;
                Console.WriteLine($"[action sheet] {a.Title}: {string.Join(" | ", a.Buttons ?? Enumerable.Empty<string>())} -> {answer}");
                a.SetResult(answer);
            });
            MessagingCenter.Subscribe<Page, bool>(typeof(HeadlessPlatform), Page.BusySetSignalName, (page, busy) => { });
        }

        /// <summary>Creates the app, sends it start as the platform does, and returns it.</summary>
        public static Application StartApp(Func<Application> create)
        {
            Init();
            var app = create();
            Application.Current = app;
            // A new app's window shows no popup of an earlier one.
            Syncfusion.XForms.PopupLayout.SfPopupLayout.Opened.Clear();
            app.DescendantAdded += (s, e) => Enable(e.Element);
            app.ModalPushing += (s, e) => EnableTree(e.Modal);
            app.ModalPushed += (s, e) => Present(app);
            app.ModalPopped += (s, e) => Present(app);
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(Application.MainPage)) return;
                // A platform shows a new main page without the modal pages shown over the old one; the
                // app's navigation (no platform under it here) keeps them in its own list: emptied.
                var appNavigation = ((NavigationProxy)app.MainPage?.Navigation)?.Inner;
                (typeof(NavigationProxy).GetField("_modalStack", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(appNavigation) as Lazy<List<Page>>)?.Value.Clear();
                EnableTree(app.MainPage);
                Present(app);
            };
            EnableTree(app.MainPage);
            app.SendStart();
            Present(app);
            return app;
        }

        static readonly object presenting = new object();
        static Page presented;

        /// <summary>
        /// What a renderer does when the shown page changes: create the Shell content's page, and
        /// send disappearing to the page that was shown and appearing to the one that is.
        /// </summary>
        public static void Present(Application app)
        {
            lock (presenting)
            {
                if (app.MainPage is Shell shell && shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                    content.GetOrCreateContent();
                var page = CurrentPage(app);
                if (page == presented) return;
                presented?.SendDisappearing();
                presented = page;
                page?.SendAppearing();
            }
        }

        static readonly HashSet<Page> wired = new HashSet<Page>();

        static readonly PropertyInfo platformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled",
            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        /// <summary>A page shown on a platform runs its queued alerts; here every page the app shows counts as shown.</summary>
        static void EnableTree(Element root)
        {
            if (root == null) return;
            Enable(root);
            foreach (var d in Descendants(root)) Enable(d);
        }

        static void Enable(Element element)
        {
            if (!(element is Page page) || !wired.Add(page)) return;
            platformEnabled.SetValue(page, true);
            var app = Application.Current;
            switch (page)
            {
                case Shell shell:
                    shell.Navigated += (s, e) => Present(app);
                    shell.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(Shell.CurrentItem) || e.PropertyName == nameof(Shell.CurrentState)) Present(app);
                    };
                    break;
                case NavigationPage nav:
                    nav.Pushed += (s, e) => Present(app);
                    nav.Popped += (s, e) => Present(app);
                    nav.PoppedToRoot += (s, e) => Present(app);
                    break;
            }
        }

        /// <summary>Waits until App's database init has created its last table (CardMerchantInfo).</summary>
        public static async Task WaitForDatabaseAsync(TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < until)
            {
                try
                {
                    var count = await CardManager.Database.DbManager.Instance.Connection.ExecuteScalarAsync<int>(
                        "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = ?", "CardMerchantInfo");
                    if (count > 0) return;
                }
                catch (Exception) { }
                await Task.Delay(50);
            }
        }

        /// <summary>The page the user sees: the top of the modal stack, else Shell's or the navigation stack's current page.</summary>
        public static Page CurrentPage(Application app)
        {
            var main = app?.MainPage;
            if (main == null) return null;
            var modal = main.Navigation.ModalStack.LastOrDefault();
            if (modal != null) return Visible(modal);
            return Visible(main);
        }

        static Page Visible(Page page)
        {
            switch (page)
            {
                case Shell shell:
                    return shell.CurrentPage ?? shell;
                case NavigationPage nav:
                    return nav.CurrentPage != null ? Visible(nav.CurrentPage) : nav;
                case FlyoutPage flyout:
                    return Visible(flyout.Detail);
                case TabbedPage tabs:
                    return tabs.CurrentPage != null ? Visible(tabs.CurrentPage) : tabs;
                default:
                    return page;
            }
        }

        /// <summary>
        /// The page's type, title and the texts of its labels, buttons and inputs; its lists (first
        /// ten items), switches and selections; and the x:Name of named controls without text (the
        /// handle of an icon-only toolbar item or unnamed image button).
        /// </summary>
        public static string Describe(Page page)
        {
            if (page == null) return "(no page)";
            var sb = new StringBuilder();
            sb.AppendLine($"Page: {page.GetType().FullName}");
            if (!string.IsNullOrEmpty(page.Title)) sb.AppendLine($"Title: {page.Title}");
            foreach (var item in page.ToolbarItems)
                if (!string.IsNullOrEmpty(item.Text)) sb.AppendLine($"  toolbar: {item.Text}");
                else sb.AppendLine($"  toolbar: [{UserInput.ToolbarHandle(page, item)}]");
            // The page's elements, then those of each carousel's shown item; image buttons are numbered
            // among the page's and then all its lists' items' elements, as tap takes them.
            var shown = UserInput.Shown(page).ToList();
            var inItems = UserInput.ItemViews(page).ToList();
            var elements = shown.Concat(inItems).ToList();
            foreach (var element in shown.Concat(inItems.Where(e => UserInput.ItemOf(e).list is CarouselView)))
            {
                switch (element)
                {
                    case Label l when !string.IsNullOrEmpty(l.Text ?? l.FormattedText?.ToString()):
                        sb.AppendLine($"  label: {l.Text ?? l.FormattedText.ToString()}"); break;
                    case Button b when !string.IsNullOrEmpty(b.Text):
                        sb.AppendLine($"  button: {b.Text}"); break;
                    case Entry e:
                        sb.AppendLine($"  entry: {e.Text ?? ""} ({e.Placeholder ?? UserInput.Hint(e)})"); break;
                    case Editor ed:
                        sb.AppendLine($"  editor: {ed.Text ?? ""} ({ed.Placeholder ?? UserInput.Hint(ed)})"); break;
                    case SearchBar sbar:
                        sb.AppendLine($"  search: {sbar.Text ?? ""} ({sbar.Placeholder})"); break;
                    case DatePicker dp:
                        sb.AppendLine($"  date{Named(dp)}: {dp.Date.ToString(dp.Format)} ({UserInput.Hint(dp)})"); break;
                    case TimePicker tp:
                        sb.AppendLine($"  time{Named(tp)}: {DateTime.Today.Add(tp.Time).ToString(tp.Format)} ({UserInput.Hint(tp)})"); break;
                    case Switch sw:
                        sb.AppendLine($"  switch{Named(sw)}: {(sw.IsToggled ? "on" : "off")}"); break;
                    case CheckBox cb:
                        sb.AppendLine($"  checkbox{Named(cb)}: {(cb.IsChecked ? "on" : "off")} ({UserInput.Caption(cb)})"); break;
                    case RadioButton rb:
                        sb.AppendLine($"  radio{Named(rb)}: {(rb.IsChecked ? "on" : "off")} {rb.Content}"); break;
                    case Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown n:
                        sb.AppendLine($"  number{Named(n)}: {n.Value} ({UserInput.Hint(n)})"); break;
                    case Syncfusion.XForms.PopupLayout.PopupView popup:
                        sb.AppendLine($"  popup: {popup.HeaderTitle}"); break;
                    case Picker p:
                        sb.AppendLine($"  picker{Named(p)}: {p.SelectedIndex} {p.SelectedItem}".TrimEnd()); break;
                    case Syncfusion.SfRating.XForms.SfRating r:
                        sb.AppendLine($"  SfRating{Named(r)}: {r.Value}"); break;
                    case View v when UserInput.SelectedIndexProperty(v) is BindableProperty index:
                        var selected = (v.GetType().GetProperty("ItemsSource")?.GetValue(v) as IEnumerable)?.Cast<object>().ElementAtOrDefault((int)v.GetValue(index));
                        var text = selected == null ? "" : UserInput.ItemText(selected);
                        sb.AppendLine($"  {v.GetType().Name}{Named(v)}: {v.GetValue(index)} {(text == selected?.GetType().FullName ? "" : text)}".TrimEnd()); break;
                    case View v when v is ListView || v is ItemsView:
                        var items = UserInput.Items(v);
                        sb.AppendLine($"  list{Named(v)}: {items.Count} items");
                        foreach (var i in items.Take(10))
                            sb.AppendLine($"    item: {UserInput.ShownText(v, i)}" + string.Concat(elements.OfType<ImageButton>()
                                .Where(b => UserInput.Unnamed(b) && UserInput.ItemOf(b) == (v, i)).Select(b => $" [{UserInput.Handle(b, elements)}]")));
                        break;
                    case Xamarin.Forms.Maps.Map m:
                        sb.AppendLine($"  map: {m.Pins.Count} pins");
                        foreach (var pin in m.Pins) sb.AppendLine($"    pin: {pin.Label} ({pin.Address}) at {pin.Position.Latitude.ToString(CultureInfo.InvariantCulture)},{pin.Position.Longitude.ToString(CultureInfo.InvariantCulture)}");
                        break;
                    case Image img when img.Source is StreamImageSource photo:
                        sb.AppendLine($"  image: {ImageSize(photo)}"); break;
                    case Image img when img.Source is UriImageSource web:
                        sb.AppendLine($"  image: {web.Uri}"); break;
                    case ImageButton ib when ib.StyleId == null:
                        sb.AppendLine(ib.AutomationId == null ? $"  [{UserInput.Handle(ib, elements)}]" : $"  [{ib.AutomationId}] (ImageButton)"); break;
                    case View v when v.StyleId != null && !(v is Layout || v is ContentView || v is BoxView):
                        sb.AppendLine($"  [{v.StyleId}] ({v.GetType().Name})"); break;
                }
            }
            return sb.ToString().TrimEnd();
            string Named(Element e) => e.StyleId == null ? "" : " " + e.StyleId;
        }

        // The size of an image given as bytes (a photo), as its renderer would decode it.
        static string ImageSize(StreamImageSource source)
        {
            try
            {
                using (var stream = source.Stream(CancellationToken.None).Result)
                {
                    var info = SixLabors.ImageSharp.Image.Identify(stream);
                    return info == null ? "not an image" : $"{info.Width}x{info.Height}";
                }
            }
            catch (Exception e) { return "unreadable: " + e.Message; }
        }

        /// <summary>Every element under the root, depth first, in order.</summary>
        public static IEnumerable<Element> Descendants(Element root)
        {
            foreach (var child in LogicalChildren(root))
            {
                yield return child;
                foreach (var d in Descendants(child)) yield return d;
            }
        }

        static IEnumerable<Element> LogicalChildren(Element e)
        {
            if (e is IElementController c) return c.LogicalChildren.ToList();
            return Enumerable.Empty<Element>();
        }

        /// <summary>
        /// Waits until the app settles after a line of input: the shown page, the database's card
        /// count and the listed (loaded) cards' count unchanged for 300 ms, or 5 s at most.
        /// </summary>
        public static async Task SettleAsync()
        {
            var until = DateTime.UtcNow.AddSeconds(5);
            var last = (page: (Page)null, cards: -1, listed: -1);
            var stableSince = DateTime.UtcNow;
            while (DateTime.UtcNow < until)
            {
                int cards;
                try { cards = await CardManager.Database.DbManager.Instance.Connection.ExecuteScalarAsync<int>("SELECT count(*) FROM CardModel"); }
                catch (Exception) { cards = -1; }
                var now = (page: CurrentPage(Application.Current), cards, listed: CardManager.Database.DbManager.Instance.AvailableCards?.Count ?? -1);
                if (now != last) { last = now; stableSince = DateTime.UtcNow; }
                else if (DateTime.UtcNow - stableSince >= TimeSpan.FromMilliseconds(300)) return;
                await Task.Delay(50);
            }
        }
    }

    /// <summary>
    /// The phone's main thread: one thread that runs what is posted to it, in order, with itself as
    /// the SynchronizationContext, so awaits on it come back to it. An exception escaping a posted
    /// action is printed.
    /// </summary>
    public sealed class MainThread : SynchronizationContext
    {
        public static readonly MainThread Context = new MainThread();
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;

        MainThread()
        {
            thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var (callback, state) in queue.GetConsumingEnumerable())
                {
                    try { callback(state); }
                    catch (Exception ex) { Console.Error.WriteLine($"[main thread] {ex}"); }
                }
            }) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public static bool IsCurrent => Thread.CurrentThread == Context.thread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) { d(state); return; }
            RunAsync(() => { d(state); return Task.CompletedTask; }).GetAwaiter().GetResult();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs work on the main thread; the task ends when the work does.</summary>
        public static Task RunAsync(Func<Task> work)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Context.Post(async _ =>
            {
                try { await work(); done.SetResult(true); }
                catch (Exception ex) { done.SetException(ex); }
            }, null);
            return done.Task;
        }
    }

    /// <summary>The answers that the next dialogs take; shared with the Acr.UserDialogs stand-in.</summary>
    public static class Dialogs
    {
        public static void Enqueue(string answer) => Acr.UserDialogs.UserDialogs.Answers.Enqueue(answer);

        internal static string Next() =>
            Acr.UserDialogs.UserDialogs.Answers.TryDequeue(out var answer) ? answer : null;
    }

    class PlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => !MainThread.IsCurrent;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>CARDMANAGER_PLATFORM: Android (the default) or iOS, read at each call.</summary>
        public string RuntimePlatform => Environment.GetEnvironmentVariable("CARDMANAGER_PLATFORM") == Device.iOS ? Device.iOS : Device.Android;

        public void BeginInvokeOnMainThread(Action action) => MainThread.Context.Post(_ => action(), null);

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 14;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync();
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage();

        public void OpenUriAction(Uri uri) => Console.WriteLine($"[open] {uri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainThread.Context.Post(__ =>
            {
                bool again;
                try { again = callback(); }
                catch (Exception ex) { Console.Error.WriteLine($"[timer] {ex}"); again = false; }
                if (!again) timer.Dispose();
            }, null), null, interval, interval);
        }

        public void QuitApplication() => Console.WriteLine("[quit]");

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 40)));
    }

    /// <summary>No screen refreshes here, so animations jump to their end.</summary>
    class HeadlessTicker : Ticker
    {
        public override bool SystemEnabled => false;
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    class HeadlessDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 2160);
        public override Size ScaledScreenSize => new Size(360, 720);
        public override double ScalingFactor => 3;
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Forms' image cache, kept in a folder under the app's data home.</summary>
    class FolderStorage : IIsolatedStorageFile
    {
        static string Root => Path.Combine(PlatformDependencies.Home, "forms-store");
        static string Full(string path) => Path.Combine(Root, path);

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
