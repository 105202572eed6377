/*
 * Sends an Overpass query as a form field named "data" to the HttpClient's base address,
 * deserializes the JSON reply into the requested type, and wraps any failure in
 * OverpassApiClientException.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Zalnetec.Overpass
{
    public sealed class OverpassApiClient
    {
        private readonly HttpClient _httpClient;

        public Uri ApiUrl => _httpClient.BaseAddress;

        public OverpassApiClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<T> GetQueryResult<T>(string query)
        {
            var content = new FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string> { {"data", query} });

            try
            {
                // An empty relative URI posts to BaseAddress itself, so the injected client must
                // have BaseAddress set.
                var response = await _httpClient.PostAsync(string.Empty, content);
                var responseContent = await response.Content.ReadAsStringAsync();
                if(!response.IsSuccessStatusCode)
                {
                    throw new OverpassApiClientException(responseContent);
                }

                return JsonConvert.DeserializeObject<T>(responseContent);
            }
            catch (Exception exception)
            {
                // The exception thrown for a non-success status is caught here too and wrapped
                // again, so its message carries the response body after the address prefix.
                throw new OverpassApiClientException($"Failed to query the Overpass API at {_httpClient.BaseAddress}: {exception.Message}", exception);
            }
        }
    }
}
