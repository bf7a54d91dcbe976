/*
 * Static helpers that send the app to the scanning, card editing, place search and purchase
 * screens. Each method builds any argument object it needs and passes the target page type, and
 * usually a view-model type, to AppExtensions.PopToOrCreateAsync. The purchase route also reads
 * entitlement state on iOS to choose which page opens.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cm.Common.Models;
using Config.CardManager;
using CardManager.Config;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.Pages.Places;
using CardManager.ViewModels;
using CardManager.Views.Cards;
using CardManager.Views.Purchases;
using Xamarin.Forms;

namespace CardManager.Services
{
    public class Navigator
    {
        public static async Task NavigateToScanningPageAsync()
        {
            // A denied camera permission ends the call without navigating. AppData.IsSuspended
            // keeps its old value because it is only cleared after this check.
            if (!await SystemServices.IsCameraPermissionGranted())
              return;

            AppData.IsSuspended = false;
            await AppExtensions.PopToOrCreateAsync<ScanningPage>();
        }


        public static async Task NavigateToAddEditPage(
            SourceEnum sourcePage,
            bool isReadOnly,
            Guid? templateId,
            CardModel currentCard = null
        )
        {
            await AppExtensions.PopToOrCreateAsync<AddEditCardPage, AddEditCardViewModel>(
                new AddEditCardArgs(
                    sourcePage,
                    isReadOnly,
                    templateId,
                    currentCard
                )
            );
        }

        public static async Task NavigateToPlacesSearchBar(
            SourceEnum sourcePage,            
            CardModel currentCard
        )
        {

            // Reuses AddEditCardViewModel and AddEditCardArgs with isReadOnly false and no
            // template id, so the search page works on the card passed in.
            await AppExtensions.PopToOrCreateAsync<PlacesSearchBarPage, AddEditCardViewModel>(
                new AddEditCardArgs(
                    sourcePage,
                    false,
                    null,
                    currentCard
                )
            );
        }

        public static async Task NavigateToPurchasePage(
            SourceEnum source)
        {
            // An exact match on the Xamarin.Forms iOS platform name; every other platform opens
            // PurchasesPage directly.
            bool isUniOs = Device.RuntimePlatform == "iOS";

            var args = new DefaultArgs(source, null);

            if (!isUniOs)
            {
                await AppExtensions.PopToOrCreateAsync<PurchasesPage, PurchasesViewModel>(args);
            }
            else
            {
                // On iOS the order of checks matters: any stored entitlement or unlimited images
                // beats a pro version, and the paywall page opens only when neither holds. The ==
                // true comparison treats a null entitlement list as empty.
                if (AppSecureStorage.Instance.PurchasedEntitlements?.Any() == true
                    || PurchasesService.Instance.UnlimitedImages)
                    await AppExtensions.PopToOrCreateAsync<HasFullVersionPage>();
                else if (PurchasesService.Instance.HasProVersion())
                    await AppExtensions.PopToOrCreateAsync<PurchasesPage, PurchasesViewModel>(args);
                else
                    await AppExtensions.PopToOrCreateAsync<NamiLinkedPaywallPage, NamiLinkedPaywallViewModel>(args);
            }
        }

    }
}
