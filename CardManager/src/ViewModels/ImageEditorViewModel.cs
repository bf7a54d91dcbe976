/*
 * Receives an edited image as a Stream and stores it on the card held by ImageService, choosing
 * the branch from ImageService.SelectedCardImageEnum. A logo is resized, kept as Base64 in
 * LogoSource and can be copied to other cards of the same merchant. A front or back image is
 * stored as raw bytes on the card and mirrored into ImageService.ImageCollection. In each branch
 * that changes the card, the editor page is popped before the card is persisted. The current card
 * is written through SystemServices.SaveCard only if Db already held it, so an unsaved new card
 * just carries the change in memory.
 */
using System;
using System.Linq;
using CardManager.Models;
using CardManager.Services;
using Xamarin.Forms.CommonCore;
using System.Threading.Tasks;
using CardManager.Extensions;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using CardManager.Pages;
using ZXing.Client.Result;
using CardManager.Config;
using PCLStorage;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Essentials;
using Acr.UserDialogs;
using System.IO;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.InAppBilling;
using Plugin.LocalNotification;
using CardManager.Dependencies;
using CardManager.Standard.Resx;
using global::Config.CardManager;
using Xamarin.Forms;

namespace CardManager.ViewModels
{
    public class ImageEditorViewModel : CoreViewModel
    {
        /// <summary>
        /// Reads and writes the card held by ImageService instead of a local field, so other view
        /// models that use ImageService see the same card.
        /// </summary>
        public CardModel CurrentCard { get { return ImageService.Instance.CurrentCard; } set { if (Equals(CurrentCard, value)) return; ImageService.Instance.CurrentCard = value; OnPropertyChanged(nameof(CurrentCard)); } }
        private CardImageModel _currentCardImage;
        public CardImageModel CurrentCardImage { get => _currentCardImage ?? (_currentCardImage = new CardImageModel()); set { if (Equals(_currentCardImage, value)) return; _currentCardImage = value; OnPropertyChanged(nameof(CurrentCardImage)); } }

        private SourceEnum _sourcePage;
        /// <summary>
        /// Tells PerformSavePhotoAsync whether the add/edit card page opened the editor, which
        /// turns on the default-logo step and the image reload.
        /// </summary>
        public SourceEnum SourcePage { get { return _sourcePage; } set { if (_sourcePage == value) return; _sourcePage = value; OnPropertyChanged(nameof(SourcePage)); } }
        private ICommand _savePhotoCommand;
        public ICommand SavePhotoCommand { get { return _savePhotoCommand; } set { if (Equals(_savePhotoCommand, value)) return; _savePhotoCommand = value; OnPropertyChanged(nameof(SavePhotoCommand)); } }

        public ImageEditorViewModel()
        {
            SavePhotoCommand = new CoreCommand(async obj =>
            {
                // The command parameter must be a Stream; the cast throws for any other type.
                await PerformSavePhotoAsync((Stream)obj);
            }, null);
        }

        public ImageService ImgSvc => ImageService.Instance;

        private async Task PerformSavePhotoAsync(Stream stream)
        {
            // Without a current card nothing is stored and the page stays open.
            if (CurrentCard == null)
            {
                return;
            }

            var byteArray = stream.ToByteArray();
            
            // Checked once before any change; each later SaveCard call for the current card
            // depends on this result.
            bool cardPreviouslySaved = await Db.CardIsPresent(CurrentCard.CardGuidDevice);

            if (ImageService.Instance.SelectedCardImageEnum == CardImageEnum.Logo)
            {
                // Logos are scaled to a square with Constants.LogoWidth on each side.
                var logoResize = DependencyService.Get<IImageConverter>()?.ResizeImage(byteArray, Constants.LogoWidth, Constants.LogoWidth);
                var logoSource = Convert.ToBase64String(logoResize);
                CurrentCard.LogoSource = logoSource;
                AppExtensions.PopPage();
                
                // Materialised once with ToList so the later Any checks and the copy loop all see
                // the same set; a null result skips both.
                var otherCardsWithSameMerchant = GetOtherCardsSameMerchant(CurrentCard)?.ToList();
                var shouldCopyLogo = true;

                if (otherCardsWithSameMerchant?.Any() == true)
                {
                    // Store cards get the logo copied to matching cards without asking; other pass
                    // types ask the user first.
                    if (CurrentCard.PassTypeId != (int)Cm.Common.CardServices.PassType.StoreCard
                        && CurrentCard.PassTypeId != (int)Cm.Common.CardServices.PassType.StoreCardOriginal)
                    {
                        shouldCopyLogo = await UserDialogs.Instance.ConfirmAsync($"Would you like to copy Logo to Other Passes", "Copy Logo", AppResources.Yes, AppResources.No);
                    }

                    if (shouldCopyLogo)
                    {
                        // The spinner text names the card's state: Archived for completed cards,
                        // Active otherwise.
                        var cardState = CurrentCard.IsCompleted ? AppResources.Archived : AppResources.Active;
                        MiniSpinnerText = string.Format(AppResources.UpdatingLogosMessage, cardState);
                        ShowMiniSpinner = true;
                    }
                }

                if (cardPreviouslySaved)
                {
                    await SystemServices.SaveCard(CurrentCard);
                }

                // Each matching card receives the same Base64 string and is saved one at a time,
                // whether or not the current card was in Db.
                if(otherCardsWithSameMerchant?.Any() == true
                    && shouldCopyLogo)
                {
                    foreach (var card in otherCardsWithSameMerchant)
                    {
                        card.LogoSource = logoSource;
                        await SystemServices.SaveCard(card);
                    }
                }

                ShowMiniSpinner = false;

                // For store cards the display view model is told about the new logo through
                // OnLogoChangedAction, when GetViewModel returns one with that action set.
                if (CurrentCard != null)
                {
                    if (CurrentCard.PassTypeId == (int)Cm.Common.CardServices.PassType.StoreCard || CurrentCard.PassTypeId == (int)Cm.Common.CardServices.PassType.StoreCardOriginal)
                    {
                        CoreDependencyService.GetViewModel<DisplayCardViewModel>(false)?.OnLogoChangedAction?.Invoke(CurrentCard);
                    }
                }
                // Logo handling ends here, so the front and back steps below never run for a logo.
                return;
            }

            if (ImageService.Instance.SelectedCardImageEnum == CardImageEnum.Front)
            {
                CurrentCard.CardFrontImage = byteArray;
            }            
            else if (ImageService.Instance.SelectedCardImageEnum == CardImageEnum.Back)
            {
                CurrentCard.CardBackImage = byteArray;
            }
            else
            {
                // Any other image kind leaves the card and collection unchanged and the page open.
                return;
            }

            // Updates the collection entry for this image kind if one exists, otherwise adds one
            // named after the enum, so saving the same kind twice replaces the bytes rather than
            // adding a second entry.
            var cardImageModel = ImgSvc.ImageCollection.FirstOrDefault(x => x.CardImageEnumInt == (int)ImgSvc.SelectedCardImageEnum);

            if (cardImageModel != null)
            {
                cardImageModel.CardImage = byteArray;
            }
            else
            {
                ImgSvc.ImageCollection.Add(new CardImageModel(byteArray, (int)ImgSvc.SelectedCardImageEnum, ImgSvc.SelectedCardImageEnum.ToString()));
            }

            AppExtensions.PopPage();

            if (this.SourcePage == SourceEnum.AddEditCardPage)
            {
                // From the add/edit card page, a front image also seeds a logo: it is resized,
                // rotated by -90 degrees and stored only when LogoSource is still null or blank.
                if (CurrentCard.CardFrontImage != null)
                {
                    var imgConverter = DependencyService.Get<IImageConverter>();
                    var logoResize = imgConverter?.ResizeImage(CurrentCard.CardFrontImage, Constants.LogoWidth, Constants.LogoWidth);
                    if (logoResize != null
                        && string.IsNullOrWhiteSpace(CurrentCard.LogoSource))
                    {
                        logoResize = imgConverter?.RotateImage(logoResize, -90);
                        CurrentCard.LogoSource = Convert.ToBase64String(logoResize);
                    }
                }

                await ImageService.Instance.LoadImages();
            }

            if (cardPreviouslySaved)
            {
                await SystemServices.SaveCard(CurrentCard);
            }
        }

        public override void OnViewMessageReceived(string key, object obj)
        {
        }
    }
}
