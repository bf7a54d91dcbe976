using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CardManager.Dependencies
{
    /// <summary>
    /// Place lookup using the device's map services.
    /// </summary>
    public interface IMapFunctions
    {
        /// <summary>
        /// Searches the specified query for a merchat location
        /// </summary>
        Task<Placemark> SearchByMerchantLocation(string query, double latitude, double longitude);
    }
}
