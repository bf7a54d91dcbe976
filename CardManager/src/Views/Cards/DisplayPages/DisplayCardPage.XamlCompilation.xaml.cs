using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.CommonCore;
using CardManager.Models;
using CardManager.ViewModels;

namespace CardManager.Views.Cards.DisplayPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayCardPage : CoreAbsoluteLayoutPage<DisplayCardViewModel>
    {
    }
}
