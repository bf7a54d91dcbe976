/*
 * Drives the in-app purchase store screen: it builds a local product catalogue, asks the purchases
 * service for live store data, merges the two and exposes the result with loading and availability
 * flags for binding. OnAppearing starts LoadData, which runs GetProducts and GetAvailableImageText
 * at the same time. The buy and restore commands show a full-screen overlay, call
 * PurchasesService.Instance, hide the overlay and then reload through PurchaseCompleted without
 * the store spinner. Source comes from the navigation arguments in SetArgs and is passed along
 * with each purchase. Each property setter returns early on an unchanged value, so bound views are
 * notified only on real changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using CardManager.Config;
using CardManager.Dependencies;
using CardManager.Models;
using CardManager.Services;
using CardManager.Standard.Resx;
using CardManager.ViewModels.Base;
using Config.CardManager;
using Plugin.InAppBilling;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager.ViewModels
{
    /// <summary>
    /// Each setter follows one pattern: compare with the current value, return if equal, otherwise
    /// store it and raise OnPropertyChanged.
    /// </summary>
    public class PurchasesViewModel : CardsBaseViewModel
    {
        #region Private Variables

        private SourceEnum? _source;
        private List<InAppBillingProductModel> _products;
        private bool _isStoreAvailable;
        private bool _isStoreLoading;
        private bool _displayStoreUnavailable;
        private string _availableImagesText;
        private ICommand _purchaseItemCommand;
        private ICommand _restorePurchasesCommand;
        private ICommand _displayPurchaseInfoCommand;
        private ICommand _resetPurchasesCommand;
        private ICommand _resetSubscriptionsCommand;
        private ICommand _resetCheckedPreviousPurchasesCommand;

        #endregion

        #region Public Properties		

        public SourceEnum? Source
        {
            get => _source;
            set
            {
                // The static Equals compares the boxed nullable values, so two nulls, or two equal
                // enum values, count as unchanged and raise no notification.
                if (SourceEnum.Equals(Source, value))
                {
                    return;
                }

                _source = value;
                OnPropertyChanged();
            }
        }

        public List<InAppBillingProductModel> Products
        {
            get => _products;
            set
            {
                // Equals here compares list references, so assigning a new list with the same
                // items still notifies, while changing the current list in place does not.
                if (Equals(Products, value))
                {
                    return;
                }

                _products = value;
                OnPropertyChanged();
            }
        }

        public bool IsStoreAvailable
        {
            get => _isStoreAvailable;
            set
            {
                if (_isStoreAvailable == value)
                {
                    return;
                }

                _isStoreAvailable = value;
                OnPropertyChanged();
            }
        }

        public bool IsStoreLoading
        {
            get => _isStoreLoading;
            set
            {
                if (_isStoreLoading == value)
                {
                    return;
                }

                _isStoreLoading = value;
                OnPropertyChanged();
            }
        }

        public bool DisplayStoreUnavailable
        {
            get => _displayStoreUnavailable;
            set
            {
                if (_displayStoreUnavailable == value)
                {
                    return;
                }

                _displayStoreUnavailable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is a constant, so any view bound to it keeps the reset controls hidden regardless
        /// of the reset commands below.
        /// </summary>
        public bool IsResetPurchasesVisible => false;

        public string AvailableImagesText
        {
            get => _availableImagesText;
            set
            {
                // The comparison ignores case, so a new text that differs only in letter case is
                // dropped and the old text stays on screen.
                if (string.Equals(_availableImagesText, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _availableImagesText = value;
                OnPropertyChanged();
            }
        }

        public ICommand PurchaseItemCommand
        {
            get => _purchaseItemCommand;
            set
            {
                if (Equals(_purchaseItemCommand, value))
                {
                    return;
                }

                _purchaseItemCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand RestorePurchasesCommand
        {
            get => _restorePurchasesCommand;
            set
            {
                if (Equals(_restorePurchasesCommand, value))
                {
                    return;
                }

                _restorePurchasesCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand DisplayPurchaseInfoCommand
        {
            get => _displayPurchaseInfoCommand;
            set
            {
                if (Equals(_displayPurchaseInfoCommand, value))
                {
                    return;
                }

                _displayPurchaseInfoCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ResetPurchasesCommand
        {
            get => _resetPurchasesCommand;
            set
            {
                if (Equals(_resetPurchasesCommand, value))
                {
                    return;
                }

                _resetPurchasesCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ResetSubscriptionsCommand
        {
            get => _resetSubscriptionsCommand;
            set
            {
                if (Equals(_resetSubscriptionsCommand, value))
                {
                    return;
                }

                _resetSubscriptionsCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ResetCheckedPreviousPurchasesCommand
        {
            get => _resetCheckedPreviousPurchasesCommand;
            set
            {
                if (Equals(_resetCheckedPreviousPurchasesCommand, value))
                {
                    return;
                }

                _resetCheckedPreviousPurchasesCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion Public Properties

        #region Constructors

        public PurchasesViewModel()
        {
            // Any parameter that is not a product model, or a product with a blank id, ends the
            // command before the overlay appears.
            PurchaseItemCommand = new CoreCommand(async (obj) =>
            {
                if (!(obj is InAppBillingProductModel iap))
                {
                    return;
                }

                string productId = iap.ProductId;
                if (string.IsNullOrWhiteSpace(productId))
                {
                    return;
                }

                ShowLoadingOverlay();
                // The last argument tells the service whether the id appears in
                // Constants.NonConsumables.
                await PurchasesService.Instance.PerformPurchaseItemAsync(productId, Source, ItemType.InAppPurchase, Constants.NonConsumables.Contains(productId));
                // The overlay is hidden only after the purchase call finishes, so the user cannot
                // start a second purchase while one is running.
                IsLoadingOverlay = false;
                PurchaseCompleted();
            });
            
            // After a restore the view refreshes the same way as after a purchase, so restored
            // items show up in the image and pass texts.
            RestorePurchasesCommand = new CoreCommand((async obj =>
            {
                ShowLoadingOverlay();
                bool complete = await PurchasesService.Instance.RestorePurchases();
                if (complete)
                {
                    // The alert is awaited before the overlay is cleared, so the overlay stays up
                    // behind the dialog until the user dismisses it; a false result skips the
                    // alert but still reloads.
                    await UserDialogs.Instance.AlertAsync(AppResources.PurchasesRestored);
                }

                IsLoadingOverlay = false;
                PurchaseCompleted();
            }));

            DisplayPurchaseInfoCommand = new CoreCommand((async obj =>
            {
                // A null parameter does nothing; any other non-model parameter makes the cast
                // below throw.
                if (obj == null)
                {
                    return;
                }

                InAppBillingProductModel inAppBillingProduct = (InAppBillingProductModel) obj;
                // The dialog shows InfoText, then a blank line, then SubText; among the catalogue
                // entries only the Apple Wallet item sets both fields.
                string dialogMessage = inAppBillingProduct.InfoText + Environment.NewLine + Environment.NewLine +
                                       inAppBillingProduct.SubText;
                
                await UserDialogs.Instance.AlertAsync(dialogMessage);
            }));

            ResetPurchasesCommand = new CoreCommand(async obj =>
            {
                // The available images text is fetched again afterwards so the screen reflects the
                // reset right away.
                await PurchasesService.Instance.ResetAllPurchases(true);
                AvailableImagesText = await PurchasesService.Instance.GetAvailableImagesText();
            });

            ResetSubscriptionsCommand = new Command(() =>
            {
                PurchasesService.Instance.ResetPurchaseSubscriptions();
            });

            ResetCheckedPreviousPurchasesCommand = new Command(() =>
            {
                AppData.AppHistory.CheckedPreviousPurchases = false;
            });
        }
        #endregion

        #region Event Handlers

        private void PurchaseCompleted()
        {
            // The task is not awaited, so the caller returns before the reload finishes. Passing
            // false leaves the store spinner alone, since the overlay has already covered the
            // wait.
            LoadData(false);
        }
#endregion Event Handlers

        #region Private Methods

        /// <summary>
        /// Both loaders are started before anything is awaited, so the product query and the image
        /// text request run at the same time. With showSpinner false, IsStoreLoading is never set
        /// here, though GetProducts still sets it to false once the store replies.
        /// </summary>
        private async Task LoadData(bool showSpinner = true)
        {
            if (showSpinner)
            {
                IsStoreLoading = true;
            }
            
            Task products = GetProducts();
            Task imageText = GetAvailableImageText();

            await Task.WhenAll(products, imageText);

            if (showSpinner)
            {
                IsStoreLoading = false;
            }
        }

        private void ShowLoadingOverlay()
        {
            // All overlay appearance properties are set before IsLoadingOverlay turns on, so the
            // overlay first appears with the right colour and spinner.
            ShouldOverrideLoadingColor = true;
            LoadingOverlayOpacity = 1.0f;
            LoadingMessageOverlay = "";

            // The dark theme gets the dark background with a light spinner; any other theme gets
            // the light background with a dark spinner, so the spinner always contrasts with the
            // background.
            if (Application.Current.UserAppTheme == OSAppTheme.Dark)
            {
                LoadingOverlayColor = (Color) Application.Current.Resources["white-grayDark"];
                LoadingOverlayIsDarkSpinner = false;
            }
            else
            {
                LoadingOverlayColor = (Color) Application.Current.Resources["white-grayLight"];
                LoadingOverlayIsDarkSpinner = true;
            }

            IsLoadingOverlay = true;
        }

        /// <summary>
        /// Kept as a separate task so LoadData can await it alongside GetProducts.
        /// </summary>
        private async Task GetAvailableImageText()
        {
            AvailableImagesText = await PurchasesService.Instance.GetAvailableImagesText();
        }
        
        private async Task GetProducts()
        {
            // The unavailable message is cleared first, so a retry that succeeds does not leave an
            // old error on screen.
            DisplayStoreUnavailable = false;

            // This local catalogue fixes which ids are queried and supplies the names,
            // descriptions and info texts. Its dollar prices are placeholders that are replaced by
            // the store's localized price after the join below.
            List<InAppBillingProductModel> inAppBillingProducts =
            new List<InAppBillingProductModel>()
            {
                new InAppBillingProductModel()
                {
                    ProductId = "one_thousand_card_pictures_no_ads",
                    Name = AppResources.UnlimitedTitle,
                    Description = Device.RuntimePlatform == Device.iOS ? AppResources.UnlimitedBodyIos : AppResources.UnlimitedBodyAndroid,
                    ProductImage = "Numeric5",
                    LocalizedPrice = "$8.99"
                },
                new InAppBillingProductModel()
                {
                    ProductId = "fifty_card_pictures",
                    Name = string.Format(AppResources.CardPicturesTitle, 50),
                    Description = string.Format(AppResources.CardPicturesBody, 50),
                    ProductImage = "Numeric5",
                    LocalizedPrice = "$5.99"
                },
                new InAppBillingProductModel()
                {
                    ProductId = "apple_wallet_support",
                    Name = AppResources.AppleWalletSupportTitle,
                    Description = AppResources.AppleWalletSupportBody,
                    InfoText = AppResources.AppleWalletSupportInfoText,
                    SubText = await PurchasesService.Instance.GetAvailablePassesText(),
                    LocalizedPrice = "$3.99"
                }
            };

            //Android removed ads is available at all times
            bool isRemoveAdsAvailable = await DependencyService.Get<IRemoteConfigurationService>()?.GetAsync<bool>(Constants.IsRemoveAdsPurchaseAvailable);
            // For example, on iOS with the remote flag false, only the first three products are
            // offered and remove_ads is never queried.
            if (isRemoveAdsAvailable || Device.RuntimePlatform == Device.Android)
            {
                inAppBillingProducts.Add(new InAppBillingProductModel()
                {
                    ProductId = "remove_ads",
                    Name = AppResources.RemoveAdsTitle,
                    Description = AppResources.RemoveAdsBody,
                    ProductImage = "Numeric5",
                    LocalizedPrice = "$3.99",
                });
            }
            
            // Only these ids are sent to the store, so a product must be in the local catalogue to
            // appear at all.
            string[] productIds = inAppBillingProducts.Select(x => x.ProductId).ToArray();

            Task<IEnumerable<InAppBillingProduct>> remoteProductsTask = PurchasesService.Instance.GetInAppProductsInfo(productIds);
            Task<bool> isPromotionActiveTask = DependencyService.Get<IRemoteConfigurationService>()?.GetAsync<bool>(Constants.IsPromotionActive);

            // Store info and the promotion flag are awaited together. IsStoreLoading is cleared as
            // soon as both arrive, before the products are merged.
            await Task.WhenAll(isPromotionActiveTask, remoteProductsTask);
            IsStoreLoading = false;
            
            var remoteProducts = remoteProductsTask.Result;
            var isPromotionActive = isPromotionActiveTask.Result;
            // A null or empty store reply marks the store unavailable and leaves Products
            // unchanged, so a list from an earlier load stays bound.
            if (remoteProducts == null || !remoteProducts.Any())
            {
                IsStoreAvailable = false;
                DisplayStoreUnavailable = true;
                return;
            }
            IsStoreAvailable = true;
            
            // This is an inner join on ProductId, so a catalogue item the store did not return is
            // dropped from the list. Each result takes its text from the catalogue and its price
            // from the store; ProductImage is not copied over.
            var products = inAppBillingProducts
                .Join(remoteProducts, iap => iap.ProductId, rep => rep.ProductId,
                    (iap, rep) => new InAppBillingProductModel()
                    {
                        ProductId = iap.ProductId,
                        Name = iap.Name,
                        Description = iap.Description,
                        LocalizedPrice = rep.LocalizedPrice, // $5.99 US, £5.99 GBP, etc
                        SubText = iap.SubText,
                        InfoText = iap.InfoText
                    }
                );

            // Prices are sorted as text, not as numbers: "$8.99" comes before "$5.99", which comes
            // before "$3.99", so for same-length dollar prices the most expensive item is listed
            // first.
            Products = products?.OrderByDescending(x => x.LocalizedPrice)
                .ToList();
        }

        #endregion Private Methods

        #region Public Methods
        public void OnAppearing()
        {
            // LoadData runs without being awaited and shows the store spinner, so each time the
            // page appears it reloads the products and the image text.
            LoadData();
        }

        public override void SetArgs(DefaultArgs args)
        {
            base.SetArgs(args);
            // The base arguments are applied first, then the source is kept for the purchases made
            // from this screen.
            Source = args.Source;
        }
        #endregion Public Methods
    }
}
