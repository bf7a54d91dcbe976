/*
 * Presents the stored cards as a list that can be filtered by card type, grouped by merchant and
 * searched, along with the page's filter segments, sort options, visibility flags and commands.
 * Filter and grouping choices live in AppData.AppHistory, and most other state lives in private
 * fields whose setters raise change notices. AvailableCardsDisplay is rebuilt on every read, so
 * any setter that affects the list raises that property's notice and the binding reads it again.
 * The constructor subscribes to sync, remote-config and purchase messages and creates every
 * command. Card-type changes rebuild FilterSegments, and SelectedIcon and NoPassesText index that
 * list by CardTypeFilter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Config.CardManager;
using Cm.Common;
using static Cm.Common.CardServices;
using CardManager.Database;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.Services;
using CardManager.Standard.Resx;
using CardManager.ViewModels.Base;
using CardManager.Views.Cards.DisplayPages;
using CardManager.Views.TemplateSearch;
using CardManager.Config;
using Syncfusion.ListView.XForms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;
using Acr.UserDialogs;
using Syncfusion.XForms.Buttons;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using CardManagerTypes = Cm.Common.CardServices.Category;

namespace CardManager.ViewModels
{
    /// <summary>
    /// Overrides the base view model's change hooks so that its list and card-type changes reach
    /// the properties this page derives from them.
    /// </summary>
    public class CardsViewModel : CardsBaseViewModel
    {
        private System.Action _onCardTypesRefreshed;
        /// <summary>
        /// The constructor attaches HandleCardTypesChanged to this delegate and the finalizer
        /// detaches it, so invoking it rebuilds the filter segments.
        /// </summary>
        public System.Action OnCardTypesRefreshed
        {
            get => _onCardTypesRefreshed;
            set
            {
                // Delegate equality compares each target and method, so assigning an equivalent
                // delegate raises no notice.
                if (Equals(_onCardTypesRefreshed, value))
                    return;

                _onCardTypesRefreshed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises a notice for each property computed from the card list, so bindings read the
        /// filtered list, the action label, the empty-state text and the ads flag again.
        /// </summary>
        protected override void OnAvailableCardsChanged()
        {
            OnPropertyChanged(nameof(AvailableCardsDisplay));
            OnPropertyChanged(nameof(PrimaryText));
            OnPropertyChanged(nameof(NoPassesText));
            OnPropertyChanged(nameof(ShouldDisplayAdsMainPage));
        }

        /// <summary>
        /// The segment icons and names come from CardTypes, so the segments are regenerated; the
        /// FilterSegments setter then refreshes SelectedIcon and NoPassesText.
        /// </summary>
        protected override void OnCardTypesChanged()
        {
            OnPropertyChanged(nameof(CardTypes));
            FilterSegments = GenerateFilterButtons();
        }

        /// <summary>
        /// Runs the base handling first, then announces IsPullToRefreshEnabled, which depends on
        /// the backup strategy.
        /// </summary>
        public override void OnCurrentBackupStrategyChanged()
        {
            base.OnCurrentBackupStrategyChanged();
            OnPropertyChanged(nameof(IsPullToRefreshEnabled));
        }

        /// <summary>
        /// Pull-to-refresh is offered only under server backup; RefreshCardsCommand also returns
        /// early for every other strategy.
        /// </summary>
        public bool IsPullToRefreshEnabled => AppData.AppHistory.CurrentBackupStrategy == (int)BackupStrategyEnum.ServerBackup;

        private bool _isBackgroundLoading;

        public bool IsBackgroundLoading
        {
            get => _isBackgroundLoading;
            set
            {
                if (_isBackgroundLoading == value)
                    return;

                _isBackgroundLoading = value;
                OnPropertyChanged();
            }
        }

        private bool _displaySortOverlay;

        /// <summary>
        /// Every open or close of the sort overlay sets SelectedRadioIndex back to -1, so the radio
        /// group starts with nothing selected.
        /// </summary>
        public bool DisplaySortOverlay
        {
            get => _displaySortOverlay;
            set
            {
                if (_displaySortOverlay == value)
                    return;

                _displaySortOverlay = value;
                OnPropertyChanged(nameof(DisplaySortOverlay));
                SelectedRadioIndex = -1;
            }
        }

        private CardModel _selectedCard;

        public CardModel SelectedCard
        {
            get => _selectedCard;
            set
            {
                if (Equals(_selectedCard, value))
                    return;

                _selectedCard = value;
                OnPropertyChanged(nameof(SelectedCard));
            }
        }

        /// <summary>
        /// Stored in AppData.AppHistory rather than in a field, and reads false while AppHistory is
        /// null.
        /// </summary>
        public bool ShowDistinctOnly
        {
            get => AppData.AppHistory?.ShowDistinctOnly ?? default;
            set
            {
                if (ShowDistinctOnly == value)
                    return;

                AppData.AppHistory.ShowDistinctOnly = value;
                // Grouping changes what AvailableCardsDisplay returns, so the list is announced
                // together with the flag.
                OnPropertyChanged(nameof(AvailableCardsDisplay));
                OnPropertyChanged(nameof(ShowDistinctOnly));
            }
        }

        /// <summary>
        /// Returns Db's own collection instance, so changes Db makes to it are seen here.
        /// </summary>
        public ObservableCollection<CardTypeModel> CardTypes => Db.CardTypes;

        /// <summary>
        /// Used both as a Category value, cast in AvailableCardsDisplay and AddOriginalStoreCard,
        /// and as an index into FilterSegments in SelectedIcon and NoPassesText. Reads Category.All
        /// while AppHistory is null.
        /// </summary>
        public int CardTypeFilter
        {
            get => AppData.AppHistory?.CardTypeFilter ?? (int)CardManagerTypes.All;
            set
            {
                if (CardTypeFilter == value)
                    return;

                // The value is stored only when AppHistory exists, but the notices below are
                // raised in either case.
                if (AppData.AppHistory != null && AppData.AppHistory.CardTypeFilter != value)
                {
                    AppData.AppHistory.CardTypeFilter = value;
                }

                OnPropertyChanged(nameof(ShouldDisplayAdsMainPage));
                OnPropertyChanged(nameof(SelectedIcon));
                OnPropertyChanged(nameof(AvailableCardsDisplay));
                OnPropertyChanged(nameof(NoPassesText));
                OnPropertyChanged(nameof(CardTypeFilter));
            }
        }

        /// <summary>
        /// Returns the icon of the segment at index CardTypeFilter when the list has more items
        /// than that value. Otherwise, or when that segment has no icon, it returns the fixed
        /// glyph. With the four generated segments, a value of 3 picks the last segment and a value
        /// of 4 falls back.
        /// </summary>
        public string SelectedIcon
        {
            get
            {
                // A lifted comparison against a null Count is false, so a null list also falls
                // back.
                return FilterSegments?.Count > CardTypeFilter
                        ? FilterSegments[CardTypeFilter]?.IconFont ?? "\uDB82\uDFDD"
                        : "\uDB82\uDFDD";
            }
        }

        /// <summary>
        /// Rebuilt on every read: it filters by card type, optionally groups by merchant, then
        /// applies the search text. Reading it also sets InitialAddButtonVisible as a side effect.
        /// </summary>
        public ObservableCollection<CardModel> AvailableCardsDisplay
        {
            get
            {
                var itemsSource = new ObservableCollection<CardModel>();

                // All and any value not listed take every card. Gift, Loyalty and Membership keep
                // only the cards whose CardTypeId equals that enum value. Each arm wraps the
                // result in a new collection.
                var availableCards = (CardManagerTypes)CardTypeFilter switch
                {
                    CardManagerTypes.All => new ObservableCollection<CardModel>(Db.AvailableCards),
                    CardManagerTypes.Gift => new ObservableCollection<CardModel>(Db.AvailableCards?.Where(arg => arg.CardTypeId == (int)CardManagerTypes.Gift).ToList()),
                    CardManagerTypes.Loyalty => new ObservableCollection<CardModel>(Db.AvailableCards?.Where(arg => arg.CardTypeId == (int)CardManagerTypes.Loyalty).ToList()),
                    CardManagerTypes.Membership => new ObservableCollection<CardModel>(Db.AvailableCards?.Where(arg => arg.CardTypeId == (int)CardManagerTypes.Membership).ToList()),
                    _ => new ObservableCollection<CardModel>(Db.AvailableCards)
                };

                // When nothing is left after the type filter, the add button is shown and an empty
                // collection is returned, which skips the grouping and search steps.
                if (availableCards == null || !availableCards.Any())
                {
                    InitialAddButtonVisible = true;
                    return itemsSource;
                }

                // In the ungrouped path the list is the collection built by the switch, not
                // Db.AvailableCards itself, so the Clear and Add calls below leave Db's list
                // alone.
                if (!ShowDistinctOnly)
                {
                    itemsSource = availableCards;
                }
                else
                {
                    // Produces one new card per merchant, taking most fields from the group's
                    // first card and CardCount from the group size. Example: one gift card with
                    // balance "10.50", one gift card with "4" and one loyalty card with "" give
                    // Balance "14.50" in a dot-decimal culture, CardCount 3 and CardTypeId Gift. A
                    // group with no gift card gets None, and a group whose only balance is on a
                    // loyalty card gets "0".
                    itemsSource = availableCards
                        .GroupBy(card => card.Merchant)
                        .Select(
                            g => new CardModel
                            {
                                LogoSource = g.FirstOrDefault()?.LogoSource,
                                Merchant = g.FirstOrDefault()?.Merchant,
                                Balance = g.Any(c => !string.IsNullOrWhiteSpace(c.Balance))
                                    ? g.Where(c => c.CardTypeId == (int) CardManagerTypes.Gift)
                                        .Sum(c => c.Balance.ToSafeDecimalUniversalCulture()).ToString()
                                    : null,
                                ExpirationDate = g.FirstOrDefault()?.ExpirationDate,
                                CardNumber = g.FirstOrDefault()?.CardNumber,
                                CardGuidDevice = g.FirstOrDefault().CardGuidDevice,
                                CardCount = g.Count(),
                                IsCompleted = g.FirstOrDefault().IsCompleted,
                                CardTypeId = g.FirstOrDefault(c => c.CardTypeId == (int) CardManagerTypes.Gift)?.CardTypeId ?? (int) CardManagerTypes.None
                            })
                        .ToObservableCollection();
                }

                // A case-insensitive substring match on Merchant using AppData.CultureInfo's
                // CompareInfo. Cards with a null Merchant never match, and when nothing matches
                // the list is emptied rather than left unfiltered.
                if (!string.IsNullOrWhiteSpace(SearchTextCard))
                {
                    var searchResult = itemsSource
                        .Where(e => e.Merchant is not null
                                    && AppData.CultureInfo.CompareInfo
                                        .IndexOf(source: e.Merchant,
                                                 value: SearchTextCard,
                                                 options: CompareOptions.IgnoreCase) != -1)?.ToList();

                    if (searchResult?.Any() is true)
                    {
                        itemsSource?.Clear();
                        foreach (var card in searchResult)
                        {
                            itemsSource?.Add(card);
                        }
                    }
                    else
                    {
                        itemsSource?.Clear();
                    }
                }

                // && binds before ||, so the add button shows only when the result is empty and
                // the search bar is hidden. A search with no matches while the bar is open keeps
                // the button hidden.
                InitialAddButtonVisible = itemsSource != null && itemsSource.Any() || SearchCardVisible == true
                    ? false
                    : true;
                AppExtensions.DebugIt($"Available cards count: {itemsSource?.Count()}");

                return itemsSource;
            }
        }

        /// <summary>Banner ads show under cards, unless hidden by a promotion or a Pro purchase.</summary>
        public bool ShouldDisplayAdsMainPage =>
            !AppData.ShouldHideBannerAds && !PurchasesService.Instance.HasProVersion() && AvailableCardsDisplay.Any();

        /// <summary>Upgrade Now shows while the app is not Pro.</summary>
        public bool IsUpgradeVisible => !PurchasesService.Instance.HasProVersion();

        /// <summary>
        /// Set as a side effect of each read of AvailableCardsDisplay, not only through bindings.
        /// </summary>
        private bool _initialAddButtonVisible;

        public bool InitialAddButtonVisible
        {
            get => _initialAddButtonVisible;
            set
            {
                if (_initialAddButtonVisible == value)
                    return;

                _initialAddButtonVisible = value;
                OnPropertyChanged(nameof(InitialAddButtonVisible));
            }
        }

        private string _searchTextCard = string.Empty;

        /// <summary>
        /// A null value is stored as an empty string. Every real change raises the list's notice,
        /// so the list is filtered again on each keystroke.
        /// </summary>
        public string SearchTextCard
        {
            get => _searchTextCard;
            set
            {
                if (_searchTextCard != value)
                {
                    _searchTextCard = value ?? string.Empty;
                    OnPropertyChanged(nameof(AvailableCardsDisplay));

                    OnPropertyChanged(nameof(SearchTextCard));
                }
            }
        }

        private Thickness _addPassMargin;

        public Thickness AddPassMargin
        {
            get => _addPassMargin;
            set
            {
                if (_addPassMargin == value)
                    return;

                _addPassMargin = value;
                OnPropertyChanged(nameof(AddPassMargin));
            }
        }

        private bool _searchCardVisible;

        /// <summary>
        /// Also announces the list, because InitialAddButtonVisible is recomputed from this flag
        /// when the list is read.
        /// </summary>
        public bool SearchCardVisible
        {
            get => _searchCardVisible;
            set
            {
                if (_searchCardVisible != value)
                {
                    _searchCardVisible = value;
                    OnPropertyChanged(nameof(AvailableCardsDisplay));

                    OnPropertyChanged(nameof(SearchCardVisible));

                    // Hiding the search bar clears the text, and that setter refreshes the list
                    // again without the search filter.
                    if (!_searchCardVisible)
                        SearchTextCard = string.Empty;
                }
            }
        }

        private Rectangle _cardsListBounds = new Rectangle(0, 0, 1, .87);
        public Rectangle CardsListBounds
        {
            get => _cardsListBounds;
            set
            {
                if (_cardsListBounds == value)
                    return;

                _cardsListBounds = value;
                OnPropertyChanged(nameof(CardsListBounds));
            }
        }

        private bool _searchGiftVisible;
        public bool SearchGiftVisible
        {
            get => _searchGiftVisible;
            set
            {
                if (_searchGiftVisible == value)
                    return;

                _searchGiftVisible = value;
                OnPropertyChanged(nameof(SearchGiftVisible));
            }
        }

        private bool _searchMembershipVisible;
        public bool SearchMembershipVisible
        {
            get => _searchMembershipVisible;
            set
            {
                if (_searchMembershipVisible == value)
                    return;

                _searchMembershipVisible = value;
                OnPropertyChanged(nameof(SearchMembershipVisible));
            }
        }

        private bool _searchLoyaltyVisible;
        public bool SearchLoyaltyVisible
        {
            get => _searchLoyaltyVisible;
            set
            {
                if (_searchLoyaltyVisible == value)
                    return;

                _searchLoyaltyVisible = value;
                OnPropertyChanged(nameof(SearchLoyaltyVisible));
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        private bool _membershipBarcodeChanging;

        public bool MembershipBarcodeChanging
        {
            get => _membershipBarcodeChanging;
            set
            {
                if (_membershipBarcodeChanging == value)
                    return;

                _membershipBarcodeChanging = value;
                OnPropertyChanged(nameof(MembershipBarcodeChanging));
            }
        }

        private bool _searchIsDefaultAction;
        public bool SearchIsDefaultAction
        {
            get => _searchIsDefaultAction;
            set
            {
                if (_searchIsDefaultAction == value)
                    return;

                _searchIsDefaultAction = value;
                OnPropertyChanged(nameof(SearchIsDefaultAction));
            }
        }

        private string _queryHint = "Merchant name";

        public string QueryHint
        {
            get => _queryHint;
            set
            {
                // Uses an ordinal comparison, so hints that differ only in case or culture still
                // count as a change.
                if (string.Equals(_queryHint, value, StringComparison.Ordinal))
                    return;

                _queryHint = value;
                OnPropertyChanged(nameof(QueryHint));
            }
        }

        /// <summary>
        /// Filled in the constructor with the four sort labels. The chosen label comes back through
        /// SortFilterCommand and is matched by text in PerformSort.
        /// </summary>
        private ObservableCollection<string> _radioOptions = new ObservableCollection<string>();
        public ObservableCollection<string> RadioOptions
        {
            get => _radioOptions;
            set
            {
                // For collections this is reference equality, so only a different instance raises
                // a notice.
                if (Equals(RadioOptions, value))
                    return;

                _radioOptions = value;
                OnPropertyChanged(nameof(RadioOptions));
            }
        }

        /// <summary>
        /// -1 means no option is selected, and DisplaySortOverlay resets the index to this value.
        /// </summary>
        private int _selectedRadioIndex = -1;

        public int SelectedRadioIndex
        {
            get => _selectedRadioIndex;
            set
            {
                if (_selectedRadioIndex == value)
                    return;

                _selectedRadioIndex = value;
                OnPropertyChanged(nameof(SelectedRadioIndex));
            }
        }

        private int _lastSelectedRadioIndex = -1;

        public int LastSelectedRadioIndex
        {
            get => _lastSelectedRadioIndex;
            set
            {
                if (_lastSelectedRadioIndex == value)
                    return;

                _lastSelectedRadioIndex = value;
                OnPropertyChanged(nameof(LastSelectedRadioIndex));
            }
        }

        /// <summary>
        /// Stays null until the first read of FilterSegments.
        /// </summary>
        private ObservableCollection<SfSegmentItem> _filterSegments;

        public ObservableCollection<SfSegmentItem> FilterSegments
        {
            // Built on first read, because at start the card types' notice comes before this view
            // model exists.
            get => _filterSegments ??= GenerateFilterButtons();
            set
            {
                // Comparing through the getter can build the default segments first when the field
                // is still null.
                if (Equals(FilterSegments, value))
                    return;

                _filterSegments = value;
                // SelectedIcon and NoPassesText read the segment at index CardTypeFilter, so both
                // are announced with the new list.
                OnPropertyChanged(nameof(SelectedIcon));
                OnPropertyChanged(nameof(NoPassesText));
                OnPropertyChanged(nameof(FilterSegments));
            }
        }

        private ObservableCollection<UpdateOptions> _updateCardOptions;

        public ObservableCollection<UpdateOptions> UpdateCardOptions
        {
            // Created empty the first time it is read, so readers never get null.
            get => _updateCardOptions ??= new ObservableCollection<UpdateOptions>();
            set
            {
                if (Equals(UpdateCardOptions, value))
                    return;

                _updateCardOptions = value;
                OnPropertyChanged(nameof(UpdateCardOptions));
            }
        }

        /// <summary>
        /// Activate when the list shows completed cards only, Archive otherwise. This matches
        /// PrimaryMenuCommand, which activates completed cards and archives the rest.
        /// </summary>
        public string PrimaryText
        {
            get => AppData.AppHistory.CurrentAvailableCardsFilter == (int)AvailableCardsFilterEnum.ShowCompletedOnly
                ? AppResources.Activate
                : AppResources.Archive;
        }

        private SourceEnum _sourcePage;

        /// <summary>
        /// Passed on as the source in both navigation paths of DisplaySelectedCard.
        /// </summary>
        public SourceEnum SourcePage
        {
            get => _sourcePage;
            set
            {
                if (_sourcePage == value)
                    return;

                _sourcePage = value;
                OnPropertyChanged(nameof(SourcePage));
            }
        }

        /// <summary>
        /// Example: under ShowActiveOnly with a segment text of "Gift" at index CardTypeFilter,
        /// this returns "No active gift passes". Every other list filter uses "archived", and an
        /// index beyond the segments uses "passes in this category".
        /// </summary>
        public string NoPassesText
        {
            get
            {
                var listState = AppData.AppHistory.CurrentAvailableCardsFilter == (int)AvailableCardsFilterEnum.ShowActiveOnly
                    ? "active"
                    : "archived";

                var passType = "passes in this category";

                if (FilterSegments?.Count > CardTypeFilter)
                {
                    passType = FilterSegments[CardTypeFilter]?.Text?.ToLower() + " passes";
                }

                return $"No {listState} {passType}";
            }
        }

        private ICommand _addPassCommand;
        /// <summary>
        /// Each command property is assigned once in the constructor. The setters raise a notice so
        /// a replaced command would be picked up by its binding.
        /// </summary>
        public ICommand AddPassCommand
        {
            get => _addPassCommand;
            set
            {
                if (Equals(_addPassCommand, value))
                    return;

                _addPassCommand = value;
                OnPropertyChanged(nameof(AddPassCommand));
            }
        }

        private ICommand _primaryMenuCommand;
        public ICommand PrimaryMenuCommand
        {
            get => _primaryMenuCommand;
            set
            {
                if (Equals(_primaryMenuCommand, value))
                    return;

                _primaryMenuCommand = value;
                OnPropertyChanged(nameof(PrimaryMenuCommand));
            }
        }

        private ICommand _refreshCardsCommand;
        public ICommand RefreshCardsCommand
        {
            get => _refreshCardsCommand;
            set
            {
                if (Equals(_refreshCardsCommand, value))
                    return;

                _refreshCardsCommand = value;
                OnPropertyChanged(nameof(RefreshCardsCommand));
            }
        }

        private ICommand _toggleSearchBarVisibleCommand;
        public ICommand ToggleSearchBarVisibleCommand
        {
            get => _toggleSearchBarVisibleCommand;
            set
            {
                if (Equals(_toggleSearchBarVisibleCommand, value))
                    return;

                _toggleSearchBarVisibleCommand = value;
                OnPropertyChanged(nameof(ToggleSearchBarVisibleCommand));
            }
        }

        private ICommand _sortFilterCommand;
        public ICommand SortFilterCommand
        {
            get => _sortFilterCommand;
            set
            {
                if (Equals(_sortFilterCommand, value))
                    return;

                _sortFilterCommand = value;
                OnPropertyChanged(nameof(SortFilterCommand));
            }
        }

        private ICommand _toggleGroupByMerchantCommand;
        public ICommand ToggleGroupByMerchantCommand
        {
            get => _toggleGroupByMerchantCommand;
            set
            {
                if (Equals(_toggleGroupByMerchantCommand, value))
                    return;

                _toggleGroupByMerchantCommand = value;
                OnPropertyChanged(nameof(ToggleGroupByMerchantCommand));
            }
        }

        private ICommand _deleteCommand;
        public ICommand DeleteCommand
        {
            get => _deleteCommand;
            set
            {
                if (Equals(_deleteCommand, value))
                    return;

                _deleteCommand = value;
                OnPropertyChanged(nameof(DeleteCommand));
            }
        }

        private ICommand _displaySelectedCardCommand;
        public ICommand DisplaySelectedCardCommand
        {
            get => _displaySelectedCardCommand;
            set
            {
                if (Equals(_displaySelectedCardCommand, value))
                    return;

                _displaySelectedCardCommand = value;
                OnPropertyChanged(nameof(DisplaySelectedCardCommand));
            }
        }

        private ICommand _upgradeCommand;
        public ICommand UpgradeCommand
        {
            get => _upgradeCommand;
            set
            {
                if (Equals(_upgradeCommand, value))
                    return;

                _upgradeCommand = value;
                OnPropertyChanged(nameof(UpgradeCommand));
            }
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the instance. It removes the sync
        /// subscription and detaches the card-types handler attached in the constructor.
        /// </summary>
        ~CardsViewModel()
        {
            MessagingCenter.Unsubscribe<SyncFileService>(this, Constants.Sync);
            OnCardTypesRefreshed -= HandleCardTypesChanged;
        }



        /// <summary>
        /// On the main thread, after a 100 ms delay, reapplies the stored available-cards filter so
        /// Db rebuilds its list.
        /// </summary>
        public void Current_RequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
                                  {
                                      await Task.Delay(100);
                                      Db.FilterAvailableCards((AvailableCardsFilterEnum)AppData.AppHistory.CurrentAvailableCardsFilter);
                                  });
        }

        /// <summary>
        /// Subscriptions are registered before the commands are created, and the sort labels are
        /// loaded into RadioOptions here.
        /// </summary>
        public CardsViewModel()
        {
            OnCardTypesRefreshed += HandleCardTypesChanged;

            // Start shows the mini spinner with the sync message and Complete hides it. Any other
            // argument is ignored.
            MessagingCenter.Subscribe<SyncFileService, string>(this, Constants.Sync, (sender, arg) =>
            {
                if (arg == Constants.Start)
                {
                    MiniSpinnerText = AppResources.SynchProgressMessage;
                    ShowMiniSpinner = true;
                }
                else
                if (arg == Constants.Complete)
                {
                    ShowMiniSpinner = false;
                }
            });

            // Only the promotion-active argument affects this page, through the ads flag.
            MessagingCenter.Subscribe<RemoteConfigService, string>(this, Constants.RemoteConfig, (sender, arg) =>
            {
                if (arg == Constants.IsPromotionActive)
                {
                    OnPropertyChanged(nameof(ShouldDisplayAdsMainPage));
                }
            });

            // Every purchase message re-evaluates the ads and upgrade properties, whatever its argument.
            MessagingCenter.Subscribe<PurchasesService, string>(this, Constants.Purchase, (sender, arg) =>
            {
                OnPropertyChanged(nameof(ShouldDisplayAdsMainPage));
                OnPropertyChanged(nameof(IsUpgradeVisible));
                AppExtensions.DebugIt($"{Constants.Purchase}: message center arg: {arg}");
            });

            IsBackgroundLoading = false;

            // Under server backup or on Android a store card is added straight away. Otherwise an
            // action sheet offers a store card or the template search page, and cancelling does
            // nothing. The template id passed on is always an empty Guid?.
            AddPassCommand = new CoreCommand(async (obj) =>
                                             {
                                                 System.Guid? templateId = new Guid?();

                                                 if (Db.CurrentBackupStrategy == BackupStrategyEnum.ServerBackup || Device.RuntimePlatform == Device.Android)
                                                 {
                                                     await AddOriginalStoreCard(templateId);
                                                     return;
                                                 }

                                                 var covidPassAction = "Covid Pass";

                                                 var results = await UserDialogs.Instance.ActionSheetAsync(AppResources.SelectOption, 
                                                                                                                AppResources.Cancel, 
                                                                                                                null, 
                                                                                                                default(CancellationToken),
                                                                                                                AppResources.StoreCard,
                                                                                                                covidPassAction);
                                                 if (results == AppResources.StoreCard)
                                                 {
                                                     await AddOriginalStoreCard(templateId);
                                                 }
                                                 else if (results == covidPassAction)
                                                 {
                                                     // The navigation task is discarded, so the command
                                                     // completes without waiting for the page.
                                                     _ = AppExtensions.PopToOrCreateAsync<TemplateSearchPage>(false, null, true, null);
                                                 }
                                             });

            // Toggles the card's completed state: completed cards are made active again and all
            // others are archived. A null parameter does nothing.
            PrimaryMenuCommand = new CoreCommand(async (obj) =>
                                                 {
                                                     if (obj is not null)
                                                     {
                                                         var card = (CardModel)obj;

                                                         if (card == null)
                                                         {
                                                             ShowMessage(AppResources.UnableToContinueTitle, AppResources.TryAgainLater);
                                                             return;
                                                         }

                                                         if (card.IsCompleted)
                                                         {
                                                             await PerformMarkCardActive(card);
                                                         }
                                                         else
                                                         {
                                                             await PerformArchiveCard(card);
                                                         }
                                                     }
                                                 });

            // Works only under server backup. IsBusy blocks a second refresh while one is running.
            // It is set before the connection check and cleared on the offline path and after the
            // server call. A false result from the server refresh shows a failure message.
            RefreshCardsCommand = new CoreCommand(async (obj) =>
                                                  {
                                                      if (AppData.AppHistory.CurrentBackupStrategy != (int)BackupStrategyEnum.ServerBackup)
                                                      {
                                                          IsBusy = false;
                                                          return;
                                                      }

                                                      if (IsBusy)
                                                          return;

                                                      IsBusy = true;
                                                      RefreshCardsCommand.CanExecute(false);

                                                      if (!AppData.IsConnected)
                                                      {
                                                          IsBusy = false;
                                                          RefreshCardsCommand.CanExecute(true);
                                                          ShowNetworkConnectionErrorMessageDoNothing();
                                                          return;
                                                      }

                                                      bool result = await SystemServices.RefreshAllDataFromServer();

                                                      IsBusy = false;
                                                      RefreshCardsCommand.CanExecute(true);
                                                      if (!result)
                                                      {
                                                          ShowMessage(AppResources.CardsNotDownloaded, AppResources.TryAgainLater);
                                                      }
                                                  });

            ToggleSearchBarVisibleCommand = new CoreCommand((obj) =>
                                                            {
                                                                SearchCardVisible = !SearchCardVisible;
                                                            });

            // These resource strings are the same ones PerformSort compares against, so the labels
            // and the sort cases must stay in step.
            var sortOptions = new List<string>
            {
                AppResources.SortAZ, AppResources.SortZA,
                AppResources.ExpirationNowToNever, AppResources.ExpirationNeverToNow
            };

            RadioOptions = sortOptions.ToObservable();
            SortFilterCommand = new CoreCommand((obj) =>
                                                {
                                                    if (obj == null)
                                                        return;

                                                    PerformSort(obj.ToString());
                                                });

            // Closes the overlay, which also resets the radio selection, then sets grouping from
            // the bool parameter. A null parameter is ignored.
            ToggleGroupByMerchantCommand = new CoreCommand((obj) =>
                                                           {
                                                               if (obj == null)
                                                                   return;

                                                               DisplaySortOverlay = false;
                                                               ShowDistinctOnly = (bool)obj;
                                                           });

            // Ignores a null parameter; any other value is cast to CardModel before deletion.
            DeleteCommand = new CoreCommand(async (obj) =>
                                            {
                                                if (obj is null)
                                                    return;

                                                await DeleteCard((CardModel)obj);
                                            });

            // Expects the list's ItemTappedEventArgs and passes its ItemData on as a card. A
            // grouped merchant row carries its first card's CardGuidDevice, so tapping it opens
            // that card.
            DisplaySelectedCardCommand = new CoreCommand(async (obj) =>
                                       {
                                           if (obj is null)
                                               return;

                                           var args = obj as ItemTappedEventArgs;

                                           var selectedCard = args.ItemData as CardModel;

                                           await DisplaySelectedCard(selectedCard);
                                       });

            // Opens the purchase page with CardsPage as the source.
            UpgradeCommand = new CoreCommand(async (obj) =>
                                             {
                                                 await Navigator.NavigateToPurchasePage(SourceEnum.CardsPage);
                                             });
        }

        /// <summary>
        /// A new card needs a concrete category, so the All filter is turned into Gift, while the
        /// other filter values are passed through unchanged. Example: with the filter on All, a
        /// gift store card is created.
        /// </summary>
        private async Task AddOriginalStoreCard(Guid? templateId)
        {
            var category = (CardManagerTypes)CardTypeFilter;

            if (category == CardManagerTypes.All)
                category = CardManagerTypes.Gift;

            await PerformAddPassAsync(
                    passType: PassType.StoreCardOriginal,
                    category: category,
                    source: SourceEnum.CardsPage,
                    guid: templateId,
                    updateCardDesignModel: null,
                    isDuplicate: null,
                    fromStore: true);
        }

        /// <summary>
        /// Target of OnCardTypesRefreshed; it regenerates the segments from the current CardTypes.
        /// </summary>
        private void HandleCardTypesChanged()
        {
            FilterSegments = GenerateFilterButtons();
        }

        /// <summary>
        /// Replaces Db.AvailableCards with a reordered collection; sort text that matches no case
        /// leaves the order as it was. For expiration: with an earlier date A, a later date B and a
        /// card with no date, NowToNever gives A, B, none and NeverToNow gives none, B, A, because
        /// false sorts before true on HasValue.
        /// </summary>
        private void PerformSort(string sortText)
        {
            if (sortText == AppResources.SortAZ)
            {
                Db.AvailableCards = Db?.AvailableCards?.OrderBy(x => x.Merchant).ToObservableCollection();
            }
            else
            if (sortText == AppResources.SortZA)
            {
                Db.AvailableCards = Db?.AvailableCards?.OrderByDescending(x => x.Merchant).ToObservableCollection();
            }
            else
            if (sortText == AppResources.ExpirationNeverToNow)
            {
                Db.AvailableCards = Db?.AvailableCards?.OrderBy(x => x.ExpirationDate.HasValue)?.ThenByDescending(x => x.ExpirationDate)?.Select(x => x).ToObservableCollection();
            }
            else
            if (sortText == AppResources.ExpirationNowToNever)
            {
                Db.AvailableCards = Db?.AvailableCards?.OrderByDescending(x => x.ExpirationDate.HasValue)?.ThenBy(x => x.ExpirationDate)?.Select(x => x).ToObservableCollection();
            }

            // Raises the list-derived notices directly, then closes the overlay, which resets the
            // radio selection.
            OnAvailableCardsChanged();
            DisplaySortOverlay = false;
        }

        /// <summary>
        /// Looks up the stored card by CardGuidDevice instead of using the object passed in, so a
        /// synthetic grouped row resolves to a real card. Nothing happens when no stored card
        /// matches.
        /// </summary>
        public async Task DisplaySelectedCard(CardModel selectedCard)
        {
            if (selectedCard is null)
                return;

            var card = Db.AvailableCards?.FirstOrDefault(c => c.CardGuidDevice == selectedCard.CardGuidDevice);

            if (card is null)
                return;

            // Template and original store-card passes open the display page. Every other pass type
            // opens the add/edit page in editable mode with the card's template id.
            if (card.PassTypeId is (int)PassType.Template or (int)PassType.StoreCardOriginal)
            {
                var args = new DefaultArgs(source: SourcePage, currentCard: card);
                await AppExtensions.PopToOrCreateAsync<DisplayCardPage, DisplayCardViewModel>(args, null, null, false);
            }
            else
            {
                await Navigator.NavigateToAddEditPage(sourcePage: SourcePage, isReadOnly: false, templateId: card.TemplateId, currentCard: card);
            }
        }

        /// <summary>
        /// Always returns four segments in the order gift, loyalty, membership, all; these
        /// positions are what CardTypeFilter indexes. The first three take their icon and name from
        /// the card type with Order 1, 2 or 3, falling back to a fixed glyph and name when that
        /// type is missing.
        /// </summary>
        public ObservableCollection<SfSegmentItem> GenerateFilterButtons()
        {
            var fontColor = Color.White;

            var giftButton = new SfSegmentItem
                            {
                                IconFont = CardTypes?.FirstOrDefault(x => x.Order == 1)?.IconString ?? "\uDB81\uDD85",
                                Text = CardTypes?.FirstOrDefault(x => x.Order == 1)?.CardTypeName ?? "Gift",
                                FontColor = fontColor,
                                FontIconFontColor = fontColor
                            };

            var loyaltyButton = new SfSegmentItem
                                {
                                    IconFont = CardTypes?.FirstOrDefault(x => x.Order == 2)?.IconString ?? "\uDB84\uDE18",
                                    Text = CardTypes?.FirstOrDefault(x => x.Order == 2)?.CardTypeName ?? AppResources.Loyalty,
                                    FontColor = fontColor,
                                    FontIconFontColor = fontColor
                                };

            var membershipButton = new SfSegmentItem
                               {
                                   IconFont = CardTypes?.FirstOrDefault(x => x.Order == 3)?.IconString ?? "\uDB81\uDD86",
                                   Text = CardTypes?.FirstOrDefault(x => x.Order == 3)?.CardTypeName ?? AppResources.Membership,
                                   FontColor = fontColor,
                                   FontIconFontColor = fontColor
                               };

            var allButton = new SfSegmentItem
                               {
                                   IconFont = "\uDB80\uDD9C",
                                   Text = AppResources.All,
                                   FontColor = fontColor,
                                   FontIconFontColor = fontColor
                               };

            return new ObservableCollection<SfSegmentItem>
                                 {
                                     giftButton,
                                     loyaltyButton,
                                     membershipButton,
                                     allButton
                                 };
        }

        /// <summary>
        /// Runs the base handling first. Views opened with CardsViewArgs then set the type filter,
        /// which stores it in AppHistory and raises the list notices.
        /// </summary>
        public override void SetArgs(DefaultArgs args)
        {
            base.SetArgs(args);
            if (args is CardsViewArgs cardsViewArgs)
            {
                CardTypeFilter = cardsViewArgs.CardTypeFilter;
            }
        }

        /// <summary>
        /// Every view message is ignored here.
        /// </summary>
        public override void OnViewMessageReceived(string key, object obj)
        {
        }
    }
}
