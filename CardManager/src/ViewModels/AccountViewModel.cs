/*
 * Backs the sign-in screen. The constructor binds four commands to async methods, and the other
 * three command properties start null. Continuing without sign-in sets no-backup mode, swaps in
 * the shell, makes sure a passphrase exists, starts the card URL fetch and asks the cards view
 * model to refresh card types. Signing in follows the same route under server backup and moves the
 * phone's cards to the account id first. Both routes write the shared static state in Db, AppData
 * and SystemServices, and HideLoginObjects tracks the sign-in only.
 */
using CardManager.Config;
using CardManager.Extensions;
using CardManager.Features.LogOn;
using CardManager.Models;
using CardManager.Standard.Resx;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace CardManager.ViewModels
{
    public class AccountViewModel : Xamarin.Forms.CommonCore.CoreViewModel
    {
        #region IVMinterfaceMethods

        SecureNonDbProfileModel _profileModelProperty;
        /// <summary>
        /// The getter creates an empty profile on first read, so bindings never see null. The
        /// setter returns early on an equal value, so no change event is raised.
        /// </summary>
        public SecureNonDbProfileModel ProfileModelProperty { get { return _profileModelProperty ?? (_profileModelProperty = new SecureNonDbProfileModel()); } set { if (Equals(_profileModelProperty, value)) { return; } _profileModelProperty = value; OnPropertyChanged("ProfileModelProperty"); } }

        /// <summary>
        /// Every property below uses the same pattern as the profile: store the value and raise
        /// OnPropertyChanged only when it actually changes.
        /// </summary>
        ICommand _continueNoSigninCommand;
        public ICommand ContinueNoSigninCommand { get { return _continueNoSigninCommand; } set { if (Equals(_continueNoSigninCommand, value)) { return; } _continueNoSigninCommand = value; OnPropertyChanged("ContinueNoSigninCommand"); } }

        ICommand _createAccount;
        public ICommand CreateAccount { get { return _createAccount; } set { if (Equals(_createAccount, value)) { return; } _createAccount = value; OnPropertyChanged("CreateAccount"); } }

        ICommand _clearDataReturnToLogin;
        public ICommand ClearDataReturnToLogin { get { return _clearDataReturnToLogin; } set { if (Equals(_clearDataReturnToLogin, value)) { return; } _clearDataReturnToLogin = value; OnPropertyChanged("ClearDataReturnToLogin"); } }

        ICommand _returnToLogin;
        public ICommand ReturnToLogin { get { return _returnToLogin; } set { if (Equals(_returnToLogin, value)) { return; } _returnToLogin = value; OnPropertyChanged("ReturnToLogin"); } }

        ICommand _sendEmailVerification;
        public ICommand SendEmailVerification { get { return _sendEmailVerification; } set { if (Equals(_sendEmailVerification, value)) { return; } _sendEmailVerification = value; OnPropertyChanged("SendEmailVerification"); } }

        ICommand _sendPassResetEmail;
        public ICommand SendPassResetEmail { get { return _sendPassResetEmail; } set { if (Equals(_sendPassResetEmail, value)) { return; } _sendPassResetEmail = value; OnPropertyChanged("SendPassResetEmail"); } }

        ICommand _loginCommand;
        public ICommand LoginCommand { get { return _loginCommand; } set { if (Equals(_loginCommand, value)) { return; } _loginCommand = value; OnPropertyChanged("LoginCommand"); } }

        /// <summary>True while signing in: the login choices hide and the spinner shows.</summary>
        bool _hideLoginObjects;
        public bool HideLoginObjects { get { return _hideLoginObjects; } set { if (Equals(_hideLoginObjects, value)) { return; } _hideLoginObjects = value; OnPropertyChanged("HideLoginObjects"); } }

        public AccountViewModel()
        {
            ContinueNoSigninCommand = new CoreCommand(async obj => await PerformContinueNoSignIn(), null, null);
            ClearDataReturnToLogin = new CoreCommand(async obj => await PerformClearDataReturnToLoginAsync(), null, null);
            LoginCommand = new CoreCommand(async obj => await PerformLoginAndNavigate(), null, null);

            // Unlike ClearDataReturnToLogin, this goes back to the login page without resetting
            // the profile.
            ReturnToLogin = new CoreCommand(async obj => await AppExtensions.PopToOrCreateAsync<AzureLoginPage>(false, null, true, null), null, null);
        }

        private async Task PerformContinueNoSignIn()
        {
            // The list of available cards is emptied before the shell is created.
            Db.CurrentBackupStrategy = BackupStrategyEnum.NoBackup;
            Db.AvailableCards.Clear();

            // BeginInvokeOnMainThread only queues the page swap. The steps below can run before
            // the shell appears.
            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage = new AppShell());

            Db.CurrentBackupStrategy = BackupStrategyEnum.NoBackup;
            AppData.AppHistory.AcceptedEULA = true;
            // A random GUID string is saved only when no passphrase exists or it is blank. An
            // existing passphrase is kept.
            if (string.IsNullOrWhiteSpace(await SystemServices.GetPassPhrase()))
            {
                await SystemServices.SavePassPhrase(Guid.NewGuid().ToString());
            }
            // The fetch is started and not awaited, so this method goes on while it runs.
            SystemServices.GetCardUrlsAllAsync().Forget();

            SystemServices.LogLoginEvent(BackupStrategyEnum.NoBackup);

            // If no cards view model is returned, or no handler is set, the null-conditionals make
            // this a no-op.
            CoreDependencyService.GetViewModel<CardsViewModel>(false)?.OnCardTypesRefreshed?.Invoke();
        }

        /// <summary>
        /// Signs in with the B2C account, then works as the continue-without-sign-in path does, but
        /// under server backup with the account's B2C id and email, and loads the profile's cards
        /// from the server. A failed sign-in shows the unable-to-log-in message; a cancel nothing.
        /// </summary>
        public async Task PerformLoginAndNavigate()
        {
            if (!AppData.IsConnected)
            {
                // This returns before HideLoginObjects is set, so the spinner never shows while
                // offline.
                ShowNetworkConnectionErrorMessageDoNothing();
                return;
            }

            HideLoginObjects = true;
            try
            {
                var user = await B2CAuthenticationService.Instance.SignInAsync();
                // Comparing with true treats a null user the same as one who is not authenticated.
                if (user?.IsAuthenticated != true)
                {
                    // A null user gives a null status here, so it still gets the message. Only a
                    // user cancel stays silent.
                    if (user?.SignInStatus != SignInStatusEnum.UserCancelException)
                        ShowMessage(AppResources.UnableToLoginTitle, AppResources.UnableToLoginBody);
                    return;
                }

                // The phone's own cards, their merchant info and categories carry its offline id
                // (the passphrase): they take the account's id, unsynced, so that the refresh below
                // sends them before it keeps only what the server has.
                var phoneId = await SystemServices.GetB2CId();
                await SystemServices.SaveB2CID(user.UserIdentifier);
                await SystemServices.SaveEmailAddress(user.EmailAddress);
                var accountId = await SystemServices.GetB2CId();
                // Cards are moved only when the id read before the save differs from the id read
                // after it.
                if (phoneId != Guid.Empty && phoneId != accountId)
                {
                    var cards = await Db.GetByQuery<CardModel>(c => c.B2CId == phoneId, Db.Connection);
                    cards.ForEach(c => { c.B2CId = accountId; c.ChangesSyncedWithServer = false; });
                    await Db.AddUpdateCardsAsync(cards);
                    await Db.AddUpdateCardsMerchantInfoAsync(await Db.GetByQuery<CardMerchantInfo>(m => m.B2CId == phoneId, Db.Connection));
                    await Db.AddUpdateCardTypesAsync(await Db.GetByQuery<CardTypeModel>(t => t.B2CId == phoneId, Db.Connection));
                }
                // Server backup is set only after the migration, and the refresh is awaited last,
                // so the spinner stays up until the refresh ends.
                Db.CurrentBackupStrategy = BackupStrategyEnum.ServerBackup;
                AppData.AppHistory.AcceptedEULA = true;
                Device.BeginInvokeOnMainThread(() => Application.Current.MainPage = new AppShell());
                SystemServices.LogLoginEvent(BackupStrategyEnum.ServerBackup);
                await SystemServices.RefreshAllDataFromServer();
            }
            catch (Exception)
            {
                // Any exception shows the same message. This includes one thrown by the refresh
                // after the shell was already queued.
                ShowMessage(AppResources.UnableToLoginTitle, AppResources.UnableToLoginBody);
            }
            finally
            {
                // This runs on every path after the spinner is shown, including the cancel and
                // failure returns.
                HideLoginObjects = false;
            }
        }

        public async Task PerformClearDataReturnToLoginAsync()
        {
            InitializeViewModel();
            await AppExtensions.PopToOrCreateAsync<AzureLoginPage>(false, null, true, null);
        }

        public void InitializeViewModel()
        {
            // ResetDefaultValues changes the existing object in place, so the property setter
            // never runs. The explicit OnPropertyChanged tells bindings to re-read the profile.
            ProfileModelProperty.ResetDefaultValues();
            OnPropertyChanged("ProfileModelProperty");
        }
        #endregion

        #region IVMinterfaceEventHandlers
        /// <summary>
        /// Messages from the view are received and ignored.
        /// </summary>
        public override void OnViewMessageReceived(string key, object obj)
        {

        }

        #endregion
    }
}
