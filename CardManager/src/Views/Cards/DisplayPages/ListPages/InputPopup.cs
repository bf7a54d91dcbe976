/*
 * Exposes the cards page's shared static popup layout, opening it through Show and closing it by
 * clearing IsOpen.
 */
using Syncfusion.XForms.PopupLayout;

namespace CardManager.Views.Cards.DisplayPages.ListPages
{
    public static class InputPopup
    {
        public static SfPopupLayout PopupLayout => CardsPage.popupLayout;

        public static void Show()
        {
            CardsPage.popupLayout.Show(false);
        }

        public static void Dismiss()
        {
            CardsPage.popupLayout.IsOpen = false;
        }
    }
}
