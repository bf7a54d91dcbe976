/*
 * Sends an HTTP GET request and reads the response body as a JSON array of T objects. Each call
 * creates its own HttpClient.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ShoppingCarts.Helpers
{
    public class HttpManager
    {
        public HttpManager()
        {
        }

        public async Task<List<T>> GetAsync<T>(string requestUrl) where T : class
        {
            var httpClient = new HttpClient();
            var response = await httpClient.GetAsync(requestUrl);
            var content = await response.Content.ReadAsStringAsync();
            // The body is parsed whatever the status code. An empty body gives null.
            return JsonConvert.DeserializeObject<List<T>>(content);
        }
    }
}
