/*
 * Exposes ImageService's current card, image collection and selected image kind to a view, reading
 * and writing them through the service. That shared state lets other view models, such as the
 * image editor, see the same card and images. GetPhotoCommand asks ImageService to obtain a photo
 * for SourcePage and raises IsLoadingImage while that call runs.
 */
using System;
using CardManager.Models;
using CardManager.Services;
using Xamarin.Forms.CommonCore;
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

namespace CardManager.ViewModels
{
    public class ImageRotatorViewModel : CoreViewModel
    {
        public CardModel CurrentCard { get { return ImageService.Instance.CurrentCard; } set { if (Equals(CurrentCard, value)) return; ImageService.Instance.CurrentCard = value; OnPropertyChanged(nameof(CurrentCard)); } }
        public ObservableCollection<CardImageModel> ImageCollection { get { return ImageService.Instance.ImageCollection; } set { if (Equals(ImageCollection, value)) return; ImageService.Instance.ImageCollection = value; OnPropertyChanged(nameof(ImageCollection)); } }
        /// <summary>
        /// Exposes the enum as its underlying int so the view can bind it; the setter casts the int
        /// back to CardImageEnum.
        /// </summary>
        public int SelectedCardImageEnumInt { get { return (int)ImageService.Instance.SelectedCardImageEnum; } set { if (SelectedCardImageEnumInt == value) return; ImageService.Instance.SelectedCardImageEnum = (CardImageEnum)value; OnPropertyChanged(nameof(SelectedCardImageEnumInt)); } }

        private SourceEnum _sourcePage;

        /// <summary>
        /// Passed to ImageService.GetPhoto so the service knows which page started the request.
        /// </summary>
        public SourceEnum SourcePage { get { return _sourcePage; } set { if (_sourcePage == value) return; _sourcePage = value; OnPropertyChanged(nameof(SourcePage)); } }
        private ICommand _getPhotoCommand;
        public ICommand GetPhotoCommand { get { return _getPhotoCommand; } set { if (Equals(_getPhotoCommand, value)) return; _getPhotoCommand = value; OnPropertyChanged(nameof(GetPhotoCommand)); } }
        private bool _isLoadingImage;
        public bool IsLoadingImage { get { return _isLoadingImage; } set { if (_isLoadingImage == value) return; _isLoadingImage = value; OnPropertyChanged(nameof(IsLoadingImage)); } }

        public ImageRotatorViewModel()
        {
            GetPhotoCommand = new CoreCommand(async obj =>
            {
                // Raised for the length of the awaited GetPhoto call so the view can show progress
                // while the photo is obtained.
                IsLoadingImage = true;
                await ImageService.Instance.GetPhoto(SourcePage);
                IsLoadingImage = false;
            }, null);
        }

        public override void OnViewMessageReceived(string key, object obj)
        {
        }
    }
}
