/*
 * Sends POST requests with no body, relative to GlobalData.domainUrl, and deserialises the JSON
 * reply into T. One HttpClient is created on the first call with cookies on and a JSON Accept
 * header. It is reused for every later call, so cookies carry over between requests.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace Update.Common
{
    class HttpHelper
    {
        private static HttpClient httpClient;

        public static T Post<T>(string url)
        {
            if (httpClient == null)
            {
                var handler = new HttpClientHandler()
                {
                    UseCookies = true,
                };
                httpClient = new HttpClient(handler)
                {
                    BaseAddress = new Uri(GlobalData.domainUrl),
                };
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            }

            HttpResponseMessage resp = httpClient.PostAsync(url, null).Result;

            var respBody = resp.Content.ReadAsStringAsync().Result;
            return JsonConvert.DeserializeObject<T>(respBody);
                

        }
    }
}
