/*
 * Shows an FAQ list bound to a shared view model; tapping an expander scrolls the list so that
 * question's row sits at the top, without animation.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.UI.Views;
using System.Threading.Tasks;

namespace CardManager.Views.OnBoarding
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FAQPage : ContentPage
	{
		public FAQPage ()
		{
			InitializeComponent ();
			BindingContext = CardManager.DataService.FAQDataService.Instance.FAQViewModel;
		}

		void OnExpanderTapped(object sender, EventArgs e)
		{
			Expander expander = (Expander) sender;
			// The row index is taken from the displayed items, so it follows any sorting or
			// filtering.
			var itemIndex = Questions.DataSource.DisplayItems.IndexOf(expander.BindingContext);

			Device.BeginInvokeOnMainThread(async () =>
			{
				// The awaited 200 ms pause does not block the main thread and delays the scroll
				// until after the tap has been handled.
				await Task.Delay(200);
				Questions.LayoutManager.ScrollToRowIndex(itemIndex, Syncfusion.ListView.XForms.ScrollToPosition.Start, false);
			});
		}
	}
}
