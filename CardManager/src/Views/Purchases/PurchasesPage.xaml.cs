/*
 * Page code-behind that loads its XAML layout when constructed and relays appearance events.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

using CardManager.ViewModels;

#pragma warning disable 4014

namespace CardManager.Views.Purchases
{
	public partial class PurchasesPage : Xamarin.Forms.CommonCore.CoreAbsoluteLayoutPage<PurchasesViewModel>
	{
		public PurchasesPage()
		{
			InitializeComponent();

		}

		protected override void OnAppearing()
        {
            base.OnAppearing();

			// Called after the base handler, so base appearance work runs first.
			VM.OnAppearing();
        }


    }
}
