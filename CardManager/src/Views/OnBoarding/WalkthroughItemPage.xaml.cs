/*
 * A content view whose layout comes from its compiled XAML, with all members kept from linker
 * removal.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CardManager.Views.OnBoarding
{
    [Preserve(AllMembers = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WalkthroughItemPage : ContentView
    {
        public WalkthroughItemPage()
        {
            // Builds the child elements declared in the XAML and assigns them to this view.
            InitializeComponent();
        }
    }
}
