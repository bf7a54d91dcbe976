// Stand-in for Xamarin.Essentials Launcher, Browser, Share, Map and Clipboard: nothing opens on
// this machine, so each prints what it would open and keeps it in a list a test can read; the
// clipboard prints and keeps what it is given.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static List<Uri> Opened { get; } = new List<Uri>();

        public static Task OpenAsync(Uri uri)
        {
            // Nothing is launched: the uri, even null, is recorded and printed, and the task is
            // already complete.
            lock (Opened) Opened.Add(uri);
            Console.WriteLine("[Launcher] open " + uri);
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static List<string> Opened { get; } = new List<string>();

        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        /// <summary>
        /// The launch mode is only printed.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            lock (Opened) Opened.Add(uri);
            Console.WriteLine($"[Browser] open {uri} ({launchMode})");
            return Task.CompletedTask;
        }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static List<ShareFileRequest> Requests { get; } = new List<ShareFileRequest>();

        public static Task RequestAsync(ShareFileRequest request)
        {
            lock (Requests) Requests.Add(request);
            Console.WriteLine($"[Share] {request.Title}: {request.File?.FullPath}");
            return Task.CompletedTask;
        }
    }

    public enum NavigationMode { None, Default, Bicycling, Driving, Transit, Walking }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static List<(Placemark Placemark, MapLaunchOptions Options)> Opened { get; } =
            new List<(Placemark Placemark, MapLaunchOptions Options)>();

        public static Task OpenAsync(Placemark placemark, MapLaunchOptions options)
        {
            lock (Opened) Opened.Add((placemark, options));
            var loc = placemark?.Location;
            // A null placemark or options prints blank fields instead of failing.
            Console.WriteLine($"[Map] open {options?.Name} {placemark?.SubThoroughfare} {placemark?.Thoroughfare}, {placemark?.Locality}, "
                + $"{placemark?.PostalCode} {placemark?.CountryName} ({loc?.Latitude}, {loc?.Longitude}) {options?.NavigationMode}");
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        static string text;

        public static Task SetTextAsync(string value)
        {
            text = value;
            Console.WriteLine("[Clipboard] " + value);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns null until SetTextAsync is called; the text lives only in this process.
        /// </summary>
        public static Task<string> GetTextAsync() => Task.FromResult(text);
    }
}
