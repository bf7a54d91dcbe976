/*
 * Card sort orders: alphabetical in either direction, or by expiration in either direction.
 */
namespace CardManager.Config
{
    public enum SortOptionsEnum
    {
        AlphabeticallyA_Z,
        AlphabeticallyZ_A,
        ExpirationNowToNever,
        ExpirationNeverToNow
    }
}
