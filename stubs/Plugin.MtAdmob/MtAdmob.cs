// Stand-in for MarcTron's Plugin.MtAdmob (not served here): written from the app's callers. Ads
// never load: MTAdView shows nothing, and a rewarded video reports that it failed to load unless a
// test's own call (CrossMTAdmob.GrantRewardForTest) grants the next reward.
using System;
using Xamarin.Forms;

namespace MarcTron.Plugin.CustomEventArgs
{
    public class MTEventArgs : EventArgs { }
}

namespace MarcTron.Plugin.Controls
{
    public class MTAdView : View { }
}

namespace Plugin.MtAdmob
{
    // The app imports this namespace (ImageRotator.xaml.cs) and uses nothing from it.
    internal static class NamespaceHolder { }
}

namespace MarcTron.Plugin
{
    using MarcTron.Plugin.CustomEventArgs;

    public interface IMTAdmob
    {
        string AdsId { get; set; }
        bool UserPersonalizedAds { get; set; }
        event EventHandler OnRewardedVideoAdLoaded;
        event EventHandler<MTEventArgs> OnRewardedVideoAdFailedToLoad;
        event EventHandler OnRewarded;
        void LoadRewardedVideo(string adUnitId);
        void ShowRewardedVideo();
    }

    public static class CrossMTAdmob
    {
        static readonly Admob admob = new Admob();

        public static IMTAdmob Current => admob;

        /// <summary>Test-only: the next rewarded video loads, and showing it grants the reward.</summary>
        public static void GrantRewardForTest() => admob.granted = true;

        class Admob : IMTAdmob
        {
            internal volatile bool granted, loaded;
            public string AdsId { get; set; }
            public bool UserPersonalizedAds { get; set; }
            public event EventHandler OnRewardedVideoAdLoaded;
            public event EventHandler<MTEventArgs> OnRewardedVideoAdFailedToLoad;
            public event EventHandler OnRewarded;

            public void LoadRewardedVideo(string adUnitId)
            {
                if (granted)
                {
                    granted = false;
                    loaded = true;
                    OnRewardedVideoAdLoaded?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    OnRewardedVideoAdFailedToLoad?.Invoke(this, new MTEventArgs());
                }
            }

            public void ShowRewardedVideo()
            {
                if (!loaded) return;
                loaded = false;
                OnRewarded?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
