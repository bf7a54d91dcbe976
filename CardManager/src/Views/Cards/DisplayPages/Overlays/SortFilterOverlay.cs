/*
 * Builds an overlay for the cards list that lets the user toggle grouping by merchant and pick a
 * sort option. A semi-transparent full-screen stack holds a rounded frame with two cards: one with
 * a checkbox and a tappable label, and one with radio buttons generated from VM.RadioOptions. Each
 * user choice goes to a CardsViewModel command or property. The checkbox and the label both drive
 * ToggleGroupByMerchantCommand, a radio selection sends the button text to SortFilterCommand, and
 * tapping the backdrop clears DisplaySortOverlay. The view model is looked up again on every VM
 * access rather than stored.
 */
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using Syncfusion.XForms.Buttons;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace CardManager.Views.Cards.DisplayPages.Overlays
{
    public class SortFilterOverlay : ScrollView
    {
        /// <summary>
        /// Resolves CardsViewModel from CoreDependencyService each time it is read, so the
        /// constructor and both handlers work against whatever instance the service returns at that
        /// moment.
        /// </summary>
        CardsViewModel VM => CoreDependencyService.GetViewModel<CardsViewModel>(false);

        public SortFilterOverlay()
        {
            var lblGroupBy = new Label
            {
                Style = AppStyles.LabelPrimary,
                FontAttributes = FontAttributes.Bold,
                Text = AppResources.GroupBy,
                TextColor = Color.Black
            };

            var lblSortBy = new Label
            {
                Style = AppStyles.LabelPrimary,
                FontAttributes = FontAttributes.Bold,
                Text = AppResources.SortBy,
                TextColor = Color.Black
            };

            var lblShowDistinctMerchant = new Label
            {
                Margin = Device.RuntimePlatform == "iOS" ? new Thickness(-13, 0, 0, 0) : new Thickness(-6, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.GroupByMerchant,
                TextColor = Color.Black,
                GestureRecognizers = {
                    new TapGestureRecognizer {
                        // Tapping the label sends the negation of the current ShowDistinctOnly
                        // (false sends true), so it flips the grouping as if the box were clicked.
                        // It then raises PropertyChanged named ShowDistinctOnly on this overlay,
                        // not on the view model.
                        Command = new CoreCommand((obj) => {
                            VM.ToggleGroupByMerchantCommand.Execute(!VM.ShowDistinctOnly);
                            OnPropertyChanged(nameof(VM.ShowDistinctOnly));
                        }, () => { return true; })
                    }
                }
            };

            var chkShowDistinctMerchant = new CheckBox
            {
                Margin = new Thickness(0),
                Style = (Style)Application.Current.Resources["checkBoxPrimary"]
            };
            // The path is resolved against the overlay's binding context, so the box follows
            // ShowDistinctOnly only once that context exposes the property.
            chkShowDistinctMerchant.SetBinding(CheckBox.IsCheckedProperty, nameof(VM.ShowDistinctOnly));
            // CheckedChanged fires on any IsChecked change, including one pushed in by the
            // binding, and each time it re-executes the toggle command with the new value.
            chkShowDistinctMerchant.CheckedChanged += OnGrpCheckBoxCheckedChanged;

            if (Device.RuntimePlatform == "iOS")
            {
                // Enlarges the checkbox by 30% in both directions on iOS only.
                chkShowDistinctMerchant.ScaleX = 1.3;
                chkShowDistinctMerchant.ScaleY = 1.3;
            }

            var stackMerchant = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = {
                    chkShowDistinctMerchant,
                    lblShowDistinctMerchant,
                 }
            };

            var pvMerchant = new PancakeView
            {
                Margin = new Thickness(0, 0, 0, 20),
                Padding = new Thickness(0, 0, 3, 0),
                Content = stackMerchant,
                Style = (Style)Application.Current.Resources["card"]
            };
            pvMerchant.SetDynamicResource(PancakeView.BackgroundColorProperty, "lightColor");

            if (Device.RuntimePlatform == "iOS")
            {
                // On iOS the card gets 10 units of top padding, the row is shifted up by the same
                // 10, and the checkbox gains a 5-unit left margin, replacing the padding and
                // margin set above.
                pvMerchant.Padding = new Thickness(0, 10, 0, 0);
                chkShowDistinctMerchant.Margin = new Thickness(5, 0, 0, 0);
                stackMerchant.Margin = new Thickness(0, -10, 0, 0);
            }

            var radioGrp = new SfRadioGroup();
            radioGrp.CheckedChanged += HandleCheckChanged;
            // Creates one word-wrapping radio button per RadioOptions entry, in list order, so
            // each button's Text is exactly an option string.
            foreach (var option in VM.RadioOptions)
            {
                radioGrp.Children.Add(new SfRadioButton
                {
                    Text = option,
                    LineBreakMode = Syncfusion.XForms.Buttons.LineBreakMode.WordWrap,
                    Margin = new Thickness(8, 2, 5, 3),
                });
            }

            // The display width from DeviceDisplay picks the frame spacing below.
            var width = DeviceDisplay.MainDisplayInfo.Width;
            var pvRadio = new PancakeView
            {
                Margin = new Thickness(0, 0, 0, 5),
                Content = radioGrp,
                Style = (Style)Application.Current.Resources["card"]
            };
            pvRadio.SetDynamicResource(PancakeView.BackgroundColorProperty, "lightColor");

            var stack = new StackLayout
            {
                Spacing = 7,
                Children = {
                    lblGroupBy,
                    pvMerchant,
                    lblSortBy,
                    pvRadio
                }
            };

            // Widths above 800 get a margin of 30 and padding of 15. For example, a width of 1080
            // gives 30 and 15, while 720 gives 20 and 8.
            var frame = new Frame
            {
                BackgroundColor = AppStyles.backGroundColorPrimary,
                CornerRadius = 8,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = width > 800 ? new Thickness(30) : new Thickness(20),
                Padding = width > 800 ? new Thickness(15) : new Thickness(8),
                Content = stack
            };

            // An alpha of 200 out of 255 makes the backdrop partly see-through. Its tap recognizer
            // sets DisplaySortOverlay to false.
            Content = new StackLayout
            {
                BackgroundColor = Color.FromRgba(44, 37, 37, 200),
                Children = {
                    frame,
                },
                GestureRecognizers = {
                    new TapGestureRecognizer {
                        Command = new CoreCommand((obj) => { VM.DisplaySortOverlay = false; }, () => { return true; })
                    }
                }
            };
        }

        private void HandleCheckChanged(object sender, Syncfusion.XForms.Buttons.CheckedChangedEventArgs e)
        {
            // CurrentItem is the newly checked button. Its text is passed as the SortFilterCommand
            // parameter, which works because button texts come straight from RadioOptions.
            var selectedButton = e.CurrentItem as SfRadioButton;

            VM.SortFilterCommand.Execute(selectedButton.Text);
        }

        private void OnGrpCheckBoxCheckedChanged(object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            // Passes the checkbox's new checked value directly to ToggleGroupByMerchantCommand.
            VM.ToggleGroupByMerchantCommand.Execute(e.Value);
        }
    }
}
