/*
 * Gives the cards page a parameterless constructor that loads its XAML-defined layout.
 */
using CardManager.Models;
using CardManager.ViewModels;
using Xamarin.Forms;

namespace CardManager.Views.Cards.DisplayPages.ListPages
{
    public partial class CardsPage
    {
        public CardsPage()
        {
            // Builds the XAML controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
