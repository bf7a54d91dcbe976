/*
 * Backs the app's flyout menu with bindable state (auto-lock icon and title, version label,
 * visibility flags for backup, login, logout and remove-ads) and a set of commands that are all
 * created once in the constructor. Most navigation commands await a page push or a browser launch
 * and then close the flyout through Shell.Current.FlyoutIsPresented. The auto-lock icon and title
 * come from AppSecureStorage and PurchasesService in SetAutoLockIconTitle, which runs at
 * construction, after each lock toggle and whenever PurchasesService sends a Purchase message. The
 * visibility flags are computed on every read from AppData.AppHistory and are re-announced when
 * the backup strategy changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

using CardManager.Config;
using CardManager.Dependencies;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.Standard.Resx;
using CardManager.Services;
using CardManager.ViewModels;
using CardManager.Views;
using CardManager.Views.Categories;
using CardManager.Views.OnBoarding;

using Config.CardManager;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager.ViewModels

{
    public class MasterDetailViewModel : CoreViewModel
    {
        #region field

        /// <summary>
        /// Backs IsPresented; none of the commands here touch it, since they close the flyout
        /// through Shell.Current instead.
        /// </summary>
        private Boolean _isPresented;

        /// <summary>
        /// Flipped by HeaderClickedCommand, and its new value is passed to
        /// AppShell.OnToggleHelpFeedback, so it holds the header's current toggle state.
        /// </summary>
        private bool _changed;

        private string autoLockIcon;
        private string autoLockTitle;
        private string _versionNumber;
        /// <summary>
        /// Nothing in this class assigns it, so it stays null until something outside sets
        /// MasterPageItems.
        /// </summary>
        private ObservableCollection<SlidingPageItem> masterPageItems;

        private ICommand _navClicked;
        private ICommand _handleLogoutCommand;
        private ICommand _handleLogInCommand;
        private ICommand _pushFAQPageCommand;
        private ICommand _pushPurchasePageCommand;
        private ICommand _pushCategoriesCommand;
        private ICommand _setThemeCommand;
        private ICommand _launchOtherAppsCommand;
        private ICommand _headerClickedCommand;
        private ICommand _toggleLockCommand;

        #endregion

        #region property
        public bool IsPresented
        {
            get { return _isPresented; }
            set
            {
                // Raising PropertyChanged only on a real change keeps bindings from refreshing for
                // nothing; every property below follows the same rule.
                if (_isPresented != value)
                {
                    _isPresented = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool Changed
        {
            get { return _changed; }
            set
            {
                if (_changed != value)
                {
                    _changed = value;
                    OnPropertyChanged();
                }
            }
        }

        public string AutoLockIcon
        {
            get { return autoLockIcon; }
            set
            {
                // The ordinal compare matches code units exactly, so switching to a different
                // glyph string always raises a notification.
                if (!String.Equals(autoLockIcon,value, StringComparison.Ordinal))
                {
                    autoLockIcon = value;
                    OnPropertyChanged();
                }
            }
        }

        public string AutoLockTitle
        {
            get { return autoLockTitle; }
            set
            {
                if (!String.Equals(autoLockTitle, value, StringComparison.Ordinal))
                {
                    autoLockTitle = value;
                    OnPropertyChanged();
                }
            }
        }

        public string VersionNumber
        {
            get { return _versionNumber; }
            set
            {
                if (!String.Equals(_versionNumber, value, StringComparison.Ordinal))
                {
                    _versionNumber = value;
                    OnPropertyChanged();
                }
            }
        }

        public ObservableCollection<SlidingPageItem> MasterPageItems
        {
            get { return masterPageItems; }
            set
            {
                // The static Equals handles null on either side, so setting null twice raises
                // nothing.
                if (Equals(MasterPageItems, value))
                {
                    return;
                }

                masterPageItems = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region commands
        /// <summary>
        /// Each command property has a notifying setter, but in this class each one is assigned
        /// only once, in the constructor.
        /// </summary>
        public ICommand NavClicked
        {
            get { return _navClicked; }
            set
            {
                if (Equals(_navClicked, value))
                {
                    return;
                }

                _navClicked = value;
                OnPropertyChanged();
            }
        }

        public ICommand HandleLogoutCommand
        {
            get { return _handleLogoutCommand; }
            set
            {
                if (Equals(_handleLogoutCommand, value))
                {
                    return;
                }

                _handleLogoutCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand HandleLogInCommand
        {
            get { return _handleLogInCommand; }
            set
            {
                if (Equals(_handleLogInCommand, value))
                {
                    return;
                }

                _handleLogInCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand PushFAQPageCommand
        {
            get { return _pushFAQPageCommand; }
            set
            {
                if (Equals(_pushFAQPageCommand, value))
                {
                    return;
                }

                _pushFAQPageCommand = value;
                OnPropertyChanged();
            }
        }

		public ICommand PushPurchasePageCommand
        {
            get { return _pushPurchasePageCommand; }
            set
            {
                if (Equals(_pushPurchasePageCommand, value))
                {
                    return;
                }

                _pushPurchasePageCommand = value;
                OnPropertyChanged();
            }
        }

		public ICommand PushCategoriesCommand
        {
            get { return _pushCategoriesCommand; }
            set
            {
                if (Equals(_pushCategoriesCommand, value))
                {
                    return;
                }

                _pushCategoriesCommand = value;
                OnPropertyChanged();
            }
        }

		public ICommand SetThemeCommand
        {
            get { return _setThemeCommand; }
            set
            {
                if (Equals(_setThemeCommand, value))
                {
                    return;
                }

                _setThemeCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand LaunchOtherAppsCommand
        {
            get { return _launchOtherAppsCommand; }
            set
            {
                if (Equals(_launchOtherAppsCommand, value))
                {
                    return;
                }

                _launchOtherAppsCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand HeaderClickedCommand
        {
            get { return _headerClickedCommand; }
            set
            {
                if (Equals(_headerClickedCommand, value))
                {
                    return;
                }

                _headerClickedCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ToggleLockCommand
        {
            get { return _toggleLockCommand; }
            set
            {
                if (Equals(_toggleLockCommand, value))
                {
                    return;
                }

                _toggleLockCommand = value;
                OnPropertyChanged();
            }
        }
        #endregion

        public MasterDetailViewModel()
        {
            // Joins the localized label and the installed version; with a label of "Version" and
            // version "2.1" the text reads "Version: 2.1".
            VersionNumber = AppResources.Version + ": " + VersionTracking.CurrentVersion;

            // The string argument is ignored; any Purchase message simply recomputes the auto-lock
            // title, so the "(Pro)" suffix goes away once the pro version is owned.
            MessagingCenter.Subscribe<PurchasesService, string>(this, Constants.Purchase, (sender, arg) => {
                SetAutoLockIconTitle();
            });

            HandleLogoutCommand = new CoreCommand(async obj =>
            {
                await HandleLogout();
            });

            HandleLogInCommand = new CoreCommand(async obj =>
            {
                await HandleLogIn();
            });

            PushFAQPageCommand = new CoreCommand(async obj =>
            {
                // The page push is awaited before the flyout closes, so the flyout stays open
                // until navigation finishes.
                await AppExtensions.PopToOrCreateAsync<FAQPage>();
                Shell.Current.FlyoutIsPresented = false;
            });

			PushPurchasePageCommand = new CoreCommand(async obj =>
			{
				// The source value tells the purchase page it was opened from the flyout; the lock
				// command passes AutoLockMenu instead.
				await Navigator.NavigateToPurchasePage(SourceEnum.FlyOutPage);
                Shell.Current.FlyoutIsPresented = false;
            });

			PushCategoriesCommand = new CoreCommand(async obj =>
			{
                await AppExtensions.PopToOrCreateAsync<EditCategories>();
                Shell.Current.FlyoutIsPresented = false;
            });

			SetThemeCommand = new CoreCommand(obj =>
			{
                // Only Dark maps to Light; any other value, Light or Unspecified, becomes Dark.
                if (Application.Current.UserAppTheme == OSAppTheme.Dark)
                {
                    Application.Current.UserAppTheme = OSAppTheme.Light;
                }
                else
                {
                    Application.Current.UserAppTheme = OSAppTheme.Dark;
                }

                // Called after every toggle, once the new theme has already been applied.
                SystemServices.SetManualThemeChanges();                
                Shell.Current.FlyoutIsPresented = false;
            });

            LaunchOtherAppsCommand = new CoreCommand(async obj =>
            {
                // Android opens one store listing, and every other platform opens the other.
                if(Device.RuntimePlatform == "Android")
                {
                    await Browser.OpenAsync("https://play.google.com/store/apps/dev?id=0000000000000000000");
                }
                else
                {
                    await Browser.OpenAsync("https://apps.apple.com/us/developer/example-developer/id0000000000?itsct=apps_box_link&itscg=30200");
                }

                Shell.Current.FlyoutIsPresented = false;
            });

            HeaderClickedCommand  = new CoreCommand(obj =>
            {
                // Flipped before the invoke so the handler receives the new state; with no handler
                // attached the null-conditional call does nothing.
                Changed = !Changed;
                AppShell.OnToggleHelpFeedback?.Invoke(Changed);
            });

            ToggleLockCommand = new CoreCommand(async obj =>
            {
                // The state is read before toggling, so it is the state being switched away from.
                bool isEnabled = AppSecureStorage.Instance.IsBioMetricAuthEnabled;

                // Only turning auto-lock on needs the pro version; turning it off is always
                // allowed. On this branch the lock state stays unchanged and the purchase page
                // opens.
                if (isEnabled == false && !PurchasesService.Instance.HasProVersion())
                {
                    await Navigator.NavigateToPurchasePage(SourceEnum.AutoLockMenu);
                    Shell.Current.FlyoutIsPresented = false;
                    return;
                }

                // The event records the target state: if the lock is enabled now, it is being
                // disabled, so False is logged.
                if (isEnabled == true)
                {
                    DependencyService.Get<IAnalyticsService>().LogEvent(Constants.AutoLock, Constants.Enabled, Constants.False);
                }
                else
                {
                    DependencyService.Get<IAnalyticsService>().LogEvent(Constants.AutoLock, Constants.Enabled, Constants.True);
                }

                // After the toggle finishes, the icon and title are read again from storage;
                // unlike the purchase branch, this path leaves the flyout open.
                await AuthServices.Instance.ToggleAutoLockAsync();
                SetAutoLockIconTitle();
            });

            // Computed once up front so the bindings have an icon and title when the menu first
            // shows.
            SetAutoLockIconTitle();
        }

        /// <summary>
        /// Three cases: enabled gives the first icon and an unsuffixed title; disabled with pro
        /// gives the second icon and the same title; disabled without pro adds a suffix. With a
        /// format of "Auto lock {0}" and a Pro text of "Pro", the last case reads "Auto lock
        /// (Pro)".
        /// </summary>
        private void SetAutoLockIconTitle()
        {
            if (AppSecureStorage.Instance.IsBioMetricAuthEnabled)
            {
                AutoLockIcon = "\uDB80\uDE37";
                AutoLockTitle = String.Format(AppResources.BiometricAutoLockMenu, "");
                return;
            }

            AutoLockIcon = "\uDB83\uDEB1";

            if (PurchasesService.Instance.HasProVersion())
            {
                AutoLockTitle = String.Format(AppResources.BiometricAutoLockMenu, "");
                return;
            }

            AutoLockTitle = String.Format(AppResources.BiometricAutoLockMenu, "("+AppResources.Pro+")");
        }

        /// <summary>
        /// Asks for confirmation first and returns on cancel; otherwise it resolves the shared
        /// AccountViewModel and runs its LoginCommand with a null parameter.
        /// </summary>
        async Task HandleLogIn()
        {
            if (false == await ConfirmAsync(AppResources.LoginMessageBody,
                                            AppResources.LoginMessageTitle,
                                            AppResources.Continue,
                                            AppResources.Cancel))
            {
                return;
            }

            CoreDependencyService.GetViewModel<AccountViewModel>().LoginCommand.Execute(null);
        }

        public bool BackupIsVisible
        {
            get
            {
                // If AppHistory is null, null != ServerBackup is true, so backup is shown.
                return (AppData.AppHistory?.CurrentBackupStrategy != (int)BackupStrategyEnum.ServerBackup);
            }
        }

        /// <summary>
        /// Same expression as BackupIsVisible, so both items show or hide together, and
        /// LogOutIsVisible is always their opposite, including when AppHistory is null.
        /// </summary>
        public bool LogInIsVisible
        {
            get
            {
                return (AppData.AppHistory?.CurrentBackupStrategy != (int)BackupStrategyEnum.ServerBackup);
            }
        }

        public bool LogOutIsVisible
        {
            get
            {
                // If AppHistory is null, null == ServerBackup is false, so logout stays hidden.
                return (AppData.AppHistory?.CurrentBackupStrategy == (int)BackupStrategyEnum.ServerBackup);
            }
        }
        public bool RemoveAdsIsVisible
        {
            get
            {
                // The item hides only when the flag is exactly true; a null AppHistory or a false
                // flag keeps it visible.
                return (AppData.AppHistory?.RemovedAdsPurchased != true);
            }
        }

        /// <summary>
        /// The visibility properties are computed and never raise change events themselves, so this
        /// override announces them by name after the base call and the toolbar rebuild. The names
        /// must match the property names exactly, and RemoveAdsIsVisible is not re-announced here.
        /// </summary>
        public override void OnCurrentBackupStrategyChanged()
        {
            base.OnCurrentBackupStrategyChanged();
            AppShell.OnRebuildToolbar?.Invoke();
            OnPropertyChanged("BackupIsVisible");
            OnPropertyChanged("LogInIsVisible");
            OnPropertyChanged("LogOutIsVisible");
        }

        #region overrides
        /// <summary>
        /// View messages are accepted and ignored.
        /// </summary>
        public override void OnViewMessageReceived(string key, object obj)
        {

        }
        #endregion
    }
}
