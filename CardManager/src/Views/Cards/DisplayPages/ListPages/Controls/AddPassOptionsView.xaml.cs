/*
 * Each click handler runs the optional callback, then executes the view model's add-pass command
 * with a store-card or generic pass type.
 */
using System;
using static Cm.Common.CardServices;
using CardManager.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CardManager.Views.Cards.DisplayPages.ListPages.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddPassOptionsView : ContentView
    {
        /// <summary>
        /// Optional hook invoked before the command runs; if it is null, the handlers skip it.
        /// </summary>
        public Action callBack;
        public AddPassOptionsView()
        {
            InitializeComponent();
        }

        public void AddStoreCardClicked(object sender, EventArgs args)
        {
            // BindingContext must be a CardsViewModel, or the cast throws.
            callBack?.Invoke();
            ((CardsViewModel)BindingContext).AddPassCommand.Execute(PassType.StoreCard);
        }

        public void AddGenericClicked(object sender, EventArgs args)
        {
            callBack?.Invoke();
            ((CardsViewModel)BindingContext).AddPassCommand.Execute(PassType.Generic);
        }
    }
}
