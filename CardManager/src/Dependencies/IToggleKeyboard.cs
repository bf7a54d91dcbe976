/*
 * Hides or shows the on-screen keyboard.
 */
namespace CardManager.Dependencies
{
    public interface IToggleKeyboard
    {
        void HideKeyboard();
        void ShowKeyboard();
    }
}
