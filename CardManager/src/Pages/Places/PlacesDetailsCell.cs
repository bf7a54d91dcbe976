/*
 * Shows one place prediction in a list row: a padded label bound one-way to the row item's
 * Description.
 */
using CardManager;
using CardManager.ViewModels;
using Xamarin.Forms;

namespace CardManager.Pages.Places
{
	public class PlacesDetailsCell : ViewCell
	{
		public PlacesDetailsCell ()
		{
			// Label
			var label = new Label {
				Style = AppStyles.CelllabelPrimary
			};
			label.SetBinding (Label.TextProperty, new Binding ("Description", BindingMode.OneWay));

			// view
			View = new ContentView {
				Content = label,
				Padding = 10
			};
		}

	}
}
