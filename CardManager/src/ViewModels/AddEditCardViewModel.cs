/*
 * View model for the add/edit card page. It builds on a base class that supplies ActiveCard, the
 * image collection, the mini-spinner event and the shared card actions. The constructor attaches
 * three handlers (page pop, spinner visibility, image reload) and builds five commands that call
 * ImageService, DbManager, SystemServices and the navigation helpers. Display properties such as
 * the image hint, the other-cards header and height, and the barcode placement are recomputed from
 * ActiveCard and app state on every read. The finalizer detaches the same three handlers the
 * constructor attached.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CardManager.Database;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.Services;
using CardManager.Views.Cards.AddEditPages;
using CardManager.Views.Cards.DisplayPages;
using Cm.Common;
using Config.CardManager;
using System.Linq;
using Resx = CardManager.Standard.Resx;

namespace CardManager.ViewModels
{
    public class AddEditCardViewModel : AddEditCardViewModelBase
    {
        /// <summary>
        /// Backing field for the pop callback. The constructor's += goes through the setter, so
        /// with no earlier value the stored delegate is just HandleOnPopAction.
        /// </summary>
        private Action<CardMerchantInfo> _onPopAction;

        public Action<CardMerchantInfo> OnPopAction
        {
            get => _onPopAction;
            set
            {
                // Delegate equality means assigning the same target and method again raises no
                // change notification. Combining delegates makes a new instance, so that does
                // notify.
                if (Equals(OnPopAction, value))
                    return;

                _onPopAction = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts from the resource string, so the hint has text before anything assigns it.
        /// </summary>
        private string _logoTextHint = Resx.AppResources.PassName;

        public string LogoTextHint
        {
            get => _logoTextHint;
            set
            {
                if (string.Equals(_logoTextHint, value, StringComparison.Ordinal))
                    return;

                _logoTextHint = value;
                OnPropertyChanged();
            }
        }

        public bool IsBarcodeImageOnTop
        {
            get
            {
                // Only a card whose TemplateId equals the US COVID template constant moves the
                // barcode image off the top. A null TemplateId keeps it on top.
                if (ActiveCard.TemplateId != null && ActiveCard.TemplateId == Constants.CovidTemplateUsId)
                    return false;
                return true;
            }
        }

        private CardMerchantInfo _currentCardMerchantInfo;

        public CardMerchantInfo CurrentCardMerchantInfo
        {
            // Lazy getter that never returns null. The first read stores an empty CardMerchantInfo
            // without raising PropertyChanged, so bound views are not told about it.
            get => _currentCardMerchantInfo ?? (_currentCardMerchantInfo = new CardMerchantInfo());
            set
            {
                if (Equals(_currentCardMerchantInfo, value))
                    return;

                _currentCardMerchantInfo = value;
                OnPropertyChanged();
            }
        }

        public string OtherCardsText
        {
            get
            {
                // The qualifier word follows the card filter saved in app history: the active-only
                // filter gives the Active text and any other value gives Archived.
                var qualifierText = Config.AppData.AppHistory.CurrentAvailableCardsFilter == (int)Config.AvailableCardsFilterEnum.ShowActiveOnly
                    ? Resx.AppResources.Active
                    : Resx.AppResources.Archived;

                return $"Other {qualifierText} {ActiveCard?.Merchant} Cards";
            }
        }

        public int OtherCardsHeight
        {
            get
            {
                // Lays the same-merchant cards out four per row at 80 units a row. For example, 5
                // cards gives 5 / 4.0 = 1.25, rounded up to 2 rows, so the height is 160. A null
                // or empty list gives 0.
                if (AvailableCardsSameMerchant?.Count > 0)
                    return Convert.ToInt32(Math.Ceiling((AvailableCardsSameMerchant.Count / 4.0)) * 80);

                return 0;
            }
        }

        public string ImageHint
        {
            get
            {
                // Uses the enlarge hint once at least one image is not a default placeholder.
                // HandleImagesReloaded raises the change, so the view rereads this hint.
                if (ImageCollection.Any(i => !i.IsDefaultImage))
                {
                    return Resx.AppResources.ClickImageToEnlargeHint;
                }
                else
                {
                    return "Click button to add image";
                }
            }
        }

        #region Commands

        private System.Windows.Input.ICommand _editLogoCommand;

        public System.Windows.Input.ICommand EditLogoCommand
        {
            get => _editLogoCommand;
            set
            {
                if (Equals(_editLogoCommand, value))
                    return;

                _editLogoCommand = value;
                OnPropertyChanged();
            }
        }

        private System.Windows.Input.ICommand _findAddressCommand;

        public System.Windows.Input.ICommand FindAddressCommand
        {
            get => _findAddressCommand;
            set
            {
                if (Equals(_findAddressCommand, value))
                    return;

                _findAddressCommand = value;
                OnPropertyChanged();
            }
        }

        private System.Windows.Input.ICommand _addPassToWalletCommand;

        public System.Windows.Input.ICommand AddPassToWalletCommand
        {
            get => _addPassToWalletCommand;
            set
            {
                if (Equals(_addPassToWalletCommand, value))
                    return;

                _addPassToWalletCommand = value;
                OnPropertyChanged();
            }
        }

        private System.Windows.Input.ICommand _changeDisplayedCardCommand;

        public System.Windows.Input.ICommand ChangeDisplayedCardCommand
        {
            get => _changeDisplayedCardCommand;
            set
            {
                if (Equals(_changeDisplayedCardCommand, value))
                    return;

                _changeDisplayedCardCommand = value;
                OnPropertyChanged();
            }
        }

        private System.Windows.Input.ICommand _optionsCommand;

        public System.Windows.Input.ICommand OptionsCommand
        {
            get => _optionsCommand;
            set
            {
                if (Equals(_optionsCommand, value))
                    return;

                _optionsCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion

        public AddEditCardViewModel()
        {
            OnPopAction += HandleOnPopAction;
            OnMiniSpinnerIsVisible += HandleMiniSpinnerVisibleChange;
            ImageService.Instance.ImagesReloaded += HandleImagesReloaded;

            // Shows a camera-or-library sheet for the logo. The selected image kind is set to Logo
            // before the result is checked, so a cancelled sheet still leaves it set.
            EditLogoCommand = new Xamarin.Forms.CommonCore.CoreCommand(async obj => 
            {
                var result = await UserDialogs.Instance.ActionSheetAsync
                (
                    Resx.AppResources.ChangeLogo,
                    Resx.AppResources.Cancel,
                    null,
                    null,
                    Resx.AppResources.Camera,
                    Resx.AppResources.Library
                );

                ImageService.Instance.SelectedCardImageEnum = CardManager.Models.CardImageEnum.Logo;
                if (result == Resx.AppResources.Camera)
                    await ImageService.Instance.PerformTakePhotoAsync(SourceEnum.DisplayCardPage);
                else if (result == Resx.AppResources.Library)
                    await ImageService.Instance.PerformGetPhotoAsync(SourceEnum.DisplayCardPage);
            });

            FindAddressCommand = new Xamarin.Forms.CommonCore.CoreCommand(async obj =>
            {
                // Stops before any database or address work when the active card fails validation.
                if (!ValidateActiveCard(true))
                    return;

                // Reads the field directly because the property getter would create an empty
                // record and skip the lookup. A missing guid match yields null, and the getter
                // later supplies an empty record for PerformFindAddress.
                if (_currentCardMerchantInfo == null)
                {
                    var cardsMerchantInfoCollection = await DbManager.Instance.GetCardsMerchantInfoByQueryAsync(x => x.CardMerchantInfoGuid == ActiveCard.CardMerchantInfoGuid);
                    CurrentCardMerchantInfo = cardsMerchantInfoCollection?.FirstOrDefault();
                }
                await PerformFindAddress(ActiveCard, CurrentCardMerchantInfo, SourceEnum.AddEditCardPage);
            });

            AddPassToWalletCommand = new Xamarin.Forms.CommonCore.CoreCommand(async obj =>
            {
                // Ignores taps while the mini spinner is shown, so a wallet add already running is
                // not started again.
                if (ShowMiniSpinner)
                    return;

                // Fills blank logo text from the fallback first, so the serialized pass and the
                // saved card both carry logo text.
                if (string.IsNullOrWhiteSpace(ActiveCard.LogoText))
                    ActiveCard.LogoText = ActiveCard.FallBackLogoText;

                // The order matters: serialize the pass model, persist the card, then hand it to
                // the wallet. This way the wallet step works from the saved JSON.
                ActiveCard.SerializePassModelToJson();
                await SystemServices.SaveCard(ActiveCard);
                await PerformAddPassToWallet(ActiveCard, false, SourceEnum.AddEditCardPage);
            });

            ChangeDisplayedCardCommand = new Xamarin.Forms.CommonCore.CoreCommand(async obj =>
            {
                // A null parameter is ignored. A non-null parameter that is not a CardModel makes
                // the cast throw.
                if (obj == null)
                    return;

                var cardModel = (CardModel)obj;
                // Opens the tapped card's display page, reusing the existing page if one is found
                // under the cards route.
                await AppExtensions.PopToOrCreateAsync<DisplayCardPage, DisplayCardViewModel>(new DefaultArgs(SourceEnum.AddEditCardPage, cardModel), "//CardsPage/", null, false);
            });

            OptionsCommand = new Xamarin.Forms.CommonCore.CoreCommand(async obj =>
            {
                await PerformHandleOptions();
            });
        }

        ~AddEditCardViewModel()
        {
            OnPopAction -= HandleOnPopAction;
            OnMiniSpinnerIsVisible -= HandleMiniSpinnerVisibleChange;
            ImageService.Instance.ImagesReloaded -= HandleImagesReloaded;
        }

        /// <summary>
        /// Spinner changes alter which button set the base class shows, so both visibility
        /// properties are re-raised.
        /// </summary>
        private void HandleMiniSpinnerVisibleChange(bool isVisible)
        {
            OnPropertyChanged(nameof(IsReadOnlyButtonsVisible));
            OnPropertyChanged(nameof(IsEditButtonsVisible));
        }

        private void HandleOnPopAction(CardMerchantInfo currentCardMerchantInfo)
        {
            // Takes the merchant info passed back by the popped page. A null value clears the
            // field, and the next read of the property creates an empty record.
            CurrentCardMerchantInfo = currentCardMerchantInfo;

            if (currentCardMerchantInfo != null)
            {
                currentCardMerchantInfo.CopyAll(CurrentCardMerchantInfo);
            }
        }

        private void HandleImagesReloaded()
        {
            OnPropertyChanged(nameof(ImageHint));
        }

        /// <summary>
        /// Builds one of four action sheets. A completed card offers Mark Active and any other card
        /// offers Archive. View Barcode appears only when the card number is not blank.
        /// </summary>
        private async Task PerformHandleOptions()
        {
            // The null-conditional only guards this check. Later lines read ActiveCard directly.
            var hasCardNumber = !string.IsNullOrWhiteSpace(ActiveCard?.CardNumber);

            string action;

            if (ActiveCard.IsCompleted)
            {
                if (hasCardNumber)
                {
                    action = await UserDialogs.Instance.ActionSheetAsync
                    (
                        Resx.AppResources.SelectOption,
                        Resx.AppResources.Cancel,
                        null,
                        null,
                        Resx.AppResources.ViewBarcode,
                        Resx.AppResources.Delete,
                        Resx.AppResources.MarkActive
                    );
                }
                else
                {
                    action = await UserDialogs.Instance.ActionSheetAsync
                    (
                        Resx.AppResources.SelectOption,
                        Resx.AppResources.Cancel,
                        null,
                        null,
                        Resx.AppResources.Delete,
                        Resx.AppResources.MarkActive
                    );
                }
            }
            else
            {
                if (hasCardNumber)
                {
                    action = await UserDialogs.Instance.ActionSheetAsync
                    (
                        Resx.AppResources.SelectOption,
                        Resx.AppResources.Cancel,
                        null,
                        null,
                        Resx.AppResources.ViewBarcode,
                        Resx.AppResources.Delete,
                        Resx.AppResources.Archive
                    );
                }
                else
                {
                    action = await UserDialogs.Instance.ActionSheetAsync
                    (
                        Resx.AppResources.SelectOption,
                        Resx.AppResources.Cancel,
                        null,
                        null,
                        Resx.AppResources.Delete,
                        Resx.AppResources.Archive
                    );
                }
            }

            // The sheet returns the chosen button's text, which is compared against the resource
            // strings. Cancel or a dismissed sheet matches nothing, so no action runs.
            if (action == Resx.AppResources.ViewBarcode)
                await AppExtensions.PopToOrCreateAsync<DisplayCardPage, DisplayCardViewModel>(new DefaultArgs(SourceEnum.AddEditCardPage, ActiveCard), "//CardsPage/", null, false);

            // At most one branch in this chain runs, and each hands ActiveCard to a base-class
            // operation.
            if (action == Resx.AppResources.Delete)
                await DeleteCard(ActiveCard);
            else if (action == Resx.AppResources.Archive)
                await PerformArchiveCard(ActiveCard);
            else if (action == Resx.AppResources.MarkActive)
                await PerformMarkCardActive(ActiveCard);
        }
    }
}
