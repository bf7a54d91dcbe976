/*
 * Sets up the app's Shell. After the XAML loads, it hides the help and feedback menu items, hooks
 * two static actions so other code can refresh the log-out item or toggle the help items, syncs
 * the log-out item once, and registers named routes for pushed pages. Menu items are found by
 * comparing each item's Title with localized resource strings, so an item whose title doesn't
 * match the current resources is left untouched.
 */
using System;
using System.Linq;
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using CardManager.Views;
using Syncfusion.SfRotator.XForms;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using CardManager.Views.Cards.DisplayPages.ListPages;
using CardManager.Views.Cards.AddEditPages;
using CardManager.Pages.Places;
using CardManager.Pages;
using CardManager.Views.Cards.DisplayPages;
using CardManager.Views.Images;
using static Cm.Common.Extensions;
using Xamarin.CommunityToolkit;
using CardManager.Views.Purchases;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms.Internals;
using CardManager.Views.OnBoarding;
using CardManager.Views.Maps;
using CardManager.Views.Cards.ListPages;
using CardManager.Views.Categories;
using CardManager.CustomControls;
using CardManager.Views.TemplateSearch;
using CardManager.Views.Cards;

namespace CardManager
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell
    {
        /// <summary>
        /// Static hook that other code invokes to re-run SetNavigation on the shell; it stays null
        /// until a shell has been constructed.
        /// </summary>
        public static Action OnRebuildToolbar;

        /// <summary>
        /// Static hook that shows (true) or hides (false) the FAQ, other-apps, feedback and version
        /// menu items.
        /// </summary>
        public static Action<bool> OnToggleHelpFeedback;

        /// <summary>
        /// Resolved through CoreDependencyService on every access rather than held in a field.
        /// </summary>
        public MasterDetailViewModel VM => CoreDependencyService.GetViewModel<MasterDetailViewModel>(false);

        public AppShell()
        {
            InitializeComponent();

            // Must come after InitializeComponent because ShellMenu comes from the XAML; the help
            // items then stay hidden until OnToggleHelpFeedback(true) is invoked.
            ToggleHelpFeedback(false);

            OnRebuildToolbar += SetNavigation;

            OnToggleHelpFeedback += ToggleHelpFeedback;

            // Initial sync so the log-out item matches the view model before any rebuild request
            // arrives.
            SetNavigation();

            RegisterRoutes();
        }

        /// <summary>
        /// Each page is registered under its type name, so navigating with nameof(SomePage)
        /// resolves to that page type.
        /// </summary>
        static void RegisterRoutes()
        {
            Routing.RegisterRoute(nameof(CardsPage), typeof(CardManager.Views.Cards.DisplayPages.ListPages.CardsPage));

            Routing.RegisterRoute(nameof(FeedbackPage), typeof(CardManager.FeedbackPage));

            Routing.RegisterRoute(nameof(DisplayCardPage), typeof(CardManager.Views.Cards.DisplayPages.DisplayCardPage));

            // DisplayCardPage is registered a second time under a route string that includes the
            // CardsPage segment, in addition to its bare name.
            Routing.RegisterRoute("//CardsPage/DisplayCardPage", typeof(CardManager.Views.Cards.DisplayPages.DisplayCardPage));

            Routing.RegisterRoute(nameof(CardInfoPage), typeof(CardManager.Views.Cards.ListPages.CardInfoPage));

            Routing.RegisterRoute(nameof(AddEditCardPage), typeof(CardManager.Views.Cards.AddEditCardPage));

            Routing.RegisterRoute(nameof(PlacesSearchBarPage), typeof(CardManager.Pages.Places.PlacesSearchBarPage));

            Routing.RegisterRoute(nameof(ScanningPage), typeof(CardManager.ScanningPage));

            Routing.RegisterRoute(nameof(UpdateBalancePage), typeof(CardManager.UpdateBalancePage));

            Routing.RegisterRoute(nameof(EditNotes), typeof(CardManager.Views.Cards.AddEditPages.EditNotes));

            Routing.RegisterRoute(nameof(RotatedBarcodePage), typeof(CardManager.Views.Cards.DisplayPages.RotatedBarcodePage));

            Routing.RegisterRoute(nameof(AzureLoginPage), typeof(CardManager.AzureLoginPage));

            Routing.RegisterRoute(nameof(ConfirmationPage), typeof(CardManager.ConfirmationPage));

            Routing.RegisterRoute(nameof(ImageEditor), typeof(CardManager.Views.Images.ImageEditor));

            Routing.RegisterRoute(nameof(ImageRotator), typeof(CardManager.Views.Images.ImageRotator));

            Routing.RegisterRoute(nameof(PurchasesPage), typeof(CardManager.Views.Purchases.PurchasesPage));

            Routing.RegisterRoute(nameof(MerchantMap), typeof(CardManager.Views.Maps.MerchantMap));

            Routing.RegisterRoute(nameof(FAQPage), typeof(CardManager.Views.OnBoarding.FAQPage));

            Routing.RegisterRoute(nameof(EditCategories), typeof(CardManager.Views.Categories.EditCategories));

            Routing.RegisterRoute(nameof(LockPage), typeof(CardManager.Views.LockPage));

            Routing.RegisterRoute(nameof(PaywallRenderer), typeof(CardManager.CustomControls.PaywallRenderer));

            Routing.RegisterRoute(nameof(TemplateSearchPage), typeof(CardManager.Views.TemplateSearch.TemplateSearchPage));

            Routing.RegisterRoute(nameof(NamiLinkedPaywallPage), typeof(CardManager.Views.Purchases.NamiLinkedPaywallPage));

            Routing.RegisterRoute(nameof(HasFullVersionPage), typeof(CardManager.Views.Purchases.HasFullVersionPage));

            Routing.RegisterRoute(nameof(BalanceHistoryPage), typeof(CardManager.Views.Cards.DisplayPages.BalanceHistoryPage));
        }

        void SetNavigation()
        {
            // Looks up the log-out item by its localized title in a snapshot of the menu items.
            var logOutMenu = ShellMenu
                .Items
                .ToList()
                .FirstOrDefault(x => x.Title == AppResources.LogOut);

            // VM?.LogOutIsVisible is null only when the view model can't be resolved; if either it
            // or the menu item is missing, nothing changes.
            if (VM?.LogOutIsVisible != null && logOutMenu != null)
            {
                // Assigns only when the value differs, so an unchanged state causes no property
                // update on the menu item.
                if (VM.LogOutIsVisible != logOutMenu.IsVisible)
                    logOutMenu.IsVisible = VM.LogOutIsVisible;
            }
        }

        void ToggleHelpFeedback(bool isVisible)
        {
            var list = ShellMenu.Items.ToList();

            var FAQPage = list.FirstOrDefault(x => x.Title == AppResources.FAQ);
            var OtherApps = list.FirstOrDefault(x => x.Title == AppResources.OurOtherApps);
            var SendFeedback = list.FirstOrDefault(x => x.Title == AppResources.SendFeedback);
            // The version item's title begins with the localized prefix and continues with more
            // text, so it is matched with StartsWith instead of equality.
            var VersionNumber = list.FirstOrDefault(x => x.Title.StartsWith(AppResources.Version));

            // Each item is set only if it was found, so a missing entry is skipped rather than
            // failing.
            if (FAQPage != null)
                FAQPage.IsVisible = isVisible;

            if (OtherApps != null)
                OtherApps.IsVisible = isVisible;

            if (SendFeedback != null)
                SendFeedback.IsVisible = isVisible;

            if (VersionNumber != null)
                VersionNumber.IsVisible = isVisible;
        }
    }
}
