/*
 * Outcomes of the sign-in, sign-up and password-reset flows, plus user cancellation and a locked
 * account.
 */
namespace CardManager.Config
{
    public enum SignInStatusEnum
    {
        SuccessfulSignIn,
        UnsuccessfulSignIn,
        BeginPasswordReset,
        SuccessfulPasswordReset,
        UnsuccessfulPasswordReset,
        SuccessfulSignUpNewAccount,
        UnSuccessfulSignUpNewAccount,
        UserCancelException,
        AccountLocked
    }
}
