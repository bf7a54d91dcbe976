/*
 * Code-behind for a XAML-defined pass panel, which takes its binding context from the caller and
 * then builds its compiled layout.
 */
using CardManager.CustomControls;
using CardManager.Standard.Resx;
using CardManager.Views.Cards.AddEditPages.Controls;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CardManager.Views.Cards.AddEditPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddEditPassPanel : AddEditPassBase
	{
		public AddEditPassPanel(object bindingContext)
		{
			// Set before InitializeComponent, so elements built from the XAML inherit this context
			// as they are created.
			BindingContext = bindingContext;
			InitializeComponent();
		}
	}
}
