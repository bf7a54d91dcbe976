namespace CardManager.Dependencies
{
    /// <summary>
    /// Adds a pass to the platform wallet.
    /// </summary>
    public interface IPassKitService
    {
        /// <summary>
        /// Add the specified pass data to Wallet
        /// </summary>
        /// <param name="passBytes">The zipped file data containing the the pass.</param>
        /// <returns>true when the action is completed.</returns>
        bool AddPassToWallet(byte[] passBytes);
    }
}
