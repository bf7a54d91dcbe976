/*
 * Grid-derived view whose content comes from its XAML markup, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CardManager.Views.Cards.DisplayPages.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardDetailView : Grid
    {
        public CardDetailView()
        {
            // Creates the children declared in the XAML for this grid.
            InitializeComponent();
        }
    }
}
