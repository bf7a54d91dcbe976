/*
 * Code-behind for a XAML-defined view whose constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CardManager.Views.Cards.AddEditPages
{
    public partial class BoardingPassPanel : ContentView
    {
        public BoardingPassPanel()
        {
            InitializeComponent();
        }
    }
}
