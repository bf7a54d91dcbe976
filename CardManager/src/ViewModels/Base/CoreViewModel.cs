using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CardManager;
using CardManager.Config;
using CardManager.Database;
using CardManager.Dependencies;
using CardManager.Enums;
using CardManager.Extensions;
using CardManager.Features.LogOn;
using CardManager.Models;
using CardManager.Services;
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using CardManager.Views.Maps;
using Xamarin.Essentials;
using static Cm.Common.CardServices;

namespace CardManager.Enums
{
    /// <summary>What a view model is in the middle of while another page is open.</summary>
    public enum CurrentActionEnum
    {
        None,
        /// <summary>The merchant map is open to pick the location the wallet pass is built with.</summary>
        AddPassWithManualLocation
    }

    /// <summary>What follows when adding a pass to the wallet fails.</summary>
    public enum UnexpectedFailActionEnum
    {
        /// <summary>Tell the user the pass could not be added.</summary>
        ShowMessage,
        /// <summary>Offer to add the pass again.</summary>
        ReAddPass
    }
}

namespace Xamarin.Forms.CommonCore
{
    /// <summary>
    /// The app's half of CoreViewModel: the database, the navigation arguments, the hooks raised by
    /// the database's changes, and the card actions shared by the list, display and edit pages.
    /// </summary>
    public partial class CoreViewModel
    {
        public DbManager Db => DbManager.Instance;

        public CoreViewModel()
        {
            Db.PropertyChanged += HandleDbPropertyChanged;
        }

        void HandleDbPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(DbManager.AvailableCards):
                    OnAvailableCardsChanged();
                    break;
                case nameof(DbManager.CardTypes):
                    OnCardTypesChanged();
                    break;
                case nameof(DbManager.CurrentBackupStrategy):
                    OnCurrentBackupStrategyChanged();
                    break;
            }
        }

        /// <summary>The arguments the page was opened with (PopToOrCreateAsync hands them over before showing it).</summary>
        public virtual void SetArgs(DefaultArgs args)
        {
        }

        protected virtual void OnCardTypesChanged()
        {
        }

        protected virtual void OnAvailableCardsChanged()
        {
        }

        public virtual void OnCurrentBackupStrategyChanged()
        {
        }

        public void ShowNetworkConnectionErrorMessageDoNothing() =>
            ShowMessage(AppResources.NetworkErrorTitle, AppResources.NetworkErrorBody);

        #region Add a pass

        /// <summary>
        /// Starts a new card: a store card without a merchant begins at the merchant search, any
        /// other at the add/edit page. A design model is copied into the new card (as a copy when
        /// isDuplicate, else the card itself is edited); guid is the template id.
        /// </summary>
        public async Task PerformAddPassAsync(PassType passType, Category category, SourceEnum source, Guid? guid,
            CardModel updateCardDesignModel, bool? isDuplicate, bool fromStore, string merchant = null)
        {
            var card = updateCardDesignModel?.CloneCard() ?? new CardModel();
            if (updateCardDesignModel == null || isDuplicate == true)
                card.CardGuidDevice = null;
            card.PassTypeId = (int)passType;
            card.CardTypeId = (int)category;
            card.TemplateId = guid ?? card.TemplateId;
            if (!string.IsNullOrWhiteSpace(merchant))
                card.Merchant = merchant;

            if (fromStore && string.IsNullOrWhiteSpace(card.Merchant))
                await Navigator.NavigateToPlacesSearchBar(source, card);
            else
                await Navigator.NavigateToAddEditPage(source, false, card.TemplateId, card);
        }

        /// <summary>A new card of the given merchant, or a new card built from a template (selectedPassType).</summary>
        public Task PerformAddPassAsync(PassType passType, Category category, SourceEnum source, Guid? templateId = null,
            string merchant = null, CardModel selectedPassType = null) =>
            PerformAddPassAsync(passType, category, source, templateId, selectedPassType, true, false, merchant);

        #endregion

        #region Archive, activate, delete, share

        public Task PerformArchiveCard(CardModel card) => SetCardCompletedAsync(card, true, AppResources.ArchivingCard);

        public Task PerformMarkCardActive(CardModel card) => SetCardCompletedAsync(card, false, AppResources.MarkActive);

        /// <summary>Archives (completed) or re-activates the stored card; the list is refreshed by the save.</summary>
        async Task SetCardCompletedAsync(CardModel card, bool completed, string loadingMessage)
        {
            var storedCard = card == null ? null : await card.DecryptCard();
            if (storedCard == null)
            {
                ShowMessage(AppResources.UnableToContinueTitle, AppResources.TryAgainLater);
                return;
            }

            LoadingMessageOverlay = loadingMessage;
            IsLoadingOverlay = true;
            storedCard.IsCompleted = completed;
            var result = await SystemServices.SaveCard(storedCard);
            IsLoadingOverlay = false;

            if (result?.Success == true)
                card.IsCompleted = completed;
            else
                ShowMessage(AppResources.UnableToContinueTitle, AppResources.UnableToContinueBody);
        }

        /// <summary>After a confirmation, removes the card and goes back to the list.</summary>
        public async Task DeleteCard(CardModel card)
        {
            if (card == null)
                return;
            if (!await ConfirmAsync(AppResources.ConfirmDeleteCard, AppResources.DeleteCard, AppResources.Delete, AppResources.Cancel))
                return;

            LoadingMessageOverlay = AppResources.DeletingCard;
            IsLoadingOverlay = true;
            var result = await SystemServices.RemoveCardFromLocalDbAsync(card);
            IsLoadingOverlay = false;

            if (result.LocalDbSyncSuccess && AppData.AppNav?.NavigationStack.Count > 1)
                await AppData.AppNav.PopToRootAsync();
        }

        /// <summary>Shares the card's merchant, number, PIN, balance and expiry as a text file.</summary>
        public async Task PerformShareCard(CardModel card)
        {
            var shown = card == null ? null : await card.DecryptCard();
            if (shown == null)
            {
                ShowMessage(AppResources.UnableToContinueTitle, AppResources.ShareErrorBody);
                return;
            }

            try
            {
                var lines = new[] { shown.Merchant, shown.CardNumber, shown.GetFormatedPin(), shown.FormattedBalance, shown.DisplayExpirationDate, shown.Notes }
                    .Where(line => !string.IsNullOrWhiteSpace(line));
                var name = string.Concat((shown.Merchant ?? AppResources.Share).Where(c => !Path.GetInvalidFileNameChars().Contains(c)));
                var path = Path.Combine(FileSystem.CacheDirectory, $"{name}.txt");
                File.WriteAllLines(path, lines);
                await Share.RequestAsync(new ShareFileRequest { Title = shown.Merchant, File = new ShareFile(path) });
            }
            catch (Exception ex)
            {
                Db.LogAsync(ex).Forget();
                ShowMessage(AppResources.UnableToContinueTitle, AppResources.ShareErrorBody);
            }
        }

        #endregion

        #region Merchant info and location

        /// <summary>
        /// Links the card to its merchant info: its own, else that of another card of the same
        /// merchant, else a new one (saved only when a location is picked for it).
        /// </summary>
        public async Task<CardMerchantInfo> SetCardMerchantInfo(CardModel card)
        {
            if (card == null)
                return new CardMerchantInfo();

            var guid = card.CardMerchantInfoGuid;
            if (guid == null || guid == Guid.Empty)
                guid = await MerchantServices.Instance.GetCardMerchantInfoGuidAsync(card.Merchant);

            CardMerchantInfo merchantInfo = null;
            if (guid != null && guid != Guid.Empty)
                merchantInfo = (await Db.GetCardsMerchantInfoByQueryAsync(x => x.CardMerchantInfoGuid == guid))?.FirstOrDefault();

            merchantInfo ??= new CardMerchantInfo
            {
                CardMerchantInfoGuid = guid ?? Guid.NewGuid(),
                LogoSource = card.LogoSource,
                B2CId = card.B2CId
            };
            card.CardMerchantInfoGuid = merchantInfo.CardMerchantInfoGuid;
            card.CardMerchantInfo = merchantInfo;
            return merchantInfo;
        }

        /// <summary>The other cards in the list with the card's merchant.</summary>
        public ObservableCollection<CardModel> GetOtherCardsSameMerchant(CardModel card) =>
            new ObservableCollection<CardModel>(Db.AvailableCards?
                .Where(c => card != null && c.Merchant == card.Merchant && c.CardGuidDevice != card.CardGuidDevice)
                ?? Enumerable.Empty<CardModel>());

        /// <summary>Opens the merchant map to pick the store's location; the merchant info is stored first so the pick can be saved.</summary>
        public async Task PerformFindAddress(CardModel card, CardMerchantInfo merchantInfo, SourceEnum source)
        {
            if (card == null)
                return;
            if (!AppData.IsConnected)
            {
                ShowNetworkConnectionErrorMessageDoNothing();
                return;
            }

            merchantInfo ??= await SetCardMerchantInfo(card);
            if (!await Db.TryGetExistingFavoriteAsync(merchantInfo.CardMerchantInfoGuid))
                await MerchantServices.Instance.SaveCardMerchantInfo(merchantInfo);
            card.CardMerchantInfoGuid = merchantInfo.CardMerchantInfoGuid;
            // A stored card keeps its link now: the map's return sees no change to save.
            if (source == SourceEnum.DisplayCardPage)
                await SystemServices.SaveCard(card);

            await AppExtensions.PopToOrCreateAsync<MerchantMap, MerchantMapViewModel>(new MerchantMapArgs(source, card, merchantInfo));
        }

        #endregion

        #region Wallet

        /// <summary>
        /// Adds the card to the wallet, within the pass quota: with the merchant's locations found by
        /// the service, with a location picked on the map (continued when the map closes), or
        /// without locations. The card is saved when it changed or shouldUpdateCard is set.
        /// </summary>
        public async Task PerformAddPassToWallet(CardModel card, bool shouldUpdateCard, SourceEnum source)
        {
            if (card == null)
                return;
            if (!AppData.IsConnected)
            {
                ShowNetworkConnectionErrorMessageDoNothing();
                return;
            }
            if (await PurchasesService.Instance.CheckHandleMaxPassReached())
                return;

            var merchantInfo = await SetCardMerchantInfo(card);
            var choice = await UserDialogs.Instance.ActionSheetAsync(AppResources.AddToAppleWallet, AppResources.Cancel, null, null,
                AppResources.PassAutoLocations, AppResources.PassCustomLocation, AppResources.PassOnly);

            if (choice == AppResources.PassCustomLocation)
            {
                if (this is DisplayCardViewModel displayCardViewModel)
                    displayCardViewModel.CurrentAction = CurrentActionEnum.AddPassWithManualLocation;
                await PerformFindAddress(card, merchantInfo, source);
                return;
            }
            if (choice != AppResources.PassAutoLocations && choice != AppResources.PassOnly)
                return;

            var isAuto = choice == AppResources.PassAutoLocations;
            if (await ContinueAddPassToWalletAsyncReturnCardUpdated(isAuto, shouldUpdateCard, UnexpectedFailActionEnum.ReAddPass,
                    UnexpectedFailDoNothingWhenSuccessful, card, isAuto ? merchantInfo : null, (PassType)card.PassTypeId))
                await SystemServices.SaveCard(card);
        }

        /// <summary>
        /// Has the service build the pass and adds it to the wallet, keeps the locations the service
        /// found on the merchant info, and hands the outcome to onCompleted. Returns whether the card
        /// needs saving (it does once it is in the wallet).
        /// </summary>
        public async Task<bool> ContinueAddPassToWalletAsyncReturnCardUpdated(bool includeAutoLocations, bool shouldUpdateCard,
            UnexpectedFailActionEnum failAction, Func<bool, UnexpectedFailActionEnum, CardModel, Task> onCompleted,
            CardModel card, CardMerchantInfo merchantInfo, PassType passType)
        {
            LoadingMessageOverlay = AppResources.CreatePassLoadingMessage;
            IsLoadingOverlay = true;
            var useManualLocation = !includeAutoLocations && !string.IsNullOrWhiteSpace(merchantInfo?.MerchantLocationsManual);
            var response = await AppData.ApiService.CreateNewPass(card, merchantInfo, passType, includeAutoLocations, useManualLocation);
            var pass = response?.Success == true ? response.Response : null;
            var added = pass?.GeneratedPass != null && DependencyService.Get<IPassKitService>()?.AddPassToWallet(pass.GeneratedPass) == true;
            IsLoadingOverlay = false;

            if (added)
            {
                if (pass.MerchantLocationsUpdated && merchantInfo != null)
                {
                    merchantInfo.MerchantLocations = pass.MerchantLocations;
                    await MerchantServices.Instance.SaveCardMerchantInfo(merchantInfo);
                }
                if (includeAutoLocations && !pass.MerchantLocationsFound)
                    ShowMessage(AppResources.PassNoLocationsTitle, AppResources.PassNoLocationsBody);
                if (card.IsCardInWallet != true)
                {
                    card.IsCardInWallet = true;
                    shouldUpdateCard = true;
                }
            }

            if (onCompleted != null)
                await onCompleted(added, failAction, card);
            return shouldUpdateCard;
        }

        /// <summary>After adding to the wallet: nothing when it worked, else the fail action (offer to try again, or say so).</summary>
        public async Task UnexpectedFailDoNothingWhenSuccessful(bool success, UnexpectedFailActionEnum failAction, CardModel card)
        {
            if (success)
                return;
            if (failAction == UnexpectedFailActionEnum.ReAddPass
                && await ConfirmAsync(AppResources.UnableToAddPassBody, AppResources.UnableToAddPassTitle, AppResources.AddToAppleWallet, AppResources.Cancel))
                await PerformAddPassToWallet(card, true, SourceEnum.DisplayCardPage);
            else if (failAction == UnexpectedFailActionEnum.ShowMessage)
                ShowMessage(AppResources.UnableToAddPassTitle, AppResources.UnableToAddPassBody);
        }

        #endregion

        /// <summary>
        /// Signs out after a confirmation: unsynced changes are sent first (or dropped when the user
        /// agrees), then the local cards are cleared and the login page is shown.
        /// </summary>
        public async Task HandleLogout()
        {
            if (!await ConfirmAsync(AppResources.LogOutBody, AppResources.LogOut, AppResources.LogOut, AppResources.Cancel))
                return;

            IsLoadingOverlay = true;
            var synced = await SystemServices.SendUnsynchedDataForProfile();
            IsLoadingOverlay = false;
            if (!synced && !await ConfirmAsync(AppResources.CardsNotSynchedBody, AppResources.CardsNotSynchedTitle, AppResources.LogOut, AppResources.Cancel))
                return;

            await B2CAuthenticationService.Instance.SignOutAsync();
            await SystemServices.TruncateAppInfoLists();
            Db.AvailableCards.Clear();
            Db.CurrentBackupStrategy = BackupStrategyEnum.NoBackup;
            if (Shell.Current != null)
                Shell.Current.FlyoutIsPresented = false;
            await CoreDependencyService.GetViewModel<AccountViewModel>().PerformClearDataReturnToLoginAsync();
        }
    }
}
