/*
 * Base view model with a card-deletion flow. When a card cannot be shown, the user gets an action
 * sheet that offers to delete it. Choosing delete pops the current page and removes the card from
 * the local database. If there is no card, an alert is shown instead.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.Standard.Resx;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using static Cm.Common.CardServices;

namespace CardManager.ViewModels.Base
{
    public class CardsBaseViewModel : CoreViewModel
    {
        public CardsBaseViewModel()
        {
        }

        public async Task DisplayUnableToDisplayCardDelete(CardModel currentCard)
        {
            // The sheet returns the text of the pressed button, so the choice is found by
            // comparing that text with the DeleteCard resource string; choosing Cancel falls
            // through and does nothing.
            var action = await UserDialogs.Instance.ActionSheetAsync(AppResources.UnableToShowCard, AppResources.Cancel, null, null, AppResources.DeleteCard);
            
            if(action == AppResources.DeleteCard)
            {
                // A null card gives default(int), which is 0, cast to Category, and the call still
                // runs so the page is popped and the alert shown.
                await PerformRemoveCardNoPrompt(currentCard, (Category)(currentCard?.CardTypeId ?? default(int)));
            }
        }

        public async Task PerformRemoveCardNoPrompt(CardModel currentCard, Category cardType)
        {
            // The page is popped before the null check, so the user leaves the page even when
            // nothing can be deleted.
            AppExtensions.PopPage();
            if (currentCard == null)
            {
                // The alert is sent to the main thread so it can be shown whatever thread this
                // continuation runs on.
                Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.Alert(AppResources.UnableToDeleteCard + " " + AppResources.TryAgainLater));
                return;
            }
            await SystemServices.RemoveCardFromLocalDbAsync(currentCard);
        }
        public override void OnViewMessageReceived(string key, object obj)
        {
        }
    }
}
