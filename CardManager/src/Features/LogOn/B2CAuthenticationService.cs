/*
 * Signs users in and out of Azure AD B2C through MSAL and publishes each outcome as
 * UserContext.User. Every call goes through one lazily built client application, and every
 * instance shares it. Sign-in tries a silent token first and falls back to an interactive flow,
 * which uses the sign-in, edit-profile or password-reset authority. The interactive flow takes its
 * parent window from SetParent or a locator, and its web UI from DependencyService. Silent lookups
 * also supply the bearer header for outgoing requests.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using CardManager.Config;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;
using Xamarin.Forms;

namespace CardManager.Features.LogOn
{
    /// <summary>
    /// Azure AD B2C sign-in through MSAL with the coordinates in B2CConstants. All instances share
    /// one client application, so the one DependencyService creates sees the same accounts.
    /// </summary>
    public class B2CAuthenticationService : IAuthenticationService
    {
        /// <summary>
        /// Callers share this instance through Instance, which creates it on first use.
        /// </summary>
        static readonly Lazy<B2CAuthenticationService> instance = new Lazy<B2CAuthenticationService>(() => new B2CAuthenticationService());
        public static B2CAuthenticationService Instance => instance.Value;

        /// <summary>
        /// Built once, on first use, and shared by every instance. The redirect URI is "msal", then
        /// the client ID, then "://auth".
        /// </summary>
        static readonly Lazy<IPublicClientApplication> pca = new Lazy<IPublicClientApplication>(() =>
            PublicClientApplicationBuilder.Create(B2CConstants.ClientID)
                .WithB2CAuthority(B2CConstants.AuthoritySignInSignUp)
                .WithIosKeychainSecurityGroup(B2CConstants.IOSKeyChainGroup)
                .WithRedirectUri($"msal{B2CConstants.ClientID}://auth")
                .Build());

        object parent;

        public void SetParent(object parent) => this.parent = parent;

        /// <summary>
        /// A parent given to SetParent wins. Otherwise the locator is asked again on each
        /// interactive call, and the result may be null.
        /// </summary>
        object ParentWindow => parent ?? DependencyService.Get<IParentWindowLocatorService>()?.GetCurrentParentWindow();

        /// <summary>
        /// The first cached account under the sign-up/sign-in policy, or null when none is cached.
        /// </summary>
        async Task<IAccount> GetAccount() => (await pca.Value.GetAccountsAsync(B2CConstants.PolicySignUpSignIn)).FirstOrDefault();

        public async Task<UserContext> SignInAsync()
        {
            try
            {
                // With no cached account or an expired session, MSAL throws
                // MsalUiRequiredException. Any other MsalException reaches the caller.
                return Update(await pca.Value.AcquireTokenSilent(B2CConstants.Scopes, await GetAccount()).ExecuteAsync());
            }
            catch (MsalUiRequiredException)
            {
                return await Interactive(B2CConstants.AuthoritySignInSignUp, Prompt.SelectAccount);
            }
        }

        public async Task<UserContext> SignOutAsync()
        {
            // Every cached account is removed, whatever its policy, and User is replaced by an
            // empty, unauthenticated context.
            foreach (var account in await pca.Value.GetAccountsAsync())
                await pca.Value.RemoveAsync(account);
            return UserContext.User = new UserContext();
        }

        public Task<UserContext> EditProfileAsync() => Interactive(B2CConstants.AuthorityEditProfile, Prompt.NoPrompt);

        public Task<UserContext> ResetPasswordAsync() => Interactive(B2CConstants.AuthorityPasswordReset, Prompt.NoPrompt);

        /// <summary>
        /// When no token can be had silently, the same message comes back without an Authorization
        /// header.
        /// </summary>
        public async Task<HttpRequestMessage> AddAuthenticationHeader(HttpRequestMessage message)
        {
            var token = await GetTokenSilent();
            if (token != null)
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            return message;
        }

        public async Task<bool> CanGetAccount() => await GetAccount() != null;

        /// <summary>
        /// True when a token comes silently, without showing sign-in.
        /// </summary>
        public async Task<bool> CanGetToken() => await GetTokenSilent() != null;

        async Task<AuthenticationResult> GetTokenSilent()
        {
            try
            {
                // Any MsalException turns into null, so CanGetToken reports false and no header is
                // added.
                return await pca.Value.AcquireTokenSilent(B2CConstants.Scopes, await GetAccount()).ExecuteAsync();
            }
            catch (MsalException)
            {
                return null;
            }
        }

        async Task<UserContext> Interactive(string authority, Prompt prompt)
        {
            try
            {
                // A null account just means the user picks or enters one. A successful result
                // replaces UserContext.User through Update.
                return Update(await pca.Value.AcquireTokenInteractive(B2CConstants.Scopes)
                    .WithAccount(await GetAccount())
                    .WithPrompt(prompt)
                    .WithB2CAuthority(authority)
                    .WithParentActivityOrWindow(ParentWindow)
                    .WithCustomWebUi(DependencyService.Get<ICustomWebUi>())
                    .ExecuteAsync());
            }
            // B2C answers "forgot password" with error AADB2C90118.
            catch (MsalException ex) when (ex.Message.Contains("AADB2C90118") && authority != B2CConstants.AuthorityPasswordReset)
            {
                // The authority check stops a loop: if the reset flow itself returned this error,
                // it would call itself again without end.
                return await ResetPasswordAsync();
            }
            catch (MsalException ex)
            {
                // Cancelling any flow gives UserCancelException. Otherwise a failed reset gives
                // UnsuccessfulPasswordReset, and a failed sign-in or profile edit gives
                // UnsuccessfulSignIn.
                var status = ex.ErrorCode == MsalError.AuthenticationCanceledError ? SignInStatusEnum.UserCancelException
                    : authority == B2CConstants.AuthorityPasswordReset ? SignInStatusEnum.UnsuccessfulPasswordReset : SignInStatusEnum.UnsuccessfulSignIn;
                return UserContext.User = new UserContext { SignInStatus = status };
            }
        }

        static UserContext Update(AuthenticationResult result)
        {
            // Name comes from the "name" claim and EmailAddress from the first "emails" claim.
            // Either stays null when the claim or principal is absent.
            return UserContext.User = new UserContext
            {
                IsAuthenticated = true,
                SignInStatus = SignInStatusEnum.SuccessfulSignIn,
                UserIdentifier = result.UniqueId,
                UserName = result.Account?.Username,
                Name = result.ClaimsPrincipal?.FindFirst("name")?.Value,
                EmailAddress = result.ClaimsPrincipal?.FindFirst("emails")?.Value,
                AccessToken = result.AccessToken,
            };
        }
    }
}
