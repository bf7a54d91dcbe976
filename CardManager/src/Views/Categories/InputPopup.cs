/*
 * Static access to the popup layout held by EditCategories, so callers can open or close it
 * without a reference to that page.
 */
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;

namespace CardManager.Views.Categories
{
    public static class InputPopup
    {
        public static SfPopupLayout PopupLayout => EditCategories.popupLayout;

        public static void Show()
        {
            EditCategories.popupLayout.Show();
        }

        public static void Dismiss()
        {
            // Closing works by setting IsOpen to false.
            EditCategories.popupLayout.IsOpen = false;
        }
    }
}
