/*
 * Shows a card's balance history page with an Edit/Done pair in the shell title bar. Edit sets the
 * view model's IsBalanceDoneVisible flag, while Done clears it and pops the page, as Done_Clicked
 * also does. Button visibility follows one-way bindings to IsEditBalanceVisible and
 * IsBalanceDoneVisible, and OnAppearing clears the Done flag each time the page shows.
 */
using System;
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using Xamarin.Forms;
using CardManager.Views;
using Xamarin.Forms.CommonCore;
using CardManager.Extensions;

namespace CardManager.Views.Cards.DisplayPages
{
    public partial class BalanceHistoryPage : CorePage<CardManager.ViewModels.DisplayCardViewModel>
    {
        public BalanceHistoryPage()
        {
            InitializeComponent();

            var EditToolBarButton = new Button {
                BackgroundColor = Color.Transparent,
                Text = AppResources.Edit,
                TextColor = Color.White,
                Padding = new Thickness(0, 0, 5, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Command = new Command(() => {
                    // Only raises the Done flag; this handler does not change IsEditBalanceVisible
                    // itself.
                    VM.IsBalanceDoneVisible = true;
                })};
            EditToolBarButton.SetBinding(IsVisibleProperty, new Binding("IsEditBalanceVisible", BindingMode.OneWay));

            var DoneToolBarButton = new Button {
                BackgroundColor = Color.Transparent,
                Text = AppResources.Done,
                TextColor = Color.White,
                Padding = new Thickness(0, 0, 5, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Command = new Command(() => {
                    // The flag is cleared before popping so it does not stay set on the view
                    // model.
                    VM.IsBalanceDoneVisible = false;
                    AppExtensions.PopPage();
                })};
            DoneToolBarButton.SetBinding(IsVisibleProperty, new Binding("IsBalanceDoneVisible", BindingMode.OneWay));

            Grid titleView = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
            };
            // Both buttons get the same placement arguments, so they share one spot and their
            // bound visibility decides which one shows.
            titleView.AddChild(EditToolBarButton, 0, 1, 1, 1);
            titleView.AddChild(DoneToolBarButton, 0, 1, 1, 1);
            Shell.SetTitleView(this, titleView);
        }

        void Done_Clicked(object sender, EventArgs e)
        {
            // Unlike the Done command, this checks for a missing view model, but it pops the page
            // either way.
            if(VM != null)
                VM.IsBalanceDoneVisible = false;
            AppExtensions.PopPage();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if(VM != null)
                VM.IsBalanceDoneVisible = false;
        }
    }
}
