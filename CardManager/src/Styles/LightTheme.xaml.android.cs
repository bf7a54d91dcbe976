/*
 * Builds the light theme resource dictionary from its XAML definition.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CardManager.Styles
{
	public partial class LightTheme : global::Xamarin.Forms.ResourceDictionary
	{
		public LightTheme ()
		{
			this.InitializeComponent ();
		}
	}
}
