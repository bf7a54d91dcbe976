using System.Threading.Tasks;

namespace CardManager.Dependencies
{
    /// <summary>
    /// Provides functionality to request users for 
    /// authorization to access app-related data that can be used for tracking the user or the device.
    /// </summary>
    public interface IAppTracking
    {
        /// <summary>
        /// Returns the users tracking authorization status.
        /// </summary>
        /// <returns>true when the user has autherized tracking.</returns>
        Task<bool> IsAuthorized();

        /// <summary>
        /// Displays the app tracking dialog on the screen and request the user for approval.
        /// </summary>
        /// <returns>true click of yes button.</returns>
        Task<bool> RequestAuthorizationAsync();
    }
}
