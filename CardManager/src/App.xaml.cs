using Xamarin.Forms;

namespace CardManager;

public partial class App : Application
{
}
