/*
 * Runs a rewarded-video ad flow on the CrossMTAdmob plugin through one shared instance. SetEvents
 * attaches the handlers, ShowRewardVideo shows a loading toast and requests an ad for the current
 * platform, the loaded handler shows the ad at once, and the rewarded handler grants credit
 * through PurchasesService. ShouldNotDisableReward is set when an ad loads and cleared when the
 * reward arrives, so DisableEvents leaves OnRewarded attached while an ad is still pending.
 */
using System;
using Acr.UserDialogs;
using CardManager.Standard.Resx;
using MarcTron.Plugin;
using MarcTron.Plugin.CustomEventArgs;
using Xamarin.Forms;

namespace CardManager.Services
{
	public  class AdsService
    {
        /// <summary>
        /// Lazy creates the single instance on the first read of Instance.
        /// </summary>
        static readonly Lazy<AdsService> instance = new Lazy<AdsService>(() => new AdsService());

        public static AdsService Instance => instance.Value;

        /// <summary>
        /// True while no handlers are attached, so repeated SetEvents calls subscribe only once
        /// until DisableEvents resets it.
        /// </summary>
        bool _shouldSetEvents = true;

        public bool ShouldNotDisableReward { get; set; }

        public void SetEvents()
        {
            if (_shouldSetEvents)
            {
                _shouldSetEvents = false;
                CrossMTAdmob.Current.OnRewardedVideoAdFailedToLoad += Current_OnRewardedVideoAdFailedToLoad;
                CrossMTAdmob.Current.OnRewardedVideoAdLoaded += Current_OnRewardedVideoAdLoaded;
                // Removing before adding keeps OnRewarded from being attached twice, because
                // DisableEvents may have left it subscribed.
                CrossMTAdmob.Current.OnRewarded -= Current_OnRewarded;
                CrossMTAdmob.Current.OnRewarded += Current_OnRewarded;
            }
        }

        public void DisableEvents()
        {
            _shouldSetEvents = true;
            CrossMTAdmob.Current.OnRewardedVideoAdFailedToLoad -= Current_OnRewardedVideoAdFailedToLoad;
            CrossMTAdmob.Current.OnRewardedVideoAdLoaded -= Current_OnRewardedVideoAdLoaded;
            // After an ad has loaded but before its reward fires, the reward handler is kept so
            // the credit is still granted.
            if (!ShouldNotDisableReward)
            {
                CrossMTAdmob.Current.OnRewarded -= Current_OnRewarded;
            }
        }

        public void ShowRewardVideoAddCredit()
        {
           ShowRewardVideo();
        }

        public void ShowRewardVideo()
        {
            UserDialogs.Instance.Toast(AppResources.RewardVideoLoading, TimeSpan.FromSeconds(10));
            if (Device.RuntimePlatform == Device.Android)
            {
                CrossMTAdmob.Current.LoadRewardedVideo("YOUR_ANDROID_ADMOB_REWARD_UNIT_ID");
            }
            else
            {
                CrossMTAdmob.Current.LoadRewardedVideo("YOUR_IOS_ADMOB_REWARD_UNIT_ID");
            }
        }

        private void Current_OnRewardedVideoAdFailedToLoad(object sender, MTEventArgs e)
        {
            UserDialogs.Instance.Alert(AppResources.RewardVideoFailedBody + " " + AppResources.TryAgainLater, AppResources.RewardVideoFailedTitle);
        }

        private void Current_OnRewarded(object sender, EventArgs e)
        {
            PurchasesService.Instance.AddReward();
            UserDialogs.Instance.Toast(AppResources.EarnedCredit, TimeSpan.FromSeconds(2));
            ShouldNotDisableReward = false;
        }

        void Current_OnRewardedVideoAdLoaded(object sender, System.EventArgs e)
        {
            // Marks an ad as on screen, so a DisableEvents call from now on keeps the reward
            // handler.
            ShouldNotDisableReward = true;
            CrossMTAdmob.Current.ShowRewardedVideo();
        }
    }
}
