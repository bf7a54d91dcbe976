using CardManager.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xamarin.Forms.Xaml;

namespace CardManager.Views.Cards.DisplayPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayCardPage : CoreAbsoluteLayoutPage<DisplayCardViewModel>
    {
    }
}
