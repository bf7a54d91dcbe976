/*
 * Code-behind for a Xamarin.Forms view whose content is built from its XAML markup on
 * construction.
 */
namespace CardManager.Views.Cards.AddEditPages.Controls {
    public partial class BarcodeImageControls : global::Xamarin.Forms.ContentView {

        public BarcodeImageControls() {
            this.InitializeComponent();
        }
    }
}
