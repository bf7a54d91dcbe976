/*
 * Drives a paywall screen that loads subscription products from the store, shows their prices, and
 * buys or restores them through the shared PurchasesService singleton. The constructor wires the
 * commands and starts a store-availability check. OnAppearing reloads the products each time the
 * view appears, and SetArgs records which page opened the paywall. A purchase runs
 * PerformPurchaseItemAsync and then HandlePurchaseResult. A successful subscription opens the
 * trial-reminder popup, whose answer goes through EnrollTrialNotificationCommand before leaving,
 * while a successful one-time product leaves at once. Every exit in this class goes through
 * NavigateToMainPage, which picks its route from Source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using System.Windows.Input;
using Xamarin.Forms.CommonCore;
using System.ComponentModel;

using CardManager.Models;
using CardManager.Config;
using CardManager.Database;
using CardManager.Extensions;
using CardManager.Standard.Resx;
using CardManager.Services;
using Cm.Common;
using Acr.UserDialogs;
using Config.CardManager;
using Plugin.Media.Abstractions;
using Plugin.InAppBilling;
using Plugin.LocalNotification;

namespace CardManager.ViewModels
{
    public class NamiLinkedPaywallViewModel : CoreViewModel
    {
        #region Fields

        /// <summary>
        /// Null until SetArgs copies the opening page's source. NavigateToMainPage compares it with
        /// OnBoardingPage to choose its route.
        /// </summary>
        private SourceEnum? _source;

        private bool _isStoreLoading;
        private bool _isStoreAvailable;
        private bool _displayStoreUnavailable;

        private InAppBillingProductModel _weeklyProduct;

        private InAppBillingProductModel _monthlyProduct;

        private InAppBillingProductModel _annualProduct;

        private InAppBillingProductModel _lifetimeProduct;

        private InAppBillingProductModel _selectedProduct;

        private bool _isOtherPlansVisible;

        private Thickness _bottomPancakePadding;

        private string _continueTopText;

        /// <summary>
        /// While true, the view shows the trial-reminder popup. HandlePurchaseResult sets it after
        /// a subscription succeeds, and EnrollTrialNotificationCommand clears it.
        /// </summary>
        private bool _openNotiicationEnrollPopup;

        private bool _isLoadingViewVisible;

        private string _reminderNotificationText;

        private ICommand _purchaseItemCommand;

        private ICommand _restorePurchasesCommand;

        private ICommand _displayPurchaseInfoCommand;

        private ICommand _resetPurchasesCommand;

        private ICommand _resetSubscriptionsCommand;

        private ICommand _termsCommand;

        private ICommand _privacyPolicyCommand;

        private ICommand _toggleOtherPlansVisibleCommand;

        private ICommand _closePaywallCommand;

        private ICommand _enrollTrialNotificationCommand;
        private ICommand _resetCheckedPreviousPurchasesCommand;
        private ICommand _sendFeedbackCommand;

        private bool tempToggle;

        #endregion Fields

        #region Properties

        public SourceEnum? Source
        {
            get => _source;
            set
            {
                // Compares through the Source getter, which reads _source, so setting the same
                // value or null over null raises no change notification.
                if (Nullable.Equals(Source, value)) return;
                _source = value;
                OnPropertyChanged();
            }
        }

        public bool IsStoreLoading
        {
            get => _isStoreLoading;
            set
            {
                if (_isStoreLoading == value) return;
                _isStoreLoading = value;
                OnPropertyChanged();
            }
        }

        public bool IsStoreAvailable
        {
            get => _isStoreAvailable;
            set
            {
                if (_isStoreAvailable == value) return;
                _isStoreAvailable = value;
                OnPropertyChanged();
            }
        }

        public bool DisplayStoreUnavailable
        {
            get => _displayStoreUnavailable;
            set
            {
                if (_displayStoreUnavailable == value) return;
                _displayStoreUnavailable = value;
                OnPropertyChanged();
            }
        }

        private string _proUserTopText;
        private string _proUserBottomText;

        /// <summary>
        /// True only when AppHistory exists and AcceptedEULA is false or null. It is computed on
        /// each read and raises no change notification of its own.
        /// </summary>
        public bool IsLoginVisible => AppData.AppHistory != null && AppData.AppHistory?.AcceptedEULA != true;

        public InAppBillingProductModel WeeklyProduct
        {
            get => _weeklyProduct;
            set
            {
                if (Equals(_weeklyProduct, value)) return;
                _weeklyProduct = value;
                OnPropertyChanged();
            }
        }

        public InAppBillingProductModel MonthlyProduct
        {
            get => _monthlyProduct;
            set
            {
                if (Equals(_monthlyProduct, value)) return;
                _monthlyProduct = value;
                OnPropertyChanged();
            }
        }

        public InAppBillingProductModel AnnualProduct
        {
            get => _annualProduct;
            set
            {
                if (Equals(_annualProduct, value)) return;
                _annualProduct = value;
                OnPropertyChanged();
            }
        }

        public InAppBillingProductModel LifetimeProduct
        {
            get => _lifetimeProduct;
            set
            {
                if (Equals(_lifetimeProduct, value)) return;
                _lifetimeProduct = value;
                OnPropertyChanged();
            }
        }

        public InAppBillingProductModel SelectedProduct
        {
            get => _selectedProduct;
            set
            {
                if (Equals(_selectedProduct, value)) return;
                _selectedProduct = value;
                OnPropertyChanged();
            }
        }

        public bool IsOtherPlansVisible
        {
            get => _isOtherPlansVisible;
            set
            {
                if (_isOtherPlansVisible == value) return;
                _isOtherPlansVisible = value;
                OnPropertyChanged();
            }
        }

        public Thickness BottomPancakePadding
        {
            get => _bottomPancakePadding;
            set
            {
                if (_bottomPancakePadding == value) return;
                _bottomPancakePadding = value;
                OnPropertyChanged();
            }
        }

        public string ContinueTopText
        {
            get => _continueTopText;
            set
            {
                if (string.Equals(_continueTopText, value)) return;
                _continueTopText = value;
                OnPropertyChanged();
            }
        }

        public bool OpenNotiicationEnrollPopup
        {
            get => _openNotiicationEnrollPopup;
            set
            {
                if (_openNotiicationEnrollPopup == value) return;
                _openNotiicationEnrollPopup = value;
                OnPropertyChanged();
            }
        }

        public bool IsLoadingViewVisible
        {
            get => _isLoadingViewVisible;
            set
            {
                if (_isLoadingViewVisible == value) return;
                _isLoadingViewVisible = value;
                OnPropertyChanged();
            }
        }

        public string ReminderNotificationText
        {
            get => _reminderNotificationText;
            set
            {
                if (string.Equals(_reminderNotificationText, value)) return;
                _reminderNotificationText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Always false, so any view bound to it keeps the reset-purchases controls hidden.
        /// </summary>
        public bool IsResetPurchasesVisible
        {
            get
            {
                return false;
            }
        }

        public string ProUserTopText
        {
            get
            {
                // The text is read from resources on first access and cached. It is read again
                // only while the cache is null or whitespace.
                if (string.IsNullOrWhiteSpace(_proUserTopText))
                {
                    _proUserTopText = AppResources.ProUserTop;
                    // Turns each literal backslash-n pair in the resource text into a real line
                    // break. For example, "Go\nPro" becomes two lines.
                    _proUserTopText = _proUserTopText.Replace("\\n", Environment.NewLine);
                }
                return _proUserTopText;
            }
        }

        public string ProUserBottomText
        {
            get
            {
                // Cached the same way as ProUserTopText, but with no line-break replacement.
                if (string.IsNullOrWhiteSpace(_proUserBottomText))
                {
                    _proUserBottomText = AppResources.ProUserBottom;
                }
                return _proUserBottomText;
            }
        }

        public string SupportEmailAddress
        {
            get => Constants.SupportEmailAddress;
        }

        public ICommand PurchaseItemCommand
        {
            get => _purchaseItemCommand;
            set
            {
                if (Equals(_purchaseItemCommand, value)) return;
                _purchaseItemCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand RestorePurchasesCommand
        {
            get => _restorePurchasesCommand;
            set
            {
                if (Equals(_restorePurchasesCommand, value)) return;
                _restorePurchasesCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand DisplayPurchaseInfoCommand
        {
            get => _displayPurchaseInfoCommand;
            set
            {
                if (Equals(_displayPurchaseInfoCommand, value)) return;
                _displayPurchaseInfoCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ResetPurchasesCommand
        {
            get => _resetPurchasesCommand;
            set
            {
                if (Equals(_resetPurchasesCommand, value)) return;
                _resetPurchasesCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ResetSubscriptionsCommand
        {
            get => _resetSubscriptionsCommand;
            set
            {
                if (Equals(_resetSubscriptionsCommand, value)) return;
                _resetSubscriptionsCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand TermsCommand
        {
            get => _termsCommand;
            set
            {
                if (Equals(_termsCommand, value)) return;
                _termsCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand PrivacyPolicyCommand
        {
            get => _privacyPolicyCommand;
            set
            {
                if (Equals(_privacyPolicyCommand, value)) return;
                _privacyPolicyCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ToggleOtherPlansVisibleCommand
        {
            get => _toggleOtherPlansVisibleCommand;
            set
            {
                if (Equals(_toggleOtherPlansVisibleCommand, value)) return;
                _toggleOtherPlansVisibleCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ClosePaywallCommand
        {
            get => _closePaywallCommand;
            set
            {
                if (Equals(_closePaywallCommand, value)) return;
                _closePaywallCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand EnrollTrialNotificationCommand
        {
            get => _enrollTrialNotificationCommand;
            set
            {
                if (Equals(_enrollTrialNotificationCommand, value)) return;
                _enrollTrialNotificationCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ResetCheckedPreviousPurchasesCommand
        {
            get => _resetCheckedPreviousPurchasesCommand;
            set
            {
                if (Equals(_resetCheckedPreviousPurchasesCommand, value)) return;
                _resetCheckedPreviousPurchasesCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand SendFeedbackCommand
        {
            get => _sendFeedbackCommand;
            set
            {
                if (Equals(_sendFeedbackCommand, value)) return;
                _sendFeedbackCommand = value;
                OnPropertyChanged();
            }
        }
        #endregion Properties

        #region Constructors

        ~NamiLinkedPaywallViewModel()
        {
        }

        public NamiLinkedPaywallViewModel()
        {
            // Ignores a null parameter and any tap while PurchasesService.Instance.IsPurchasing is
            // set. The flag is shared with the restore command, so a purchase and a restore do not
            // start over each other.
            PurchaseItemCommand = new CoreCommand(async obj =>
            {
                if (obj == null)
                    return;
                if (PurchasesService.Instance.IsPurchasing)
                    return;
                // The flag is set before the await and cleared after it, so it stays true for the
                // whole purchase flow, including the store dialogs.
                PurchasesService.Instance.IsPurchasing = true;
                await PerformPurchaseItemAsync(obj);
                PurchasesService.Instance.IsPurchasing = false;
            });

            // Restores from the store with the loading overlay shown. The success alert appears
            // only when RestorePurchases returns true. The page then navigates away whatever the
            // result.
            RestorePurchasesCommand = new CoreCommand(async obj =>
            {
                if (PurchasesService.Instance.IsPurchasing)
                    return;
                PurchasesService.Instance.IsPurchasing = true;
                Vibrate();
                IsLoadingViewVisible = true;
                if (await PurchasesService.Instance.RestorePurchases())
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.PurchasesRestored);
                }
                IsLoadingViewVisible = false;
                PurchasesService.Instance.IsPurchasing = false;
                await NavigateToMainPage();
            });

            // Shows the tapped product's InfoText and SubText in one alert, separated by a blank
            // line.
            DisplayPurchaseInfoCommand = new CoreCommand(async obj =>
            {
                if (obj == null)
                    return;
                var product = (InAppBillingProductModel)obj;
                await UserDialogs.Instance.AlertAsync(product.InfoText + Environment.NewLine + Environment.NewLine + product.SubText);
            });

            ResetPurchasesCommand = new CoreCommand(async obj =>
            {
                await PurchasesService.Instance.ResetAllPurchases(true);
            });

            ResetSubscriptionsCommand = new Command(() =>
            {
                PurchasesService.Instance.ResetPurchaseSubscriptions();
            });

            TermsCommand = new Command(()=>
            {
                SystemServices.OpenTermsOfService();
            });

            PrivacyPolicyCommand = new Command(() =>
            {
                SystemServices.OpenPrivacyPolicy();
            });

            ToggleOtherPlansVisibleCommand = new Command(() =>
            {
                IsOtherPlansVisible = !IsOtherPlansVisible;
            });

            ClosePaywallCommand = new Command(async () =>
            {
                await NavigateToMainPage();
            });

            // The parameter is the popup's answer read as a nullable bool. Only true schedules the
            // trial-end reminder. Any other non-null answer still closes the popup, hides the
            // loading overlay left on by HandlePurchaseResult, and leaves the paywall. A null
            // parameter does nothing, so the popup stays open.
            EnrollTrialNotificationCommand = new Command(async obj =>
            {
                if (obj == null)
                    return;
                if (obj.ToSafeNullableBool()== true)
                {
                    await EnrollTrialEndNotification();
                }

                OpenNotiicationEnrollPopup = false;
                IsLoadingViewVisible = false;
                await NavigateToMainPage();
            });

            ResetCheckedPreviousPurchasesCommand = new Command(() =>
            {
                AppData.AppHistory.CheckedPreviousPurchases = false;
            });

            // As the flyout's Send Feedback: the feedback page.
            SendFeedbackCommand = new CoreCommand(async obj =>
            {
                await AppExtensions.PopToOrCreateAsync<FeedbackPage>();
            });

            // Started without awaiting, so the constructor returns before IsStoreAvailable holds
            // the store's answer.
            CheckStoreAvailable();
        }

        #endregion Constructors

        #region Methods


        #region StoreAction Methods

        private void Vibrate()
        {
            // Gives a click-style haptic tap through Xamarin.Essentials when a restore starts.
            Xamarin.Essentials.HapticFeedback.Perform(Xamarin.Essentials.HapticFeedbackType.Click);
        }

        private async Task PerformPurchaseItemAsync(object obj)
        {
            // The cast assumes the command parameter is an InAppBillingProductModel. An id listed
            // in Constants.SubscriptionsUnlimitedAccess counts as a subscription, and every other
            // id counts as a one-time in-app purchase.
            var product = (InAppBillingProductModel)obj;
            var isSubscription = Constants.SubscriptionsUnlimitedAccess.Contains(product.ProductId);
            // The overlay stays up until HandlePurchaseResult or the enroll popup's command hides
            // it.
            IsLoadingViewVisible = true;
            // A subscription the store already holds is not bought again; for a one-time product
            // the service looks for a previous purchase itself.
            var purchaseSuccess = isSubscription && await CheckRestorePurchasesAsync(isSubscription, product);
            // Reached for every one-time product and for any subscription the store did not report
            // as held. The item type sent to the store follows isSubscription.
            if (!purchaseSuccess)
            {
                purchaseSuccess = await PurchasesService.Instance.PerformPurchaseItemAsync(product.ProductId, Source,
                    isSubscription ? ItemType.Subscription : ItemType.InAppPurchase, !isSubscription);
            }
            HandlePurchaseResult(product, purchaseSuccess, isSubscription);
        }

        /// <summary>
        /// Whether the store holds a purchase of the product; false offline or when the store
        /// can't be asked.
        /// </summary>
        private async Task<bool> CheckRestorePurchasesAsync(bool isSubscription, InAppBillingProduct product) =>
            await PurchasesService.Instance.WasItemPurchased(product.ProductId, isSubscription ? ItemType.Subscription : ItemType.InAppPurchase) == true;

        /// <summary>
        /// Chooses one of three outcomes. A successful subscription opens the reminder popup with
        /// the loading overlay still visible. A successful one-time purchase leaves the paywall. A
        /// failure only hides the overlay and keeps the user on the paywall.
        /// </summary>
        private void HandlePurchaseResult(InAppBillingProductModel product, bool purchaseSuccess, bool isSubscription)
        {
            if (purchaseSuccess && isSubscription)
            {
                // Stored so that EnrollTrialEndNotification can read this product's FreeDays once
                // the user answers the popup.
                SelectedProduct = product;
                // For example, FreeDays "7" gives "Your 7-day trial has started!".
                ReminderNotificationText = "Your " + product?.FreeDays + "-day trial has started!";
                OpenNotiicationEnrollPopup = true;
            }
            else if (purchaseSuccess)
            {
                NavigateToMainPage();
            }
            else
            {
                IsLoadingViewVisible = false;
            }
        }

        private async Task CheckStoreAvailable()
        {
            // Binds the store's availability answer. DisplayStoreUnavailable is set separately
            // from the product list.
            IsStoreAvailable = await PurchasesService.Instance.IsStoreAvailable();
        }

        private async Task EnrollTrialEndNotification()
        {
            // FreeDays is the text parsed from the product id in GetProducts. A value of 0 falls
            // back to a 7-day trial.
            var freeDaysLeft = SelectedProduct.FreeDays.ToSafeInt();
            if (freeDaysLeft == 0)
                freeDaysLeft = 7;
            // The reminder fires two days before the trial ends. Example: "7" gives 7 − 2 = 5, so
            // the reminder is scheduled for DateTime.Now plus 5 days.
            int daysUntilTrialEndNotification = freeDaysLeft - 2;

            // Uses the fixed notification id 100 with the local time computed above, through
            // Plugin.LocalNotification.
            var notification = new NotificationRequest
            {
                NotificationId = 100,
                Title = "Just 2 days left on your trial",
                Description = "A Friendly reminder that your subscription changes in 2 days. If you would like to downgrade you can do that in device settings.",
                Schedule =
                {
                    NotifyTime = DateTime.Now.AddDays(daysUntilTrialEndNotification)
                }
            };
            await NotificationCenter.Current.Show(notification);
            // The toast is shown only after NotificationCenter.Show has completed, at the top of
            // the screen for 3 seconds.
            var toastConfig = new ToastConfig("Notification successfully enrolled")
            {
                Position = ToastPosition.Top,
                Duration = TimeSpan.FromSeconds(3),
            };
            UserDialogs.Instance.Toast(toastConfig);
        }

        #endregion StoreAction Methods

        #region LoadData Methods

        private async Task NavigateToMainPage()
        {
            // When the paywall was opened from onboarding and the backup strategy is not server
            // backup, the flow hands over to AccountViewModel's continue-without-sign-in command.
            // Every other case pops the Shell navigation stack back to its root page.
            if (Source == SourceEnum.OnBoardingPage && DbManager.Instance.CurrentBackupStrategy != Config.BackupStrategyEnum.ServerBackup)
            {
                CoreDependencyService.GetViewModel<AccountViewModel>().ContinueNoSigninCommand.Execute(null);
            }
            else
            {
                await Shell.Current?.Navigation?.PopToRootAsync();
            }
        }

        private async Task LoadDataAsync()
        {
            // IsStoreLoading brackets the product load so the view can show a loading state while
            // the store is queried.
            IsStoreLoading = true;
            await GetProducts();
            IsStoreLoading = false;
        }

        private async Task GetProducts()
        {
            // The paywall is shown on iOS, where the store finds products by id whatever their type.
            var products = await PurchasesService.Instance.GetInAppProductsInfo(Constants.SubscriptionsUnlimitedAccess);
            // True when the store returns null or an empty list. In that case SetProducts below
            // also returns without touching the current products.
            DisplayStoreUnavailable = products?.Any() != true;
            SetProducts(products?.Select(p => new InAppBillingProductModel
            {
                ProductId = p.ProductId,
                Name = p.Name,
                Description = p.Description,
                LocalizedPrice = p.LocalizedPrice,
                Duration = Constants.AnnualSubscriptionsUnlimitedAccess.Contains(p.ProductId) ? DurationEnum.Annual : DurationEnum.Monthly,
                LocalizedDuration = Constants.AnnualSubscriptionsUnlimitedAccess.Contains(p.ProductId) ? "year" : "month",
                // The id names the plan's free days last: "7d0" in pc_899_1y_7d0.
                FreeDays = p.ProductId.Split('_').Last().Split('d')[0],
                DisplayText = p.Name + " " + p.LocalizedPrice
            }).ToList());
        }

        private void SetProducts(List<InAppBillingProductModel> inAppBillingProducts)
        {
            // A null or empty list leaves the previously loaded products and ContinueTopText as
            // they were.
            if (inAppBillingProducts == null || !inAppBillingProducts.Any())
                return;
            // This value picks which plan's price builds ContinueTopText. As written it is Annual,
            // so the annual product's text is used.
            var durationEnum = DurationEnum.Annual;
            // Each slot takes the first product with that duration, or null if none matches. After
            // GetProducts, WeeklyProduct and LifetimeProduct are therefore null.
            WeeklyProduct = inAppBillingProducts?.FirstOrDefault(p => p.Duration == DurationEnum.Weekly);
            MonthlyProduct = inAppBillingProducts?.FirstOrDefault(p => p.Duration == DurationEnum.Monthly);
            AnnualProduct = inAppBillingProducts?.FirstOrDefault(p => p.Duration == DurationEnum.Annual);
            LifetimeProduct = inAppBillingProducts?.FirstOrDefault(p => p.Duration == DurationEnum.Lifetime);

            switch (durationEnum)
            {
                case DurationEnum.Lifetime:
                    ContinueTopText = "Set lifetime text";
                    break;
                case DurationEnum.Weekly:
                    ContinueTopText = string.Format(AppResources.FreeDays, WeeklyProduct?.FreeDays, WeeklyProduct?.LocalizedPrice, WeeklyProduct?.LocalizedDuration);
                    break;
                case DurationEnum.Monthly:
                    ContinueTopText = string.Format(AppResources.FreeDays, MonthlyProduct?.FreeDays, MonthlyProduct?.LocalizedPrice, MonthlyProduct?.LocalizedDuration);
                    break;
                case DurationEnum.Annual:
                default:
                    // Fills AppResources.FreeDays with free days, price and duration word in that
                    // order. With a null AnnualProduct those three arguments are null.
                    ContinueTopText = string.Format(AppResources.FreeDays, AnnualProduct?.FreeDays, AnnualProduct?.LocalizedPrice, AnnualProduct?.LocalizedDuration);
                    break;
            }
        }


        #endregion LoadData Methods

        #region Overrides

        public override void SetArgs(DefaultArgs args)
        {
            // Source is copied after the base call, so NavigateToMainPage knows which page opened
            // the paywall.
            base.SetArgs(args);
            Source = args.Source;
        }

        #endregion Overrides

        #region Parent Override

        public void OnAppearing()
        {
            // Started without awaiting, so the products reload each time the view appears while
            // OnAppearing returns at once.
            LoadDataAsync();
        }

        public override void OnViewMessageReceived(string key, Object obj)
        {

        }

        #endregion Parent Override

        #endregion Methods
    }
}
