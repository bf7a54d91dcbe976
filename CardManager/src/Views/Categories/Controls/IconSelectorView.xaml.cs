/*
 * Sets the selected card type's icon from the tapped image button's bound string, then runs an
 * optional callback.
 */
using CardManager.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CardManager.Views.Categories.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IconSelectorView : ContentView
    {
        /// <summary>
        /// Invoked after the icon is stored; left null, nothing is notified.
        /// </summary>
        public Action callBack;
        public IconSelectorView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        public void ImageButtonClicked(object sender, EventArgs e)
        {
            // Precondition: the view's BindingContext must be an EditCategoriesViewModel, or the
            // cast throws.
            var viewModel = (EditCategoriesViewModel)BindingContext;
            viewModel.SelectedCardType.IconString = (string)((ImageButton)sender).BindingContext;
            callBack?.Invoke();
        }
    }
}
