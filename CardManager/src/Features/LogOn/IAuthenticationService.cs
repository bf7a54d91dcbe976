/*
 * Authentication flows (sign in, sign out, edit profile, reset password) each yield a UserContext;
 * the service also adds auth headers to HTTP requests and checks whether an account can be
 * obtained.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace CardManager.Features.LogOn
{
    public interface IAuthenticationService
    {
        void SetParent(object parent);
        Task<UserContext> SignInAsync();
        Task<UserContext> SignOutAsync();
        Task<UserContext> EditProfileAsync();
        Task<UserContext> ResetPasswordAsync();
        Task<HttpRequestMessage> AddAuthenticationHeader(HttpRequestMessage message);
        Task<bool> CanGetAccount();
    }
}
