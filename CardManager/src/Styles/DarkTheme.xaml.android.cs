/*
 * Builds the dark theme resource dictionary from its XAML definition.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CardManager.Styles
{
	public partial class DarkTheme : global::Xamarin.Forms.ResourceDictionary
	{
		public DarkTheme ()
		{
			this.InitializeComponent ();
		}
	}
}
