using CardManager.ViewModels;
using Xamarin.Forms.CommonCore;
using Xamarin.Forms.Xaml;

namespace CardManager
{
    /// <summary>
    /// Records an amount spent on the card being edited and lowers its balance.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateBalancePage : CorePage<AddEditCardViewModel>
    {
        public UpdateBalancePage()
        {
            InitializeComponent();
        }
    }
}
