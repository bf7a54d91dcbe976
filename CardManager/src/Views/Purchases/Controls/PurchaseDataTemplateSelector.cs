/*
 * Picks a list cell template, giving the last product of the container's bound purchases view
 * model its own template.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CardManager.Views.Purchases.Controls
{
    public class PurchaseDataTemplateSelector : DataTemplateSelector
    {
        private List<Models.InAppBillingProductModel> _products;

        public DataTemplate NormalTemplate { get; set; }

        public DataTemplate LastCellTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var viewModel = (ViewModels.PurchasesViewModel)container?.BindingContext;
            // Compares by reference; without a view model or products the right side is null, so
            // every non-null item gets NormalTemplate.
            if (item != viewModel?.Products?.LastOrDefault())
            {
                return NormalTemplate;
            }
            return LastCellTemplate;
        }
    }
}
