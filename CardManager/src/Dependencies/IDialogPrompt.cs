/*
 * Platform dialogs: plain messages with an optional close callback, button choices reported as a
 * bool or an int, action sheets, a three-button custom dialog, toasts, and a Dismiss call.
 */
using System;

namespace CardManager.Dependencies
{
    public interface IDialogPrompt
    {
        void ShowMessage(string title, string message);
        void ShowMessage(string title, string message, Action callback);
        void ShowMessage(string title, string message, string[] buttonTitles, Action<bool> callBack, bool includeCancel = false);
        /// <summary>
        /// Takes the same inputs as the bool overload, but the callback gets an int, so more than
        /// two buttons can be told apart.
        /// </summary>
        void ShowMessage(string title, string message, string[] buttonTitles, Action<int> callBack, bool includeCancel = false);
        void ShowActionSheet(string title, string subTitle, string[] list, Action<int> callBack);
        void ShowCustomDialg(string title, string message, string button1, string button2, string button3, Action<int> callback);
        void ShowToast(string title, string message);
        void Dismiss();
    }
}
