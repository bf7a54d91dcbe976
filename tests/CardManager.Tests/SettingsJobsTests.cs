/*
 * Runs settings actions by executing view model commands directly rather than tapping controls,
 * each test starting from a new home with the EULA accepted and no recorded purchases. The
 * category test refills the process-wide categories view model from this database, renames the
 * first type and polls the database for the new name. The purchase test reuses PurchasesTests'
 * helpers: an unrecorded purchase must change nothing, while a recorded one sets
 * RemoveAdsPurchased and pro. The auto-lock test checks that, without pro, the toggle leads to the
 * purchase page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CardManager.Database;
using CardManager.Models;
using CardManager.Views.Purchases;
using CardManager.Services;
using CardManager.ViewModels;
using Plugin.InAppBilling;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xunit;

namespace CardManager.Tests
{
    // The settings jobs (categories, purchases, auto-lock) driven through the view models' commands.
    public class SettingsJobsTests : IAsyncLifetime
    {
        static DbManager Db => DbManager.Instance;

        public async Task InitializeAsync()
        {
            CrossInAppBilling.ClearPurchasesForTest();
            await TestApp.NewHomeAsync();
            Xamarin.Essentials.Preferences.Set("AcceptedEULA", true);
            await TestApp.StartAsync();
        }

        public Task DisposeAsync()
        {
            CrossInAppBilling.ClearPurchasesForTest();
            return Task.CompletedTask;
        }


        /// <summary>
        /// Runs twice: once with a wholly new name, and once with only the letter case changed, the
        /// first type's name upper-cased, which must still count as a change and be saved.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task RenamedCategoryIsSaved(bool letterCaseOnly)
        {
            var vm = CoreDependencyService.GetViewModel<EditCategoriesViewModel>();
            // The view model lives as long as the process: its list is filled again from this database.
            vm.AvailableCardTypes.Clear();
            vm.OnAppearing();
            await TestApp.Until(() => vm.AvailableCardTypes.Any());
            var type = vm.AvailableCardTypes.First();
            var name = letterCaseOnly ? type.CardTypeName.ToUpperInvariant() : "Gym Passes";
            type.CardTypeName = name;

            vm.SaveCardTypesCommand.Execute(null);

            // Polls until the stored type with the same guid carries the new name.
            await TestApp.Until(async () => (await Db.GetAllCardTypes()).Any(t => t.CardTypeGuid == type.CardTypeGuid && t.CardTypeName == name));
        }

        [Fact]
        public async Task UnpaidPurchaseIsCancelledAndARecordedOneRemovesAds()
        {
            var page = await PurchasesTests.OpenPurchasesPageAsync();
            var vm = CoreDependencyService.GetViewModel<PurchasesViewModel>();
            // The page lists its rows again after each purchase, so the row's price button is found each time.
            IButtonController RemoveAds() => PurchasesTests.PriceButtons(page).Single(b => ((InAppBillingProductModel)b.BindingContext).ProductId == "remove_ads");

            // The dialog count before the click. A cancelled purchase must add no dialog to it.
            var shown = Acr.UserDialogs.UserDialogs.Shown.Count;
            RemoveAds().SendClicked();
            await TestApp.Until(() => !PurchasesService.Instance.IsPurchasing && !vm.IsLoadingOverlay);
            // Only a cancelled purchase ends without an alert or toast (the others show one after 500 ms).
            await Task.Delay(1000);
            Assert.Equal(shown, Acr.UserDialogs.UserDialogs.Shown.Count);
            Assert.False(Db.RemoveAdsPurchased);
            Assert.False(PurchasesService.Instance.HasProVersion());

            // Once the purchase is recorded, the same button completes the purchase, which sets
            // RemoveAdsPurchased and gives the pro version.
            CrossInAppBilling.RecordPurchaseForTest("remove_ads");
            RemoveAds().SendClicked();
            await TestApp.Until(() => Db.RemoveAdsPurchased && !vm.IsLoadingOverlay);
            Assert.True(PurchasesService.Instance.HasProVersion());
        }

        [Fact]
        public async Task AutoLockWithoutProOpensThePurchasePage()
        {
            // The start had no recorded purchases, so the app has no pro version when the toggle
            // runs.
            var vm = CoreDependencyService.GetViewModel<MasterDetailViewModel>();

            vm.ToggleLockCommand.Execute(null);

            await TestApp.Until(() => TestApp.CurrentPage is PurchasesPage);
            Assert.False(AppSecureStorage.Instance.IsBioMetricAuthEnabled);
        }
    }
}
