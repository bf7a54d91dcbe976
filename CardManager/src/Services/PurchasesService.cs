/*
 * Keeps the app's purchase state in secure storage, the database manager and the app history, and
 * reconciles it with the in-app billing store. That state covers image and pass allowances, the
 * unlimited flags, ad removal, stored one-time product ids and subscription entitlements. A
 * purchase goes through PerformPurchaseItemAsync to PurchaseItem, which connects, buys,
 * acknowledges on Android and disconnects. HandleOneTimePurchaseAsync then turns the product id
 * into stored effects and broadcasts a Purchase message. Restores fetch the store's in-app
 * purchases and replay each id through the same handler. Limit checks first raise the stored
 * allowance to match the cards the database reports as using images or passes, then compare usage
 * against it.
 */
using Acr.UserDialogs;
using CardManager.Config;
using CardManager.Database;
using CardManager.Dependencies;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.Views.Purchases;
using Config.CardManager;
using Plugin.InAppBilling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace CardManager.Services
{
    public class PurchasesService
    {
        /// <summary>
        /// Lazy builds the shared instance on the first read of Instance, and its default mode is
        /// thread-safe, so concurrent first readers receive the same object.
        /// </summary>
        private static readonly Lazy<PurchasesService> instance = new Lazy<PurchasesService>(() =>
        {
            return new PurchasesService();
        });

        /// <summary>
        /// Free allowances: 2 images and 3 passes. The two Set…Get… helpers and ResetAllPurchases
        /// use them as floors for the stored allowances.
        /// </summary>
        readonly int defaultImageCount = 2; readonly int defaultPassCount = 3;

        public static PurchasesService Instance { get => instance.Value; }

        /// <summary>
        /// True only while RestorePurchases is awaiting PerformRestorePurchases.
        /// </summary>
        public bool IsRestoringPurchases { get; set; }

        bool _isPurchasing;
        /// <summary>
        /// Set true at the start of PerformPurchaseItemAsync and false after the purchase and its
        /// handling finish. Each change is written to the debug log.
        /// </summary>
        public bool IsPurchasing
        {
            get => _isPurchasing;
            set
            {
                _isPurchasing = value;
                AppExtensions.DebugIt($"PurchasesService.IsPurchasing: {_isPurchasing}");
            }
        }

        /// <summary>
        /// Counts cards that have a front or back image, treating a null query result as 0. It
        /// adjusts the stored allowance and returns the usage, not the allowance.
        /// </summary>
        async Task<int> SetImageCountGetUsedImageCount()
        {
            // Purchased image count
            // If updating from current versions, check used image count

            var usedImageCount = (await CardImageCountAsync()) ?? 0;
            // Usage at or above both the allowance and the default becomes the new allowance, e.g.
            // allowance 2 and 5 images used gives allowance 5. Otherwise an allowance below the
            // default is lifted to it, e.g. allowance 0 and 1 used gives 2. Allowance 10 and 4
            // used stays 10.
            if (usedImageCount >= PurchasedImageCount && usedImageCount >= defaultImageCount)
            {
                PurchasedImageCount = usedImageCount;
            }
            else if (PurchasedImageCount == 0 || PurchasedImageCount < defaultImageCount)
            {
                PurchasedImageCount = defaultImageCount;
            }
            return usedImageCount;
        }

        /// <summary>
        /// Clears the stored one-time purchases, both unlimited flags and ad removal, then clears
        /// subscription entitlements through ResetPurchaseSubscriptions. With useDefaultCounts the
        /// allowances return to 2 and 3. Otherwise they are derived from current usage.
        /// </summary>
        public async Task ResetAllPurchases(bool useDefaultCounts)
        {
            AppSecureStorage.Instance.OneTimePurchases = null;
            if (useDefaultCounts)
            {
                PurchasedImageCount = defaultImageCount;
                PurchasedPassCount = defaultPassCount;
            }
            else
            {
                // Each helper writes its own adjusted allowance, but its return value is the used
                // count, and that is what gets stored here. For example, 1 image in use makes the
                // helper set 2, after which this line stores 1.
                PurchasedImageCount = await SetImageCountGetUsedImageCount();
                PurchasedPassCount = await SetPassCountGetUsedPassCount();
            }
            UnlimitedImages = false;
            UnlimitedPasses = false;
            DbManager.Instance.RemoveAdsPurchased = false;
            // Runs last, after the unlimited flags are false, so its ad-removal branch also clears
            // the flag and the reset message goes out once everything is updated.
            ResetPurchaseSubscriptions();
        }

        /// <summary>
        /// Clears subscription entitlements. Ad removal is also cleared unless UnlimitedImages is
        /// set, since a full-version purchase sets both. Resetting CheckedPreviousPurchases allows
        /// CheckSecureStorageOneTimePurchases to query the store again on the next HasProVersion
        /// call.
        /// </summary>
        public void ResetPurchaseSubscriptions()
        {
            AppSecureStorage.Instance.PurchasedEntitlements = null;
            if (!UnlimitedImages)
            {
                DbManager.Instance.RemoveAdsPurchased = false;
            }
            AppData.AppHistory.CheckedPreviousPurchases = false;
            AppExtensions.DebugIt($"{Constants.Purchase}: reset purchases complete, call message center");
            // An empty string is sent as the argument here, while purchase handlers send the
            // product id or entitlement.
            MessagingCenter.Send(this, Constants.Purchase, string.Empty);
        }

        /// <summary>
        /// Same rule as the image helper, applied to cards marked as in the wallet with a floor of
        /// 3. For example, allowance 3 and 4 passes in use gives allowance 4, while 1 pass in use
        /// lifts an allowance of 0 to 3.
        /// </summary>
        async Task<int> SetPassCountGetUsedPassCount()
        {
            // Purchased pass count
            // If updating from current versions, check used pass count        
            var usedPassCount = (await CardPassCountAsync()) ?? 0;
            if (usedPassCount >= PurchasedPassCount && usedPassCount >= defaultPassCount)
            {
                PurchasedPassCount = usedPassCount;
            }
            else if (PurchasedPassCount == 0 || PurchasedPassCount < defaultPassCount)
            {
                PurchasedPassCount = defaultPassCount;
            }
            return usedPassCount;
        }

        /// <summary>
        /// The allowances and unlimited flags read and write straight through secure storage, so
        /// they persist across launches. Their private setters limit changes to this class.
        /// </summary>
        public int PurchasedImageCount
        {
            get => AppSecureStorage.Instance.PurchasedImageCount;
            private set => AppSecureStorage.Instance.PurchasedImageCount = value;
        }

        public int PurchasedPassCount
        {
            get => AppSecureStorage.Instance.PurchasedPassCount;
            private set => AppSecureStorage.Instance.PurchasedPassCount = value;
        }

        public bool UnlimitedPasses
        {
            get => AppSecureStorage.Instance.UnlimitedPasses;
            private set => AppSecureStorage.Instance.UnlimitedPasses = value;
        }

        public bool UnlimitedImages
        {
            get => AppSecureStorage.Instance.UnlimitedImages;
            private set => AppSecureStorage.Instance.UnlimitedImages = value;
        }

        /// <summary>
        /// Ad removal is switched on when the app history records a remove-ads purchase or any
        /// subscription entitlement is stored. Otherwise it is switched off.
        /// </summary>
        public void CheckHandleRemoveAds()
        {
            if ((AppData.AppHistory.RemovedAdsPurchased) || HasProEntitlement())
            {
                DbManager.Instance.RemoveAdsPurchased = true;
            }
            else
            {
                DbManager.Instance.RemoveAdsPurchased = false;
            }
        }

        /// <summary>
        /// Runs synchronously. Adds the entitlement to the stored list at most once, assigns the
        /// list back to storage and broadcasts the entitlement. With the default null argument a
        /// null entry is added, and HasProEntitlement then reports true because it only checks that
        /// the list is non-empty.
        /// </summary>
        public void HandleEntitlementPurchaseAsync(string entitlement = null)
        {
            List<string> purchasedEntitlements = new List<string>();
            if (AppSecureStorage.Instance.PurchasedEntitlements != null)
            {
                purchasedEntitlements = AppSecureStorage.Instance.PurchasedEntitlements;
            }
            if (!purchasedEntitlements.Any(p => p == entitlement)) { purchasedEntitlements.Add(entitlement); }
            AppSecureStorage.Instance.PurchasedEntitlements = purchasedEntitlements;
            MessagingCenter.Send(this, Constants.Purchase, entitlement);
        }

        /// <summary>
        /// Handles the ids one at a time in list order, awaiting each, then invokes the callback
        /// once, even for an empty list. A null list throws before any id is handled.
        /// </summary>
        public async Task HandleOneTimePurchasesAsync(List<string> skus, Action callback = null)
        {
            foreach (var sku in skus)
            {
                await HandleOneTimePurchaseAsync(sku);
            }
            callback?.Invoke();
        }

        /// <summary>
        /// Maps a product id to its stored effect and broadcasts the id. An id matching no branch
        /// changes nothing and sends no message, although the image count query still runs for
        /// every id other than remove_ads.
        /// </summary>
        public async Task HandleOneTimePurchaseAsync(string productId)
        {
            var purchasedProduct = productId;
            if (purchasedProduct == "remove_ads")
            {
                DbManager.Instance.RemoveAdsPurchased = true;
                AppExtensions.DebugIt($"{Constants.Purchase}: remove ads purchased");
                MessagingCenter.Send(this, Constants.Purchase, "remove_ads");
            }
            else
            {
                // These product purchases will convert into entitlements
                // Present can remain until app convert-releases and expires

                // Check Full Version
                var currentImageCount = (await CardImageCountAsync()) ?? 0;
                // A full-version id sets both unlimited flags and ad removal, and flags the
                // pro-version alert in the app history.
                if (Constants.FullProductIds.Contains(purchasedProduct))
                {
                    UnlimitedImages = true;
                    UnlimitedPasses = true;
                    DbManager.Instance.RemoveAdsPurchased = true;
                    // The app history may be null at this point, so the alert flag is set only
                    // when it exists.
                    if (AppData.AppHistory != null)
                    {
                        AppData.AppHistory.AlertUpdatedProVersion = true;
                    }
                    AppExtensions.DebugIt($"{Constants.Purchase}: full version: {purchasedProduct} purchased");
                    MessagingCenter.Send(this, Constants.Purchase, purchasedProduct);
                }
                // Check Pictures
                else if (purchasedProduct == "fifty_card_pictures")
                {
                    // The new allowance is current usage plus 50, not the old allowance plus 50.
                    // For example, 3 images used with an allowance of 5 gives 53.
                    PurchasedImageCount = currentImageCount + 50;
                    MessagingCenter.Send(this, Constants.Purchase, "fifty_card_pictures");
                }
                // Check Passes
                else if (purchasedProduct == "apple_wallet_support")
                {
                    // This product grants unlimited passes only. Image limits are unchanged.
                    UnlimitedPasses = true;
                    AppExtensions.DebugIt($"{Constants.Purchase}: Apple Wallet Support purchased: {purchasedProduct}");
                    MessagingCenter.Send(this, Constants.Purchase, "apple_wallet_support");
                }
            }
        }

        /// <summary>
        /// Logs the attempt with the source and product id (a null source logs a null value), then
        /// buys. Only non-subscription purchases go through HandleOneTimePurchaseAsync, so a
        /// subscription changes no stored state here. A previous purchase found through
        /// checkPreviousPurchase also counts as purchased, so its effect is applied again.
        /// </summary>
        public async Task<bool> PerformPurchaseItemAsync(string productId, SourceEnum? source, ItemType itemType, bool checkPreviousPurchase)
        {
            IsPurchasing = true;
            var analyticsService = DependencyService.Get<IAnalyticsService>();
            analyticsService.LogEvent(Constants.AttemptedPurchase, new Dictionary<string, string> { { "source", source?.ToString() }, { Constants.ProductId, productId } });

            var purchased = await PurchaseItem(productId, itemType, checkPreviousPurchase);
            // An exception other than InAppBillingPurchaseException propagates out of
            // PurchaseItem, and in that case the reset of IsPurchasing below is skipped.
            if (purchased && itemType != ItemType.Subscription)
            {
                await HandleOneTimePurchaseAsync(productId);
            }
            IsPurchasing = false;
            return purchased;
        }

        /// <summary>
        /// Returns false when billing is unsupported, the device is offline, the connection fails
        /// or anything throws. The offline alert is queued on the main thread and not awaited. This
        /// method does not call DisconnectAsync, so a successful check leaves the billing
        /// connection open.
        /// </summary>
        public async Task<bool> IsStoreAvailable()
        {
            if (!CrossInAppBilling.IsSupported)
            {
                return false;
            }
            try
            {
                if (!AppData.IsConnected)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UserDialogs.Instance.Alert(Standard.Resx.AppResources.NetworkErrorBody, Standard.Resx.AppResources.NetworkErrorTitle);
                    });
                    return false;
                }
                var connected = await CrossInAppBilling.Current.ConnectAsync();
                if (!connected)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                // Canceled will be null, return false
                return false;
            }
        }

        /// <summary>
        /// Returns true in two cases: a previous purchase is found, which is reported without
        /// buying again, or the store returns a purchase, which is acknowledged on Android. Every
        /// other outcome returns false. An unsupported device exits before the try, so it alone
        /// skips the finally.
        /// </summary>
        private async Task<bool> PurchaseItem(string productId, ItemType itemType, bool checkPreviousPurchase)
        {
            if (!CrossInAppBilling.IsSupported)
            {
                return false;
            }
            try
            {
                if (!AppData.IsConnected)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Standard.Resx.AppResources.NetworkErrorBody, Standard.Resx.AppResources.NetworkErrorTitle);
                    return false;
                }

                // Check for previous purchases, in case purchases can't restore
                if (checkPreviousPurchase)
                {
                    // WasItemPurchased runs its own connect and disconnect before this method
                    // connects. Its false and null results both fall through to a fresh purchase.
                    var found = await WasItemPurchased(productId);
                    if (found == true)
                    {
                        // Prompt to re-open window, since it reloads the memory
                        await Task.Delay(1000);
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Standard.Resx.AppResources.PreviousPurchasesRestoredBody, Standard.Resx.AppResources.PreviousPurchasesRestoredTitle);
                        return true;
                    }
                }

                // Connect to billing service
                var connected = await CrossInAppBilling.Current.ConnectAsync();
                // A failed connect returns false, and the finally block still calls
                // DisconnectAsync.
                if (!connected)
                {
                    // Couldn't connect
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Standard.Resx.AppResources.NetworkErrorBody, Standard.Resx.AppResources.NetworkErrorTitle);
                    return false;
                }

                // Perform Purchase
                var purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, itemType, null);
                // A null purchase shows an alert and logs a warning without awaiting it, then
                // falls out of the try to return false.
                if (purchase == null)
                {
                    // Didn't purchase
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Standard.Resx.AppResources.PurchasedItemNotFoundBody + " " + Standard.Resx.AppResources.TryAgainLater, Standard.Resx.AppResources.PurchaseNotCompleted);
                    DbManager.Instance.LogWarning("Purchase item was null in PurchaseItem method in SystemServices").Forget();
                }
                else
                {
                    var id = purchase.Id;
                    var token = purchase.PurchaseToken;
                    var state = purchase.State;
                    // Google Play billing expects purchases to be acknowledged, and this method
                    // only returns true on Android after that await completes.
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        await CrossInAppBilling.Current.AcknowledgePurchaseAsync(purchase.PurchaseToken);
                    }
                    return true;
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                var message = Standard.Resx.AppResources.PurchaseNotCompleted + " " + Standard.Resx.AppResources.TryAgainLater;
                // Error codes without a case keep the generic message. A user cancellation returns
                // false with no message, and the finally block still disconnects.
                switch (purchaseEx.PurchaseError)
                {
                    case PurchaseError.AppStoreUnavailable:
                        message = Standard.Resx.AppResources.StoreNotAvailable + " " + Standard.Resx.AppResources.TryAgainLater;
                        break;
                    case PurchaseError.BillingUnavailable:
                        message = Standard.Resx.AppResources.BillingUnavailable + " " + Standard.Resx.AppResources.TryAgainLater;
                        break;
                    case PurchaseError.PaymentInvalid:
                        message = Standard.Resx.AppResources.PaymentInvalid + " " + Standard.Resx.AppResources.TryAgainLater;
                        break;
                    case PurchaseError.PaymentNotAllowed:
                        message = Standard.Resx.AppResources.PaymentNotEnabled + " " + Standard.Resx.AppResources.TryAgainLater;
                        break;
                    case PurchaseError.UserCancelled:
                        return false;
                }
                await Task.Delay(500); // Added purposely because the AlertAsync didn't appear
                // The toast stays visible for three seconds, and the exception is written to the
                // console.
                Acr.UserDialogs.UserDialogs.Instance.Toast(message, TimeSpan.FromSeconds(3));
                Console.WriteLine(purchaseEx);
            }
            finally
            {
                // Runs on every exit from the try, including the early offline and
                // previous-purchase returns, so the billing connection is never left open by this
                // method.
                await CrossInAppBilling.Current.DisconnectAsync();
            }
            return false;
        }

        /// <summary>
        /// Returns null when offline, when the connection fails or on any exception. Otherwise it
        /// returns the store's details for the given in-app product ids, and the finally block
        /// always disconnects.
        /// </summary>
        public async Task<IEnumerable<InAppBillingProduct>> GetInAppProductsInfo(string[] productIds)
        {
            if (!AppData.IsConnected)
            {
                return null;
            }
            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync();
                if (!connected)
                {
                    return null;
                }
                return await billing.GetProductInfoAsync(ItemType.InAppPurchase, productIds);
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// IsRestoringPurchases stays set for the whole restore, so callers can check whether a
        /// restore is still running.
        /// </summary>
        public async Task<bool> RestorePurchases()
        {
            IsRestoringPurchases = true;
            var result = await PerformRestorePurchases();
            IsRestoringPurchases = false;
            return result;
        }

        /// <summary>
        /// Restoring counts as successful only when at least one returned purchase is in
        /// NonConsumables. In that case every returned purchase, including ids outside that list,
        /// is replayed and the full id list replaces the stored one-time purchases. There is no
        /// DisconnectAsync call here.
        /// </summary>
        async Task<bool> PerformRestorePurchases()
        {
            if (!AppData.IsConnected)
            {
                UserDialogs.Instance.Toast(Standard.Resx.AppResources.UnableToConnectoPurchaseService + " " + Standard.Resx.AppResources.TryAgainLater, TimeSpan.FromSeconds(2));
                return false;
            }
            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync();
                if (!connected)
                {
                    UserDialogs.Instance.Toast(Standard.Resx.AppResources.UnableToConnectoPurchaseService + " " + Standard.Resx.AppResources.TryAgainLater, TimeSpan.FromSeconds(2));
                    return false;
                }

                var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);

                if (purchases?.Where(p => Constants.NonConsumables.Contains(p.ProductId)).Any() == true)
                {
                    foreach (var purchase in purchases)
                    {
                        // A null purchase yields a null id, which matches no branch in the handler
                        // and changes nothing.
                        await HandleOneTimePurchaseAsync(purchase?.ProductId);
                    }
                    // Assigning the list overwrites any stored one-time purchases, so ids that the
                    // store no longer returns are dropped.
                    AppSecureStorage.Instance.OneTimePurchases = purchases?.Select(p => p.ProductId).ToList();
                    return true;
                }
                else
                {
                    UserDialogs.Instance.Toast(Standard.Resx.AppResources.NoPurchaseToRestore, TimeSpan.FromSeconds(2));
                }
                return false;
            }
            catch
            {
                // On iOS a failed restore returns false without a toast. Other platforms show one.
                if (Device.RuntimePlatform != Device.iOS)
                {
                    UserDialogs.Instance.Toast(Standard.Resx.AppResources.PurchasesNotRestored + " " + Standard.Resx.AppResources.TryAgainLater, TimeSpan.FromSeconds(2));
                }
                return false;
            }
        }

        /// <summary>
        /// Returns null only when offline. Every other failure returns false. In-app items unless
        /// another item type is asked for.
        /// </summary>
        public async Task<bool?> WasItemPurchased(string productId, ItemType itemType = ItemType.InAppPurchase)
        {
            // The offline check happens before any connection attempt, so no disconnect is needed
            // on that path.
            if (!AppData.IsConnected)
            {
                return null;
            }
            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync();
                if (!connected)
                {
                    return false;
                }

                var purchases = await billing.GetPurchasesAsync(itemType);
                // The product id must match exactly within the purchases of the requested item
                // type. A null purchase list counts as not purchased.
                if (purchases?.Any(p => p.ProductId == productId) == true)
                {
                    return true;
                }
                return false;
            }
            catch (InAppBillingPurchaseException)
            {
                // PurchaseError.AlreadyOwned Check previous purchases overrides because we're removing non-consumables
            }
            catch (Exception)
            {
                // No internet connection
            }
            finally
            {
                // Runs after both the true and false returns above, and after a caught exception,
                // before the final false.
                await billing.DisconnectAsync();
            }
            return false;
        }

        /// <summary>
        /// Counts cards with at least one image. A null query result gives null, which the
        /// allowance helpers treat as 0.
        /// </summary>
        public async Task<int?> CardImageCountAsync()
        {
            var cardsWithImages = await DbManager.Instance.GetCardsByQueryEncryptedAsync(x => x.CardFrontImage != null || x.CardBackImage != null);
            return cardsWithImages?.Count();
        }
        /// <summary>
        /// Counts cards whose IsCardInWallet is true. These are the passes measured against
        /// PurchasedPassCount.
        /// </summary>
        public async Task<int?> CardPassCountAsync()
        {
            var cardsWithImages = await DbManager.Instance.GetCardsByQueryEncryptedAsync(x => x.IsCardInWallet == true);
            return cardsWithImages?.Count();
        }

        /// <summary>
        /// Returns true when the limit is reached, after the action sheet closes, whatever the user
        /// picked. Unlimited images or any entitlement skip the check. Because the helper first
        /// raises the allowance to usage, usage can never exceed it, so equality triggers the
        /// sheet, e.g. 2 images with allowance 2.
        /// </summary>
        public async Task<bool> CheckHandleMaxPhotoReached()
        {
            if (UnlimitedImages || HasProEntitlement())
            {
                return false;
            }
            var count = await SetImageCountGetUsedImageCount();
            if (count >= PurchasedImageCount)
            {
                // Shows Cancel and two choices. Buying opens the purchases page tagged with the
                // max-image source, and earning free plays a reward video.
                var result = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync(Standard.Resx.AppResources.MaxImageCountReached, Standard.Resx.AppResources.Cancel, null, null, Standard.Resx.AppResources.PurchaseAdditional, Standard.Resx.AppResources.EarnFree);
                if (result == Standard.Resx.AppResources.PurchaseAdditional)
                {
                    await AppExtensions.PopToOrCreateAsync<PurchasesPage>(false, "source=" + Constants.MaxImageReached);
                }
                else if (result == Standard.Resx.AppResources.EarnFree)
                {
                    AdsService.Instance.ShowRewardVideoAddCredit();
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same flow as the image check, applied to passes. The check is skipped for unlimited
        /// passes or any entitlement, and the purchases page is tagged with the max-pass source.
        /// </summary>
        public async Task<bool> CheckHandleMaxPassReached()
        {
            if (UnlimitedPasses || HasProEntitlement())
            {
                return false;
            }
            var count = await SetPassCountGetUsedPassCount();
            if (count >= PurchasedPassCount)
            {
                var result = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync(Standard.Resx.AppResources.MaxAppleWalletReached, Standard.Resx.AppResources.Cancel, null, null, Standard.Resx.AppResources.PurchaseAdditional, Standard.Resx.AppResources.EarnFree);
                if (result == Standard.Resx.AppResources.PurchaseAdditional)
                {
                    await AppExtensions.PopToOrCreateAsync<PurchasesPage>(false, "source=" + Constants.MaxPassReached);
                }
                else if (result == Standard.Resx.AppResources.EarnFree)
                {
                    AdsService.Instance.ShowRewardVideoAddCredit();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Raises both allowances by one, e.g. 2 images and 3 passes become 3 and 4.
        /// </summary>
        public void AddReward()
        {
            PurchasedImageCount += 1;
            PurchasedPassCount += 1;
        }

        /// <summary>
        /// Picks the text from the unlimited flags first. Otherwise the remaining count is the
        /// allowance minus usage after the helper syncs them. For example, allowance 5 and 3 used
        /// formats 2 and 5, while 7 used raises the allowance to 7 and formats 0 and 7.
        /// </summary>
        public async Task<string> GetAvailableImagesText()
        {
            if (UnlimitedImages && UnlimitedPasses)
            {
                return Standard.Resx.AppResources.UnlimitedPassesImages;
            }
            else if (UnlimitedImages)
            {
                return Standard.Resx.AppResources.UnlimitedImages;
            }
            var currentImageCount = await SetImageCountGetUsedImageCount();
            var availableImagesCount = PurchasedImageCount - currentImageCount;
            if (UnlimitedPasses)
            {
                return string.Format(Standard.Resx.AppResources.RemainingImagesUnlimitedPasses, availableImagesCount, PurchasedImageCount);
            }
            return string.Format(Standard.Resx.AppResources.RemainingImages, availableImagesCount, PurchasedImageCount);
        }

        /// <summary>
        /// Only UnlimitedPasses is consulted here. Otherwise it formats remaining and total passes,
        /// e.g. allowance 3 and 1 used gives 2 and 3.
        /// </summary>
        public async Task<string> GetAvailablePassesText()
        {
            if (UnlimitedPasses)
            {
                return Standard.Resx.AppResources.UnlimitedPasses;
            }
            var currentPassCount = await SetPassCountGetUsedPassCount();
            var availablePassCount = PurchasedPassCount - currentPassCount;
            return string.Format(Standard.Resx.AppResources.RemainingPasses, availablePassCount, PurchasedPassCount);
        }

        /// <summary>
        /// Subscription entitlements are checked first, so the store lookup inside the one-time
        /// check runs only without them.
        /// </summary>
        public bool HasProVersion()
        {
            if (HasProEntitlement())
            {
                return true;
            }
            return HasProOneTimePurchase();
        }

        /// <summary>
        /// Any stored entitlement counts, whatever its value, while a null or empty list does not.
        /// </summary>
        public bool HasProEntitlement()
        {
            var entitlements = AppSecureStorage.Instance.PurchasedEntitlements;
            if (entitlements == null)
            {
                return false;
            }
            return entitlements.Any();
        }

        bool HasProOneTimePurchase()
        {
            // Local flags decide first. An image allowance above 45 counts as pro, and the
            // pictures purchase always produces one, since it stores usage plus 50.
            if (UnlimitedImages || UnlimitedPasses || (DbManager.Instance?.RemoveAdsPurchased ?? false) || PurchasedImageCount > 45)
            {
                return true;
            }
            return CheckSecureStorageOneTimePurchases();
        }

        /// <summary>
        /// The store is queried only when storage shows no non-consumable and this has not yet been
        /// checked. ResetPurchaseSubscriptions clears that flag to allow another query.
        /// </summary>
        bool CheckSecureStorageOneTimePurchases()
        {
            var availableInStore = SecureStorageHasOneTimePurchase();
            AppExtensions.DebugIt($"{Constants.Purchase}: HasProVersion(), secureStorageHasOneTimePurchase: {availableInStore}, AppData.AppHistory.CheckedPreviousPurchases: {AppData.AppHistory.CheckedPreviousPurchases}");
            if (!availableInStore && !AppData.AppHistory.CheckedPreviousPurchases)
            {
                // Blocks until the store answers for every non-consumable id, then reads storage
                // again.
                UpdateSecureStorageOneTimePurchasesFromStore();
                availableInStore = SecureStorageHasOneTimePurchase();
            }
            return availableInStore;
        }

        /// <summary>
        /// True when any stored id appears in NonConsumables. A missing list or missing storage
        /// gives false.
        /// </summary>
        static bool SecureStorageHasOneTimePurchase()
        {
            var purchases = AppSecureStorage.Instance?.OneTimePurchases;
            if (purchases == null)
            {
                return false;
            }
            return purchases.Any(p => Constants.NonConsumables.Contains(p));
        }

        /// <summary>
        /// Queries the store once per non-consumable id, each call connecting and disconnecting.
        /// Offline it returns without setting CheckedPreviousPurchases, so a later call can try
        /// again. If anything throws, the exception is swallowed, storage and the flag stay
        /// unchanged, and the next check retries.
        /// </summary>
        void UpdateSecureStorageOneTimePurchasesFromStore()
        {
            if (!AppData.IsConnected || AppData.AppHistory.CheckedPreviousPurchases)
            {
                return;
            }
            try
            {
                var purchases = new HashSet<string>();
                foreach (var productId in Constants.NonConsumables)
                {
                    CheckAddPurchaseToList(purchases, productId);
                }

                // Update Secure Store purchases if different
                if (AppSecureStorage.Instance.OneTimePurchases != null)
                {
                    // Stored ids the store did not report are kept, so a purchase recorded earlier
                    // survives a store answer that omits it.
                    foreach (var purchase in new HashSet<string>(AppSecureStorage.Instance.OneTimePurchases.Select(x => x)).Where(x => !purchases.Contains(x)))
                    {
                        purchases.Add(purchase);
                        AppExtensions.DebugIt($"{Constants.Purchase}: Update secure storage purchases from store. Purchase: { purchase}");
                    }
                }
                AppSecureStorage.Instance.OneTimePurchases = purchases.ToList();
                // Set only after storage is written, so the store is not queried again until
                // ResetPurchaseSubscriptions clears it.
                AppData.AppHistory.CheckedPreviousPurchases = true;
                AppExtensions.DebugIt($"{Constants.Purchase}: Complete update secure storage purchases from store.");
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Adds the id only when WasItemPurchased returns true. A null result from being offline
        /// and false both leave the set unchanged. An exception surfacing through Result reaches
        /// the catch in UpdateSecureStorageOneTimePurchasesFromStore.
        /// </summary>
        static void CheckAddPurchaseToList(HashSet<string> purchases, string productId)
        {
            // Waits for the store's answer off the calling thread, which may be the main thread.
            if (Task.Run(() => Instance.WasItemPurchased(productId)).Result == true)
            {
                purchases.Add(productId);
            }
        }
    }
}
