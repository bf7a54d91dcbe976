/*
 * Page code-behind that loads its XAML layout with a custom navigation bar and, each time it
 * appears, restores the stored screen brightness before asking VM to display content.
 */
using CardManager.Config;
using CardManager.ViewModels;
using Xamarin.Forms;

namespace CardManager.Views.FileServices
{
    public partial class BackupOptionsPage
    {

        public BackupOptionsPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the page's generated layout exists before the
            // Shell title view is set.
            Shell.SetTitleView(this, new CustomControls.NavBar());
            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SystemServices.ChangeBrightness(AppData.PreviousBrightness);
            VM.DisplayContent();
        }
    }
}
