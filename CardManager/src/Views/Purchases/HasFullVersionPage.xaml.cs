using CardManager.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CardManager.Views.Purchases
{
    /// <summary>
    /// Page for users who own the full version, with a support contact link and debug reset buttons
    /// </summary>
    public partial class HasFullVersionPage : CorePage<NamiLinkedPaywallViewModel>
    {
        public HasFullVersionPage()
        {
            // Builds the controls declared in this page's XAML; named elements stay null until it
            // runs.
            InitializeComponent();
        }
    }
}
