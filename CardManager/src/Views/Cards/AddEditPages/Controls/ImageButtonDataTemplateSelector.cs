/*
 * Chooses, for each card image item, one of two templates that are built once and then reused.
 * Items still showing the default image get an add-photo button, and all other items get a rounded
 * frame showing the stored image bytes. Both templates size themselves from static dimensions set
 * in the constructor. Both pass the item's CardImageEnumInt to a command that stores the selection
 * on the ImageService singleton. That command then opens the photo rotator or the photo picker for
 * the add/edit card page.
 */
using CardManager.Converters;
using CardManager.Models;
using CardManager.Services;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace CardManager.Views.Cards.AddEditPages.Controls
{
    /// <summary>
    /// Class that houses logic for data template selector for buttons and image controls on Add and Edit Card Views
    /// </summary>
    public class ImageButtonDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The sizes are static, so constructing another selector changes them for every template
        /// built after that, including those of earlier selectors.
        /// </summary>
        static double _buttonWidth;
        static double _buttonHeight;
        DataTemplate _hasImageButton;
        DataTemplate _addImageButton;

        /// <summary>
        /// Initializes a new instance of <see cref="ImageButtonDataTemplateSelector"/> class
        /// </summary>
        public ImageButtonDataTemplateSelector()
        {
            // The width is half the main page width minus 40, so a 400-wide page gives 160 wide
            // and 160 / 1.6 = 100 high. Application.Current.MainPage must already be set when the
            // selector is constructed.
            _buttonWidth = Application.Current.MainPage.Width / 2 - 40;

            _buttonHeight = _buttonWidth / 1.6;
        }

        /// <summary>
        /// Gets the data template that contains the image control
        /// </summary>
        public DataTemplate HasImageButton
        {
            get
            {
                // The DataTemplate object is cached, but its factory runs again for every item
                // rendered, so each item gets its own gesture recognizer and image.
                return _hasImageButton ?? (_hasImageButton = new DataTemplate(() =>
                {
                    var tapGestureRecognizer = new TapGestureRecognizer
                    {
                        Command = new Command(async (obj) =>
                        {
                            // A null parameter, as when the binding has no value yet, is ignored
                            // instead of failing the cast below.
                            if (obj == null)
                            {
                                return;
                            }

                            // The chosen image is stored on the shared service rather than passed
                            // to the call that follows.
                            ImageService.Instance.SelectedCardImageEnum = (CardImageEnum)obj;

                            await ImageService.Instance.ShowPhotoRotatorAsync(SourceEnum.AddEditCardPage);
                        })
                    };

                    tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, "CardImageEnumInt");


                    // The bitmap is rotated by -90 degrees.
                    var image = new CachedImage() { Transformations = new System.Collections.Generic.List<FFImageLoading.Work.ITransformation>() { new RotateTransformation(-90) } };

                    // Width and height are requested swapped against the frame, to match the
                    // rotated bitmap. AspectFill crops any overflow, and the frame clips the image
                    // to its rounded corners.
                    image.WidthRequest = _buttonHeight;
                    image.HeightRequest = _buttonWidth;
                    image.Aspect = Aspect.AspectFill;
                    // The bound CardImage bytes become an image source through
                    // ByteArrayToImageSource.
                    image.SetBinding(CachedImage.SourceProperty, "CardImage", converter: new ByteArrayToImageSource());
                    image.GestureRecognizers.Add(tapGestureRecognizer);

                    return new Frame
                    {
                        HasShadow = false,
                        Padding = 0,
                        CornerRadius = 10,
                        IsClippedToBounds = true,
                        BackgroundColor = Color.LightGray,
                        Content = image,
                        WidthRequest = _buttonWidth,
                        HeightRequest = _buttonHeight
                    };
                }));
            }
        }

        /// <summary>
        /// Gets the data template that contains the button control
        /// </summary>
        public DataTemplate AddImageButton
        {
            get
            {
                return _addImageButton ?? (_addImageButton = new DataTemplate(() =>
                {
                    var btn = new Button
                    {
                        WidthRequest = _buttonWidth,
                        HeightRequest = _buttonHeight,
                        Style = (Style)Application.Current.Resources["buttonPrimary"],
                        ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, 10),
                        ImageSource = new FontImageSource
                        {
                            FontFamily = "MaterialIconFont",
                            Glyph = "\U000F0100",
                            Size = 25,
                            Color = Color.White
                        },
                        Command = new Command(async (obj) =>
                        {
                            // This works the same as the image template's command, but it opens
                            // the photo picker instead of the rotator.
                            if (obj == null)
                            {
                                return;
                            }

                            ImageService.Instance.SelectedCardImageEnum = (CardImageEnum)obj;

                            await ImageService.Instance.GetPhoto(SourceEnum.AddEditCardPage);
                        })
                    };

                    // The label and the command parameter both come from the bound item.
                    btn.SetBinding(Button.TextProperty, "ImageText");
                    btn.SetBinding(Button.CommandParameterProperty, "CardImageEnumInt");

                    return btn;
                }));
            }
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // An item that is not a CardImageModel throws on the cast, and a null item throws a
            // NullReferenceException.
            return ((CardImageModel)item).IsDefaultImage ? AddImageButton : HasImageButton;
        }
    }
}
