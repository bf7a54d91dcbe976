// Stand-in for Acr.UserDialogs (not served here): each dialog prints itself, is recorded in
// UserDialogs.Shown and takes its answer from UserDialogs.Answers (filled by a test or run).
// Nothing queued: an alert is dismissed, a confirm answers cancel, an action sheet answers cancel.
// A toast is printed and recorded but takes no answer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
        IDisposable Toast(ToastConfig cfg);
    }

    public enum ToastPosition { Top, Bottom }

    public class ToastConfig
    {
        public ToastConfig(string message) => Message = message;
        public string Message { get; }
        public ToastPosition Position { get; set; } = ToastPosition.Bottom;
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(2.5);
    }

    /// <summary>One dialog as it was shown, with the answer it got.</summary>
    public class ShownDialog
    {
        public string Kind { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string[] Buttons { get; set; } = new string[0];
        public string Answer { get; set; }
        public override string ToString() => $"[{Kind}] {Title}: {Message}" + (Buttons.Length > 0 ? $" [{string.Join(" | ", Buttons)}]" : "") + $" -> {Answer}";
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();
        /// <summary>Answers for the next dialogs, in order: a button text (or "true"/"false" for a confirm).</summary>
        public static ConcurrentQueue<string> Answers { get; } = new ConcurrentQueue<string>();
        static readonly List<ShownDialog> shown = new List<ShownDialog>();
        public static IReadOnlyList<ShownDialog> Shown { get { lock (shown) return shown.ToList(); } }
        public static void Reset() { lock (shown) shown.Clear(); while (Answers.TryDequeue(out _)) { } }

        static string Show(string kind, string title, string message, string[] buttons, Func<string, string> pick)
        {
            Answers.TryDequeue(out var queued);
            var d = new ShownDialog { Kind = kind, Title = title, Message = message, Buttons = buttons ?? new string[0], Answer = pick(queued) };
            lock (shown) shown.Add(d);
            Console.WriteLine("dialog " + d);
            return d.Answer;
        }

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            Show("alert", title, message, new[] { okText ?? "OK" }, _ => okText ?? "OK");
            return new Closed();
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            Alert(message, title, okText);
            return Task.CompletedTask;
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            okText ??= "OK"; cancelText ??= "Cancel";
            var a = Show("confirm", title, message, new[] { okText, cancelText },
                q => q != null && (q == okText || q.Equals("true", StringComparison.OrdinalIgnoreCase)) ? okText : cancelText);
            return Task.FromResult(a == okText);
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var options = new[] { destructive }.Concat(buttons ?? new string[0]).Concat(new[] { cancel }).Where(b => b != null).ToArray();
            return Task.FromResult(Show("actionsheet", title, null, options, q => q != null && options.Contains(q) ? q : cancel));
        }

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null) => Toast(new ToastConfig(title));

        public IDisposable Toast(ToastConfig cfg)
        {
            var d = new ShownDialog { Kind = "toast", Message = cfg.Message };
            lock (shown) shown.Add(d);
            Console.WriteLine("dialog " + d);
            return new Closed();
        }

        class Closed : IDisposable { public void Dispose() { } }
    }
}
