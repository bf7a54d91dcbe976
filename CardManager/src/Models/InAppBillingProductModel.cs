/*
 * Extends the billing plugin's product with image, text, duration and free-days fields for display
 * in a product list.
 */
using Plugin.InAppBilling;

namespace CardManager.Models
{
    public class InAppBillingProductModel : InAppBillingProduct
    {
        public string ProductImage { get; set; }
        public bool IsLastItem { get; set; }
        public string SubText { get; set; }
        public string InfoText { get; set; }
        public DurationEnum Duration { get; set; }
        public string LocalizedDuration { get; set; }
        public string FreeDays { get; set; }
        public string DisplayText { get; set; }
    }
}
