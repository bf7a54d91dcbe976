namespace Cm.Common
{
    /// <summary>
    /// Messages shared by the app and its web API; the server's error text carries these names.
    /// </summary>
    public enum CommonMessagesEnum
    {
        NoResultsReturned,
        NoServerConnection,
        TokenExpiredMessage,
        CardWasAdded,
        CardNotFoundInProfile,
        CardInputNotValid,
        CardSaveFailure,
        AccountLocked,
        InvalidUserNameOrPassword,
        MustConfirmRegistration,
        MerchantInfoSaveFailed,
        SensitiveCardsInCloudExist,
        FailedToUpdateDB,
        AddSuccess,
        IdNotFound,
        SignInNoLongerValid
    }
}
