/*
 * Backs the lock screen: UnlockAppCommand asks AuthServices to validate the user and closes the
 * modal lock page only when that check returns true.
 */
using CardManager.Services;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Acr.UserDialogs;
using Newtonsoft.Json;
using System.Security.Cryptography;
using CardManager.Models;
using CardManager.Extensions;
using CardManager.Pages;
using Plugin.InAppBilling;
using Plugin.LocalNotification;
using System.Net.Http;
using CardManager.Config;

namespace CardManager.ViewModels
{
    public class LockPageViewModel : CoreViewModel
    {
        private ICommand _unlockAppCommand;
        public ICommand UnlockAppCommand { get { return _unlockAppCommand; } set { if (Equals(_unlockAppCommand, value)) return; _unlockAppCommand = value; OnPropertyChanged(nameof(UnlockAppCommand)); } }


        public LockPageViewModel()
        {
            UnlockAppCommand = new CoreCommand(async obj =>
            {
                // A false result leaves the modal lock page open, so the user can run the command
                // again.
                if (await AuthServices.Instance.ValidateOrLockApp())
                {
                    await AppExtensions.PopModalAsync();
                }
                                    
            }, null);
        }

        public override void OnViewMessageReceived(string key, object obj)
        {
        }
    }
}
