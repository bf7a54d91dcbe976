/*
 * Runs a crop-then-save editor page for card images. The constructor adds a rotate toolbar button
 * and hooks image loading, so crop mode opens as soon as an image appears. ToggleCropAsync picks
 * the crop frame: a centred square for logos, fixed frames for other images. Each call also flips
 * IsCropEnabled. PerformCrop crops, turns landscape non-logo results upright and saves a JPEG.
 * ImageSavingEvent then cancels the editor's own save and passes the stream to the view model.
 */
using System;
using System.Threading.Tasks;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.Services;
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager.Views.Images
{
    public partial class ImageEditor : CoreAbsoluteLayoutPage<ImageEditorViewModel>
    {
        /// <summary>
        /// Tracks whether crop mode is on; only ToggleCropAsync and PerformCrop change it.
        /// </summary>
        private bool isCropEnabled;

        public bool IsCropEnabled
        {
            get => isCropEnabled;
            set
            {
                if (isCropEnabled == value) return;
                isCropEnabled = value;
                OnPropertyChanged();
            }
        }

        private int currentRotation;

        public int CurrentRotation
        {
            get => currentRotation;
            set
            {
                if (currentRotation == value) return;
                currentRotation = value;
                OnPropertyChanged();
            }
        }

        public ImageEditor()
        {
            InitializeComponent();
            
            var rotate = new ToolbarItem
            {
                IconImageSource = new FontImageSource
                {
                    FontFamily = "MaterialIconFont",
                    Glyph = "\uDB81\uDC67",
                    Size = 25
                },

                Order = ToolbarItemOrder.Primary,
                Command = new Command(async () =>
                {
                    // Crop mode is left before rotating and reopened after it, so the crop frame
                    // is rebuilt from the rotated image's bounds. Either way crop mode ends up on.
                    if (IsCropEnabled)
                        await ToggleCropAsync();

                    editor.Rotate();
                    await Task.Delay(300);
                    await ToggleCropAsync();
                })
            };

            ToolbarItems.Add(rotate);

            // The editor's built-in toolbar is hidden so this page's own buttons drive every
            // action.
            editor.ToolbarSettings.IsVisible = false;
            editor.ImageLoaded += CropEditor_ImageLoaded;
        }

        private void CropEditor_ImageLoaded(object sender,  Syncfusion.SfImageEditor.XForms.ImageLoadedEventArgs args)
        {
            // Crop mode opens as soon as an image loads.
            ToggleCropAsync();
        }

        private async Task ToggleCropAsync()
        {
            Rectangle cropSize;

            if(ImageService.Instance.SelectedCardImageEnum == CardImageEnum.Logo)
            {
                // The delay comes before the rendered bounds are read.
                await Task.Delay(300);
                Rectangle bounds = editor.ActualImageRenderedBounds;
                var smallerDimension = Math.Min(bounds.Width, bounds.Height);
                var desiredCropArea = 75;
                // Sizes treat 100 as the full image, so the frame is a square of 75% of the
                // shorter side. For bounds 400x200: width 37.5 and height 75 (both 150 pixels),
                // with X 31.25 and Y 12.5, which centres it.
                var widthCropArea = smallerDimension * desiredCropArea / bounds.Width;
                var heightCropArea = smallerDimension * desiredCropArea / bounds.Height;
                var X = (100 - widthCropArea) / 2;
                var Y = (100 - heightCropArea) / 2;
                cropSize = new Rectangle(X, Y, widthCropArea, heightCropArea);
            }
            else
                if (editor.ActualImageRenderedBounds.Width > editor.ActualImageRenderedBounds.Height)
                cropSize = new Rectangle(21, 20, 60, 50);
            else
                cropSize = new Rectangle(21, 30, 60, 30);

            editor.ToggleCropping(cropSize);
            // ToggleCropping runs on every call, so flipping the flag keeps it matching crop mode.
            IsCropEnabled = !IsCropEnabled;
        }

        private void Crop_Clicked(object sender, EventArgs e)
        {
            PerformCrop();
        }

        private async Task PerformCrop()
        {
            editor.Crop();

            // Waits after cropping before reading the new bounds for the orientation check.
            await Task.Delay(300);

            IsCropEnabled = false;

            Crop.IsVisible = Cancel.IsVisible = false;

            // Landscape results are turned to portrait unless the image is the logo.
            if (VM.CurrentCardImage.CardImageEnumInt != (int)CardImageEnum.Logo)
            {
                if (editor.ActualImageRenderedBounds.Width >
                    editor.ActualImageRenderedBounds.Height)
                    editor.Rotate();
            }

            double resolution = 1;
            
            if(ImageService.Instance.SelectedCardImageEnum == CardImageEnum.Logo)
            {
                // A logo is saved at 40% of its rendered crop bounds, so 150x150 becomes 60x60.
                // Other images use the editor's full size.
                resolution = .4; //  crop in 40% resolution.
                Rectangle cropArea = editor.ActualImageRenderedBounds;
                Size size = new Size(cropArea.Width * resolution, cropArea.Height * resolution);
                editor.Save(".jpg", size);
            }
            else
            {
                Size size = new Size(editor.Width * resolution, editor.Height * resolution);
                editor.Save(".jpg", size);
            }
        }

        private void ImageSavingEvent(object sender, Syncfusion.SfImageEditor.XForms.ImageSavingEventArgs args)
        {
            // Cancelling stops the editor saving the image itself; the stream goes to
            // SavePhotoCommand.
            args.Cancel = true;

            VM.SavePhotoCommand.Execute(args.Stream);
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            // Called without a frame, ToggleCropping leaves crop mode before the page closes.
            editor.ToggleCropping();

            Crop.IsVisible = Cancel.IsVisible = false;

            AppExtensions.PopPage();
        }
    }
}
