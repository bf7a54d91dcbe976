/*
 * Wraps HttpClient for the app's REST API. Each Get, Post, Put and Delete builds a new client from
 * static settings, adds bearer and optional headers, sends the request, logs non-success responses
 * and deserializes the JSON body into T. These methods do not throw to callers: failures are
 * stored in CurrentException and the method returns null, or an unsuccessful ResponseModel for
 * PostFormUrlEncoded. Callers must therefore check that property after a null result. The base
 * address is built once and cached in a static field, so the server, path, scheme and port must be
 * set before any instance sends its first request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using CardManager.Database;
using CardManager.Features.LogOn;
using CardManager.Models;
using Cm.Common;
using Newtonsoft.Json;

namespace CardManager.Services
{
    public class RestService
    {
        #region properties

        /// <summary>
        /// Per-instance token, read by GetWebClient and by GetClient when a token is required.
        /// </summary>
        AuthenticationToken _tokenBearer;
        static readonly System.Threading.SemaphoreSlim _semaphore = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Static cache: whichever instance builds it first fixes the base URL for every
        /// RestService instance from then on.
        /// </summary>
        static UriBuilder _restClientBaseUrl;

        public AuthenticationToken TokenBearer
        {
            get { return _tokenBearer; }
            set { _tokenBearer = value; }
        }

        public bool TokenIsValid
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Static, so credentials set here apply to every client built afterwards by any instance.
        /// </summary>
        public static NetworkCredential Credentials { get; set; }

        /// <summary>
        /// Zero or negative keeps HttpClient's default timeout; a positive value is taken as
        /// milliseconds, so 30000 gives 30 seconds.
        /// </summary>
        public static int TimeOutMilliSeconds { get; set; }

        /// <summary>
        /// Static and false by default, so redirects are not followed unless this is set.
        /// </summary>
        public static bool AllowAutoRedirect { get; set; }

        public Exception CurrentException { get; set; }

        public static string RawJson { get; set; }

        protected string RestClientServerName
        {
            get
            {
                // Falls back to a fixed host when CARDMANAGER_API_URL is unset or not an absolute
                // URI. Only the host of that variable is used, not its scheme, port or path.
                return ApiUrl?.Host ?? "api.cardservice.example";
            }
        }

        /// <summary>
        /// Read from the environment on every access; a missing variable makes TryCreate return
        /// false, so the result is null.
        /// </summary>
        protected static Uri ApiUrl => Uri.TryCreate(Environment.GetEnvironmentVariable("CARDMANAGER_API_URL"), UriKind.Absolute, out var u) ? u : null;

        protected string RestClientURL { get; set; }
        protected int RestClientPort { get; set; }
        protected string RestClientScheme { get; set; }
        public string LoginUrl { get; set; }

        public SecureNonDbProfileModel ProfileModel { get; set; }

        #endregion
        #region methods

        public static DbManager Db
        {
            get { return DbManager.Instance; }
        }

        protected UriBuilder RestClientBaseUrl
        {
            get {
                // Built lazily. RestClientURL, RestClientScheme and RestClientPort are read only
                // on this first access, so later changes to them do not alter the shared base
                // address.
                if (_restClientBaseUrl == null)
                {
                    _restClientBaseUrl = new UriBuilder
                    {
                        Host = RestClientServerName,
                        Path = RestClientURL,
                        Scheme = RestClientScheme,
                        Port = RestClientPort
                    };
                }
                return _restClientBaseUrl;
            }
        }

        /// <summary>
        /// Carries the bearer token when one is set. Unlike GetClient, it ignores the base address,
        /// credentials, timeout and redirect settings.
        /// </summary>
        public WebClient GetWebClient()
        {
            WebClient client = new WebClient();
            if (TokenBearer != null)
            {
                client.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + TokenBearer.AccessToken);
            }
            return client;
        }
        /// <summary>
        /// Creates a new handler and client on every call. The client owns the handler
        /// (disposeHandler true), so the callers' using blocks dispose both.
        /// </summary>
        HttpClient GetClient(bool requireToken)
        {
            HttpClient client = null;
            HttpClientHandler handler = new HttpClientHandler();
            handler.AllowAutoRedirect = AllowAutoRedirect;
            if (Credentials != null)
            {
                handler.Credentials = Credentials;
            }

            if (TimeOutMilliSeconds > 0)
            {
                client = new HttpClient(handler, true)
                {
                    Timeout = new TimeSpan(0, 0, 0, 0, TimeOutMilliSeconds)
                };
            }
            else
            {
                client = new HttpClient(handler, true);
            }
            // Relative URLs passed to the request methods resolve against this base; an absolute
            // URL replaces it.
            client.BaseAddress = RestClientBaseUrl.Uri;

            // Sent only on requests that require the token, in addition to whatever
            // AddAuthenticationHeader puts on the message.
            if (requireToken && TokenBearer != null)
            {
                client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + TokenBearer.AccessToken);
            }

            return client;
        }

        /// <summary>
        /// for get request with multiple parameters.   
        /// </summary>
        
        public async Task<T> Get<T>(string url, bool requireToken = true, Dictionary<string, string> optionalHeaders = null) where T : class, new()
        {
            // Cleared first so an exception left by an earlier call is not mistaken for this
            // call's failure; Put and Delete do the same.
            CurrentException = null;
            try
            {
                using (HttpClient client = GetClient(requireToken))
                {
                    HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, url);

                    // The authentication header goes on the message first, then the optional
                    // headers. A duplicate or invalid optional header throws, and the catch turns
                    // that into a null result with CurrentException set.
                    await message.AddAuthenticationHeader(requireToken);

                    if (optionalHeaders?.Any() == true)
                    {
                        foreach (var header in optionalHeaders)
                        {
                            var key = header.Key;
                            var value = header.Value;
                            message.AddOptionalHeader(key, value);
                        }
                    }

                    using (HttpResponseMessage response = await client.SendAsync(message))
                    {

                        await response.LogUnsuccessfulResponseAsync();
                        // A 404 counts as "no results": the method returns null with a
                        // NoResultsReturned exception and does not read the body. Other error
                        // statuses fall through, and their body is deserialized as T.
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            Exception exception = new Exception(CommonMessagesEnum.NoResultsReturned.ToString(), new Exception($"URI: {url}")) { Source = "RestService.Get" };
                            CurrentException = exception;
                            return null;
                        }

                        var result = await response.Content.ReadAsStringAsync();
                        
                        // Only Get parses dates as UTC; Post, Put and Delete use default settings
                        // through DeserializeObject.
                        JsonSerializerSettings settings = new JsonSerializerSettings
                        {
                            DateTimeZoneHandling = DateTimeZoneHandling.Utc
                        };

                        return JsonConvert.DeserializeObject<T>(result, settings);
                    }
                }
            }
            catch (Exception ex)
            {
                CurrentException = ex;
                return null;
            }
        }

        protected async Task<T> Post<T>(string url, object obj = null, bool requireToken = true, Dictionary<string, string> optionalHeaders = null) where T : class, new()
        {
            // The offline check comes before CurrentException is cleared, so an offline call
            // returns null and leaves any earlier exception in place.
            if (!Config.AppData.IsConnected)
                return null;

            CurrentException = null;

            try
            {
                using (HttpClient client = GetClient(requireToken))
                {
                    // With no obj, the request still carries an empty text/plain body rather than
                    // no content.
                    var content = new StringContent("");
                    if (obj != null)
                    {
                        // converts object to Content, which can later be included in the HttpRequestMessage
                        content = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
                    }

                    HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, url)
                    {
                        Content = content
                    };

                    await message.AddAuthenticationHeader(requireToken);

                    if (optionalHeaders?.Any() == true)
                    {
                        foreach (var header in optionalHeaders)
                        {
                            var key = header.Key;
                            var value = header.Value;
                            message.AddOptionalHeader(key, value);
                        }
                    }

                    using (HttpResponseMessage response = await client.SendAsync(message))
                    {
                        await response.LogUnsuccessfulResponseAsync();
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            Exception exception = new Exception(CommonMessagesEnum.NoResultsReturned.ToString(), new Exception($"URI: {url}")) { Source = "RestService.Post" };
                            CurrentException = exception;
                            return null;
                        }

                        var result = await response.Content.ReadAsStringAsync();

                        // Parsing runs through DeserializeObject, so a malformed body faults that
                        // task. The await rethrows the fault into the catch below.
                        return await DeserializeObject<T>(result);
                    }
                }
            }
            catch (Exception ex)
            {
                CurrentException = ex;
                return null;
            }
        }

        /// <summary>
        /// Posts form fields without the token: it uses GetClient(false) and never calls
        /// AddAuthenticationHeader. Success reflects the status code, and Content holds the raw
        /// body for both success and error responses.
        /// </summary>
        public async Task<ResponseModel> PostFormUrlEncoded(string url, IEnumerable<KeyValuePair<string, string>> postData)
        {
            CurrentException = null;

            try
            {
                using (HttpClient client = GetClient(false))
                {
                    using (var content = new FormUrlEncodedContent(postData))
                    {
                        // Replaces the content headers with a single Content-Type header before
                        // sending.
                        content.Headers.Clear();
                        content.Headers.Add("Content-Type", "application/x-www-form-urlencoded");

                        using (HttpResponseMessage response = await client.PostAsync(url, content))
                        {

                            await response.LogUnsuccessfulResponseAsync();

                            if (response.StatusCode == HttpStatusCode.NotFound)
                            {
                                Exception exception = new Exception(CommonMessagesEnum.NoResultsReturned.ToString(), new Exception($"URI: {url}")) { Source = "RestService.Post" };
                                CurrentException = exception;
                                // ResultMessage holds the full exception text, including the
                                // requested URI from the inner exception.
                                return new ResponseModel() { ResultMessage = exception.ToString(), Success = false };
                            }


                            var responseContent = await response.Content.ReadAsStringAsync();

                            var responseModel = new ResponseModel();
                            if (response.IsSuccessStatusCode)
                            {
                                try
                                {
                                    responseModel.Content = responseContent;
                                    responseModel.Success = true;

                                }
                                catch (Exception ex)
                                {
                                    responseModel.Content = null;
                                    responseModel.Success = false;
                                    responseModel.ResultMessage = ex.ToString() ?? "";
                                }

                            }
                            else
                            {
                                responseModel.Content = responseContent;
                                responseModel.Success = false;
                            }

                            return responseModel;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CurrentException = ex;

                // On exceptions it returns a ResponseModel with only its default values; the
                // details are in CurrentException.
                return new ResponseModel();
            }
        }

        /// <summary>
        /// obj is always serialized, so a null obj is sent as the JSON literal null.
        /// </summary>
        public async Task<T> Put<T>(string url, object obj, bool requireToken = true, Dictionary<string, string> optionalHeaders = null) where T : class, new()
        {
            CurrentException = null;
            try
            {
                using (HttpClient client = GetClient(requireToken))
                {
                    // converts object to content, which can later be included in the HttpRequestMessage
                    string objString = JsonConvert.SerializeObject(obj);

                    HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Put, url)
                    {
                        Content = new StringContent(objString, Encoding.UTF8, "application/json")
                    };

                    await message.AddAuthenticationHeader(requireToken);

                    if (optionalHeaders?.Any() == true)
                    {
                        foreach (var header in optionalHeaders)
                        {
                            var key = header.Key;
                            var value = header.Value;
                            message.AddOptionalHeader(key, value);
                        }
                    }

                    using (HttpResponseMessage response = await client.SendAsync(message))
                    {
                        await response.LogUnsuccessfulResponseAsync();

                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            Exception exception = new Exception(CommonMessagesEnum.NoResultsReturned.ToString(), new Exception($"URI: {url}")) { Source = "RestService.Put" };
                            CurrentException = exception;
                            return null;
                        }
                       
                        var result = await response.Content.ReadAsStringAsync();
                        return await DeserializeObject<T>(result);

                    }
                }
            }
            catch (Exception ex)
            {
                CurrentException = ex;
                return null;
            }
        }

        /// <summary>
        /// Sends no body. A successful response body is still read and deserialized as T, with the
        /// same 404 handling as the other methods.
        /// </summary>
        public async Task<T> Delete<T>(string url, bool requireToken = true, Dictionary<string, string> optionalHeaders = null) where T : class, new()
        {
            CurrentException = null;
            try
            {
                using (HttpClient client = GetClient(requireToken))
                {
                    HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Delete, url);

                    await message.AddAuthenticationHeader(requireToken);

                    if (optionalHeaders?.Any() == true)
                    {
                        foreach (var header in optionalHeaders)
                        {
                            var key = header.Key;
                            var value = header.Value;
                            message.AddOptionalHeader(key, value);
                        }
                    }

                    using (HttpResponseMessage response = await client.SendAsync(message))
                    {
                        await response.LogUnsuccessfulResponseAsync();
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            Exception exception = new Exception(CommonMessagesEnum.NoResultsReturned.ToString(), new Exception($"URI: {url}")) { Source = "RestService.Delete" };
                            CurrentException = exception;
                            return null;
                        }
                        
                        var result = await response.Content.ReadAsStringAsync();
                        return await DeserializeObject<T>(result);

                    }
                }
            }
            catch (Exception ex)
            {
                CurrentException = ex;
                return null;
            }
        }

        /// <summary>
        /// Runs the parse on a thread-pool thread; a parse failure surfaces when the caller awaits
        /// the task.
        /// </summary>
        static Task<T> DeserializeObject<T>(string jsonResult) where T : class, new()
        {
            return Task.Run(() =>
            {
                return JsonConvert.DeserializeObject<T>(jsonResult);
            });
        }
          
        /// <summary>
        /// Reads the error and error_description fields of a token error body and maps them by
        /// case-sensitive substring checks. The checks run in order, so the locked-account text
        /// wins over the others. For example, {"error":"invalid_grant"} with no description returns
        /// InvalidUserNameOrPassword. Returns null when nothing matches, including when content is
        /// null or not a flat JSON object.
        /// </summary>
        public string HandleGetUserTokenErrors(string content)
        {
            var errorDescription = content.JsonReturnFieldValue("error_description");
            var error = content.JsonReturnFieldValue("error");

            var accountLockedText = "Get account locked message.";
            var wrongCredentialsText = "The user name or password is incorrect.";
            var unconfirmedEmailText = "The login email has not been confirmed.";

            if (!string.IsNullOrWhiteSpace(errorDescription) && errorDescription.Contains(accountLockedText))
            {
                return CommonMessagesEnum.AccountLocked.ToString();
            }
            else if (!string.IsNullOrWhiteSpace(errorDescription) && errorDescription.Contains(wrongCredentialsText) || (!string.IsNullOrWhiteSpace(error) && error.Contains("invalid_grant")))
            {
                return CommonMessagesEnum.InvalidUserNameOrPassword.ToString();
            }
            else if (!string.IsNullOrWhiteSpace(errorDescription) && errorDescription.Contains(unconfirmedEmailText))
            {
                return CommonMessagesEnum.MustConfirmRegistration.ToString();
            }
            

            return null;
        }
        #endregion

    }
}
