/*
 * A view model for adding, editing and viewing one card. The card itself is held as
 * ImageService.Instance.CurrentCard through ActiveCard, so every ActiveCard* property reads and
 * writes that shared object. Edits flow from the merchant search bar, the type segments and the
 * card fields into ActiveCard. SetArgs fills the card before the page shows it. PerformSavePass
 * then validates the required fields, checks the card number against the merchant's card rules,
 * saves through CompleteSaveCardAsync and navigates according to Args.Source. Balance updates and
 * note edits also finish through CompleteSaveCardAsync or by copying CardClone back into
 * ActiveCard.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using CardManager.Config;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.Services;
using CardManager.Standard.Resx;
using CardManager.Views.Cards;
using CardManager.Views.Cards.AddEditPages;
using CardManager.Views.Cards.DisplayPages.ListPages;
using Cm.Common;
using DurianCode.PlacesSearchBar;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager.ViewModels
{
    /// <summary>
    /// Holds the editable card state behind the add/edit pages. The segment index, CardTypeId and
    /// CardTypeModel.Order - 1 all count the same way, starting from zero.
    /// </summary>
    public class AddEditCardViewModelBase : CoreViewModel
    {
        private AddEditCardArgs _args;
        private ObservableCollection<AutoCompletePrediction> _placesResults;
        private bool _displayMerchantError;
        private bool _displayLogoTextError;
        private bool _displayCardNumberError;
        private bool _displayExpirationDateError;
        private string _searchBarText;
        private CardRulesModel _cardRules;
        private ObservableCollection<Syncfusion.XForms.Buttons.SfSegmentItem> cardTypeSegments;
        private object _myProperty;
        /// <summary>
        /// Scratch copy used by the notes editor. Changes made on the notes page reach ActiveCard
        /// only when CompleteEditNotes copies this object back.
        /// </summary>
        private CardModel cardClone =  new CardModel();
        private string _cardNumberPlaceholder = AppResources.CardOrBarcodeNumber;
        private bool _isAddManualButtonVisible;
        private string _activeCardAmountSpent;
        private CardTypeModel _selectedCardType;
        private bool _isReadOnly;
        private ObservableCollection<CardModel> _availableCardsSameMerchant;
        private bool _otherCardsVisible;
        private ICommand _cancelCommand;
        private ICommand _saveCardCommand;
        private ICommand _updateBalanceCommand;
        private ICommand _scanBarCodeCommand;
        private ICommand _manualAddCommand;
        private ICommand _setCategoryCommand;

        /// <summary>
        /// Rebuilds the segment buttons whenever the card type list changes, because their labels
        /// and icons are read from CardTypes.
        /// </summary>
        protected override void OnCardTypesChanged()
        {
            OnPropertyChanged(nameof(CardTypes));
            CardTypeSegments = GenerateCardTypeButtons();
        }

		public AddEditCardArgs Args
        {
            get => _args;
            set
            {
                if (Equals(_args, value))
                    return;
                _args = value;
                OnPropertyChanged(nameof(Args));
            }
        }

        public bool IsAddManualButtonVisible
        {
            get => _isAddManualButtonVisible;
            set
            {
                if (_isAddManualButtonVisible == value)
                    return;
                _isAddManualButtonVisible = value;
                OnPropertyChanged(nameof(IsAddManualButtonVisible));
            }
        }

        public ObservableCollection<AutoCompletePrediction> PlacesResults
        {
            // Created on first read, so callers can call Clear or Add without a null check.
            get => _placesResults ??= new ObservableCollection<AutoCompletePrediction>();
            set
            {
                if (Equals(PlacesResults, value))
                    return;
                _placesResults = value;
                OnPropertyChanged(nameof(PlacesResults));
            }
        }

        /// <summary>
        /// There is no backing field; reading and writing go straight to the card shared through
        /// ImageService.Instance. Every property derived from the card is notified here, because
        /// replacing the card changes all of them at once.
        /// </summary>
        public CardModel ActiveCard
        {
            get => ImageService.Instance.CurrentCard;
            set
            {
                if (Equals(ActiveCard, value)) return;
                ImageService.Instance.CurrentCard = value;
                OnPropertyChanged(nameof(ActiveCardMerchant));
                OnPropertyChanged(nameof(ActiveCardCardNumber));
                OnPropertyChanged(nameof(ActiveCardLogoText));
                OnPropertyChanged(nameof(ActiveCardPassFields));
                OnPropertyChanged(nameof(SelectedSegment));
                OnPropertyChanged(nameof(IsBalanceVisible));
                OnPropertyChanged();
            }
        }

        public string ActiveCardAmountSpent
        {
            get => _activeCardAmountSpent;
            set
            {
                if (string.Equals(_activeCardAmountSpent, value)) return;
                _activeCardAmountSpent = value;
                OnPropertyChanged();
            }
        }

        public string ActiveCardMerchant
        {
            get => ActiveCard.Merchant;
            set
            {
                if (string.Equals(ActiveCardMerchant, value)) return;
                // Typing into a field that was flagged clears its error at once, without waiting
                // for the next validation.
                if (DisplayMerchantError)
                {
                    DisplayMerchantError = false;
                }

                ActiveCard.Merchant = value;
                OnPropertyChanged();
            }
        }

        public string ActiveCardCardNumber
        {
            get => ActiveCard.CardNumber;
            set
            {
                if (string.Equals(ActiveCardCardNumber, value)) return;
                if (DisplayCardNumberError)
                {
                    DisplayCardNumberError = false;
                }

                ActiveCard.CardNumber = value;
                OnPropertyChanged();
            }
        }

        public string ActiveCardLogoText
        {
            get => ActiveCard.LogoText;
            set
            {
                if (string.Equals(ActiveCardLogoText, value)) return;
                if (DisplayLogoTextError)
                {
                    DisplayLogoTextError = false;
                }

                ActiveCard.LogoText = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<ExtendedPassField> ActiveCardPassFields
        {
            get => ActiveCard.PassFields;
            set
            {
                if (Equals(ActiveCardPassFields, value))
                    return;
                ActiveCard.PassFields = value;
                OnPropertyChanged(nameof(ActiveCardPassFields));
            }
        }

        public bool DisplayMerchantError
        {
            get => _displayMerchantError;
            set
            {
                if (_displayMerchantError == value)
                    return;
                _displayMerchantError = value;
                OnPropertyChanged(nameof(DisplayMerchantError));
            }
        }

        public bool DisplayLogoTextError
        {
            get => _displayLogoTextError;
            set
            {
                if (_displayLogoTextError == value)
                    return;
                _displayLogoTextError = value;
                OnPropertyChanged(nameof(DisplayLogoTextError));
            }
        }

        public bool DisplayCardNumberError
        {
            get => _displayCardNumberError;
            set
            {
                if (_displayCardNumberError == value)
                    return;
                _displayCardNumberError = value;
                OnPropertyChanged(nameof(DisplayCardNumberError));
            }
        }

        public bool DisplayExpirationDateError
        {
            get => _displayExpirationDateError;
            set
            {
                if (_displayExpirationDateError == value)
                    return;
                _displayExpirationDateError = value;
                OnPropertyChanged(nameof(DisplayExpirationDateError));
            }
        }

        public string SearchBarText
        {
            get => _searchBarText;
            set
            {
                if (string.Equals(_searchBarText, value)) return;
                _searchBarText = value;
                OnPropertyChanged(nameof(SearchBarText));
            }
        }

        public string CardNumberPlaceholder
        {
            get => _cardNumberPlaceholder;
            set
            {
                if (string.Equals(_cardNumberPlaceholder, value)) return;
                _cardNumberPlaceholder = value;
                OnPropertyChanged(nameof(CardNumberPlaceholder));
            }
        }

        public CardRulesModel CardRules
        {
            get => _cardRules;
            set
            {
                if (Equals(_cardRules, value))
                    return;
                _cardRules = value;
                OnPropertyChanged(nameof(MerchantKeyBoardType));
                OnPropertyChanged(nameof(CardRules));
            }
        }

        /// <summary>
        /// A numeric keyboard is chosen only when the loaded rules say so explicitly; with no rules
        /// loaded, or IsOnlyNumeric null or false, the default keyboard is used.
        /// </summary>
        public Keyboard MerchantKeyBoardType => CardRules?.IsOnlyNumeric == true
            ? Keyboard.Numeric
            :Keyboard.Default;

        public ObservableCollection<Syncfusion.XForms.Buttons.SfSegmentItem> CardTypeSegments
        {
            // Built lazily on first binding and replaced later on theme changes or card type
            // changes.
            get => cardTypeSegments ??= GenerateCardTypeButtons();
            set
            {
                if (Equals(CardTypeSegments, value))
                    return;
                cardTypeSegments = value;
                OnPropertyChanged(nameof(CardTypeSegments));
            }
        }

        public object MyProperty
        {
            get => _myProperty;
            set
            {
                if (Equals(_myProperty, value)) return;
                _myProperty = value;
                OnPropertyChanged(nameof(MyProperty));
            }
        }

        public CardModel CardClone
        {
            get => cardClone;
            set
            {
                if (Equals(cardClone, value))
                    return;
                cardClone = value;
                OnPropertyChanged(nameof(CardClone));
            }
        }

        public ObservableCollection<CardTypeModel> CardTypes => Db.CardTypes;

        /// <summary>
        /// The segment index is stored directly as ActiveCard.CardTypeId. The first segment (Order
        /// 1) is id 0. IsBalanceVisible is notified because it depends on the same id.
        /// </summary>
        public int SelectedSegment
        {
            get => ActiveCard.CardTypeId;
            set
            {
                if (SelectedSegment == value) return;
                ActiveCard.CardTypeId = value;
                OnPropertyChanged(nameof(IsBalanceVisible));
                OnPropertyChanged(nameof(SelectedSegment));
            }
        }

        public CardTypeModel SelectedCardType
        {
            get => _selectedCardType;
            set
            {
                if (Equals(_selectedCardType, value))
                    return;
                _selectedCardType = value;
                OnPropertyChanged(nameof(SelectedCardType));
            }
        }

        /// <summary>
        /// A balance is shown only for cards in the Gift category.
        /// </summary>
        public bool IsBalanceVisible => ActiveCard.CardTypeId == (int)CardServices.Category.Gift;

        public ObservableCollection<CardImageModel> ImageCollection => ImageService.Instance.ImageCollection;

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly == value)
                    return;
                _isReadOnly = value;
                OnPropertyChanged(nameof(IsReadOnly));
                OnPropertyChanged(nameof(IsReadOnlyButtonsVisible));
                OnPropertyChanged(nameof(IsEditButtonsVisible));
            }
        }

        /// <summary>
        /// ShowMiniSpinner comes from the base class. Only IsReadOnly changes raise notifications
        /// for these two properties here.
        /// </summary>
        public bool IsReadOnlyButtonsVisible => !ShowMiniSpinner && IsReadOnly;

        public bool IsEditButtonsVisible => !ShowMiniSpinner && !IsReadOnly;

        public ObservableCollection<CardModel> AvailableCardsSameMerchant
        {
            get => _availableCardsSameMerchant;
            set
            {
                if (Equals(AvailableCardsSameMerchant, value))
                    return;
                _availableCardsSameMerchant = value;
                OnPropertyChanged(nameof(AvailableCardsSameMerchant));
            }
        }

        public bool OtherCardsVisible
        {
            get => _otherCardsVisible;
            set
            {
                if (_otherCardsVisible == value)
                    return;
                _otherCardsVisible = value;
                OnPropertyChanged(nameof(OtherCardsVisible));
            }
        }

        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set
            {
                if (Equals(_cancelCommand, value))
                    return;
                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        public ICommand SaveCardCommand
        {
            get => _saveCardCommand;
            set
            {
                if (Equals(_saveCardCommand, value))
                    return;
                _saveCardCommand = value;
                OnPropertyChanged(nameof(SaveCardCommand));
            }
        }

        public ICommand UpdateBalanceCommand
        {
            get => _updateBalanceCommand;
            set
            {
                if (Equals(_updateBalanceCommand, value))
                    return;
                _updateBalanceCommand = value;
                OnPropertyChanged(nameof(UpdateBalanceCommand));
            }
        }

        public ICommand ScanBarCodeCommand
        {
            get => _scanBarCodeCommand;
            set
            {
                if (Equals(_scanBarCodeCommand, value))
                    return;
                _scanBarCodeCommand = value;
                OnPropertyChanged(nameof(ScanBarCodeCommand));
            }
        }

        public ICommand ManualAddCommand
        {
            get => _manualAddCommand;
            set
            {
                if (Equals(_manualAddCommand, value))
                    return;
                _manualAddCommand = value;
                OnPropertyChanged(nameof(ManualAddCommand));
            }
        }

        public ICommand SetCategoryCommand
        {
            get => _setCategoryCommand;
            set
            {
                if (Equals(_setCategoryCommand, value))
                    return;
                _setCategoryCommand = value;
                OnPropertyChanged(nameof(SetCategoryCommand));
            }
        }        

        /// <summary>
        /// Detaches the handler added in the constructor.
        /// </summary>
        ~AddEditCardViewModelBase()
        {
            Application.Current.RequestedThemeChanged -= Current_RequestedThemeChanged;
        }
        
        /// <summary>
        /// Subscribes to theme changes so the segment colours can be rebuilt, and wires the page
        /// commands.
        /// </summary>
        public AddEditCardViewModelBase()
        {
            Application.Current.RequestedThemeChanged += Current_RequestedThemeChanged;            
            CancelCommand = new CoreCommand(async obj => await PerformCancelSaveAsync());
            // Save can run only while ValidateActiveCard passes. That check is silent; the field
            // errors are shown only when PerformSavePass validates again with errors turned on.
            SaveCardCommand = new CoreCommand(async obj => await PerformSavePass(), () => ValidateActiveCard(), this);
            UpdateBalanceCommand = new CoreCommand(async obj => await PerformUpdateBalance());
            // Takes the typed search text as the merchant name when no suggestion is picked. Gift
            // cards go back to the edit page; other types continue to the scanner. The suggestions
            // are cleared in both cases.
            ManualAddCommand = new CoreCommand(async obj =>
            {
                ActiveCardMerchant = SearchBarText;
                if (ActiveCard.CardTypeId == (int)CardServices.Category.Gift)
                {
                    await AppExtensions.PopToOrCreateAsync<AddEditCardPage>();
                }
                else
                {
                    await Navigator.NavigateToScanningPageAsync();
                }
                PlacesResults.Clear();

            });
            SetCategoryCommand = new Command(() => performSetCategoryAsync());
        }

        /// <summary>
        /// Lets the user pick a category from a sheet listing the card type names.
        /// </summary>
        private async Task performSetCategoryAsync()
        {
            string[] cardTypes = Db.CardTypes.Select(c => c.CardTypeName).ToArray();

            string action = await UserDialogs.Instance.ActionSheetAsync(AppResources.SelectOption, AppResources.Cancel, null, default(CancellationToken), cardTypes);

            var newCategory = Db.CardTypes.FirstOrDefault(c => c.CardTypeName == action);

            // Cancelling, or any answer that matches no type name, leaves the card unchanged.
            if (newCategory == null)
            {
                return;
            }

            SelectedCardType = newCategory;
            ActiveCard.CardTypeGuid = SelectedCardType.CardTypeGuid;
            // CompleteSaveCardAsync derives the guid from CardTypeId (the segment index, Order - 1).
            ActiveCard.CardTypeId = SelectedCardType.Order - 1;
        }

        private void Current_RequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
        {
            CardTypeSegments = GenerateCardTypeButtons();
        }

        /// <summary>
        /// Builds the three segment buttons for card types with Order 1, 2 and 3. Any missing type
        /// falls back to a built-in icon and a localized name. Colours follow the app theme: white
        /// on dark, and one resource colour per segment otherwise.
        /// </summary>
        private ObservableCollection<Syncfusion.XForms.Buttons.SfSegmentItem> GenerateCardTypeButtons()
        {
            Syncfusion.XForms.Buttons.SfSegmentItem sfSegmentItem1 = new Syncfusion.XForms.Buttons.SfSegmentItem
            {
                IconFont = CardTypes.FirstOrDefault(x => x.Order == 1)?.IconString ??  "\uDB81\uDD85",
                Text = CardTypes.FirstOrDefault(x => x.Order == 1)?.CardTypeName ??  AppResources.Gift,
            };
            Syncfusion.XForms.Buttons.SfSegmentItem sfSegmentItem2 = new Syncfusion.XForms.Buttons.SfSegmentItem()
            {
                IconFont = CardTypes.FirstOrDefault(x => x.Order == 2)?.IconString ?? "\uDB84\uDE18",
                Text = CardTypes.FirstOrDefault(x => x.Order == 2)?.CardTypeName ?? AppResources.Loyalty,
            };
            Syncfusion.XForms.Buttons.SfSegmentItem sfSegmentItem3 = new Syncfusion.XForms.Buttons.SfSegmentItem()
            {
                IconFont = CardTypes.FirstOrDefault(x => x.Order == 3)?.IconString ?? "\uDB81\uDD86",
                Text = CardTypes.FirstOrDefault(x => x.Order == 3)?.CardTypeName?? AppResources.Membership,
            };

            // Only UserAppTheme is checked here. If it is Unspecified, the light colours are used.
            if (Application.Current.UserAppTheme == OSAppTheme.Dark)
            {
                sfSegmentItem1.FontColor = Color.White;
                sfSegmentItem1.FontIconFontColor = Color.White;

                sfSegmentItem2.FontColor = Color.White;
                sfSegmentItem2.FontIconFontColor = Color.White;

                sfSegmentItem3.FontColor =Color.White;
                sfSegmentItem3.FontIconFontColor = Color.White;
            }
            else
            {
                sfSegmentItem1.FontColor  = (Color)Application.Current.Resources["blueDark"];
                sfSegmentItem1.FontIconFontColor =(Color)Application.Current.Resources["blueDark"];

                sfSegmentItem2.FontColor= (Color)Application.Current.Resources["violet"];
                sfSegmentItem2.FontIconFontColor = (Color)Application.Current.Resources["violet"];

                sfSegmentItem3.FontColor = (Color)Application.Current.Resources["green"];
                sfSegmentItem3.FontIconFontColor = (Color)Application.Current.Resources["green"];
            }

            ObservableCollection<Syncfusion.XForms.Buttons.SfSegmentItem> segments = new ObservableCollection<Syncfusion.XForms.Buttons.SfSegmentItem>();
            segments.Add(sfSegmentItem1);
            segments.Add(sfSegmentItem2);
            segments.Add(sfSegmentItem3);
            return segments;
        }        

        /// <summary>
        /// Drops the shared card and returns to the root page without saving.
        /// </summary>
        public virtual async Task PerformCancelSaveAsync()
        {
            ActiveCard = null;
            await Shell.Current.Navigation.PopToRootAsync();
        }

        public async Task PerformScanBarCodeAsync()
        {            
            await Navigator.NavigateToScanningPageAsync();                     
        }

        /// <summary>
        /// Reloads the merchant's card rules for the current card. Nothing happens when the
        /// merchant name is blank.
        /// </summary>
        public async Task PerformUpdateCardRules()
        {
            if (!string.IsNullOrWhiteSpace(ActiveCardMerchant))
            {
                // If no stored card has this merchant and card type, the old MerchantId is cleared
                // so the rules lookup does not reuse a stale id.
                if ((await Db.GetCardsListByQueryEncryptedAsync(x => x.Merchant == ActiveCardMerchant && x.CardTypeId == ActiveCard.CardTypeId)).Any() != true)
                {
                    ActiveCard.MerchantId = null;
                }

                // The card's MerchantId then always takes the value from the new rules, or null
                // when no rules come back.
                var newRules = await SystemServices.GetCardRulesSingleAsync(ActiveCard);
                ActiveCard.MerchantId = newRules?.MerchantId;
                CardRules = newRules;
            }
        }

        /// <summary>
        /// A new command object is returned on every read. Picking a suggestion sets the merchant,
        /// then sends the user on to the edit page (gift) or the scanner (other types).
        /// </summary>
        public Command<AutoCompletePrediction> CompanySelectedCommand => new Command<AutoCompletePrediction>(
                       async p =>
                       {
                           ActiveCardMerchant = p?.Description;

                           // The logo request is not awaited. LogoSource is set in the
                           // continuation, which may finish after navigation and runs on whatever
                           // thread the continuation gets.
                           AppData.ApiService.GetCompanyInfo(ActiveCardMerchant).ContinueWith(arg =>
                           {
                               ActiveCard.LogoSource = arg.Result?.Response?.FirstOrDefault()?.Logo;

                           });

                           if (ActiveCard.CardTypeId == (int)CardServices.Category.Gift)
                           {
                               await AppExtensions.PopToOrCreateAsync<AddEditCardPage>();
                           }
                           else
                           {
                               await Navigator.NavigateToScanningPageAsync();
                           }

                           PlacesResults.Clear();
                       });

        /// <summary>
        /// Handles results from the places search bar.
        /// </summary>
        public void Search_Bar_PlacesRetrieved(AutoCompleteResult result)
        {
            // A null or empty result keeps the previous suggestions on screen.
            if (result?.AutoCompletePlaces?.Any() != true) return;

            PlacesResults.Clear();

            // Suggestions are shown in alphabetical order of their description.
            foreach (var place in result.AutoCompletePlaces.OrderBy(x=>x.Description))
                PlacesResults.Add(place);

            IsAddManualButtonVisible = true;
        }
        
        protected bool ValidateActiveCard(bool shouldShowFieldErrors = false)
        {
            return PerformValidateActiveCard(shouldShowFieldErrors);
        }

        /// <summary>
        /// Checks the required fields for the card's pass type. With shouldShowFieldErrors set, it
        /// also raises the matching error flags.
        /// </summary>
        private bool PerformValidateActiveCard(bool shouldShowFieldErrors = false)
        {
            // Read-only cards are never edited, so they always pass.
            if (IsReadOnly)
            {
                return true;
            }

            bool isValid = true;
            // Every check in a case runs before the result is returned, so a store card missing
            // both merchant and number shows both errors together. Pass types not listed here
            // always pass.
            switch ((CardServices.PassType)ActiveCard.PassTypeId)
            {
                case CardServices.PassType.StoreCard:
                case CardServices.PassType.StoreCardOriginal:
                {
                    if (string.IsNullOrWhiteSpace(ActiveCardMerchant))
                    {
                        if (shouldShowFieldErrors)
                        {
                            DisplayMerchantError = true;
                        }

                        isValid = false;
                    }

                    if (string.IsNullOrWhiteSpace(ActiveCard.CardNumber))
                    {
                        if (shouldShowFieldErrors)
                        {
                            DisplayCardNumberError = true;
                        }

                        isValid = false;
                    }

                    break;
                }
                // These pass types require only the logo text.
                case CardServices.PassType.Coupon:
                case CardServices.PassType.EventTicket:
                case CardServices.PassType.BoardingPass:
                case CardServices.PassType.AppleMemberCard:
                case CardServices.PassType.Generic:
                {
                    if (string.IsNullOrWhiteSpace(ActiveCardLogoText))
                    {
                        isValid = false;
                        if (shouldShowFieldErrors)
                        {
                            DisplayLogoTextError = true;
                        }
                    }

                    break;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Checks the card number against the merchant's card rules. It ends by calling exactly one
        /// of the two callbacks; the user may accept a rule violation by choosing Save.
        /// </summary>
        protected async Task ValidateCardRules(Action continueCallback, Action stopCallback)
        {
            // A number that still matches the scanned value skips every rule check.
            if (ActiveCard == null || ActiveCard.CardNumberScanned == ActiveCard?.CardNumber)
            {
                continueCallback?.Invoke();
                return;
            }

            // Rules are reloaded only when the loaded rules belong to a different card type.
            if (ActiveCard?.CardTypeId != CardRules?.CardTypeId)
            {
                // The reload waits at most one second. If it takes longer, the checks below use
                // whatever CardRules holds at that moment, which may be the old rules or null.
                await Task.WhenAny(PerformUpdateCardRules(), Task.Delay(1000));
            }

            // With no rules for this merchant, the number is accepted as it is.
            if (CardRules == null)
            {
                continueCallback?.Invoke();
                return;
            }

            // Length and numeric checks run only when BarcodeLength, BarcodeMaxLength and
            // BarcodeMinLength are all above zero; otherwise the number is accepted.
            if (CardRules?.BarcodeLength > 0 && CardRules?.BarcodeMaxLength > 0 && CardRules?.BarcodeMinLength > 0)
            {
                // A null card number gives a null length, and the minimum check below treats that
                // as too short.
                var length = ActiveCard.CardNumber?.Count();

                // Only the first rule that fails raises a dialog. For example, with a minimum of
                // 10 and the number "12345" (length 5), the minimum dialog appears and the maximum
                // and numeric checks never run.
                if (CardRules.BarcodeMinLength > 0 && (length == null || length < CardRules.BarcodeMinLength))
                {
                    IsLoadingOverlay = false;
                    // The overlay is hidden above so the dialog can be seen. Save continues with
                    // the number unchanged; EditCard stops and returns to the form.
                    if (!await ConfirmAsync(string.Format(AppResources.CardNumberMinLengthError, ActiveCard.CardNumber, CardRules.BarcodeMinLength), AppResources.CardLength, AppResources.Save, AppResources.EditCard))
                    {
                        stopCallback?.Invoke();
                        return;
                    }

                    continueCallback?.Invoke();
                    return;
                }

                // A null length compares as false here, so only a real number longer than the
                // maximum triggers this dialog.
                if (CardRules.BarcodeMaxLength > 0 && length > CardRules.BarcodeMaxLength)
                {
                    IsLoadingOverlay = false;
                    if (!await ConfirmAsync(string.Format(AppResources.CardNumberMaxLengthError, ActiveCard.CardNumber, CardRules.BarcodeMaxLength), AppResources.CardLength, AppResources.Save, AppResources.EditCard))
                    {
                        stopCallback?.Invoke();
                        return;
                    }

                    continueCallback?.Invoke();
                    return;
                }

                // The numeric rule applies only when IsOnlyNumeric is explicitly true.
                if (CardRules.IsOnlyNumeric == true && !ActiveCard.CardNumber.IsOnlyNumeric())
                {
                    IsLoadingOverlay = false;
                    if (!await ConfirmAsync(string.Format(AppResources.CardNotNumberError, ActiveCard.CardNumber), AppResources.CardNumber, AppResources.Save, AppResources.EditCard))
                    {
                        stopCallback?.Invoke();
                        return;
                    }

                    continueCallback?.Invoke();
                    return;
                }

                continueCallback?.Invoke();
                return;
            }

            continueCallback?.Invoke();
        }

        
        /// <summary>
        /// Validates with errors shown, then checks the card rules, saves and navigates.
        /// </summary>
        public async Task PerformSavePass()
        {
            if (!ValidateActiveCard(true)) return;
            LoadingMessageOverlay = AppResources.SavingCard;
            IsLoadingOverlay = true;

            // Pass types above 1 keep their fields as JSON, so the field lists are written into
            // the model before saving.
            if (ActiveCard.PassTypeId > 1) ActiveCard.SerializePassModelToJson();

            // The continue callback is an async lambda passed as an Action. The await here
            // therefore ends as soon as the callback starts, not when the save and navigation
            // finish.
            await ValidateCardRules(async () =>
            {
                if (await CompleteSaveCardAsync())
                {

                    // Navigation runs on the main thread. A failed save stays on this page;
                    // CompleteSaveCardAsync has already shown the error there.
                    Device.BeginInvokeOnMainThread(async () =>
                                {
                                    // Sources not listed below get no navigation after a
                                    // successful save.
                                    switch (Args.Source)
                                    {
                                        case SourceEnum.CardInfoPage:
                                            {
                                                await Shell.Current.GoToAsync("//CardsPage/DisplayCardPage");
                                                // The saved card is looked up again by
                                                // CardGuidDevice, so the display page shows the
                                                // stored instance rather than the shared edit
                                                // object.
                                                var newCurrentCard = Db.AvailableCards.FirstOrDefault(c => c.CardGuidDevice == ActiveCard.CardGuidDevice);
                                                await CoreDependencyService.GetViewModel<DisplayCardViewModel>().ChangeDisplayedCard(newCurrentCard);
                                            }
                                            break;
                                        case SourceEnum.DisplayCardPage:
                                            {
                                                await Shell.Current.GoToAsync("//CardsPage/DisplayCardPage");
                                                var newCurrentCard = Db.AvailableCards.FirstOrDefault(c => c.CardGuidDevice == ActiveCard.CardGuidDevice);
                                                await CoreDependencyService.GetViewModel<DisplayCardViewModel>().ChangeDisplayedCard(newCurrentCard);
                                            }
                                            break;
                                        // The cards list opens on the saved card's type, which is
                                        // passed in through CardsViewArgs.
                                        case SourceEnum.CardsPage:
                                        case SourceEnum.TemplateSearch:

                                            await Shell.Current?.Navigation?.PopToRootAsync();
                                            await AppExtensions.PopToOrCreateAsync<CardsPage, CardsViewModel>(new CardsViewArgs(SourceEnum.AddEditCardPage, ActiveCard.CardTypeId), null, "//ActiveCards", true);
                                            break;
                                    }
                                });
                }
            }, () =>
            {
                // The user chose to edit the number, so only the overlay is cleared.
                IsLoadingOverlay = false;

            });
        }

        /// <summary>
        /// Subtracts the amount spent from the balance, records the spending, saves the card,
        /// refreshes the display page and closes this page.
        /// </summary>
        private async Task PerformUpdateBalance()
        {
            LoadingMessageOverlay = AppResources.UpdatingBalance;
            IsLoadingOverlay = true;

            // Parsing uses the invariant culture, while the result is written back in the current
            // culture.
            var balance = ActiveCard.Balance.ToSafeDecimalUniversalCulture();
            var amountSpent = ActiveCardAmountSpent.ToSafeDecimalUniversalCulture();
            var newBalance = balance - amountSpent;
            // The balance never goes below zero. For example, 50 - 20 gives 30, but 50 - 70 gives
            // 0.
            if (newBalance < 0)
            {
                newBalance = 0;
            }
            ActiveCard.Balance = newBalance.ToSafeStringCurrentCulture();

            // The history records the amount entered, not the clamped difference. In the example
            // above it stores 70.
            UpdateBalanceHistory(amountSpent);
            
            // The save result is not checked here; the page closes whether or not the save
            // succeeded.
            await CompleteSaveCardAsync();

            IsLoadingOverlay = false;
            await CoreDependencyService.GetViewModel<DisplayCardViewModel>().ChangeDisplayedCard(ActiveCard);
            AppExtensions.PopPage();
        }

        /// <summary>
        /// Appends one spending entry to the card's serialized balance history.
        /// </summary>
        private void UpdateBalanceHistory(decimal? amountSpent)
        {

            // A null or zero amount adds no entry.
            if (amountSpent is null or 0)
                return;
            // The history is kept as JSON on the card. It is expanded into a list, appended to
            // with the local time, and serialized back so the saved card carries the new entry.
            ActiveCard.DeserializeToBalanceHistoryList();
            if (ActiveCard.BalanceHistoryList == null)
            {
                ActiveCard.BalanceHistoryList = new ObservableCollection<BalanceHistoryModel>();
            }
            ActiveCard.BalanceHistoryList.Add(new BalanceHistoryModel{TransactionDate = DateTime.Now, TransactionAmount = (decimal)amountSpent});
            ActiveCard.SerializeToBalanceHistoryJson();
                
        }

        /// <summary>
        /// Normalizes the card, saves it, and returns whether the save succeeded. It always hides
        /// the loading overlay before returning.
        /// </summary>
        public async Task<bool> CompleteSaveCardAsync()
        {
            ActiveCard.Merchant = ActiveCard.Merchant?.Trim();

            // The type guid is always rebuilt from CardTypeId: ids 0, 1 and 2 map to the first
            // three type guids, and any other id maps to the fourth.
            ActiveCard.CardTypeGuid = ActiveCard.CardTypeId switch
            {
                0 => CardManager.Config.AppData.Strings.type1Guid,
                1 => CardManager.Config.AppData.Strings.type2Guid,
                2 => CardManager.Config.AppData.Strings.type3Guid,
                _ => CardManager.Config.AppData.Strings.type4Guid
            };
            
            // A logo found from other cards with the same merchant replaces the current
            // LogoSource; if none is found, the existing logo is kept.
            var logo = SystemServices.GetCompanyLogoUrlFromCards(ActiveCard.Merchant);
                            
            if (!string.IsNullOrEmpty(logo))
            {
                ActiveCard.LogoSource = logo;
            }

            // The completed-only filter is reset to active-only before every save.
            if(AppData.AppHistory.CurrentAvailableCardsFilter == (int)AvailableCardsFilterEnum.ShowCompletedOnly)
            {
                AppData.AppHistory.CurrentAvailableCardsFilter = (int)AvailableCardsFilterEnum.ShowActiveOnly;
            }


            // On failure, the user is shown a message and false is returned; the card stays on
            // screen.
            var saveResult = await SystemServices.SaveCard(ActiveCard);
            if (!saveResult.Success)
            {
                ShowMessage(AppResources.UnableToContinueTitle,AppResources.UnableToContinueBody);
            }

            IsLoadingOverlay = false;
            return saveResult.Success;
        }

        /// <summary>
        /// Starts note editing: the keyboard is hidden, ActiveCard is paired with CardClone through
        /// CopyAll, and the notes page is opened.
        /// </summary>
        public async Task BeginEditNotesAsync()
        {
            SystemServices.HideSoftKeyBoard();
            ActiveCard?.CopyAll(CardClone);
            await AppExtensions.PopToOrCreateAsync<EditNotes>();
        }

        /// <summary>
        /// Accepts the note edits by copying CardClone into ActiveCard, then closes the notes page
        /// without waiting.
        /// </summary>
        public void CompleteEditNotes()
        {
            SystemServices.Instance.CopyCardModelSetImageCard(CardClone, ActiveCard);
            Shell.Current.Navigation.PopNonAwaited();

        }

        /// <summary>
        /// Closes the notes page and leaves ActiveCard as it was.
        /// </summary>
        public void CancelEditNotes()
        {
            Shell.Current.Navigation.PopNonAwaited();
        }

        /// <summary>
        /// Prepares the page for a new or existing card. The shared card is reset first, so nothing
        /// from the previous card remains.
        /// </summary>
        public override void SetArgs(DefaultArgs args)
        {
            ActiveCard.ResetDefaultValues();
            PlacesResults.Clear();
            // Args holds null when a different argument type is passed.
            Args = args as AddEditCardArgs;
            IsReadOnly = Args.IsReadOnly;
            if (Args.CurrentCard != null)
            {
                if (Args.CurrentCard.PassTypeId == (int)CardServices.PassType.Unknown)
                {
                    // An Unknown pass type becomes StoreCardOriginal in the caller's own card
                    // object before it is copied in.
                    Args.CurrentCard.PassTypeId = (int)CardServices.PassType.StoreCardOriginal;
                }

                // Copies the caller's card into the shared ActiveCard. When no card is given, the
                // reset card is used for a new entry.
                SystemServices.Instance.CopyCardModelSetImageCard(Args.CurrentCard, ActiveCard);
            }

          

            // The search bar starts with the card's current merchant name.
            SearchBarText = ActiveCard.Merchant;
            // SelectedCardType is matched by Order - 1 to CardTypeId; it stays null when no type
            // matches.
            SelectedCardType = Db.CardTypes.FirstOrDefault(c => c.Order - 1 == ActiveCard.CardTypeId);

            // A template id loads pass fields into the card and may show other cards from the same
            // merchant.
            if (Args.TemplateId is not null)
            {
                if (ActiveCard.TemplateId != Args.TemplateId)
                {
                    ActiveCard.TemplateId = Args.TemplateId;
                }


                LoadPass(Args.TemplateId);

                // The list of other cards for this merchant is shown only in read-only mode, and
                // only when the merchant name is present and at least one such card exists.
                if (!string.IsNullOrWhiteSpace(ActiveCard.Merchant) && IsReadOnly)
                {
                    AvailableCardsSameMerchant = GetOtherCardsSameMerchant(ActiveCard);
                    OtherCardsVisible = AvailableCardsSameMerchant?.Any() == true;
                }
            }
        }

        /// <summary>
        /// Loads a pass template and expands its fields into the card's lists.
        /// </summary>
        private void LoadPass(Guid? templateId)
        {
            // A null or empty template id loads nothing.
            if (templateId is null || templateId == Guid.Empty)
                return;

            var template = PassTemplateService.Instance.LoadPassData(templateId);
            ActiveCard.DeserializePassModelToLists(template?.PassFields?.ToList());
        }

        /// <summary>
        /// Messages from the view are ignored by this view model.
        /// </summary>
        public override void OnViewMessageReceived(string key, object obj)
        {
        }


    }
}
