/*
 * Records whether one product id has been purchased.
 */
using CardManager.Models.Base;

namespace CardManager.Models
{
    public class PurchaseModel
    {
        public string ProductId { get; set; }
        public bool IsPurchased { get; set; }
    }
}
