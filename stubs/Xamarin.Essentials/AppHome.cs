// Stand-in for Xamarin.Essentials (its portable build throws): where the app's folders live on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Xamarin.Essentials
{
    // $CARDMANAGER_HOME (read at each call; default ~/.cardmanager) holds data/ and cache/.
    internal static class AppHome
    {
        internal static string Root
        {
            get
            {
                var home = System.Environment.GetEnvironmentVariable("CARDMANAGER_HOME");
                return string.IsNullOrEmpty(home)
                    ? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".cardmanager")
                    : home;
            }
        }

        internal static string Folder(string name)
        {
            var path = Path.Combine(Root, name);
            // Created on every call, so the path exists even after a deletion.
            Directory.CreateDirectory(path);
            return path;
        }
    }

    // A file of "key<TAB>value" lines; tab, newline and backslash in values are escaped.
    internal static class KeyValueFile
    {
        static readonly object gate = new object();

        internal static string Get(string file, string key)
        {
            lock (gate)
                return Read(Path.Combine(AppHome.Folder("data"), file)).TryGetValue(key, out var v) ? v : null;
        }

        internal static void Set(string file, string key, string value)
        {
            lock (gate)
            {
                var path = Path.Combine(AppHome.Folder("data"), file);
                var all = Read(path);
                if (value == null) all.Remove(key); else all[key] = value;
                var sb = new StringBuilder();
                foreach (var kv in all)
                    sb.Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value)).Append('\n');
                File.WriteAllText(path, sb.ToString());
            }
        }

        static Dictionary<string, string> Read(string path)
        {
            var all = new Dictionary<string, string>();
            if (!File.Exists(path)) return all;
            foreach (var line in File.ReadAllLines(path))
            {
                var tab = line.IndexOf('\t');
                // Lines without a tab or with an empty key are skipped; for a repeated key the
                // last line wins.
                if (tab > 0) all[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
            }
            return all;
        }

        static string Escape(string s) =>
            s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                // A trailing lone backslash is kept; an unknown escape such as \x yields x.
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                var c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }
    }
}
