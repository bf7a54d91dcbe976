// Part of the stand-in phone platform (see HeadlessPlatform.cs):
// Plain implementations of the app's platform interfaces (Dependencies/I*), as the phone's head
// project would register them; each works on this machine or keeps what it was told.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CardManager.Dependencies;
using CardManager.Models;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using Image = SixLabors.ImageSharp.Image;

namespace CardManager.Headless
{
    /// <summary>
    /// Supplies a local implementation for each of the app's platform interfaces, and Register maps
    /// every interface to an implementation in Xamarin.Forms DependencyService so that later
    /// lookups resolve to them. The device-facing services mostly keep the last value they were
    /// given or write to the console. The image work goes through ImageSharp and always re-encodes
    /// its result as PNG. The cloud-document and wallet services keep files under Home, which is
    /// CARDMANAGER_HOME when that is set and non-empty, and otherwise a .cardmanager folder in the
    /// user profile.
    /// </summary>
    public static class PlatformDependencies
    {
        /// <summary>The folder that stands for the phone's storage (CARDMANAGER_HOME).</summary>
        public static string Home =>
            Environment.GetEnvironmentVariable("CARDMANAGER_HOME") is string h && h.Length > 0
                ? h
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cardmanager");

        public static void Register()
        {
            DependencyService.Register<IScreenBrightness, ScreenBrightness>();
            DependencyService.Register<IStatusBarColor, StatusBarColor>();
            DependencyService.Register<IToggleKeyboard, ToggleKeyboard>();
            DependencyService.Register<IBlurBackground, BlurBackground>();
            DependencyService.Register<IAnalyticsService, AnalyticsService>();
            DependencyService.Register<IRemoteConfigurationService, RemoteConfiguration>();
            DependencyService.Register<IReview, Review>();
            DependencyService.Register<IAppTracking, AppTracking>();
            DependencyService.Register<IImageConverter, ImageConverter>();
            DependencyService.Register<IMapFunctions, MapFunctions>();
            DependencyService.Register<ICloudDocument, CloudDocument>();
            DependencyService.Register<IPassKitService, PassKitService>();
            DependencyService.Register<IAppSettingsHelper, CardManager.Droid.Dependencies.AppSettingsInterface>();
            DependencyService.Register<Microsoft.Identity.Client.Extensibility.ICustomWebUi, BrowserWebUi>();
        }
    }

    public class ScreenBrightness : IScreenBrightness
    {
        float level = 0.5f;
        public void ChangeBrightness(float level) => this.level = level;
        public float GetBrightness() => level;
    }

    public class StatusBarColor : IStatusBarColor
    {
        public string Color { get; private set; }
        public void SetColoredStatusBar(string hexColor) => Color = hexColor;
        public void SetDarkStatusBarTint() { }
        public void SetLightStatusBarTint() { }
    }

    public class ToggleKeyboard : IToggleKeyboard
    {
        public bool Shown { get; private set; }
        public void HideKeyboard() => Shown = false;
        public void ShowKeyboard() => Shown = true;
    }

    public class BlurBackground : IBlurBackground
    {
        public bool Blurred { get; private set; }
        public void ShowBluredBackground(Color backgroundColor, float backgroundOpacity) => Blurred = true;
        public void HideBlurredBackground() => Blurred = false;
    }

    public class AnalyticsService : IAnalyticsService
    {
        public static List<string> Events { get; } = new List<string>();

        void Log(string text)
        {
            lock (Events) Events.Add(text);
            Console.WriteLine($"[analytics] {text}");
        }

        public void LogNavigation(string screenName) => Log($"screen {screenName}");
        public void LogEvent(string eventId) => Log(eventId);
        public void LogEvent(string eventId, string paramName, string value) => Log($"{eventId} {paramName}={value}");
        public void LogEvent(string eventId, IDictionary<string, string> parameters) =>
            Log($"{eventId} {string.Join(" ", (parameters ?? new Dictionary<string, string>()).Select(p => $"{p.Key}={p.Value}"))}");
    }

    /// <summary>No remote configuration server here: every key answers its default.</summary>
    public class RemoteConfiguration : IRemoteConfigurationService
    {
        readonly Dictionary<string, object> defaults = new Dictionary<string, object>();

        public Task SetDefaultsAsync(Dictionary<object, object> dictionary)
        {
            foreach (var pair in dictionary) defaults[pair.Key.ToString()] = pair.Value;
            return Task.CompletedTask;
        }

        public Task FetchAndActivateAsync() => Task.CompletedTask;

        public Task<TInput> GetAsync<TInput>(string key) =>
            Task.FromResult(defaults.TryGetValue(key, out var value) && value != null
                ? (TInput)Convert.ChangeType(value, typeof(TInput))
                : default(TInput));
    }

    public class Review : IReview
    {
        public void RateApplication(string appId) => Console.WriteLine($"[review] would open the store's rating page for {appId}");
    }

    /// <summary>The user has not allowed tracking, and declines when asked.</summary>
    public class AppTracking : IAppTracking
    {
        public Task<bool> IsAuthorized() => Task.FromResult(false);
        public Task<bool> RequestAuthorizationAsync() => Task.FromResult(false);
    }

    public class ImageConverter : IImageConverter
    {
        public async Task<byte[]> GetBytesFromImageSource(ImageSource image)
        {
            switch (image)
            {
                case StreamImageSource s:
                    using (var stream = await s.Stream(System.Threading.CancellationToken.None))
                    using (var ms = new MemoryStream())
                    {
                        await stream.CopyToAsync(ms);
                        return ms.ToArray();
                    }
                case FileImageSource f when File.Exists(f.File):
                    return File.ReadAllBytes(f.File);
                default:
                    return null;
            }
        }

        public byte[] ChangeOrientation(Stream rotatedImageStream)
        {
            using (var img = Image.Load(rotatedImageStream))
            {
                img.Mutate(x => x.AutoOrient());
                return Png(img);
            }
        }

        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            using (var img = Image.Load(imageData))
            {
                img.Mutate(x => x.Resize((int)width, (int)height));
                return Png(img);
            }
        }

        public byte[] ReduceImageSizeMaintainAspec(byte[] imageData, float width, float height)
        {
            using (var img = Image.Load(imageData))
            {
                if (img.Width > width || img.Height > height)
                    img.Mutate(x => x.Resize(new ResizeOptions { Size = new SixLabors.ImageSharp.Size((int)width, (int)height), Mode = ResizeMode.Max }));
                return Png(img);
            }
        }

        public byte[] RotateImage(byte[] imageData, float degree)
        {
            using (var img = Image.Load(imageData))
            {
                img.Mutate(x => x.Rotate(degree));
                return Png(img);
            }
        }

        static byte[] Png(Image img)
        {
            using (var ms = new MemoryStream())
            {
                img.SaveAsPng(ms);
                return ms.ToArray();
            }
        }
    }

    /// <summary>Searches through the geocoder, which answers only what a test or run gave it.</summary>
    public class MapFunctions : IMapFunctions
    {
        public async Task<Xamarin.Essentials.Placemark> SearchByMerchantLocation(string query, double latitude, double longitude)
        {
            var location = (await Xamarin.Essentials.Geocoding.GetLocationsAsync(query))?.FirstOrDefault();
            if (location == null) return null;
            return (await Xamarin.Essentials.Geocoding.GetPlacemarksAsync(location.Latitude, location.Longitude))?.FirstOrDefault();
        }
    }

    /// <summary>The iCloud documents folder, kept under CARDMANAGER_HOME/icloud.</summary>
    public class CloudDocument : ICloudDocument
    {
        static string PathOf(string filename)
        {
            var dir = Path.Combine(PlatformDependencies.Home, "icloud");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, filename);
        }

        public Task<bool> FileExistsAsync(string filename) => Task.FromResult(File.Exists(PathOf(filename)));

        public Task<bool> DeleteFileAsync(string filename)
        {
            var path = PathOf(filename);
            if (!File.Exists(path)) return Task.FromResult(false);
            File.Delete(path);
            return Task.FromResult(true);
        }

        public Task<FileReadModel> ReadFileAsync(string filename)
        {
            var path = PathOf(filename);
            if (!File.Exists(path)) return Task.FromResult(new FileReadModel { Success = true });
            return Task.FromResult(new FileReadModel
            {
                Success = true,
                FileBytes = File.ReadAllBytes(path),
                DateTime = File.GetLastWriteTimeUtc(path)
            });
        }

        public async Task<bool> WriteFileAsync(Stream stream, string filename)
        {
            using (var file = File.Create(PathOf(filename)))
                await stream.CopyToAsync(file);
            return true;
        }

        public Task<bool> MoveFileAsync(string fileNameExisting, string fileNameNew)
        {
            var from = PathOf(fileNameExisting);
            if (!File.Exists(from)) return Task.FromResult(false);
            var to = PathOf(fileNameNew);
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Move(from, to, true);
            return Task.FromResult(true);
        }
    }

    /// <summary>The wallet: each added pass is kept as a file under CARDMANAGER_HOME/wallet.</summary>
    public class PassKitService : IPassKitService
    {
        public bool AddPassToWallet(byte[] passBytes)
        {
            if (passBytes == null || passBytes.Length == 0) return false;
            var dir = Path.Combine(PlatformDependencies.Home, "wallet");
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, $"{Guid.NewGuid():N}.pkpass"), passBytes);
            return true;
        }
    }
}
