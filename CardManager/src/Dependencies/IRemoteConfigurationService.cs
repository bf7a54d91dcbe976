/*
 * Remote configuration: set local defaults, fetch and activate server values, then read typed
 * values by key.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CardManager.Dependencies
{
    public interface IRemoteConfigurationService
    {
        Task SetDefaultsAsync(Dictionary<object, object> dictionary);
        Task FetchAndActivateAsync();
        Task<TInput> GetAsync<TInput>(string key);
    }
}
