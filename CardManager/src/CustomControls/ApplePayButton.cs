using System;
using Xamarin.Forms;

namespace CardManager.CustomControls
{
    /// <summary>
    /// Apple Pay button used to add cards to the wallet
    /// </summary>
    public class ApplePayButton : Button
    {
        /// <summary>
        /// This event is raised when the add to Apple Wallet button is clicked.
        /// </summary>
        public event EventHandler AddToAppleWallet;

        /// <summary>
        /// Raising the event from outside is what runs the command, since the constructor
        /// subscribes the command handler to it.
        /// </summary>
        public void InvokeAddToAppleWalletEvent(object sender, EventArgs e)
        {
            AddToAppleWallet?.Invoke(sender, e);
        }

        /// <summary>
        /// Dispose this instance to remove event handlers.
        /// </summary>
        public void Dispose()
        {
            AddToAppleWallet -= OnAddToAppleWalletButtonClicked;
        }

        /// <summary>
        /// Create a new button that runs its command when the wallet event is raised.
        /// </summary>
        public ApplePayButton()
        {
            AddToAppleWallet += OnAddToAppleWalletButtonClicked;
        }

        private void OnAddToAppleWalletButtonClicked(object sender, EventArgs e)
        {
            // With no command bound this does nothing; the command's CanExecute is not checked.
            Command?.Execute(CommandParameter);
        }
    }
}
