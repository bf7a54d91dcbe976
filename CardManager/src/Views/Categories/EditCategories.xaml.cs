/*
 * Drives the category editing screen. The constructor wires an icon selector whose callback closes
 * the icon popup, and replaces the back button with a title bar holding Cancel and Save buttons
 * bound to view-model commands. Tapping an icon button stores that button's card type as the view
 * model's selected one and opens the popup, which the selector's callback later dismisses. Each
 * appearance of the page is forwarded to the view model.
 */
namespace CardManager.Views.Categories
{
    using Xamarin.Forms;
    using Xamarin.Forms.CommonCore;
    using Xamarin.Forms.Xaml;
    using CardManager.Models;
    using CardManager.Standard.Resx;
    using CardManager.ViewModels;
    using CardManager.Views.Categories.Controls;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditCategories : CoreAbsoluteLayoutPage<EditCategoriesViewModel>
    {
        internal static Syncfusion.XForms.PopupLayout.SfPopupLayout popupLayout;
        private readonly IconSelectorView iconSelector;

        /// <summary>
        /// Removes the handler added in the constructor, balancing the += on the selector's
        /// callBack.
        /// </summary>
        ~EditCategories()
        {
            iconSelector.callBack -= HideDisplayIconChoice;
        }                       
        public EditCategories()
        {            
                    InitializeComponent();
                    popupLayout = new Syncfusion.XForms.PopupLayout.SfPopupLayout();
                    popupLayout.PopupView.ShowFooter = false;
                    popupLayout.PopupView.ShowCloseButton = false;
                    popupLayout.PopupView.HeaderTitle = AppResources.ChooseIcon;
                    var flexLayout = new FlexLayout
                    {
                        Direction = FlexDirection.Row,
                        JustifyContent = FlexJustify.SpaceEvenly,
                        Wrap = FlexWrap.Wrap,
                        Padding = new Thickness(20, 0),
                    };
                    BindableLayout.SetItemsSource(flexLayout, VM.AvailableIcons);

                    var fontSource = new FontImageSource { FontFamily = "MaterialIconFont", Size = (double)Application.Current.Resources["iconMedium"], Color = Color.Black };
                    fontSource.SetBinding(FontImageSource.GlyphProperty, ".");


                    flexLayout.SetValue(BindableLayout.ItemTemplateProperty, new DataTemplate(() => new ImageButton
                    {
                        Source = fontSource,
                    }));

                // Shares the page's binding context as it stands at this point in construction, so
                // the selector works against the same view model; its callBack is handled by
                // HideDisplayIconChoice.
                iconSelector = new CardManager.Views.Categories.Controls.IconSelectorView { BindingContext = BindingContext };
                iconSelector.callBack += HideDisplayIconChoice;
                popupLayout.PopupView.ContentTemplate = new DataTemplate(() => iconSelector);

            // The back arrow is hidden because the title view set below supplies Cancel in its
            // place.
            NavigationPage.SetHasBackButton(this, false);

            var cancelButton = new Button
            {
                BackgroundColor = Color.Transparent,
                Text = AppResources.Cancel,
                TextColor = Color.White,
                Command = VM.CancelCommand

            };

            // EndAndExpand takes the remaining horizontal space, so Save sits at the right end
            // with Cancel on the left.
            var saveButton = new Button
            {
                BackgroundColor = Color.Transparent,
                Text = AppResources.Save,
                TextColor = Color.White,
                Padding = new Thickness(0, 0, 5, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Command = VM.SaveCardTypesCommand
            };

            this.SetValue(Shell.TitleViewProperty, new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = {
                    cancelButton,
                    saveButton
                        }
            });
        }
        public void DisplayIconChoices(object sender, System.EventArgs args)
        {
            // The tapped button's binding context is the card type it represents. The as cast
            // leaves SelectedCardType null if that context is not a CardTypeModel, while the
            // direct cast of sender throws if the sender is not an ImageButton.
            VM.SelectedCardType = ((ImageButton)sender).BindingContext as CardTypeModel;
            InputPopup.Show();
        }
        public void HideDisplayIconChoice()
        {
            InputPopup.Dismiss();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs after the base handling so the view model can refresh its state each time the
            // page is shown.
            VM.OnAppearing();
        }
    }
}
