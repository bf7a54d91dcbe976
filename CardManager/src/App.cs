/*
 * Application entry point that builds the first page and drives the app lifecycle. The constructor
 * starts database setup, moves any older saved history into AppData, and picks the first page from
 * the EULA and onboarding flags. It then runs the remaining setup on a background task: analytics,
 * crash handlers, services, theme, use count and remote config. OnSleep starts a five-second
 * timer. If the timer fires before OnResume, the resume path asks AuthServices to validate or lock
 * the app. OnResume also pushes unsynced data in the background.
 */
#region

using CardManager.Config;
using CardManager.Database;
using CardManager.Features.LogOn;
using CardManager.Models;
using CardManager.Services;
using CardManager.Styles;
using CardManager.Views.OnBoarding;
using Config.CardManager;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System;
using System.Timers;
using MarcTron.Plugin;
using Syncfusion.Licensing;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Task = System.Threading.Tasks.Task;
using CardManager.Extensions;
using System.Threading.Tasks;
using System.Threading;
using Xamarin.Forms.CommonCore;
using ResourceDictionary = Xamarin.Forms.ResourceDictionary;
using System.Collections.Generic;

#endregion


namespace CardManager
{
    /// <summary>
    ///     Main application class.
    /// </summary>
    public partial class App : Application
    {

        /// <summary>
        /// Subscribed in OnStart and OnResume and removed in OnSleep, so the screen size is tracked
        /// only while the app is in the foreground.
        /// </summary>
        private void AppScreenSizeChanged(object sender, EventArgs args)
        {
            CoreSettings.ScreenSize = new Size(MainPage.Width, MainPage.Height);
        }

        public App()
        {

            // Subscribed first so that any later OS theme change is both applied and recorded in
            // AppHistory.
            Current.RequestedThemeChanged += Current_RequestedThemeChanged;
            Device.SetFlags(new[] { "SwipeView_Experimental", "Expander_Experimental", "Brush_Experimental", "RadioButton_Experimental" });

            var license =
                    "SYNCFUSION_LICENSE_KEY";

            // Registered before InitializeComponent and before any page is built.
            SyncfusionLicenseProvider.RegisterLicense(license);

            // The constructor does not wait here, so the code below runs alongside database setup.
            // The continuation runs once Init finishes, whether Init succeeded or faulted.
            DbManager.Instance.Init().ContinueWith(_ =>
            {
                SystemServices.SetupAppForInitialUse();
            });


            InitializeComponent();

            // Runs before page selection so that a migrated history's AcceptedEULA flag decides
            // the first page.
            SetupAppHistory();



            // If AppHistory is null, the second test compares null with false and fails, so the
            // login page is shown.
            if (AppData.AppHistory?.AcceptedEULA ?? false)
            {
                MainPage = new AppShell();
            }
            else if (AppData.AppHistory?.CompletedOnboarding == false)
            {
                AppSecureStorage.Instance.IsBioMetricAuthEnabled = false;
                MainPage = new OnBoardingAnimationPage();

            }
            else
            {
                MainPage = new AzureLoginPage();
            }

            // Not awaited, so the constructor returns at once and the steps below run in order on
            // a pool thread.
            Task.Run(async () =>
            {

                VersionTracking.Track();
                CrossMTAdmob.Current.AdsId = Device.RuntimePlatform == Device.Android
                    ? "ADMOB_ANDROID_AD_UNIT_ID"
                    : "ADMOB_IOS_AD_UNIT_ID";

                // Started without waiting for it to finish.
                AppData.CancelTasks().Forget();

                // Only DeployState.Release uses the release keys; every other state uses the debug
                // keys.
                if (AppData.AppState == DeployState.Release)
                {
                    AppCenter.Start("ios=APPCENTER_IOS_RELEASE_KEY;android=APPCENTER_ANDROID_RELEASE_KEY",
                        typeof(Analytics), typeof(Crashes));
                }
                else
                {
                    AppCenter.Start("ios=APPCENTER_IOS_DEBUG_KEY;android=APPCENTER_ANDROID_DEBUG_KEY",
                        typeof(Analytics), typeof(Crashes));
                }

                // Registered so that later DependencyService.Get calls for this service can
                // resolve it.
                DependencyService.Register<B2CAuthenticationService>();
                AppData.LoadBarCodeEnums();
                //Handle Crashes
                AppDomain.CurrentDomain.UnhandledException +=
                    AppData.CurrentDomainOnUnhandledException;
                System.Threading.Tasks.TaskScheduler.UnobservedTaskException +=
                    AppData.TaskSchedulerOnUnobservedTaskException;

                PurchasesService.Instance.CheckHandleRemoveAds();


                // Dark is used only when a history exists and IsDarkModeSet is true; every other
                // case falls back to light.
                if (AppData.AppHistory != null)
                {
                    if (AppData.AppHistory.IsDarkModeSet)
                    {
                        Current.UserAppTheme = OSAppTheme.Dark;
                    }
                    else
                    {
                        Current.UserAppTheme = OSAppTheme.Light;
                    }
                }
                else
                {
                    Current.UserAppTheme = OSAppTheme.Light;
                }

                // Called from the pool thread; SetTheme moves the resource changes onto the main
                // thread.
                SetTheme(Current.UserAppTheme);

                AppData.AppHistory.TotalAppUses++;

                // Awaited last, so remote config starts only after the theme and the use count
                // have been handled.
                await RemoteConfigService.Instance.Init();

                return;

            });

            PreventLinkerFromStrippingCommonLocalizationReferences();
        }

        /// <summary>
        /// The theme is applied even with no history, but the choice is saved to IsDarkModeSet only
        /// when AppHistory exists.
        /// </summary>
        private void Current_RequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
        {
            SetTheme(e.RequestedTheme);

            if (AppData.AppHistory == null)
            {
                return;
            }

            if (e.RequestedTheme == OSAppTheme.Dark)
            {
                AppData.AppHistory.IsDarkModeSet = true;
            }
            else
            {
                AppData.AppHistory.IsDarkModeSet = false;
            }
        }

        /// <summary>
        /// Clears the merged dictionaries before adding one, so only one theme dictionary is
        /// present at a time. SetManualThemeChanges runs even when the collection is null, and any
        /// exception is dropped.
        /// </summary>
        private static void SetTheme(OSAppTheme requestedTheme)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {

                    ICollection<ResourceDictionary> mergedDictionaries = Current.Resources.MergedDictionaries;
                    if (mergedDictionaries != null)
                    {
                        mergedDictionaries.Clear();

                        if (requestedTheme == OSAppTheme.Dark)
                        {
                            mergedDictionaries.Add(new DarkTheme());
                        }
                        else
                        {
                            mergedDictionaries.Add(new LightTheme());
                        }

                    }

                    SystemServices.SetManualThemeChanges();


                }
                catch (Exception)
                {
                }
            });

        }

        /// <summary>
        /// Runs only when the EULA is not accepted. It reads the JSON under the "SyncHistory" key
        /// and, if it deserializes to a non-null object, makes it the current history. It then
        /// saves null under that key without waiting, so the move does not repeat on a later
        /// launch.
        /// </summary>
        private void SetupAppHistory()
        {
            if (!AppData.AppHistory.AcceptedEULA)

            {
                var storedHistory = FileStoreOld.Get("SyncHistory");
                if (storedHistory != null)
                {
                    SyncHistory syncHistory = JsonConvert.DeserializeObject<SyncHistory>(storedHistory);
                    if (syncHistory != null)
                    {
                        AppData.AppHistory = syncHistory;
                        FileStoreOld.SaveAsync<SyncHistory>("SyncHistory", null).Forget();
                    }
                }
            }

        }

        /// <summary>
        /// Each instance is discarded; creating it only places a reference to the calendar type in
        /// code.
        /// </summary>
        private static void PreventLinkerFromStrippingCommonLocalizationReferences()
        {
            _ = new System.Globalization.GregorianCalendar();
            _ = new System.Globalization.PersianCalendar();
            _ = new System.Globalization.UmAlQuraCalendar();
            _ = new System.Globalization.ThaiBuddhistCalendar();
        }

        /// <summary>
        /// Static, so one timer reference is shared; each SetTimer call replaces it. The counters
        /// below are only ever incremented in this class.
        /// </summary>
        static System.Timers.Timer timeOutTimer;
        private int setTimerCount;
        private int stopTimerCount;
        private int timerElapsedCount;
        private int resumeCount;
        protected override void OnStart()
        {
            // The brightness saved here is restored in OnSleep.
            AppData.PreviousBrightness = SystemServices.GetBrightness();

            AppData.IsSuspended = false;

            CoreSettings.ScreenSize = new Size(MainPage.Width, MainPage.Height);

            this.MainPage.SizeChanged += AppScreenSizeChanged;

            AuthServices.ShouldModalPageDisplay = false;

            // Handle when your app starts

            CheckPurchasesLockAndRatingAsync();

        }


        private async Task CheckPurchasesLockAndRatingAsync()
        {
            // Validation completes before the rating request is considered.
            await AuthServices.Instance.ValidateOrLockApp();

            SystemServices.CheckRequestRating();

        }


        protected override void OnSleep()
        {
            AppData.IsSuspended = true;
            SystemServices.ChangeBrightness(AppData.PreviousBrightness);
            this.MainPage.SizeChanged -= AppScreenSizeChanged;


            // Starts the countdown that decides whether resuming needs validation.
            SetTimer();


        }

        private void SetTimer()
        {
            // While authentication is in progress no timer is armed, so leaving the app during it
            // never flags a resume check.
            if (AuthServices.IsAuthenticating)
            {
                return;
            }

            setTimerCount++;
                // A new timer each time; 0 days, 0 hours, 0 minutes and 5 seconds gives an
                // interval of 5000 ms.
                timeOutTimer = new System.Timers.Timer
            {
                Interval = new TimeSpan(0, 0, 0, 5).TotalMilliseconds
            };
            // On a fresh timer the removal finds nothing; it only keeps the handler from being
            // attached twice.
            timeOutTimer.Elapsed -= OnTimeOutTimerElapsed;
            timeOutTimer.Elapsed += OnTimeOutTimerElapsed;
            timeOutTimer.Enabled = true;
        }

        private void StopTimer()
        {
            stopTimerCount++;
            if (timeOutTimer != null)
            {
                timeOutTimer.Elapsed -= OnTimeOutTimerElapsed;
                timeOutTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Runs on a pool thread. It stops the timer so the check is flagged at most once per
        /// sleep. For example, a 3 s absence resumes before this runs and no check is made, while a
        /// 6 s absence sets the flag.
        /// </summary>
        private void OnTimeOutTimerElapsed(object sender, ElapsedEventArgs e)
        {
            timerElapsedCount++;
            StopTimer();
            if (!AuthServices.IsAuthenticating)
            {
                AuthServices.ShouldBiometricAuthOnResume = true;
            }
        }

        protected override void OnResume()
        {
            AppData.IsSuspended = false;

            MessagingCenter.Send((object)this, Constants.AppResumed, true);

            // The timer is stopped before the flag is read, so a late elapse cannot set the flag
            // after this point.
            StopTimer();
            resumeCount++;


            if (AuthServices.ShouldBiometricAuthOnResume)
            {
                // Not awaited; the flag is cleared right after, so each flagged sleep leads to one
                // validation.
                AuthServices.Instance.ValidateOrLockApp();

            }
            AuthServices.ShouldBiometricAuthOnResume = false;

            this.MainPage.SizeChanged += AppScreenSizeChanged;

            // Skipped when no platform implementation is registered.
            DependencyService.Get<IOverlayDependency>()?.HideOverlay();

            Task.Run(async () =>
            {
                // When AppHistory is null, null differs from NoBackup, so the send still runs.
                if (AppData.AppHistory?.CurrentBackupStrategy != (int)BackupStrategyEnum.NoBackup)
                {
                    await SystemServices.SendUnsynchedDataForProfile();
                }


            }).Forget();



        }


        /// <summary>
        /// Delegates to the IsLastPage extension on the current Shell's navigation.
        /// </summary>
        public static bool IsLastPage()
        {
            return Shell.Current.Navigation.IsLastPage();
        }
    }
}
