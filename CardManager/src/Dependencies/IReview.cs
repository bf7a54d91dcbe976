namespace CardManager.Dependencies
{
    /// <summary>
    /// Asks the platform to show its in-app rating prompt.
    /// </summary>
    public interface IReview
    {
        /// <summary>
        /// Prints native in-app review dialog for the iOS apps. 
        /// </summary>
        /// <param name="appId">The app identifier for the application.</param>
        void RateApplication(string appId);
    }
}
