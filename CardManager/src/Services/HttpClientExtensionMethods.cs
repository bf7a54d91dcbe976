/*
 * Helper extensions for REST calls: attaching the authentication header and extra headers to a
 * request, recording failed responses in the local log store, and reading one string field from a
 * JSON object. Response logging is capped. Once more than 20 log entries exist, it sets the
 * app-wide StopLogging flag, clears the logs and records nothing further while that flag stays
 * set.
 */
using CardManager.Config;
using CardManager.Database;
using CardManager.Extensions;
using CardManager.Features.LogOn;
using CardManager.Services;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using CardManager.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Essentials;
using Plugin.CurrentActivity;

namespace CardManager.Services
{
    public static class HttpClientExtensionMethods
    {
        /// <summary>
        /// Does nothing when requireToken is false; otherwise the authentication service singleton
        /// edits the message.
        /// </summary>
        public static async Task AddAuthenticationHeader(this HttpRequestMessage message, bool requireToken)
        {
            if (requireToken)
            {
                await B2CAuthenticationService.Instance.AddAuthenticationHeader(message);
            }
        }
        
        /// <summary>
        /// Headers.Add validates its input and throws for malformed values or for content headers
        /// such as Content-Type. The request methods catch that throw and report it through
        /// CurrentException.
        /// </summary>
        public static void AddOptionalHeader(this HttpRequestMessage message, string headerName, string value)
        {
            message.Headers.Add(headerName, value);
        }
        
        public static async Task LogUnsuccessfulResponseAsync(this HttpResponseMessage response)
        {
            try
            {
                if (response.IsSuccessStatusCode)
                    return;

                Exception exception = new Exception("Rest Service Error Response", new Exception($"Content: {response.Content}, {Environment.NewLine}" +
                    $"Reason Phrase: {response.ReasonPhrase}, {Environment.NewLine}" +
                    $"Request Message: {response.RequestMessage?.Method} {response.RequestMessage?.RequestUri} ,{Environment.NewLine} " +
                    $"Status Code: {response.StatusCode}"))
                { Source = "IsReponseMessageError" };

                if (AppData.AppHistory.StopLogging)
                    return;

                // Example: with 21 stored logs the count exceeds 20, so the table is emptied and
                // later calls return early instead of adding entries.
                var logs = await DbManager.Instance.GetAllLogs();
                if (logs != null && logs.Count > 20)
                {
                    AppData.AppHistory.StopLogging = true;
                    await CardManager.Database.DbManager.Instance.DeleteAllLogs();
                    return;
                }

                // The write is not awaited here. The surrounding catch keeps any exception thrown
                // while building or checking the log from escaping to the request method.
                DbManager.Instance.LogAsync(exception, true).Forget();

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Expects a flat JSON object. Nested objects or arrays, invalid or null input, and a
        /// missing key all return null.
        /// </summary>
        public static string JsonReturnFieldValue(this string json, string key)
        {
            try
            {
                Dictionary<string, string> fields = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                return fields.ContainsKey(key) ? fields[key] : null;
            }
            catch (Exception)
            {
                return null;
            }

        }

    }
}
