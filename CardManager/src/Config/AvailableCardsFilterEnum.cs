/*
 * Two filter choices for listing cards: only active ones, or only completed ones.
 */
namespace CardManager.Config
{
    public enum AvailableCardsFilterEnum
    {
        ShowActiveOnly,
        ShowCompletedOnly
    }
}
