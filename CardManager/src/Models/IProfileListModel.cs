namespace CardManager.Models
{
    /// <summary>
    /// Marks the records that are kept per signed-in profile.
    /// </summary>
    public interface IProfileListModel
    {
    }
}
