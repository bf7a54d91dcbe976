using CardManager.Config;

namespace CardManager.Features.LogOn
{
    /// <summary>
    /// The signed-in user as the sign-in provider returns it. User holds the current one.
    /// </summary>
    public class UserContext
    {
        public static UserContext User { get; set; } = new UserContext();

        public bool IsAuthenticated { get; set; }
        public SignInStatusEnum SignInStatus { get; set; }
        public string UserIdentifier { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
        public string EmailAddress { get; set; }
        public string AccessToken { get; set; }
    }
}
