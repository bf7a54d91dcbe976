/*
 * Duration periods: lifetime, weekly, monthly, or annual.
 */
namespace CardManager.Models
{
    public enum DurationEnum
    {
        Lifetime,
        Weekly,
        Monthly,
        Annual
    }
}
