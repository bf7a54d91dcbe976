namespace CardManager.Services
{
    /// <summary>A bearer token for the web API; RestService sends its AccessToken when one is set.</summary>
    public class AuthenticationToken
    {
        public string AccessToken { get; set; }
    }
}
