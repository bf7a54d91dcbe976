/*
 * Backs a screen for editing card types. It keeps editable clones of the card types held by Db in
 * AvailableCardTypes. On save it writes back only the clones whose properties differ from the
 * stored originals. Whenever the base class reports that card types changed, the clone list is
 * rebuilt, so calling Db.InitializeCardTypes from OnAppearing or after saving refreshes what the
 * page shows. Saving stops at the first validation error, blocked name or failed service call,
 * hides the overlay and leaves the page open; a full pass reloads card types and closes the page.
 */
using System;
using System.Linq;
using CardManager.Models;
using CardManager.Services;
using Xamarin.Forms.CommonCore;
using System.Threading.Tasks;
using CardManager.Extensions;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using CardManager.Pages;
using ZXing.Client.Result;
using CardManager.Config;
using PCLStorage;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Essentials;
using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.InAppBilling;
using Plugin.LocalNotification;
using CardManager.Dependencies;
using CardManager.Standard.Resx;
using global::Config.CardManager;
using static Java.Util.Jar.Attributes;

namespace CardManager.ViewModels { 
public class EditCategoriesViewModel : CoreViewModel
{

    /// <summary>
    /// Called by the base class when card types change; rebuilding the clones here replaces any
    /// edits the page had made to the previous clones.
    /// </summary>
    protected override void OnCardTypesChanged()
    {
        CopyCardDbToAvailable();
    }
    private CardTypeModel _selectedCardType;
    public CardTypeModel SelectedCardType { get { return _selectedCardType; } set { if (Equals(_selectedCardType, value)) return; _selectedCardType = value; OnPropertyChanged(nameof(SelectedCardType)); } }
    private ICommand _cancelCommand;
    public ICommand CancelCommand { get { return _cancelCommand; } set { if (Equals(_cancelCommand, value)) return; _cancelCommand = value; OnPropertyChanged(nameof(CancelCommand)); } }
    private ICommand _saveCardTypesCommand;
    public ICommand SaveCardTypesCommand { get { return _saveCardTypesCommand; } set { if (Equals(_saveCardTypesCommand, value)) return; _saveCardTypesCommand = value; OnPropertyChanged(nameof(SaveCardTypesCommand)); } }
    internal static SfPopupLayout popupLayout; 
    private ObservableCollection<CardTypeModel> _availableCardTypes;
    public ObservableCollection<CardTypeModel> AvailableCardTypes
    {
        // Created on first read so CopyCardDbToAvailable and the save loop can use it without a
        // null check.
        get => _availableCardTypes ?? (_availableCardTypes = new ObservableCollection<CardTypeModel>());
        set { if (Equals(AvailableCardTypes, value)) return; _availableCardTypes = value; OnPropertyChanged(nameof(AvailableCardTypes)); }
    }

    private ObservableCollection<string> _availableIcons;
    public ObservableCollection<string> AvailableIcons
    {
        // Filled with the fixed glyph list from GenerateIconList on first read.
        get => _availableIcons ?? (_availableIcons = GenerateIconList());
        set { if (Equals(AvailableIcons, value)) return; _availableIcons = value; OnPropertyChanged(nameof(AvailableIcons)); }
    }

    
        private string _iconFont = "\uDB81\uDC6F";
        public string IconFont { get { return _iconFont; } set { if (string.Equals(_iconFont, value, StringComparison.Ordinal)) return; _iconFont = value; OnPropertyChanged(nameof(IconFont)); } }

        public EditCategoriesViewModel()
        {
            // Closes the page without saving; edits live only in the clones, so the stored card
            // types are left as they were.
            CancelCommand = new CoreCommand(obj =>
            {
                AppExtensions.PopPage();

            }, null);

            SaveCardTypesCommand = new CoreCommand(async obj =>
            {
                await PerformSaveCardTypes();
            }, null);
        }

        private async Task PerformSaveCardTypes()
        {
            // A single clone reporting HasError blocks the whole save before anything is written
            // or the overlay is shown.
            if (AvailableCardTypes.Any(ct => ct.HasError))
            {
                ShowMessage(AppResources.InvalidEntry, AppResources.CorrectErrorsTryAgain);
                return;
            }
            LoadingMessageOverlay = "Saving Card Types";
            IsLoadingOverlay = true;

            foreach (var cardType in AvailableCardTypes)
            {
                // Matches each clone to its stored original by CardTypeGuid; SingleOrDefault
                // yields null when no stored type has that guid and throws if two stored types
                // share it.
                var originalCardType = Db.CardTypes.SingleOrDefault(x => x.CardTypeGuid == cardType.CardTypeGuid);
                var properties = cardType.GetChangedProperties(originalCardType);
                // Only types with at least one changed property are sent to the service; a null or
                // empty result skips the type.
                if(properties?.Any() == true)
                {
                    // Under server backup, a changed type whose name contains "Credit" or "Bank"
                    // in any letter case, for example "My bank cards", halts the save with a
                    // message; types already saved earlier in this loop stay saved.
                    if (Db.CurrentBackupStrategy == BackupStrategyEnum.ServerBackup)
                    {
                        if((cardType.CardTypeName.Contains("Credit", StringComparison.InvariantCultureIgnoreCase) 
                            || cardType.CardTypeName.Contains("Bank", StringComparison.InvariantCultureIgnoreCase)))
                        {
                            ShowMessage(AppResources.BankCardsNotSupportedTitle, AppResources.BankCardsNotSupportedBody);
                            IsLoadingOverlay = false;
                            return;
                        }
                    }
                    var updateCardTypeResult = await CardTypeServices.Instance.SaveCardType(cardType);
                    // A null result, or any Success value other than true, counts as failure and
                    // stops the loop at this type.
                    if (updateCardTypeResult?.Success != true)
                    {
                        ShowMessage(AppResources.UnableToSaveCardType, AppResources.TryAgainLater);
                        IsLoadingOverlay = false;
                        return;
                    }
                }
            }
            // Reloads the stored card types once every changed type has been saved, then hides the
            // overlay and closes the page.
            await Db.InitializeCardTypes();
            IsLoadingOverlay = false;
            AppExtensions.PopPage();
        }

        public override void OnViewMessageReceived(string key, object obj)
        {
        }

        public void OnAppearing()
        {
            // Refreshes Db's card types each time the page appears; the call is not awaited, so
            // this method returns before loading finishes.
            Db.InitializeCardTypes();
        }

        /// <summary>
        /// Fills AvailableCardTypes with a CloneCardType copy of each stored type, so edits on the
        /// page touch only the copies and PerformSaveCardTypes can diff them against Db.CardTypes.
        /// </summary>
        private void CopyCardDbToAvailable()
        {
            AvailableCardTypes.Clear();
            foreach (var item in Db.CardTypes)
            {
                AvailableCardTypes.Add(item.CloneCardType());
            }
        }

        /// <summary>
        /// Returns a fixed list of ten icon-font glyphs, each written as a surrogate pair.
        /// </summary>
        private ObservableCollection<string> GenerateIconList()
        {
            var list = new ObservableCollection<string>();

            list.Add("\uDB81\uDD85");
            list.Add("\uDB84\uDE18");
            list.Add("\uDB81\uDD86");
            list.Add("\uDB81\uDC98");
            list.Add("\uDB83\uDFEF");
            list.Add("\uDB81\uDD16");
            list.Add("\uDB82\uDFD8");
            list.Add("\uDB80\uDC1D");
            list.Add("\uDB80\uDEE3");
            list.Add("\uDB83\uDDAB");
            return list;
        }
    }
}
