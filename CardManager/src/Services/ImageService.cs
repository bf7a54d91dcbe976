/*
 * Holds the card whose photos are being edited and drives capture and display of its two sides.
 * GetPhoto checks the photo limit and asks for camera or library. HandlePhotoResult then passes
 * the bytes, tagged with SelectedCardImageEnum, to the image editor's view model, so callers set
 * CurrentCard and SelectedCardImageEnum first. ShowPhotoRotatorAsync rebuilds ImageCollection from
 * CurrentCard through LoadImages before opening the rotator. The static helpers turn links, base64
 * text, resource names and icon glyphs into image bytes, with a placeholder fallback for failed or
 * empty input.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CardManager.Dependencies;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using CardManager.Views;
using CardManager.Views.Images;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager.Services
{
	public class ImageService
	{
		#region Properties

		/// <summary>
		/// Shared instance
		/// </summary>
		private static readonly Lazy<ImageService> instance = new Lazy<ImageService>(() => new ImageService());

		public static ImageService Instance { get { return instance.Value; } }

		/// <summary>
		/// Created on first read, so the getter never returns null.
		/// </summary>
		public ObservableCollection<CardImageModel> ImageCollection
		{
			get
			{
				return _imageCollection ?? (_imageCollection = new ObservableCollection<CardImageModel>());
			}
			set
			{
				_imageCollection = value;
			}
		}
		private ObservableCollection<CardImageModel> _imageCollection;

		public bool ContainsImages
		{
			get
			{
				// True when at least one side holds a real photo rather than the camera
				// placeholder.
				return ImageCollection.Any(i => !i.IsDefaultImage);
			}
		}
		public CardImageEnum SelectedCardImageEnum
		{
			get { return _selectedCardImageEnum; }
			set { _selectedCardImageEnum = value; }
		}
		private CardImageEnum _selectedCardImageEnum;

		public CardModel CurrentCard
		{
			get { return _currentCard ?? (_currentCard = new CardModel()); }
			set { _currentCard = value; }
		}
		CardModel _currentCard = null;

		#endregion



		public async Task ShowPhotoRotatorAsync(SourceEnum sourcePage)
		{
			await LoadImages();

			var viewModel = CoreDependencyService.GetViewModel<ImageRotatorViewModel>();
			if (viewModel == null)
			{
				return;
			}
			viewModel.SourcePage = sourcePage;

			await AppExtensions.PopToOrCreateAsync<ImageRotator>();
		}

		public async Task GetPhoto(SourceEnum sourcePage)
		{
			// The limit is checked only when the card has no photo yet, so adding a second side to
			// a card that already has one never hits it.
			if (CurrentCard?.CardFrontImage == null && CurrentCard?.CardBackImage == null)
			{
				if (await PurchasesService.Instance.CheckHandleMaxPhotoReached())
				{
					return;
				}
			}
			string cmd = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync(AppResources.SelectOption,
					AppResources.Cancel, null, null, $"{AppResources.Camera}", $"{AppResources.Library}");

			// Cancel or any other choice returns with nothing done.
			if (cmd == $"{AppResources.Camera}")
			{
				await PerformTakePhotoAsync(sourcePage);
			}
			else if (cmd == $"{AppResources.Library}")
			{
				await PerformGetPhotoAsync(sourcePage);
			}
		}

		public async Task PerformTakePhotoAsync(SourceEnum sourcePage)
		{
			var result = await MediaServices.Instance.TakePhotoAsync();
			await HandlePhotoResult(result, sourcePage);
		}

		public async Task PerformGetPhotoAsync(SourceEnum sourcePage)
		{
			var result = await MediaServices.Instance.PickPhotoAsync();
			await HandlePhotoResult(result, sourcePage);
		}

		public async Task LoadImages()
		{
			// use the camera icon as default image for a missing card side
			if (ImageCollection == null || CurrentCard == null) return;
			// Always rebuilds two entries, index 0 front and 1 back; a missing side gets the
			// camera outline resource flagged as default, which ContainsImages ignores.
			ImageCollection?.Clear();

			if (CurrentCard.CardFrontImage != null)
			{
				ImageCollection.Add(new CardImageModel(CurrentCard.CardFrontImage, 0, AppResources.FrontOfCard));
			}
			else
			{
				var frontResult = await DependencyService.Get<IImageConverter>()?.GetBytesFromImageSource((ImageSource)Application.Current.Resources["carmeraOutline"]);
				ImageCollection.Add(new CardImageModel(frontResult, 0, AppResources.FrontOfCard, true));
			}

			if (CurrentCard.CardBackImage != null)
			{
				ImageCollection.Add(new CardImageModel(CurrentCard.CardBackImage, 1, AppResources.BackOfCard));
			}
			else
			{
				var backResult = await DependencyService.Get<IImageConverter>().GetBytesFromImageSource((ImageSource)Application.Current.Resources["carmeraOutline"]);
				ImageCollection.Add(new CardImageModel(backResult, 1, AppResources.BackOfCard, true));
			}
			// Raised after both entries are added so subscribers redraw from the full collection.
			ImagesReloaded?.Invoke();
		}
		public Action ImagesReloaded;

		protected async Task HandlePhotoResult(byte[] photo, SourceEnum sourcePage)
		{
			// A null photo, as when capture is cancelled, leaves the editor closed.
			if (photo != null && CurrentCard != null)
			{
				var currentCardImage = new CardImageModel()
				{
					CardImage = photo,
					CardImageEnumInt = (int)SelectedCardImageEnum
				};

				#region Required Android Delay
				// this line is needed for amdroid if launching from FileListView
				if (Device.RuntimePlatform == Device.Android)
				{
					Config.AppData.IsSuspended = false;
					await Task.Delay(300);
				}
				#endregion

				var viewModel = CoreDependencyService.GetViewModel<ImageEditorViewModel>();
				if (viewModel == null)
				{
					return;
				}
				viewModel.CurrentCardImage = currentCardImage;
				viewModel.SourcePage = sourcePage;
				viewModel.CurrentCard = CurrentCard;
				await AppExtensions.PopToOrCreateAsync<ImageEditor>(); 
			}
		}

		public static async Task<byte[]> ParseLinkOrBytesAsync(string imageString)
		{
			byte[] result;
			if (string.IsNullOrEmpty(imageString))
			{
				result = null;
			}
			else
			{
				try
				{
					// __declare the last 4 chars to see if this is an image link
					var imageExtension = imageString.Substring(Math.Max(0, imageString.Length - 4));
					if (imageString.StartsWith("http"))
					{
						// __get data from Web, removing non ascii characters from the link
						WebClient webClientImage = new WebClient();
						// Removes every run of characters above U+007F before building the Uri.
						imageString = Regex.Replace(imageString, @"[^\u0000-\u007F]+", String.Empty);
						Uri myUri = new Uri(imageString);
						result = webClientImage.DownloadData(myUri.AbsoluteUri);
					}
					else if (imageExtension.ToUpper() == ".JPG" || imageExtension.ToUpper() == ".PNG")
					{
						// this is should be a file path.
						result = null;
					}
					else
					{
						// __these should be the bytes
						result = Convert.FromBase64String(imageString);
					}
				}
				catch (Exception)
				{
					// something was wrong with our characters, so just set the image to null
					result = null;
				}
			}

			// placeholder images (No Image) need to be visible
			if (result == null || !result.Any())
			{
				// Null, empty and failed inputs all end here, so a file path like "card.jpg" or
				// invalid base64 yields the NoLogoImage resource bytes instead of null.
				result = await GetBytesFromResourceImageStringAsync(global::Config.CardManager.Constants.NoLogoImage);
			}
			return result;
		}

		public static async Task<byte[]> GetBytesFromResourceImageStringAsync(string imageName)
		{
			FileImageSource imageSource = new FileImageSource { File = imageName };
			return await DependencyService.Get<IImageConverter>()?.GetBytesFromImageSource(imageSource);
		}
		public static async Task<byte[]> GetBytesFromIconImageStringAsync(string iconName, double size = 44)
		{
			// Renders a MaterialIconFont glyph at the given size, 44 by default, through the same
			// converter as resource images.
			FontImageSource imageSource = new FontImageSource { FontFamily = "MaterialIconFont", Glyph = iconName, Size = size };
			return await DependencyService.Get<IImageConverter>()?.GetBytesFromImageSource(imageSource);
		}

		public static byte[] ResizeImageMaintainAspectRatio(byte[] image, int width, int height)
		{
			return DependencyService.Get<IImageConverter>()?.ReduceImageSizeMaintainAspec(image, width, height);
		}

	}
}
