/*
 * Backs the card display page by holding one decrypted card in DisplayedCard and exposing bindable
 * flags and commands derived from it. SetArgs passes a card to ChangeDisplayedCard, which decrypts
 * and validates it through SetupCardDisplay and copies it into the existing DisplayedCard
 * instance. It then loads merchant info, shop URLs and other cards from the same merchant, and
 * raises every derived property. Commands built in the constructor send user actions to edit,
 * share, archive, wallet-pass and navigation helpers. A barcode format change goes through three
 * steps (cycle, then save or cancel), and BarcodeFormatPrevious holds the saved format while the
 * choice is pending.
 */
using Acr.UserDialogs;
using CardManager.Config;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.ViewModels.Base;
using Cm.Common;
using static Cm.Common.CardServices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using static Config.CardManager.Constants;
using CardManager.Services;
using Config.CardManager;
using CardManager.Standard.Resx;
using static CardManager.Services.ImageService;
using Xamarin.Essentials;
using CardManager.Database;
using CardManager.Views.Cards.DisplayPages;
using CardManager.Enums;
using CardManager.Views.Cards.ListPages;
using CardManager.Views.TemplateSearch;

namespace CardManager.ViewModels
{
    public class DisplayCardViewModel : CardsBaseViewModel
    {
        /// <summary>
        /// Backing field for OnPopAction; the constructor subscribes HandleOnPopAction, so invoking
        /// it with a merchant info guid and a card runs that handler.
        /// </summary>
        private Action<Guid?, CardModel> onPopAction;
        private Action<CardModel> onLogoChanged;
        /// <summary>
        /// Stays null until DisplayedCard is first read, when the getter creates an empty card, so
        /// bindings never get a null card.
        /// </summary>
        private CardModel _displayedCard;
        private bool _isFullBrightness;
        private ObservableCollection<CardModel> availableCardsSameMerchant;
        private bool _barcodeChanging;
        private bool _otherCardsVisible;
        private bool _otherCardsShouldBeDisplayed;
        private bool _changeBarcodeIsVisible;
        private bool _isBusy;
        private SourceEnum _sourcePage;
        private ObservableCollection<CardUrlsModel> _cardUrls;
        private string _addEditCardText;
        private bool _isBalanceDoneVisible;
        /// <summary>
        /// Starts on the dark glyph to match the initial false value of _isFullBrightness.
        /// </summary>
        private ImageSource _brightnessGlyph = _darkBrightnessImageSource;
        private ICommand _addPassToWalletCommand;
        private ICommand _editCardCommand;
        private ICommand _optionsCommand;
        private ICommand _changeBarCodeFont;
        private ICommand cancelChangeBarCodeFont;
        private ICommand saveChangeBarCodeFont;
        private ICommand _updateCardCommand;
        private ICommand _rotateCardCommand;
        private ICommand _shareCardCommand;
        private ICommand _markCardActiveCommand;
        private ICommand _displayCardInfoCommand;
        private ICommand _copyBarcodeCommand;
        private ICommand _copyPinCommand;
        private ICommand _addPassCommand;
        private ICommand changeDisplayedCardCommand;
        private ICommand _shopOnlineCommand;
        private ICommand _editLogoCommand;
        private ICommand _toggleBrightnessCommand;
        private ICommand _backCommand;
        private ICommand _showPhotoRotatorCommand;
        private ICommand findAddressCommand;
        private ICommand deleteBalanceHistoryItemCommand;

        /// <summary>
        /// The constructor's += goes through this setter, so subscribing the handler also raises a
        /// change notification for OnPopAction.
        /// </summary>
        public Action<Guid?, CardModel> OnPopAction
        {
            get => onPopAction;
            set
            {
                if (Equals(OnPopAction, value)) return;
                onPopAction = value;
                OnPropertyChanged(nameof(OnPopAction));
            }
        }

        /// <summary>
        /// Called with a card whose LogoSource should replace the displayed one; the constructor
        /// subscribes HandleLogoChanged here.
        /// </summary>
        public Action<CardModel> OnLogoChangedAction
        {
            get => onLogoChanged;
            set
            {
                if (Equals(OnLogoChangedAction, value)) return;
                onLogoChanged = value;
                OnPropertyChanged(nameof(OnLogoChangedAction));
            }
        }

        /// <summary>
        /// Assigning a different card raises every property computed from it before DisplayedCard
        /// itself. It then calls CopyAll between the new card and
        /// ImageService.Instance.CurrentCard. ChangeDisplayedCard copies into the existing instance
        /// instead of assigning, so that path skips this setter and raises the same names itself.
        /// </summary>
        public CardModel DisplayedCard
        {
            get => _displayedCard ?? (_displayedCard = new CardModel());
            set
            {
                if (Equals(_displayedCard, value)) return;
                _displayedCard = value;
                OnPropertyChanged(nameof(IsBarcodeVisible));
                OnPropertyChanged(nameof(OtherCardsText));
                OnPropertyChanged(nameof(UpdateBalanceVisible));
                OnPropertyChanged(nameof(EditVisible));
                OnPropertyChanged(nameof(HasBalanceHistory));
                OnPropertyChanged(nameof(DisplayBalanceHistory));
                OnPropertyChanged(nameof(IsEditBalanceVisible));
                OnPropertyChanged(nameof(DisplayedCard));
                _displayedCard.CopyAll(ImageService.Instance.CurrentCard);
            }
        }

        /// <summary>
        /// False when the card number is null, empty or whitespace, which hides the barcode.
        /// </summary>
        public bool IsBarcodeVisible => !string.IsNullOrWhiteSpace(DisplayedCard?.CardNumber);

        public ObservableCollection<CardModel> AvailableCardsSameMerchant
        {
            get => availableCardsSameMerchant;
            set
            {
                if (Equals(AvailableCardsSameMerchant, value)) return;
                availableCardsSameMerchant = value;
                OnPropertyChanged(nameof(OtherCardsHeight));
                OnPropertyChanged(nameof(AvailableCardsSameMerchant));
            }
        }

        /// <summary>
        /// Lays the other cards out four per row at 80 units per row. For example, 5 cards give
        /// ceil(5/4)=2 rows, so 160; exactly 4 give 80; an empty or null collection gives 0.
        /// </summary>
        public int OtherCardsHeight
        {
            get
            {
                if (AvailableCardsSameMerchant?.Count > 0)
                {
                    return Convert.ToInt32(Math.Ceiling(AvailableCardsSameMerchant.Count / (double)4) * 80);
                }
                return 0;
            }
        }

        public bool BarcodeChanging
        {
            get => _barcodeChanging;
            set
            {
                if (_barcodeChanging == value) return;
                _barcodeChanging = value;
                OnPropertyChanged(nameof(BarcodeChanging));
            }
        }

        public bool OtherCardsVisible
        {
            get => _otherCardsVisible;
            set
            {
                if (_otherCardsVisible == value) return;
                _otherCardsVisible = value;
                OnPropertyChanged(nameof(OtherCardsVisible));
            }
        }

        public bool OtherCardsShouldBeDisplayed
        {
            get => _otherCardsShouldBeDisplayed;
            set
            {
                if (_otherCardsShouldBeDisplayed == value) return;
                _otherCardsShouldBeDisplayed = value;
                OnPropertyChanged(nameof(OtherCardsShouldBeDisplayed));
            }
        }

        public string OtherCardsText
        {
            get
            {
                // Only the ShowActiveOnly filter gives the Active wording; every other filter
                // value gives Archived.
                var current = AppData.AppHistory.CurrentAvailableCardsFilter == (int)AvailableCardsFilterEnum.ShowActiveOnly ? AppResources.Active : AppResources.Archived;
                return $"Other {current} {DisplayedCard?.Merchant} Cards";
            }
        }

        public bool ChangeBarcodeIsVisible
        {
            get => _changeBarcodeIsVisible;
            set
            {
                if (_changeBarcodeIsVisible == value) return;
                _changeBarcodeIsVisible = value;
                OnPropertyChanged(nameof(ChangeBarcodeIsVisible));
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }



        /// <summary>Set while the merchant map is open to pick the wallet pass's location; the map's return continues it.</summary>
        public CurrentActionEnum CurrentAction { get; set; }

        /// <summary>Banner ads are hidden by a promotion or a Pro purchase.</summary>
        public bool ShouldHideBannerAds => AppData.ShouldHideBannerAds || PurchasesService.Instance.HasProVersion();

        /// <summary>
        /// For a card whose IsCompleted is false, gift cards show balance update and all other
        /// categories show edit, so the two never show together. When IsCompleted is true both are
        /// false.
        /// </summary>
        public bool UpdateBalanceVisible =>
            DisplayedCard?.IsCompleted == false && DisplayedCard?.CardTypeId == (int)Category.Gift;

        public bool EditVisible =>
            DisplayedCard?.IsCompleted == false && DisplayedCard?.CardTypeId != (int)Category.Gift;

        /// <summary>
        /// True only for a non-null, non-empty BalanceHistoryList, which
        /// DeserializeToBalanceHistoryList fills from the card's stored history.
        /// </summary>
        public bool HasBalanceHistory => DisplayedCard?.BalanceHistoryList?.Any() == true;

        /// <summary>
        /// Hidden under the server backup strategy, and also whenever ToSafeDecimal gives null for
        /// the card's Balance string.
        /// </summary>
        public bool DisplayBalanceHistory =>
            Db.CurrentBackupStrategy != BackupStrategyEnum.ServerBackup && HasBalanceHistory &&
            DisplayedCard?.Balance.ToSafeDecimal() != null;

        /// <summary>
        /// Ninety percent of the screen width; a width of 400 gives 360.
        /// </summary>
        public double ScreenWidth => CoreSettings.ScreenSize.Width * 0.9;

        public SourceEnum SourcePage
        {
            get => _sourcePage;
            set
            {
                if (_sourcePage == value) return;
                _sourcePage = value;
                OnPropertyChanged(nameof(SourcePage));
            }
        }

        public ObservableCollection<CardUrlsModel> CardUrls
        {
            get => _cardUrls;
            set
            {
                if (Equals(CardUrls, value)) return;
                _cardUrls = value;
                OnPropertyChanged(nameof(CardUrls));
                OnPropertyChanged(nameof(HasShopOnlineUrl));
            }
        }

        public bool HasShopOnlineUrl => CardUrls?.Any() == true;

        public string AddEditCardText
        {
            get => _addEditCardText;
            set
            {
                if (string.Equals(_addEditCardText, value)) return;
                _addEditCardText = value;
                OnPropertyChanged(nameof(AddEditCardText));
            }
        }

        /// <summary>
        /// Also raises IsEditBalanceVisible, because that property is computed from this flag.
        /// </summary>
        public bool IsBalanceDoneVisible
        {
            get => _isBalanceDoneVisible;
            set
            {
                if (_isBalanceDoneVisible == value) return;
                _isBalanceDoneVisible = value;
                OnPropertyChanged(nameof(IsEditBalanceVisible));
                OnPropertyChanged(nameof(IsBalanceDoneVisible));
            }
        }

        public bool IsEditBalanceVisible => HasBalanceHistory && !IsBalanceDoneVisible;
        /// <summary>
        /// Two shared glyph sources, one per brightness state; IsFullBrightness swaps
        /// BrightnessGlyph between them.
        /// </summary>
        private static readonly ImageSource _darkBrightnessImageSource = new FontImageSource
        {
            FontFamily = "MaterialIconFont",
            Glyph = "\U000f00de",
            Size = 25
        };

        private static readonly ImageSource _lightBrightnessImageSource = new FontImageSource
        {
            FontFamily = "MaterialIconFont",
            Glyph = "\udb80\udce0",
            Size = 25
        };
        /// <summary>
        /// Tracks only the state and its glyph: true shows the light glyph, false the dark one.
        /// ToggleBrightness is what changes the screen brightness.
        /// </summary>
        public bool IsFullBrightness
        {
            get => _isFullBrightness;
            set
            {
                if (_isFullBrightness == value) return;
                _isFullBrightness = value;
                OnPropertyChanged(nameof(IsFullBrightness));
                if (IsFullBrightness)
                {
                    BrightnessGlyph = _lightBrightnessImageSource;
                }
                else
                {
                    BrightnessGlyph = _darkBrightnessImageSource;
                }
            }
        }

        public ImageSource BrightnessGlyph
        {
            get => _brightnessGlyph;
            set
            {
                if (Equals(_brightnessGlyph, value)) return;
                _brightnessGlyph = value;
                OnPropertyChanged(nameof(BrightnessGlyph));
            }
        }

        #region Experiment

        /// <summary>
        /// False while the reported height is still 0. Otherwise true when either the height or the
        /// width is below its small-screen constant.
        /// </summary>
        public bool IsSmallScreen =>
            CoreSettings.ScreenSize.Height != 0 &&
            (CoreSettings.ScreenSize.Height < SmallScreenHeight || CoreSettings.ScreenSize.Width < SmallScreenWidth);

        #endregion

        /// <summary>
        /// Each command property below follows the same pattern: it is set once in the constructor
        /// and raises a change so bound controls pick up the instance.
        /// </summary>
        public ICommand AddPassToWalletCommand
        {
            get => _addPassToWalletCommand;
            set
            {
                if (Equals(_addPassToWalletCommand, value)) return;
                _addPassToWalletCommand = value;
                OnPropertyChanged(nameof(AddPassToWalletCommand));
            }
        }

        public ICommand EditCardCommand
        {
            get => _editCardCommand;
            set
            {
                if (Equals(_editCardCommand, value)) return;
                _editCardCommand = value;
                OnPropertyChanged(nameof(EditCardCommand));
            }
        }

        public ICommand OptionsCommand
        {
            get => _optionsCommand;

            set
            {
                if (Equals(_optionsCommand, value)) return;
                _optionsCommand = value;
                OnPropertyChanged(nameof(OptionsCommand));
            }
        }

        public ICommand ChangeBarCodeFontCommand
        {
            get => _changeBarCodeFont;
            set
            {
                if (Equals(_changeBarCodeFont, value)) return;
                _changeBarCodeFont = value;
                OnPropertyChanged(nameof(ChangeBarCodeFontCommand));
            }
        }

        public ICommand CancelChangeBarCodeFontCommand
        {
            get => cancelChangeBarCodeFont;
            set
            {
                if (Equals(cancelChangeBarCodeFont, value)) return;
                cancelChangeBarCodeFont = value;
                OnPropertyChanged(nameof(CancelChangeBarCodeFontCommand));
            }
        }

        public ICommand SaveChangeBarCodeFontCommand
        {
            get => saveChangeBarCodeFont;
            set
            {
                if (Equals(saveChangeBarCodeFont, value)) return;
                saveChangeBarCodeFont = value;
                OnPropertyChanged(nameof(SaveChangeBarCodeFontCommand));
            }
        }

        public ICommand UpdateCardCommand
        {
            get => _updateCardCommand;
            set
            {
                if (Equals(_updateCardCommand, value)) return;
                _updateCardCommand = value;
                OnPropertyChanged(nameof(UpdateCardCommand));
            }
        }

        public ICommand RotateCardCommand
        {
            get => _rotateCardCommand;
            set
            {
                if (Equals(_rotateCardCommand, value)) return;
                _rotateCardCommand = value;
                OnPropertyChanged(nameof(RotateCardCommand));
            }
        }

        public ICommand ShareCardCommand
        {
            get => _shareCardCommand;
            set
            {
                if (Equals(_shareCardCommand, value)) return;
                _shareCardCommand = value;
                OnPropertyChanged(nameof(ShareCardCommand));
            }
        }

        public ICommand MarkCardActiveCommand
        {
            get => _markCardActiveCommand;
            set
            {
                if (Equals(_markCardActiveCommand, value)) return;
                _markCardActiveCommand = value;
                OnPropertyChanged(nameof(MarkCardActiveCommand));
            }
        }

        public ICommand DisplayCardInfoCommand
        {
            get => _displayCardInfoCommand;
            set
            {
                if (Equals(_displayCardInfoCommand, value)) return;
                _displayCardInfoCommand = value;
                OnPropertyChanged(nameof(DisplayCardInfoCommand));
            }
        }

        public ICommand CopyBarcodeCommand
        {
            get => _copyBarcodeCommand;
            set
            {
                if (Equals(_copyBarcodeCommand, value)) return;
                _copyBarcodeCommand = value;
                OnPropertyChanged(nameof(CopyBarcodeCommand));
            }
        }

        public ICommand CopyPinCommand
        {
            get => _copyPinCommand;
            set
            {
                if (Equals(_copyPinCommand, value)) return;
                _copyPinCommand = value;
                OnPropertyChanged(nameof(CopyPinCommand));
            }
        }

        public ICommand AddPassCommand
        {
            get => _addPassCommand;
            set
            {
                if (Equals(_addPassCommand, value)) return;
                _addPassCommand = value;
                OnPropertyChanged(nameof(AddPassCommand));
            }
        }

        public ICommand ChangeDisplayedCardCommand
        {
            get => changeDisplayedCardCommand;
            set
            {
                if (Equals(changeDisplayedCardCommand, value)) return;
                changeDisplayedCardCommand = value;
                OnPropertyChanged(nameof(ChangeDisplayedCardCommand));
            }
        }

        public ICommand ShopOnlineCommand
        {
            get => _shopOnlineCommand;
            set
            {
                if (Equals(_shopOnlineCommand, value)) return;
                _shopOnlineCommand = value;
                OnPropertyChanged(nameof(ShopOnlineCommand));
            }
        }

        public ICommand EditLogoCommand
        {
            get => _editLogoCommand;
            set
            {
                if (Equals(_editLogoCommand, value)) return;
                _editLogoCommand = value;
                OnPropertyChanged(nameof(EditLogoCommand));
            }
        }

        public ICommand ToggleBrightnessCommand
        {
            get => _toggleBrightnessCommand;
            set
            {
                if (Equals(_toggleBrightnessCommand, value)) return;
                _toggleBrightnessCommand = value;
                OnPropertyChanged(nameof(ToggleBrightnessCommand));
            }
        }

        public ICommand BackButtonCommand
        {
            get => _backCommand;
            set
            {
                if (Equals(_backCommand, value)) return;
                _backCommand = value;
                OnPropertyChanged(nameof(BackButtonCommand));
            }
        }

        public ICommand ShowPhotoRotatorCommand
        {
            get => _showPhotoRotatorCommand;
            set
            {
                if (Equals(_showPhotoRotatorCommand, value)) return;
                _showPhotoRotatorCommand = value;
                OnPropertyChanged(nameof(ShowPhotoRotatorCommand));
            }
        }

        public ICommand FindAddressCommand
        {
            get => findAddressCommand;
            set
            {
                if (Equals(findAddressCommand, value)) return;
                findAddressCommand = value;
                OnPropertyChanged(nameof(FindAddressCommand));
            }
        }
        public ICommand DeleteBalanceHistoryItemCommand
        {
            get => deleteBalanceHistoryItemCommand;
            set
            {
                if (Equals(deleteBalanceHistoryItemCommand, value)) return;
                deleteBalanceHistoryItemCommand = value;
                OnPropertyChanged(nameof(DeleteBalanceHistoryItemCommand));
            }
        }

        /// <summary>
        /// Removes the same two handlers the constructor adds, again through the property setters.
        /// </summary>
        ~DisplayCardViewModel()
        {
            OnPopAction -= HandleOnPopAction;
            OnLogoChangedAction -= HandleLogoChanged;
        }

        /// <summary>
        /// Wires the pop and logo handlers and builds every command; no card is loaded here, since
        /// SetArgs does that.
        /// </summary>
        public DisplayCardViewModel()
        {
            OnPopAction += HandleOnPopAction;
            OnLogoChangedAction += HandleLogoChanged;

            AddPassToWalletCommand = new CoreCommand(async obj =>
            {
                await PerformAddPassToWallet(DisplayedCard, true, SourceEnum.DisplayCardPage);
            });
            // A null command parameter cancels the options sheet, so the binding must supply some
            // parameter.
            OptionsCommand = new CoreCommand(async obj =>
            {
                if (obj == null)
                    return;
                await PerformHandleOptions();
            });

            // The save/cancel bar is shown first so that UpdateOtherCardsVisible hides the other
            // cards. BarcodeChanging then makes the can-execute predicate false while the 300 ms
            // pause in PerformChangeBarcodeFormat runs.
            ChangeBarCodeFontCommand = new CoreCommand(async obj =>
                {
                    ChangeBarcodeIsVisible = true;
                    UpdateOtherCardsVisible();
                    BarcodeChanging = true;
                    ChangeBarCodeFontCommand.CanExecute(false);
                    await PerformChangeBarcodeFormat();
                    ChangeBarCodeFontCommand.CanExecute(true);
                    BarcodeChanging = false;
                },
                () => BarcodeChanging == false, this);
            CancelChangeBarCodeFontCommand = new CoreCommand(obj =>
            {
                PerformCancelChangeBarcode();
            });
            // Only executable while the chosen format differs from the saved one. If the user
            // declines the warning, the chosen format is reverted exactly as Cancel does.
            SaveChangeBarCodeFontCommand = new CoreCommand(
                async obj =>
                {
                    if (!await ConfirmAsync(AppResources.BarcodeChangeWarningBody, AppResources.BarcodeChangeWarningTitle,
                        AppResources.Save, AppResources.Cancel))
                    {
                        PerformCancelChangeBarcode();
                        return;
                    }
                    await SaveBarCodeChanges();
                    // Hides the bar even when SaveBarCodeChanges found the formats equal and
                    // returned without doing so.
                    ChangeBarcodeIsVisible = false;
                }, () => DisplayedCard.BarcodeFormat != DisplayedCard.BarcodeFormatPrevious, this);

            EditCardCommand = new CoreCommand(async obj => { await PerformEditCard(DisplayedCard); });

            UpdateCardCommand = new CoreCommand(async obj =>
            {
                await PerformUpdateCardBalance();
            });

            MarkCardActiveCommand = new CoreCommand(async obj =>
            {
                // Once the card is marked active, the page is closed instead of refreshed.
                await PerformMarkCardActive(DisplayedCard);
                AppExtensions.PopPage();
            });

            RotateCardCommand = new CoreCommand(async obj =>
            {
                await DisplayRotatedCard();
            });

            ShareCardCommand = new CoreCommand(async obj =>
            {
                await PerformShareCard(DisplayedCard);
            });

            DisplayCardInfoCommand = new CoreCommand(
                async obj =>
                {
                    await DisplayCardInfo();
                });

            // Shows the copied alert even when the card number was null.
            CopyBarcodeCommand = new CoreCommand(async obj =>
            {
                await Clipboard.SetTextAsync(DisplayedCard?.CardNumber);
                UserDialogs.Instance.Alert(AppResources.CopiedToClipboard);
            });

            // Returns silently when there is no PIN, so nothing is copied and no alert is shown.
            CopyPinCommand = new CoreCommand(async obj =>
            {
                if (string.IsNullOrWhiteSpace(DisplayedCard?.Pin))
                    return;
                await Clipboard.SetTextAsync(DisplayedCard?.Pin);
                UserDialogs.Instance.Alert(AppResources.CopiedToClipboard);
            });

            AddPassCommand = new CoreCommand(async obj =>
            {
                await PerformAddPass();
            });

            // Used by the other-cards list; a non-null parameter that is not a CardModel throws
            // InvalidCastException.
            ChangeDisplayedCardCommand = new CoreCommand(async obj =>
            {
                if (obj == null)
                    return;
                await ChangeDisplayedCard((CardModel)obj);
            });
            ShopOnlineCommand = new CoreCommand(async obj =>
            {
                // The guard keeps First from throwing on an empty list.
                if (CardUrls?.Any() != true) return;
                // The upper bound of Next is exclusive, so with 3 URLs the index is 0, 1 or 2, and
                // Skip/Take/First picks that element.
                var urlIndex = new Random().Next(0, CardUrls.Count);
                await Browser.OpenAsync(CardUrls.Skip(urlIndex).Take(1).First().UrlString, BrowserLaunchMode.External);
            });

            EditLogoCommand = new CoreCommand(async obj =>
            {
                var selected = await UserDialogs.Instance.ActionSheetAsync(AppResources.ChangeLogo, AppResources.Cancel, null,
                    null, AppResources.Camera, AppResources.Library);
                // Marks the logo as the image slot before either photo path runs; Cancel or a
                // dismissed sheet leaves this set but takes no photo.
                ImageService.Instance.SelectedCardImageEnum = CardImageEnum.Logo;

                if (selected == AppResources.Camera)
                    await ImageService.Instance.PerformTakePhotoAsync(SourceEnum.DisplayCardPage);
                else if (selected == AppResources.Library)
                    await ImageService.Instance.PerformGetPhotoAsync(SourceEnum.DisplayCardPage);
            });

            ToggleBrightnessCommand = new CoreCommand(obj =>
            {
                ToggleBrightness();
            });

            BackButtonCommand = new CoreCommand(obj =>
            {
                AppExtensions.PopPage();
            });

            ShowPhotoRotatorCommand = new CoreCommand(async obj =>
            {
                await ImageService.Instance.ShowPhotoRotatorAsync(SourceEnum.DisplayCardPage);
            });

            FindAddressCommand = new CoreCommand(async obj =>
            {
                // Looks up merchant info by the card's guid; when nothing matches, a null merchant
                // info is passed on to PerformFindAddress.
                var merchantInfos = await DbManager.Instance.GetCardsMerchantInfoByQueryAsync(
                    x => x.CardMerchantInfoGuid == DisplayedCard.CardMerchantInfoGuid, false);
                var merchantInfo = merchantInfos?.FirstOrDefault();
                await PerformFindAddress(DisplayedCard, merchantInfo, SourceEnum.DisplayCardPage);
            });

            // Built as a plain Command that discards the returned task, so the command returns
            // before the confirmation dialog closes.
            DeleteBalanceHistoryItemCommand = new Command(obj =>
            {
                if (obj == null)
                    return;
                _ = PerformDeleteBalanceItemAsync((BalanceHistoryModel)obj);
            });
        }

        /// <summary>
        /// Removes one balance history entry and reverses its effect on the balance. It returns
        /// without change when the user declines or the stored history is empty, and alerts when no
        /// entry matches. Otherwise it saves the card under the loading overlay.
        /// </summary>
        private async Task PerformDeleteBalanceItemAsync(BalanceHistoryModel balanceItem)
        {
            if (balanceItem == null || DisplayedCard == null) return;

            var deleteOk = await UserDialogs.Instance.ConfirmAsync("Delete this item?", "Delete item", AppResources.Ok, AppResources.Cancel);

            if (!deleteOk) return;

            // Rebuilds BalanceHistoryList from the stored history first, so the removal and the
            // re-serialization work on the stored data and not on the list the UI bound to.
            DisplayedCard.DeserializeToBalanceHistoryList();

            if (DisplayedCard.BalanceHistoryList?.Any() != true)
            {
                return;
            }

            // Matched by TransactionDate, not by reference; if two entries share a date, the first
            // one is removed.
            var itemToDelete = DisplayedCard.BalanceHistoryList.FirstOrDefault(d => d.TransactionDate == balanceItem.TransactionDate);
            if (itemToDelete == null)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.UnableToContinueBody, AppResources.UnableToContinueTitle, AppResources.Ok);
                return;
            }

            DisplayedCard.BalanceHistoryList.Remove(itemToDelete);
            DisplayedCard.SerializeToBalanceHistoryJson();

            var cardBalance = DisplayedCard.Balance.ToSafeDecimalUniversalCulture();
            var transactionAmt = balanceItem.TransactionAmount.ToSafeDecimalUniversalCulture();
            // Adds the entry's amount back to the balance as stored. A balance of 40.00 with an
            // entry amount of -10.00 gives 30.00; with 10.00 it gives 50.00. Values are parsed in
            // the universal culture and written back in the current culture.
            var revertedBalance = cardBalance + transactionAmt;
            DisplayedCard.Balance = revertedBalance.ToSafeStringCurrentCulture();
            IsLoadingOverlay = true;
            await SystemServices.SaveCard(DisplayedCard);
            OnPropertyChanged(nameof(HasBalanceHistory));
            IsLoadingOverlay = false;
        }

        /// <summary>
        /// A null card clears the displayed logo, because LogoSource is set from
        /// currentCard?.LogoSource.
        /// </summary>
        private void HandleLogoChanged(CardModel currentCard)
        {
            if (DisplayedCard == null) return;
            DisplayedCard.LogoSource = currentCard?.LogoSource;
        }

        /// <summary>
        /// Runs when OnPopAction is invoked, typically as another page returns a merchant choice. A
        /// null guid does nothing. It acts only when the guid differs from the card's or a
        /// manual-location add-pass is pending. For example, a card on guid A popped with B and no
        /// pending action gets B, is saved and has its merchant info reloaded, while a pop with A
        /// and no pending action does nothing.
        /// </summary>
        private void HandleOnPopAction(Guid? guid, CardModel currentCard)
        {
            if (!guid.HasValue) return;
            var shouldUpdateCard = false;
            if (currentCard.CardMerchantInfoGuid != guid || CurrentAction == CurrentActionEnum.AddPassWithManualLocation)
            {
                if (currentCard.CardMerchantInfoGuid != guid)
                {
                    // The guid is changed in memory at once; the save is left to the posted work.
                    currentCard.CardMerchantInfoGuid = guid;
                    shouldUpdateCard = true;
                }
                // Posted without being awaited, so the handler returns at once and the save and
                // add-pass continue afterwards on the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                  try
                  {
                    if (CurrentAction == CurrentActionEnum.AddPassWithManualLocation)
                    {
                        // Reset before the awaits, so a later pop does not resume the add-pass
                        // flow again.
                        CurrentAction = CurrentActionEnum.None;
                        await SetCardMerchantInfo(currentCard);

                        // The continuation decides whether the card still needs saving, and its
                        // result replaces the earlier flag.
                        shouldUpdateCard = await ContinueAddPassToWalletAsyncReturnCardUpdated(false, shouldUpdateCard,
                            UnexpectedFailActionEnum.ReAddPass, UnexpectedFailDoNothingWhenSuccessful, currentCard,
                            currentCard.CardMerchantInfo, (PassType)currentCard.PassTypeId);
                    }
                    if (shouldUpdateCard)
                        await SystemServices.SaveCard(currentCard);
                    // Reloaded after any save, so CardMerchantInfo matches the card's final guid.
                    await SetCardMerchantInfo(currentCard);
                  }
                  catch (Exception)
                  {
                    // Any failure in the save or add-pass steps ends in this generic alert; the
                    // in-memory guid change is not undone.
                    UserDialogs.Instance.Alert(AppResources.UnableToContinueBody, AppResources.UnableToContinueTitle, AppResources.Ok);
                  }
                });
            }

        }


        /// <summary>
        /// Leaving full brightness restores AppData.PreviousBrightness. Entering it raises
        /// brightness to MaxBrightness only when the previous value is below that, so at maximum no
        /// change call is made. Either way the flag flips, which also swaps the glyph.
        /// </summary>
        private void ToggleBrightness()
        {
            if (IsFullBrightness)
            {
                SystemServices.ChangeBrightness(AppData.PreviousBrightness);
            }
            else
            {
                if (AppData.PreviousBrightness < AppData.MaxBrightness)
                    SystemServices.ChangeBrightness(AppData.MaxBrightness);
            }
            IsFullBrightness = !IsFullBrightness;
        }

        private async Task PerformAddPass()
        {
            if (DisplayedCard == null) return;
            // An Unknown PassTypeId is treated as Apple. The change is made on the in-memory card
            // only and is not saved here.
            if (DisplayedCard.PassTypeId == (int)PassType.Unknown)
            {
                //assume Apple pass
                DisplayedCard.PassTypeId = (int)PassType.StoreCardOriginal;
            }
            // Cards of any pass type other than StoreCardOriginal go to the template search page
            // instead of the pass flow.
            if (DisplayedCard.PassTypeId != (int)PassType.StoreCardOriginal)
            {
                await AppExtensions.PopToOrCreateAsync<TemplateSearchPage>();
                return;
            }
            await PerformAddPassAsync((PassType)DisplayedCard.PassTypeId, (Category)DisplayedCard.CardTypeId, SourceEnum.DisplayCardPage, null, DisplayedCard.Merchant);
        }

        /// <summary>
        /// Reverts to the saved format, hides the save/cancel bar and recomputes whether the other
        /// cards show.
        /// </summary>
        public void PerformCancelChangeBarcode()
        {
            if (DisplayedCard != null)
            {
                DisplayedCard.BarcodeFormat = DisplayedCard.BarcodeFormatPrevious;
                ChangeBarcodeIsVisible = false;
                UpdateOtherCardsVisible();
            }
        }

        /// <summary>
        /// Builds the options sheet from the card's state. Share and Delete are always offered.
        /// Unarchived gift cards get Edit at the front, with Transactions ahead of it when history
        /// is displayable, and Archive goes last when IsCompleted is false. An unarchived gift card
        /// with history gives Transactions, Edit, Share, Delete, Archive; an unarchived non-gift
        /// card gives Share, Delete, Archive.
        /// </summary>
        public async Task PerformHandleOptions()
        {
            string selected;
            var buttons = new List<string>() { AppResources.Share, AppResources.Delete };

            if (UpdateBalanceVisible)
            {
                buttons.Insert(0, AppResources.Edit);
                if (Db.CurrentBackupStrategy != BackupStrategyEnum.ServerBackup && DisplayBalanceHistory)
                {
                    buttons.Insert(0, AppResources.Transactions);
                }
            }

            if (!DisplayedCard.IsCompleted)
                buttons.Add(AppResources.Archive);

            selected = await UserDialogs.Instance.ActionSheetAsync(AppResources.SelectOption, AppResources.Cancel, null,
                null, buttons.ToArray());
            // The choice is matched on the localized button text; Cancel or a dismissed sheet
            // matches no branch.
            if (selected == AppResources.Edit)
                await PerformEditCard(DisplayedCard);
            else if (selected == AppResources.Delete)
                await DeleteCard(DisplayedCard);
            else if (selected == AppResources.Archive)
            {
                await PerformArchiveCard(DisplayedCard);
                // The archive changes DisplayedCard in place: what reads its IsCompleted is raised here.
                OnPropertyChanged(nameof(UpdateBalanceVisible));
                OnPropertyChanged(nameof(EditVisible));
            }
            else if (selected == AppResources.Share)
                await PerformShareCard(DisplayedCard);
            else if (selected == AppResources.Transactions)
                await AppExtensions.PopToOrCreateAsync<BalanceHistoryPage>();
        }



        /// <summary>
        /// Decrypts the displayed card and copies it into AddEditCardViewModel.ActiveCard, the
        /// instance CoreDependencyService provides, before navigating to UpdateBalancePage. On a
        /// failed decryption it shows the delete dialog instead.
        /// </summary>
        public async Task PerformUpdateCardBalance()
        {
            var cardEncrypted = DisplayedCard;

            var newCardModel = await cardEncrypted.DecryptCard();

            if (newCardModel == null)
            {
                await DisplayUnableToDisplayCardDelete(cardEncrypted);
                return;
            }

            var addCardVm = CoreDependencyService.GetViewModel<AddEditCardViewModel>();
            SystemServices.Instance.CopyCardModelSetImageCard(newCardModel, addCardVm.ActiveCard);
            await AppExtensions.PopToOrCreateAsync<UpdateBalancePage>(false, null, false);
        }

        public async Task SaveBarCodeChanges()
        {
            if (DisplayedCard == null) return;
            if (DisplayedCard.BarcodeFormat != DisplayedCard.BarcodeFormatPrevious)
            {
                // Previous is set to the new format before saving, which turns the save command's
                // predicate false once saved.
                DisplayedCard.BarcodeFormatPrevious = DisplayedCard.BarcodeFormat;
                LoadingMessageOverlay = AppResources.SavingBarcodeChange;
                IsLoadingOverlay = true;
                await SystemServices.SaveCard(DisplayedCard);
                IsLoadingOverlay = false;
                ChangeBarcodeIsVisible = false;
                UpdateOtherCardsVisible();
            }
        }

        public async Task PerformChangeBarcodeFormat()
        {
            // Steps the card to the next allowed barcode format in memory only; nothing is saved
            // until SaveBarCodeChanges.
            if (DisplayedCard == null) return;

            var nextFormat = DisplayedCard.GetNextAllowedBarCodeEnum();

            // A null next format leaves the current format unchanged, and the pause still runs.
            if (nextFormat != null)
            {
                DisplayedCard.BarcodeFormat = Convert.ToInt32(nextFormat);
            }

            //give the UI a minimum time to display the Barcode changes
            await Task.Delay(300);
        }

        public async Task DisplayRotatedCard()
        {
            await AppExtensions.PopToOrCreateAsync<RotatedBarcodePage>();

        }

        /// <summary>
        /// Unknown and StoreCardOriginal cards show the info page. Every other pass type opens the
        /// add/edit page with the current SourcePage and the displayed card.
        /// </summary>
        public async Task DisplayCardInfo()
        {
            if (DisplayedCard == null)
                return;

            if (DisplayedCard.PassTypeId == (int)PassType.Unknown || DisplayedCard.PassTypeId == (int)PassType.StoreCardOriginal)
            {
                await AppExtensions.PopToOrCreateAsync<CardInfoPage>();
            }
            else
            {
                await Navigator.NavigateToAddEditPage(SourcePage, true, DisplayedCard.TemplateId, DisplayedCard);
            }
        }

        public void ShowEncodingDisclaimer()
        {
            UserDialogs.Instance.Toast(AppResources.BarcodeScanWarning);
        }

        /// <summary>
        /// Both format placeholders receive the lowercased cardType, which must not be null.
        /// </summary>
        public void ShowManualEntryDisclaimer(string cardType)
        {
            UserDialogs.Instance.Toast(string.Format(AppResources.ManualEntryDisclaimer, cardType.ToLower(),
                cardType.ToLower()));
        }

        /// <summary>
        /// Messages from the view are ignored by this page.
        /// </summary>
        public override void OnViewMessageReceived(string key, object obj)
        {
        }

        /// <summary>
        /// Decrypts first; a null result shows the delete dialog for the encrypted card. Otherwise
        /// it opens the add/edit page with the decrypted model and this page as the source.
        /// </summary>
        public async Task PerformEditCard(CardModel cardEncrypted)
        {
            var newCardModel = await cardEncrypted.DecryptCard();

            if (newCardModel == null)
            {
                await DisplayUnableToDisplayCardDelete(cardEncrypted);
                return;
            }
            await Navigator.NavigateToAddEditPage(SourceEnum.DisplayCardPage, false, cardEncrypted.TemplateId, newCardModel);
        }

        /// <summary>
        /// A null result from SetupCardDisplay, after decryption or format validation fails and its
        /// dialog runs, leaves the current card shown unchanged.
        /// </summary>
        public async Task ChangeDisplayedCard(CardModel selectedCard)
        {
            selectedCard = await SetupCardDisplay(selectedCard);
            if (selectedCard == null) return;

            // Copied into the existing DisplayedCard instance rather than assigned, so the
            // setter's notifications do not run. That is why they are raised at the end.
            SystemServices.Instance.CopyCardModelSetImageCard(selectedCard, DisplayedCard);

            await SetCardMerchantInfo(DisplayedCard);
            await UpdateCardUrlsAsync();
            var others = GetOtherCardsSameMerchant(DisplayedCard);
            // While the barcode save/cancel bar is open, other cards are never flagged for
            // display.
            OtherCardsShouldBeDisplayed = !ChangeBarcodeIsVisible && others?.Any() == true;

            // Must follow the flag assignment above, since it reads OtherCardsShouldBeDisplayed.
            UpdateOtherCardsVisible();

            AvailableCardsSameMerchant = others;

            // Filled before HasBalanceHistory and DisplayBalanceHistory are raised, so bindings
            // read the new card's history.
            DisplayedCard.DeserializeToBalanceHistoryList();

            OnPropertyChanged(nameof(UpdateBalanceVisible));
            OnPropertyChanged(nameof(EditVisible));
            OnPropertyChanged(nameof(IsBarcodeVisible));
            OnPropertyChanged(nameof(OtherCardsText));
            OnPropertyChanged(nameof(HasBalanceHistory));
            OnPropertyChanged(nameof(DisplayBalanceHistory));
            OnPropertyChanged(nameof(IsEditBalanceVisible));
        }

        private async Task UpdateCardUrlsAsync()
        {
            var cardUrls = await SystemServices.GetCardUrlsSingleAsync(DisplayedCard);
            // A null result from the service leaves CardUrls null, which makes HasShopOnlineUrl
            // false.
            CardUrls = cardUrls?.ToObservableCollection();
        }

        /// <summary>
        /// Visible only when the cards should be shown and the barcode bar is hidden; callers run
        /// this after changing either flag.
        /// </summary>
        private void UpdateOtherCardsVisible()
        {
            if (OtherCardsShouldBeDisplayed == true && !ChangeBarcodeIsVisible)
                OtherCardsVisible = true;
            else
                OtherCardsVisible = false;
        }

        /// <summary>
        /// Decrypts the card and settles its barcode format before display. It returns null after
        /// showing a dialog when decryption fails or no format is valid. Otherwise it returns the
        /// decrypted card with BarcodeFormatPrevious equal to BarcodeFormat.
        /// </summary>
        public async Task<CardModel> SetupCardDisplay(CardModel selectedCard)
        {
            var currentCardEncrypted = selectedCard;

            var currentCard = await currentCardEncrypted.DecryptCard();

            if (currentCard == null)
            {
                await DisplayUnableToDisplayCardDelete(currentCardEncrypted);
                return null;
            }

            // Set first so a card whose format is already valid starts with no pending change.
            currentCard.BarcodeFormatPrevious = currentCard.BarcodeFormat;
            var barcodeFormat = currentCard.ValidateOrSetNextBarCodeEnum();
            // Read after ValidateOrSetNextBarCodeEnum has run, so the comparison below uses the
            // card's format as that call left it.
            var cardBarcodeFormat = currentCard.BarcodeFormat;
            if (barcodeFormat == null)
            {
                await DisplayUnableToDisplayCardEdit(currentCard);
                return null;
            }
            // When the validated format differs, both fields take it and the card is saved, so a
            // later cancel cannot revert to the rejected format.
            if (cardBarcodeFormat != Convert.ToInt32(barcodeFormat))
            {
                currentCard.BarcodeFormat = Convert.ToInt32(barcodeFormat);
                currentCard.BarcodeFormatPrevious = currentCard.BarcodeFormat;
                await SystemServices.SaveCard(currentCard); //not encrypted
            }

            return currentCard;
        }

        /// <summary>
        /// Offers editing or removing a card that cannot be displayed; Cancel or a dismissed sheet
        /// does nothing.
        /// </summary>
        public async Task DisplayUnableToDisplayCardEdit(CardModel currentCard)
        {
            var response = await UserDialogs.Instance.ActionSheetAsync(AppResources.UnableToContinueTitle,
                AppResources.Cancel, null, null, AppResources.EditCard, AppResources.RemoveCard);

            if (response == AppResources.EditCard)
            {
                await PerformEditCard(currentCard);
            }
            else if (response == AppResources.RemoveCard)
            {
                await PerformRemoveCardNoPrompt(currentCard, (Category)currentCard?.CardTypeId);
            }
        }

        public override void SetArgs(DefaultArgs args)
        {
            if (args.CurrentCard != null)
            {
                // Not awaited, so SetArgs returns before decryption and loading finish; the page
                // fills in as the bound properties change.
                ChangeDisplayedCard(args.CurrentCard);
            }
        }
    }
}
