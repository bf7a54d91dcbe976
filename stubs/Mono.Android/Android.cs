// Stand-in for Mono.Android (no Android here): the few Android and Java names the app's
// Android-only files use. Starting an activity prints the intent and keeps it
// (Application.Context.StartedActivities); external storage is $CARDMANAGER_HOME/external.
using System;
using System.Collections.Generic;

namespace Android.App
{
    public static class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000 }

    public class Intent
    {
        readonly string action;
        ActivityFlags flags;
        Android.Net.Uri data;

        public Intent(string action) => this.action = action;

        public Intent AddFlags(ActivityFlags flags) { this.flags |= flags; return this; }

        public Intent SetData(Android.Net.Uri data) { this.data = data; return this; }

        public override string ToString() => $"{action} {data} ({flags})";
    }

    public class Context
    {
        public List<Intent> StartedActivities { get; } = new List<Intent>();

        public void StartActivity(Intent intent)
        {
            lock (StartedActivities) StartedActivities.Add(intent);
            Console.WriteLine("[Android] start activity " + intent);
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;
        Uri(string text) => this.text = text;

        /// <summary>
        /// The parts are joined as they are, while Android's Uri.fromParts encodes the
        /// scheme-specific part and the fragment.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}

namespace Android.OS
{
    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var home = System.Environment.GetEnvironmentVariable("CARDMANAGER_HOME");
                if (string.IsNullOrEmpty(home))
                    home = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".cardmanager");
                var path = System.IO.Path.Combine(home, "external");
                System.IO.Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }
    }
}

namespace Java.IO
{
    public class File
    {
        /// <summary>
        /// GetFullPath also resolves "." and ".." segments, which Java's getAbsolutePath leaves in
        /// the path.
        /// </summary>
        public File(string path) => AbsolutePath = System.IO.Path.GetFullPath(path);
        public string AbsolutePath { get; }
    }

    public class IOException : Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }
}

namespace Java.Util.Jar
{
    public class Attributes { }
}
