/*
 * Builds the add/edit card screen in code and feeds it from the page's view model. The constructor
 * puts a title bar of Cancel, Save and Edit buttons in the shell title view. Each of those buttons
 * is shown or hidden by view-model flags. It picks the body panel from the active card's pass type
 * and adds a row with Edit and Options buttons that shows only while the card is read-only. Each
 * time the page appears it cancels pending app tasks, refreshes card rules when online and clears
 * the validation error flags.
 */
using CardManager.Extensions;
using CardManager.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.CommonCore;
using CardManager.Standard.Resx;
using CardManager.CustomControls;
using Syncfusion.XForms.Buttons;
using CardManager.ViewModels;
using static Cm.Common.CardServices;

namespace CardManager.Views.Cards;

/// <summary>
/// The view for AddEditCardPage.
/// </summary>
public class AddEditCardPage : CorePage<AddEditCardViewModel>
{
    /// <summary>
    /// Backing fields
    /// </summary>
    SfButton _btnEdit, _btnOptions;
    ContentView _addPassPanel;

    /// <summary>
    /// The SfButton of for editing this card.
    /// </summary>
    public SfButton BtnEdit
    {
        get
        {
            // Created on first read and cached. Its command turns off read-only mode, which hides
            // the button row bound to IsReadOnly and reveals the title-bar buttons bound to the
            // edit flags.
            return _btnEdit ??= new SfButton { Text = AppResources.Edit, AutomationId = "btnEdit", Command = new Command(obj => { VM.IsReadOnly = false; }) };
        }
        set
        {
            // Assigning an equal button returns early, so no change notification is raised.
            if (Equals(_btnEdit, value))
            {
                return;
            }
            _btnEdit = value;
            OnPropertyChanged(nameof(BtnEdit));
        }
    }

    /// <summary>
    /// The SfButton of for handling options for this card.
    /// </summary>
    public SfButton BtnOptions
    {
        get
        {
            // The command is read from VM only when the button is first built, which happens in
            // the constructor. If VM is null at that moment, the cached button keeps a null
            // command.
            return _btnOptions ??= new SfButton { Text = AppResources.Options, AutomationId = "btnOptions", Command = VM?.OptionsCommand };
        }
        set
        {
            if (Equals(_btnOptions, value))
            {
                return;
            }
            _btnOptions = value;
            OnPropertyChanged(nameof(BtnOptions));
        }
    }

    /// <summary>
    /// Initialize a new instance of the AddEditCardPage
    /// </summary>
    public AddEditCardPage()
    {
        SetDynamicResource(BackgroundColorProperty, "backGroundColorPrimary");
        NavigationPage.SetHasBackButton(this, true);

        Button cancelButton = new Button
        {
            BackgroundColor = Color.Transparent,
            HorizontalOptions = LayoutOptions.Start,
            Text = AppResources.Cancel,
            TextColor = Color.White,
            Command = VM.CancelCommand
        };
        // The Cancel and Save buttons share IsEditButtonsVisible, so they appear and disappear
        // together.
        cancelButton.SetBinding(IsVisibleProperty, new Binding(nameof(VM.IsEditButtonsVisible), BindingMode.OneWay));

        var saveButton = new Button
        {
            BackgroundColor = Color.Transparent,
            Text = AppResources.Save,
            TextColor = Color.White,
            Padding = new Thickness(0, 0, 5, 0),
            HorizontalOptions = LayoutOptions.EndAndExpand,
            Command = VM.SaveCardCommand
        };
        saveButton.SetBinding(IsVisibleProperty, new Binding(nameof(VM.IsEditButtonsVisible), BindingMode.OneWay));

        var editButton = new Button
        {
            BackgroundColor = Color.Transparent,
            Text = AppResources.Edit,
            TextColor = Color.White,
            Padding = new Thickness(0, 0, 5, 0),
            HorizontalOptions = LayoutOptions.EndAndExpand,
            Command = new Command((obj) => { VM.IsReadOnly = false; })
        };
        // This title-bar Edit button follows a separate flag, IsReadOnlyButtonsVisible, and sets
        // IsReadOnly to false in the same way as BtnEdit.
        editButton.SetBinding(IsVisibleProperty, new Binding(nameof(VM.IsReadOnlyButtonsVisible), BindingMode.OneWay));

        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition {Width = new GridLength(1,GridUnitType.Star)},
                new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
            }
        };
        // NavBar and Cancel are given identical position arguments, and so are Edit and Save.
        // Which button in each pair shows is decided only by the visibility bindings.
        grid.AddChild(new NavBar(), 0, 0, 1, 1);
        grid.AddChild(cancelButton, 0, 0, 1, 1);
        grid.AddChild(editButton, 0, 1, 1, 1);
        grid.AddChild(saveButton, 0, 1, 1, 1);

        Xamarin.Forms.Shell.SetTitleView(this, grid);

        // Only StoreCardOriginal gets the store card panel. Coupon to Generic and any other id,
        // including StoreCard, fall through to the pass panel.
        switch (VM.ActiveCard.PassTypeId)
        {
            //1
            case (int)PassType.StoreCardOriginal:
                _addPassPanel = new AddEditStoreCardPanel(BindingContext);
                break;
            //3-6
            case (int)PassType.Coupon:
            case (int)PassType.BoardingPass:
            case (int)PassType.EventTicket:
            case (int)PassType.Generic:
            default:
                ImageService.Instance.LoadImages();
                _addPassPanel = new Cards.AddEditPages.AddEditPassPanel(BindingContext);
                break;
        }

        //Setup buttons for editing the pass
        BtnEdit.SetDynamicResource(StyleProperty, "textButtonLeft");
        BtnEdit.SetDynamicResource(SfButton.TextColorProperty, "greenStandard");
        BtnOptions.SetDynamicResource(StyleProperty, "textButtonRight");
        BtnOptions.SetDynamicResource(SfButton.TextColorProperty, "blueStandard");

        var buttonGrid = new Grid
        {
            ColumnSpacing = 12.0,
            Margin = new Thickness(0, 0, 0, 15),
            ColumnDefinitions =
            {
                new ColumnDefinition {Width = new GridLength(1,GridUnitType.Star)},
                new ColumnDefinition {Width = new GridLength(1,GridUnitType.Star)},
            }
        };
        buttonGrid.Children.Add(BtnEdit, 0, 0);
        buttonGrid.Children.Add(BtnOptions, 1, 0);
        // This row shows only in read-only mode. Pressing Edit here hides it.
        buttonGrid.SetBinding(IsVisibleProperty, new Binding(nameof(VM.IsReadOnly), BindingMode.OneWay));

        // The chosen pass panel sits above the button row, so the Edit and Options buttons always
        // follow the card content.
        Content = new StackLayout
        {
            Padding = new Thickness(20, 10, 20, 0),
            VerticalOptions = LayoutOptions.StartAndExpand,
            Children =
            {
                _addPassPanel,
                buttonGrid
            }
        };

    }
    protected override void OnAppearing()
    {
        // Pending app tasks are cancelled without awaiting, so the rest of this method runs
        // straight away.
        Config.AppData.CancelTasks().Forget();

        if (Config.AppData.IsConnected)
        {
            // Card rules are refreshed only while connected, and the page does not wait for the
            // refresh to finish.
            VM.PerformUpdateCardRules().Forget();
        }

        // All four error flags are cleared, so returning to the page never shows validation errors
        // from an earlier visit.
        VM.DisplayMerchantError = false;
        VM.DisplayLogoTextError = false;
        VM.DisplayCardNumberError = false;
        VM.DisplayExpirationDateError = false;

        // CardTypeId is cast to the Category enum for the log text. A value with no matching
        // member is logged as its number.
        SystemServices.LogNavigation($"Add {(Cm.Common.CardServices.Category)VM.ActiveCard.CardTypeId}");
    }
    protected override void OnDisappearing()
    {
        // Animations are removed before the base class handles the disappearance.
        this.RemoveAnimations();
        base.OnDisappearing();
    }
}
