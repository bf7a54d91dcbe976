/*
 * Purchase states with explicit int values 0 to 3. Pending is 0, so it is the default.
 */
namespace CardManager.Models
{
    public enum PurchaseState : int
    {
        Pending = 0,

        Purchased = 1,

        Resubscribed = 2,

        Other = 3
    }
}
