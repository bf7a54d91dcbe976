/*
 * Constructs the purchases page, whose base class is typed to PurchasesViewModel; the constructor
 * only loads the page's compiled XAML markup.
 */
using AiForms.Effects;
using CardManager.Components;
using CardManager.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xamarin.Forms.Xaml;

namespace CardManager.Views.Purchases
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchasesPage : CoreAbsoluteLayoutPage<PurchasesViewModel>
    {
        public PurchasesPage()
        {
            // Builds the elements declared in XAML; named elements stay null until this runs.
            this.InitializeComponent();
        }
    }
}
