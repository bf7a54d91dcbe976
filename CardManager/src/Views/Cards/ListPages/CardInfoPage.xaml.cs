/*
 * Shows a read-only detail view of VM.DisplayedCard. Six caption and value label pairs are laid
 * out in a two-column grid inside a themed card. An Edit button sits in the Shell title view, a
 * Transactions button opens BalanceHistoryPage, and a banner ad sits at the bottom. Every value
 * binding uses a path starting at DisplayedCard, so it resolves against a binding context that
 * exposes that property. Colors come from dynamic resources, so they follow changes to the
 * "darkColor", "lightColor", "statusBarColor" and "backGroundColorPrimary" resource entries. Each
 * time the page appears, it records itself as the view model's source page.
 */
using CardManager.Config;
using CardManager.Database;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.Standard.Resx;
using CardManager.Views.Cards.DisplayPages;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xamarin.Forms.PancakeView;
using MarcTron.Plugin.Controls;

namespace CardManager.Views.Cards.ListPages
{
    public class CardInfoPage : CorePage<ViewModels.DisplayCardViewModel>
    {
        /// <summary>
        /// Returns DbManager.Instance on every read. It is used only once, when the constructor
        /// decides the Transactions button's visibility.
        /// </summary>
        public DbManager Db => DbManager.Instance;

        public CardInfoPage() : base()
        {
            // A dynamic resource rather than a fixed color, so the background updates when the
            // "statusBarColor" entry is replaced.
            this.SetDynamicResource(BackgroundColorProperty, "statusBarColor");
            Title = AppResources.Information;

            var lblMerchant = new Label
            {
                Style = AppStyles.LabelPrimaryTruncate,
                Text = AppResources.Merchant,
            };
            lblMerchant.SetDynamicResource(Label.TextColorProperty, "darkColor");

            var lblMerchantValue = new Label
            {
                Style = AppStyles.LabelPrimary,
            };
            lblMerchantValue.SetDynamicResource(Label.TextColorProperty, "darkColor");
            // FormattedMerchant is read from DisplayedCard, and the label refreshes when
            // DisplayedCard or that property raises a change.
            lblMerchantValue.SetBinding(Label.TextProperty, $"{nameof(VM.DisplayedCard)}.{nameof(VM.DisplayedCard.FormattedMerchant)}");

            var lblCardNumber = new Label
            {
                Style = AppStyles.LabelPrimaryTruncate,
                Text = AppResources.CardNumber,
            };
            lblCardNumber.SetDynamicResource(Label.TextColorProperty, "darkColor");
            // This binding replaces the static CardNumber caption, so the label shows
            // CardNumberStoreCardPlaceHolder once the binding resolves.
            lblCardNumber.SetBinding(Label.TextProperty, $"{nameof(VM.DisplayedCard)}.{nameof(VM.DisplayedCard.CardNumberStoreCardPlaceHolder)}");

            var lblCardNumberValue = new Label
            {
                Style = AppStyles.LabelPrimary,
            };
            lblCardNumberValue.SetDynamicResource(Label.TextColorProperty, "darkColor");
            lblCardNumberValue.SetBinding(Label.TextProperty, $"{nameof(VM.DisplayedCard)}.{nameof(VM.DisplayedCard.CardNumber)}");

            var lblPin = new Label
            {
                Style = AppStyles.LabelPrimaryTruncate,
                Text = AppResources.Pin,
            };
            lblPin.SetDynamicResource(Label.TextColorProperty, "darkColor");
            // As with the card number caption, this binding supersedes the static Pin text, so the
            // caption shows PinPlaceHolder once it resolves.
            lblPin.SetBinding(Label.TextProperty, $"{nameof(VM.DisplayedCard)}.{nameof(VM.DisplayedCard.PinPlaceHolder)}");

            var lblPinValue = new Label
            {
                Style = AppStyles.LabelPrimary,
            };
            lblPinValue.SetDynamicResource(Label.TextColorProperty, "darkColor");
            // The raw Pin value sits next to its placeholder-driven caption in the same row.
            lblPinValue.SetBinding(Label.TextProperty, $"{nameof(VM.DisplayedCard)}.{nameof(VM.DisplayedCard.Pin)}");

            var lblBalance = new Label
            {
                Style = AppStyles.LabelPrimaryTruncate,
                Text = AppResources.Balance,
            };
            lblBalance.SetDynamicResource(Label.TextColorProperty, "darkColor");

            var lblBalanceValue = new Label
            {
                Style = AppStyles.LabelPrimaryTruncate,
            };
            lblBalanceValue.SetDynamicResource(Label.TextColorProperty, "darkColor");
            // The balance value uses the truncating style, unlike the other values, so a long
            // balance string stays on one line.
            lblBalanceValue.SetBinding(Label.TextProperty, $"{nameof(VM.DisplayedCard)}.{nameof(VM.DisplayedCard.FormattedBalance)}");

            var lblNotes = new Label
            {
                Style = AppStyles.LabelPrimary,
                VerticalTextAlignment = TextAlignment.Start,
                Text = AppResources.Notes,
            };
            lblNotes.SetDynamicResource(Label.TextColorProperty, "darkColor");

            var lblNotesValue = new Label
            {
                Style = AppStyles.LabelPrimary,
            };
            lblNotesValue.SetDynamicResource(Label.TextColorProperty, "darkColor");
            lblNotesValue.SetBinding(Label.TextProperty, $"{nameof(VM.DisplayedCard)}.{nameof(VM.DisplayedCard.Notes)}");

            var lblExpirationDate = new Label
            {
                Style = AppStyles.LabelPrimaryTruncate,
                VerticalTextAlignment = TextAlignment.Start,
                Text = AppResources.ExpirationDate,
            };
            lblExpirationDate.SetDynamicResource(Label.TextColorProperty, "darkColor");

            var lblExpirationDateValue = new Label
            {
                Style = AppStyles.LabelPrimary,
            };
            lblExpirationDateValue.SetDynamicResource(Label.TextColorProperty, "darkColor");
            lblExpirationDateValue.SetBinding(Label.TextProperty, $"{nameof(VM.DisplayedCard)}.{nameof(VM.DisplayedCard.FormattedExpirationDate)}");

            var btnEdit = new Button
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                Padding = new Thickness(0, 0, 5, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Text = AppResources.Edit,
                AutomationId = "btnEdit",
                Command = VM.EditCardCommand
            };
            // The edit command receives the card's CardTypeId as its parameter, and the parameter
            // follows DisplayedCard as it changes.
            btnEdit.SetBinding(Button.CommandParameterProperty, $"{nameof(VM.DisplayedCard)}.{nameof(VM.DisplayedCard.CardTypeId)}");
            // InvertBoolConverter makes Edit visible only while IsCompleted is false. A completed
            // card hides the button.
            btnEdit.SetBinding(IsVisibleProperty, $"{nameof(VM.DisplayedCard)}.{nameof(VM.DisplayedCard.IsCompleted)}",
                converter: new InvertBoolConverter());

            // Places the Edit button in the Shell navigation bar instead of the page body.
            Shell.SetTitleView(this, new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    btnEdit,
                }
            });

            var btnHistory = new Button
            {
                Style = (Style)Application.Current.Resources["buttonPrimary"],
                Text = AppResources.Transactions,
                IsVisible = Db?.CurrentBackupStrategy != BackupStrategyEnum.ServerBackup,
                AutomationId = "btnHistory",
                Command = new Command(async () => await AppExtensions.PopToOrCreateAsync<BalanceHistoryPage>(false))
            };

            var gridButton = new Grid { Margin = new Thickness(30, 0) };
            gridButton.Children.Add(btnHistory);
            // The wrapper grid is bound to DisplayBalanceHistory, so the Transactions button shows
            // only when this binding is true and the button's own IsVisible is also true.
            gridButton.SetBinding(IsVisibleProperty, $"{nameof(VM.DisplayBalanceHistory)}");

            // There are six auto-height rows, one per caption and value pair, and two equal star
            // columns that split the width evenly.
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                RowSpacing = 10,
                ColumnSpacing = 20,
                Margin = 30,
                MinimumWidthRequest = 200,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                }
            };
            // Each caption and its value share a row index, from merchant at 0 through expiration
            // date at 5. Values are added with a second argument of 1.
            grid.AddChild(lblMerchant, 0);
            grid.AddChild(lblMerchantValue, 0, 1);
            grid.AddChild(lblCardNumber, 1);
            grid.AddChild(lblCardNumberValue, 1, 1);
            grid.AddChild(lblPin, 2);
            grid.AddChild(lblPinValue, 2, 1);
            grid.AddChild(lblBalance, 3);
            grid.AddChild(lblBalanceValue, 3, 1);
            grid.AddChild(lblNotes, 4);
            grid.AddChild(lblNotesValue, 4, 1);
            grid.AddChild(lblExpirationDate, 5);
            grid.AddChild(lblExpirationDateValue, 5, 1);

            var pv = new PancakeView
            {
                Margin = 20,
                Content = grid,
                Style = (Style)Application.Current.Resources["card"]
            };
            pv.SetDynamicResource(PancakeView.BackgroundColorProperty, "lightColor");

            // EndAndExpand pushes the banner to the bottom of the page's stack. Its visibility is
            // the inverse of ShouldHideBannerAds.
            var adView = new MTAdView { VerticalOptions = LayoutOptions.EndAndExpand };
            adView.SetBinding(IsVisibleProperty, $"{nameof(VM.ShouldHideBannerAds)}", converter: new InvertBoolConverter());

            var stackLayout = new StackLayout
            {
                Children = { pv, gridButton, adView }
            };
            stackLayout.SetDynamicResource(BackgroundColorProperty, "backGroundColorPrimary");
            Content = stackLayout;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs after the base call on every appearance, so SourcePage is CardInfoPage again
            // whenever this page returns to the screen.
            VM.SourcePage = SourceEnum.CardInfoPage;
        }
    }
}
