/*
 * Shows a progress message, optionally with a percentage, and dismisses it.
 */
namespace CardManager
{
    public interface IProgressIndicator
    {
        void ShowProgress(string message, double percentage);
        void ShowProgress(string message);
        void Dismiss();
    }
}
