/*
 * Reads remote configuration flags through IRemoteConfigurationService and acts on them. The
 * constructor registers local defaults, promotion off and remove-ads purchase available, and Init
 * fetches and activates the remote values before reading the promotion flag. When no service is
 * registered, both steps return without doing anything.
 */
using System;
using System.Collections.Generic;
using CardManager.Config;
using CardManager.Dependencies;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace CardManager.Services
{
    public class RemoteConfigService
    {
        #region Properties
        private static readonly Lazy<RemoteConfigService> instance = new Lazy<RemoteConfigService>(() => new RemoteConfigService());
        public static RemoteConfigService Instance { get => instance.Value; }
        #endregion

        public RemoteConfigService()
        {
            var _rcService = DependencyService.Get<IRemoteConfigurationService>();
            if (_rcService == null) return;
            var _defaults = new Dictionary<object, object>
            {
                {global::Config.CardManager.Constants.IsPromotionActive, false},
                {global::Config.CardManager.Constants.IsRemoveAdsPurchaseAvailable, true },
            };
            _rcService.SetDefaultsAsync(_defaults);
        }

        public async System.Threading.Tasks.Task Init()
        {
            var _rcService = DependencyService.Get<IRemoteConfigurationService>();
            if (_rcService == null) return;
            await _rcService.FetchAndActivateAsync();
            var _valuesService = DependencyService.Get<IRemoteConfigurationService>();
            if (_valuesService == null) return;
            var _isPromoActive = await _valuesService.GetAsync<bool>(global::Config.CardManager.Constants.IsPromotionActive);
            // An active promotion hides banner ads and broadcasts the promotion key as the
            // RemoteConfig message payload for subscribers; when inactive nothing is changed or
            // sent.
            if (_isPromoActive)
            {
                AppData.ShouldHideBannerAds = true;
                MessagingCenter.Send(this, global::Config.CardManager.Constants.RemoteConfig, global::Config.CardManager.Constants.IsPromotionActive);
            }
        }
    }
}
