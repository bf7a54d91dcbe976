/*
 * Holds the Azure AD B2C tenant, client, scope and policy names, and builds an authority URL for
 * each policy by appending its name to a shared base URL.
 */
namespace CardManager.Features.LogOn
{
    public class B2CConstants
    {
        // Azure AD B2C Coordinates
        public static string Tenant = "sampletenant.onmicrosoft.example";
        public static string AzureADB2CHostname = "sampletenant.b2clogin.example";
        public static string ClientID = "00000000-0000-0000-0000-000000000000";
        public static string PolicySignInOnly = "B2C_1_SignInOnly";
        public static string PolicySignUpSignIn = "B2C_1A_SignUpOrSignIn";
        public static string PolicyEditProfile = "B2C_1_EditProfile";
        public static string PolicyResetPassword = "B2C_1A_PasswordReset";
        public static string[] Scopes = { "https://sampletenant.onmicrosoft.example/notes/read" };

        public static string AuthorityBase = $"https://{System.Environment.GetEnvironmentVariable("CARDMANAGER_B2C_HOST") ?? AzureADB2CHostname}/tfp/{Tenant}/";
        /// <summary>
        /// Static initializers run in textual order, so AuthorityBase must stay declared above
        /// these fields or it would still be null here.
        /// </summary>
        public static string AuthoritySignInOnly = $"{AuthorityBase}{PolicySignInOnly}";
        public static string AuthoritySignInSignUp = $"{AuthorityBase}{PolicySignUpSignIn}";
        public static string AuthorityEditProfile = $"{AuthorityBase}{PolicyEditProfile}";
        public static string AuthorityPasswordReset = $"{AuthorityBase}{PolicyResetPassword}";

        // iOS keychain security group from the entitlements file. Xamarin does not provide a way to read this, so we define it here.
        public static string IOSKeyChainGroup = "com.samplevendor.cardmanager";
    }
}
