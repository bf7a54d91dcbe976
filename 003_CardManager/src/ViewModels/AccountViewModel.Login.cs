using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using CardManager.Config;
using CardManager.Extensions;
using CardManager.Features.LogOn;
using CardManager.Standard.Resx;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager.ViewModels
{
    public partial class AccountViewModel
    {
        bool _hideLoginObjects;
        /// <summary>
        /// True while sign-in runs: AzureLoginPage then hides its choices and spins instead.
        /// </summary>
        public bool HideLoginObjects { get { return _hideLoginObjects; } set { if (_hideLoginObjects == value) { return; } _hideLoginObjects = value; OnPropertyChanged("HideLoginObjects"); } }

        ICommand _loginCommand;
        public ICommand LoginCommand => _loginCommand ?? (_loginCommand = new CoreCommand(async obj => await PerformLoginAndNavigate(), null, null));

        /// <summary>
        /// Signs in with B2C. A signed-in user gets server backup, their B2C id and email, and the
        /// shell, which then loads their cards from the server; anything else shows the
        /// unable-to-log-in alert and leaves the user where they are.
        /// </summary>
        public async Task PerformLoginAndNavigate()
        {
            HideLoginObjects = true;
            try
            {
                var user = await B2CAuthenticationService.Instance.SignInAsync();
                if (user?.IsAuthenticated != true)
                {
                    if (user?.SignInStatus != SignInStatusEnum.UserCancelException)
                        await UserDialogs.Instance.AlertAsync(AppResources.UnableToLoginBody, AppResources.UnableToLoginTitle);
                    return;
                }

                await SystemServices.SaveB2CID(user.UserIdentifier);
                await SystemServices.SaveEmailAddress(user.EmailAddress);
                Db.CurrentBackupStrategy = BackupStrategyEnum.ServerBackup;
                AppData.AppHistory.AcceptedEULA = true;
                SystemServices.LogLoginEvent(BackupStrategyEnum.ServerBackup);
                Device.BeginInvokeOnMainThread(() => Application.Current.MainPage = new AppShell());
                SystemServices.RefreshAllDataFromServer().Forget();
            }
            catch (Exception)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.UnableToLoginBody, AppResources.UnableToLoginTitle);
            }
            finally
            {
                HideLoginObjects = false;
            }
        }
    }
}
