/*
 * Wraps the app's web API calls in typed methods that return a WebApiResponseModel rather than
 * throwing. Each public method clears the inherited CurrentException, builds a URL (GetUrl for the
 * app's own server, GetOutsideUrl or a fixed address for outside services), awaits the inherited
 * Get or Post, and checks CurrentException before it touches the result. Failures recorded there
 * go through HandleCurrentException, which turns connection and sign-in errors into
 * CommonMessagesEnum texts. Replies wrapped in ResponseModel go through HandleWebServiceResult,
 * which deserializes Content into the caller's type. Exceptions thrown anywhere are caught and
 * returned as Error, and several endpoints also carry an apiKey entry run through Replace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CardManager.Config;
using CardManager.Extensions;
using CardManager.Features.LogOn;
using CardManager.Models;
using Cm.Common;
using static Cm.Common.CardServices;
using Java.IO;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace CardManager.Services
{
	/// <summary>
	/// CurrentException is inherited state shared by every call on an instance, so each method
	/// resets it at the start and reads it right after its single request.
	/// </summary>
	public class WebApiHelper : RestService
	{
        /// <summary>
        /// Built in the constructor from the scheme and server name only, with no port or path.
        /// </summary>
        public string RestClientUri { get; set; }
        /// <summary>
        /// Sent as the apiKey entry on keyed requests and always passed through Replace first,
        /// never used as is.
        /// </summary>
        private static readonly string apiKey = "YOUR_API_KEY";

        public WebApiHelper()
		{
            // 50000 ms gives each request 50 seconds.
            TimeOutMilliSeconds = 50000;
            // Without an ApiUrl the port falls back to 443 and the scheme below falls back to
            // https, the HTTPS defaults.
            RestClientPort = ApiUrl?.Port ?? 443;
            RestClientURL = "";
            RestClientScheme = ApiUrl?.Scheme ?? "https";
            RestClientUri = RestClientScheme + "://" + RestClientServerName;
        }

        #region '  Private '

        private string GetUrl(string param)
        {
            // Plain concatenation with no separator, so RestClientBaseUrl must end with a slash
            // for paths like api/Card/GetCardsForProfile to join correctly.
            return $"{RestClientBaseUrl}{param}";
        }

        /// <summary>
        /// An outside service's address, or with CARDMANAGER_OUTSIDE_SERVICES_URL set (e.g.
        /// http://127.0.0.1:5125) the same path and query on its scheme, host and port.
        /// </summary>
        private static string GetOutsideUrl(string url)
        {
            // TryCreate fails on an unset, empty or relative value and leaves url untouched.
            // Otherwise GetLeftPart(Authority) keeps scheme, host and port and the original
            // PathAndQuery is appended with its query already escaped, so .../suggest?query=a%20b
            // arrives as /v1/companies/suggest?query=a%20b on the override host.
            return Uri.TryCreate(System.Environment.GetEnvironmentVariable("CARDMANAGER_OUTSIDE_SERVICES_URL"), UriKind.Absolute, out var u)
                ? u.GetLeftPart(UriPartial.Authority) + new Uri(url).PathAndQuery : url;
        }

        #endregion

        public async Task<WebApiResponseModel<string>> PostLogAsync(LogModel logModel)
        {
            // Cleared first so that a failure left over from an earlier call on this instance is
            // not taken for this request's failure.
            CurrentException = null;
            try
            {
                // A null model returns an error without sending anything.
                if (logModel == null)
                    return new WebApiResponseModel<string> { Error = new Exception("Nothing to log"), Response = "" };


                // string.Format with no arguments and no braces in the path returns the path
                // unchanged; the same pattern recurs in the methods below.
                var url = string.Format(GetUrl($"api/cmsql/PostLog"));
                ResponseModel result = null;

                result = await Post<ResponseModel>(url, logModel);


                // A failed request is signalled through CurrentException rather than by a throw,
                // so it is checked before result is used.
                if (CurrentException != null)
                    return HandleCurrentException<string>(CurrentException);

                // Content is blanked so only the envelope's success flag and message matter;
                // HandleWebServiceResult then parses an empty string instead of the server's body.
                result.Content = "";

                return HandleWebServiceResult<string>(result,  GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this catch does not call Db.LogAsync, so a failure
                // while posting a log entry is only returned and is not logged again.
                return new WebApiResponseModel<string> { Error = ex, Response = "" };
            }
        }

        public async Task<WebApiResponseModel<string>> SendFeedbackAsync(FeedbackModel feedbackModel)
        {
            CurrentException = null;

            try
            {
                ResponseModel result;

                // Users on server backup use the authenticated feedback endpoint with the default
                // Post; all others use the other endpoint, which carries the false flag and the
                // apiKey entry instead.
                if (Db.CurrentBackupStrategy == BackupStrategyEnum.ServerBackup)
                {
                    var url = string.Format(GetUrl($"api/CmSql/PostFeedbackAuth"));
                    result = await Post<ResponseModel>(url, feedbackModel);
                }
                else
                {
                    var url = string.Format(GetUrl($"api/CmSql/PostFeedback"));
                    result = await Post<ResponseModel>(url, feedbackModel, false, new Dictionary<string, string>()
                    {
                        { "apiKey",  Replace(apiKey)}
                    });
                }

                if (CurrentException != null)
                    return HandleCurrentException<string>(CurrentException);

                // Blanked as in PostLogAsync, so the string response carries no server body.
                result.Content = "";

                return HandleWebServiceResult<string>(result, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                // Awaited, so the caller waits for the log write before it gets the error back.
                await Db.LogAsync(ex);
                return new WebApiResponseModel<string> { Error = ex, Response = "" };
            }
        }

        /// <summary>
        /// Returns at once when the user is already authenticated. Otherwise a sign-in is tried
        /// only if the account is not locked and a password is stored in SecureStorage under the
        /// user name; the password is only checked for presence, and the sign-in itself goes
        /// through B2CAuthenticationService. Success is true on every path, so callers must read
        /// Response for the outcome.
        /// </summary>
        public async Task<WebApiResponseModel<SignInStatusEnum>> AuthenticateUserTask()
        {
            // Already authenticated
            if (UserContext.User.IsAuthenticated)
                return new WebApiResponseModel<SignInStatusEnum>() { Response = UserContext.User.SignInStatus, Success = true };


            // Starts as failure, so a locked account or a missing password ends as
            // UnsuccessfulSignIn and opens the login page below.
            SignInStatusEnum result = SignInStatusEnum.UnsuccessfulSignIn;
            if (UserContext.User.SignInStatus != SignInStatusEnum.AccountLocked)
            {
                var userName = UserContext.User.UserName;
                var password = await SecureStorage.GetAsync(userName);
                if (!string.IsNullOrEmpty(password))
                {
                    var userContext = await B2CAuthenticationService.Instance.SignInAsync();
                    if (userContext?.IsAuthenticated == true)
                        result = SignInStatusEnum.SuccessfulSignIn;
                }
            }

            // Written on every unauthenticated path, which also replaces a stored AccountLocked
            // with UnsuccessfulSignIn.
            UserContext.User.SignInStatus = result;

            // retry login
            if (result == SignInStatusEnum.UnsuccessfulSignIn)
            {
                // Navigation is moved to the main thread and not awaited, so this method returns
                // before the modal login page appears.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.Navigation.PushModalAsync(new LoginPage(Standard.Resx.AppResources.Error));                   
                });
            }

            return new WebApiResponseModel<SignInStatusEnum> { Response = result, Success = true };
        }

        public Task<WebApiResponseModel<SignInStatusEnum>> ResetPassword()
        {
            // No request is made; the current sign-in status is wrapped in an already completed
            // task.
            return Task.FromResult(new WebApiResponseModel<SignInStatusEnum>() { Response = UserContext.User.SignInStatus, Success = true });
       
        }

        #region '  Cards '

        public async Task<WebApiResponseModel<CardUpdateResult>> AddUpdateCardInProfileAsync(CardModel card)
        {
            CurrentException = null;

            try
            {
                var url = string.Format(GetUrl($"api/Card/AddUpdateCardInProfile"));
                var result = await Post<ResponseModel>(url, card);

                if (CurrentException != null)
                    return HandleCurrentException<CardUpdateResult>(CurrentException);

                // The envelope's Content is deserialized into CardUpdateResult; a thrown error
                // returns a new empty CardUpdateResult instead of null.
                return HandleWebServiceResult<CardUpdateResult>(result, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                await Db.LogAsync(ex);
                return new WebApiResponseModel<CardUpdateResult> { Error = ex, Response = new CardUpdateResult() };
            }
        }

        public async Task<WebApiResponseModel<CardMerchantInfoUpdateResult>> AddUpdateCardMerchantInfoInProfileAsync(CardMerchantInfo card)
        {
            CurrentException = null;

            try
            {
                var url = string.Format(GetUrl($"api/CardMerchant/AddUpdateCardMerchantInfoInProfile"));
                var result = await Post<ResponseModel>(url, card);

                if (CurrentException != null)
                    return HandleCurrentException<CardMerchantInfoUpdateResult>(CurrentException);

                // Same flow as the card update, with Content parsed as
                // CardMerchantInfoUpdateResult.
                return HandleWebServiceResult<CardMerchantInfoUpdateResult>(result, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                await Db.LogAsync(ex);
                return new WebApiResponseModel<CardMerchantInfoUpdateResult> { Error = ex, Response = new CardMerchantInfoUpdateResult() };
            }
        }

        public async Task<WebApiResponseModel<CardTypeUpdateResult>> AddUpdateCardTypeInProfileAsync(CardTypeModel cardType)
        {
            CurrentException = null;

            try
            {
                var url = string.Format(GetUrl($"api/CardType/AddUpdateCardTypeInProfile"));
                var result = await Post<ResponseModel>(url, cardType);

                if (CurrentException != null)
                    return HandleCurrentException<CardTypeUpdateResult>(CurrentException);

                // Same flow again, with Content parsed as CardTypeUpdateResult.
                return HandleWebServiceResult<CardTypeUpdateResult>(result,  GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                await Db.LogAsync(ex);
                return new WebApiResponseModel<CardTypeUpdateResult> { Error = ex, Response = new CardTypeUpdateResult() };
            }
        }

        public async Task<WebApiResponseModel<string>> RemoveCardFromProfileAsync(CardModel card)
        {
            CurrentException = null;

            try
            {
                var url = string.Format(GetUrl($"api/Card/DeleteCardFromProfile"));
                ResponseModel result = await Post<ResponseModel>(url, card);


                if (CurrentException != null)
                    return HandleCurrentException<string>(CurrentException);

                // The server's content is dropped, so only the success flag and message reach the
                // caller.
                result.Content = "";

                return HandleWebServiceResult<string>(result,  GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                await Db.LogAsync(ex);
                return new WebApiResponseModel<string> { Error = ex, Response = "" };
            }
        }

        public async Task<WebApiResponseModel<string>> RemoveCardMerchantInfoFromProfileAsync(CardMerchantInfo cardMerchantInfo)
        {
            CurrentException = null;

            try
            {
                var url = string.Format(GetUrl($"api/CardMerchant/DeleteCardMerchantInfoFromProfile"));
                ResponseModel result = await Post<ResponseModel>(url, cardMerchantInfo);


                if (CurrentException != null)
                    return HandleCurrentException<string>(CurrentException);

                // As in the other removals, only success or failure is passed back.
                result.Content = "";

                return HandleWebServiceResult<string>(result,  GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                await Db.LogAsync(ex);
                return new WebApiResponseModel<string> { Error = ex, Response = "" };
            }
        }

        public async Task<WebApiResponseModel<string>> RemoveCardTypeFromProfileAsync(CardTypeModel cardType)
        {
            CurrentException = null;

            try
            {
                var url = string.Format(GetUrl($"api/CardType/DeleteCardTypeFromProfile"));
                ResponseModel result = await Post<ResponseModel>(url, cardType);


                if (CurrentException != null)
                    return HandleCurrentException<string>(CurrentException);

                // Content is blanked here too, so the string response stays empty.
                result.Content = "";
                return HandleWebServiceResult<string>(result,  GetType().Name + "." + MethodBase.GetCurrentMethod().Name);

            }
            catch (Exception ex)
            {
                await Db.LogAsync(ex);
                return new WebApiResponseModel<string> { Error = ex, Response = "" };
            }
        }

        public async Task<WebApiResponseModel<List<CardModel>>> GetCardsForProfile()
        {
            CurrentException = null;

            try
            {
                var url = string.Format(GetUrl($"api/Card/GetCardsForProfile"));
                // Uses the default Get with no false flag or apiKey entry, like the other profile
                // reads below.
                var result = await Get<ResponseModel>(url);

                if (CurrentException != null) return HandleCurrentException<List<CardModel>>(CurrentException);

                return HandleWebServiceResult<List<CardModel>>(result,  GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                await Db.LogAsync(ex);
                // A thrown error returns an empty list that callers can enumerate, but a failure
                // recorded through HandleCurrentException still yields default(T), which is null
                // here.
                return new WebApiResponseModel<List<CardModel>> { Error = ex, Response = new List<CardModel>() };
            }
        }

        public async Task<WebApiResponseModel<CardDataGroup>> GetAllCardDataForProfile()
        {
            CurrentException = null;

            try
            {
                var url = string.Format(GetUrl($"api/Card/GetAllCardDataForProfile"));
                var result = await Get<ResponseModel>(url);

                if (CurrentException != null) return HandleCurrentException<CardDataGroup>(CurrentException);

                return HandleWebServiceResult<CardDataGroup>(result,  GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                await Db.LogAsync(ex);
                // A thrown error gives an empty CardDataGroup, while a reported failure leaves
                // Response at its default.
                return new WebApiResponseModel<CardDataGroup> { Error = ex, Response = new CardDataGroup() };
            }
        }

        #endregion Cards

        #region '  Company, Location '

        public async Task<WebApiResponseModel<List<CompanyInfoModel>>> GetCompanyInfo(String companyName)
        {
            CurrentException = null;

            try
            {
                // A null name becomes an empty query, and EscapeDataString percent-encodes the
                // name, so "A&B" becomes A%26B.
                var url = GetOutsideUrl(string.Format("https://autocomplete.clearbit.com/v1/companies/suggest?query={0}", Uri.EscapeDataString(companyName ?? "")));
                // The reply is read directly as a list without the ResponseModel envelope, so
                // HandleWebServiceResult is skipped and Success is set whenever no exception was
                // recorded.
                var result = await Get<List<CompanyInfoModel>>(url, false);

                if (CurrentException != null) return HandleCurrentException<List<CompanyInfoModel>>(CurrentException);
                return new WebApiResponseModel<List<CompanyInfoModel>> { Response = result, Success = true };
            }
            catch (Exception ex)
            {
                await Db.LogAsync(ex);
                return new WebApiResponseModel<List<CompanyInfoModel>> { Error = ex, Response = new List<CompanyInfoModel>() };
            }
        }

        #endregion Company, Location

        #region Settings

        public async Task<WebApiResponseModel<TimeZoneModel>> GetUtcTime()
        {
            CurrentException = null;
            try
            {
                // Sent through GetOutsideUrl so the override can redirect it; the reply is the
                // time model itself, with no envelope.
                var url = GetOutsideUrl($"http://worldtimeapi.org/api/timezone/Etc/UTC");
                var result = await Get<TimeZoneModel>(url, false);

                if (CurrentException != null) return HandleCurrentException<TimeZoneModel>(CurrentException);
                return new WebApiResponseModel<TimeZoneModel> { Response = result, Success = true };
            }
            catch (Exception ex)
            {
                // Forget lets the catch return without waiting for the log write.
                Db.LogAsync(ex).Forget();
                return new WebApiResponseModel<TimeZoneModel> { Error = ex, Response = new TimeZoneModel() };
            }
        }
        #endregion Settings

        #region '  B2C '

        public async Task<WebApiResponseModel<List<string>>> WakeUpB2CMigrationSite()
        {
            CurrentException = null;
            try
            {
                // A fixed address that does not pass through GetOutsideUrl, so the override
                // variable never redirects it; the interpolated string has no placeholders.
                var url = string.Format($"http://wakeup-host.example/api/claimsprovider/get");
                var result = await Get<List<string>>(url, false);

                if (CurrentException != null) return HandleCurrentException<List<string>>(CurrentException);
                return new WebApiResponseModel<List<string>> { Response = result, Success = true };
            }
            catch (Exception ex)
            {
                await Db.LogAsync(ex);
                return new WebApiResponseModel<List<string>> { Error = ex, Response = new List<string>() };
            }
        }

        #endregion '  B2C '

        #region '  Analytics '

        public async Task<WebApiResponseModel<List<CardRulesModel>>> GetCardRulesAsync(List<CardModel> cards)
        {
            CurrentException = null;

            try
            {
                var model = new List<GetCardInfoModel>();

                // Keeps one card per Merchant and CardTypeId pair, the first in list order, so
                // MerchantId comes from that card; cards (A,1), (A,1) and (B,1) send two entries.
                // A null cards list throws inside the try and comes back as Error.
                foreach (var c in cards.GroupBy(x => new { x.Merchant, x.CardTypeId }).Select(g => g.First()).ToList())
                {
                    var obj = new GetCardInfoModel { Merchant = c.Merchant, MerchantId = c.MerchantId, CardTypeId = c.CardTypeId };
                    model.Add(obj);
                }

                var url = string.Format(GetUrl($"api/Analytics/GetCardRules"));
                // Posted with the false flag and the apiKey entry; the reply is an envelope whose
                // Content holds the rule list.
                var result = await Post<ResponseModel>(url, model, false, new Dictionary<string, string>()
            {
                { "apiKey", Replace(apiKey) }
            });


                if (CurrentException != null) return HandleCurrentException<List<CardRulesModel>>(CurrentException);

                return HandleWebServiceResult<List<CardRulesModel>>(result,  GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                await Db.LogAsync(ex);
                return new WebApiResponseModel<List<CardRulesModel>> { Error = ex, Response = new List<CardRulesModel>() };
            }
        }

        public async Task<WebApiResponseModel<MerchantGroupCardUrls>> GetCardUrlsAllAsync()
        {
            CurrentException = null;

            try
            {
                var url = string.Format(GetUrl($"api/Card/GetCardUrlsAll"));
                // A Get with the same false flag and apiKey entry; Content is parsed into
                // MerchantGroupCardUrls.
                var result = await Get<ResponseModel>(url, false, new Dictionary<string, string>()
                {
                    { "apiKey",  Replace(apiKey)}
                });

                if (CurrentException != null) return HandleCurrentException<MerchantGroupCardUrls>(CurrentException);

                return HandleWebServiceResult<MerchantGroupCardUrls>(result,  GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                await Db.LogAsync(ex);
                return new WebApiResponseModel<MerchantGroupCardUrls> { Error = ex, Response = new MerchantGroupCardUrls() };
            }
        }

        #endregion Analytics

        #region PassKit

        public async Task<WebApiResponseModel<PassResponseModel>> CreateNewPass(PassKitModel pass, CardMerchantInfo cardMerchantInfo, PassType passType, bool includeAutoLocations = false, bool useManualLocation = false)
        {
            CurrentException = null;

            try
            {
                // The flags and pass type go into the path, bools as True or False and passType as
                // its integer, so false, true and a type of 2 give CreateNewPass/False/True/2.
                var url = string.Format(GetUrl($"api/passkit/CreateNewPass/{includeAutoLocations}/{useManualLocation}/{(int)passType}"));
                // Only the location fields are copied, and LastAddedLocation takes the value of
                // AddedLocation. A null cardMerchantInfo gives a copy with all four fields null
                // rather than an exception.
                var buildResponseCardMerchantInfo = new CardMerchantInfo
                {
                    MerchantLocations = cardMerchantInfo?.MerchantLocations,
                    MerchantLocationsManual = cardMerchantInfo?.MerchantLocationsManual,
                    AddedLocation = cardMerchantInfo?.AddedLocation,
                    LastAddedLocation  = cardMerchantInfo?.AddedLocation
                };

                // The server receives one-element lists that pair the pass with the trimmed
                // merchant info.
                var buildResponse = new PassMerchantInfo { Passes = new List<PassKitModel> { pass }, CardsMerchantInfo = new List<CardMerchantInfo> { buildResponseCardMerchantInfo } };

                var result = await Post<ResponseModel>(url, buildResponse, false, new Dictionary<string, string>()
                {
                    { "apiKey",  Replace(apiKey)}
                });

                if (CurrentException != null) return HandleCurrentException<PassResponseModel>(CurrentException);
                return HandleWebServiceResult<PassResponseModel>(result,  GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                await Db.LogAsync(ex);
                // Unlike the other methods, a thrown error here returns a null Response, so
                // callers must check it.
                return new WebApiResponseModel<PassResponseModel> { Error = ex, Response = null };
            }
        }

        #endregion PassKit

        public async Task<WebApiResponseModel<SecureNonDbProfileModel>> GetProfileDataTask()
        {
            CurrentException = null;

            try
            {
                var url = string.Format(GetUrl($"api/Profile/GetProfileData"));
                var result = await Get<ResponseModel>(url);

                if (CurrentException != null) return HandleCurrentException<SecureNonDbProfileModel>(CurrentException);

                // Content is deserialized into SecureNonDbProfileModel; a thrown error returns an
                // empty model.
                return HandleWebServiceResult<SecureNonDbProfileModel>(result,  GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                await Db.LogAsync(ex);
                return new WebApiResponseModel<SecureNonDbProfileModel> { Error = ex, Response = new SecureNonDbProfileModel() };
            }
        }
        public async Task<WebApiResponseModel<InitialLoadModel>> GetInitialAppInfo()
        {
            CurrentException = null;

            try
            {
                // Unlike the others, this path has no api/ prefix, so it resolves directly under
                // RestClientBaseUrl.
                var url = string.Format(GetUrl($"Main/GetInitialAppInfo"));
                var result = await Get<ResponseModel>(url);

                if (CurrentException != null) return HandleCurrentException<InitialLoadModel>(CurrentException);

                return HandleWebServiceResult<InitialLoadModel>(result, GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                // Logged without waiting, as in GetUtcTime.
                Db.LogAsync(ex).Forget();
                return new WebApiResponseModel<InitialLoadModel> { Error = ex, Response = new InitialLoadModel() };
            }
        }

        #region Private Handlers

        /// <summary>
        /// Turns a ResponseModel envelope into a typed result. On success Content is converted with
        /// ToString and parsed as JSON into T, so a malformed body throws into the calling method's
        /// catch. A null result, or Success set to false, is logged with Source set to the given
        /// class.method label and returned as an ApplicationException carrying ResultMessage, with
        /// Response at default(T) and Success false.
        /// </summary>
        private WebApiResponseModel<T> HandleWebServiceResult<T>(ResponseModel result, string Source)
        {
            if (result != null && result.Success)
            {
                var getObj = JsonConvert.DeserializeObject<T>(result.Content.ToString());
                return new WebApiResponseModel<T>() { Error = null, Response = getObj, Success = true };
            }
            else
            {
                Exception ex = new Exception(result?.ResultMessage);
                ex.Source = Source;
                Db.LogAsync(ex, true).Forget();
                return new WebApiResponseModel<T> { Error = new ApplicationException(result?.ResultMessage), Response = default(T), Success = false };
            }
        }

        /// <summary>
        /// Logs the recorded failure, then turns it into a message the UI can match. The first
        /// matching check wins, so the token-expired test runs before the connection tests.
        /// Timeouts, cancellations, closed sockets, WebException and IOException all become
        /// NoServerConnection, and none of these results sets Success.
        /// </summary>
        private WebApiResponseModel<T> HandleCurrentException<T>(Exception currentException)
        {
            Db.LogAsync(currentException, true).Forget();
            
            // 69 = Token has expired
            if (currentException.Message == CommonMessagesEnum.TokenExpiredMessage.ToString())
            {
                return new WebApiResponseModel<T>() { Error = new Exception(CommonMessagesEnum.TokenExpiredMessage.ToString()), Response = default(T) };
            }
            if (currentException is System.TimeoutException)
            {
                return new WebApiResponseModel<T>() { Error = new Exception(CommonMessagesEnum.NoServerConnection.ToString()), Response = default(T) };
            }
            // Also catches TaskCanceledException, which derives from OperationCanceledException.
            if (currentException is System.OperationCanceledException)
            {
                return new WebApiResponseModel<T>() { Error = new Exception(CommonMessagesEnum.NoServerConnection.ToString()), Response = default(T) };
            }
            // A substring match, so any message that contains this text counts as a lost
            // connection.
            if (currentException.Message.Contains("Socket closed"))
            {
                return new WebApiResponseModel<T>() { Error = new Exception(CommonMessagesEnum.NoServerConnection.ToString()), Response = default(T) };
            }
            if (currentException is WebException)
            {
                return new WebApiResponseModel<T>() { Error = new Exception(CommonMessagesEnum.NoServerConnection.ToString()), Response = default(T) };
            }
            // Java.IO is imported and System.IO is not, so this is Java.IO.IOException, the
            // Android-side I/O failure.
            if (currentException is IOException)
            {
                return new WebApiResponseModel<T>() { Error = new Exception(CommonMessagesEnum.NoServerConnection.ToString()), Response = default(T) };
            }
            // Only this exact message matches; other unauthorized wordings fall through to the
            // final return.
            if(currentException.Message == "An error occurred while processing the request: Unauthorized")
            {
                return new WebApiResponseModel<T>() { Error = new Exception(CommonMessagesEnum.SignInNoLongerValid.ToString()), Response = default(T) };
            }
            
            return new WebApiResponseModel<T>() { Error = CurrentException, Response = default(T) };
        }

        private string Replace(string input)
        {
            // Every apiKey entry is passed through here before a keyed request, and the sent value
            // is whatever SystemServices.GetInformation returns.
            return SystemServices.GetInformation(input);
        }

        #endregion
    }
}
