/*
 * Names app pages and menus, such as the flyout, onboarding, the card pages, scanning, and
 * template search.
 */
namespace CardManager.Models
{
    public enum SourceEnum
    {
        FlyOutPage,
        OnBoardingPage,
        AddEditCardPage,
        CardsPage,
        CardInfoPage,
        DisplayCardPage,
        ScanningPage,
        TemplateSearch,
        AutoLockMenu
    }
}
