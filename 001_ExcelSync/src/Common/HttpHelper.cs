/*
 * Sends POST requests to the server at GlobalData.domainUrl and turns the JSON replies into typed
 * objects, blocking the caller until each reply arrives. The two Post overloads share one lazily
 * built HttpClient that keeps cookies between calls, and they send either form fields or an empty
 * body. PostAsync uses Flurl to send a JSON body and parses the reply as ResData.
 */
using ExcelSync.Models;

using Flurl.Http;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace ExcelSync.Common
{
    internal class HttpHelper
    {
        /// <summary>
        /// Created on the first Post call and then reused, so its BaseAddress stays at the
        /// domainUrl seen at that moment; later changes to domainUrl do not reach Post.
        /// </summary>
        private static HttpClient httpClient;

        public static T Post<T>(string url, KeyValuePair<string, string>[] data)
        {
            if (httpClient == null)
            {
                HttpClientHandler handler = new HttpClientHandler()
                {
                    UseCookies = true,
                };
                httpClient = new HttpClient(handler);
                httpClient.BaseAddress = new Uri(GlobalData.domainUrl);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));//ACCEPT header
            }
            var content = new FormUrlEncodedContent(data);
            // Result blocks the calling thread, and network errors reach the caller as
            // AggregateException because neither Post overload catches them; the status code is
            // not examined, so whatever body comes back goes to the JSON parser.
            HttpResponseMessage response = httpClient.PostAsync(url, content).Result;
            var responseString = response.Content.ReadAsStringAsync().Result;
            return JsonConvert.DeserializeObject<T>(responseString);
        }
        public static T Post<T>(string url)
        {
            if (httpClient == null)
            {
                HttpClientHandler handler = new HttpClientHandler()
                {
                    UseCookies = true,
                };
                httpClient = new HttpClient(handler);
                httpClient.BaseAddress = new Uri(GlobalData.domainUrl);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));//ACCEPT header
            }
            HttpResponseMessage response = httpClient.PostAsync(url, null).Result;
            var responseString = response.Content.ReadAsStringAsync().Result;
            return JsonConvert.DeserializeObject<T>(responseString);
        }
        /// <summary>
        /// Waits on the Flurl task and returns the parsed ResData synchronously; any exception,
        /// including a null loginUser or a timeout, is logged and becomes a null return.
        /// </summary>
        public static ResData<T> PostAsync<T>(string url, object parms = null)
        {
            try
            {
                if (!string.IsNullOrEmpty(GlobalData.loginUser.token))
                {
                    // Only this branch sets a ten-second timeout and the Satoken header; without a
                    // token the request uses Flurl's default timeout.
                    var task = (GlobalData.domainUrl + url).WithTimeout(10)
                                         .WithHeader("Satoken", GlobalData.loginUser.token)
                                         .PostJsonAsync(parms).ReceiveString();
                    string res = task.Result;
                    return JsonConvert.DeserializeObject<ResData<T>>(res);
                }
                else
                {
                    var task = (GlobalData.domainUrl + url).PostJsonAsync(
                    parms).ReceiveString();
                    string res = task.Result;
                    return JsonConvert.DeserializeObject<ResData<T>>(res);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
    }

}
