using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Collections.Generic;
using CardManager.Models;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using CardManager.Database.Base;
using CardManager.Services;
#if __MOBILE__
using SQLite;
#endif

namespace CardManager.Database
{
    public partial class DbManager : DbBase
    {
		public async Task<CardModel> GetCardModel(Guid? cardGuidDevice)
		{
			if (cardGuidDevice == null || cardGuidDevice == Guid.Empty)
				return null;

			var card = (await this.GetByQuery<CardModel>(x => x.CardGuidDevice == cardGuidDevice,
				Instance.Connection, false))?.FirstOrDefault();

			return card;
		}

		public async Task<bool> CardIsPresent(Guid? cardGuidDevice)
		{
			if (cardGuidDevice == null || cardGuidDevice == Guid.Empty)
				return false;

			var card = (await this.GetByQuery<CardModel>(x => x.CardGuidDevice == cardGuidDevice,
				Instance.Connection, false))?.FirstOrDefault();

			return card != null;
		}

		public async Task<bool> DeleteCardModel(CardModel card, bool softDelete = false)
		{
			if (card == null)
				return false;

			var cards = await this.GetCardsByQueryEncryptedAsync(x => x.Merchant == card.Merchant && x.CardGuidDevice != card.CardGuidDevice,
				false);
			if (cards == null || !cards.Any())
			{
				var cardMerchants = await this.GetFirstCardsMerchantInfoByQueryAsync(x => x.CardMerchantInfoGuid == card.CardMerchantInfoGuid,
					false);

				await this.RemoveCardMerchantInfoAsync(cardMerchants, true);
			}

			var result = await this.DeleteByQuery<CardModel>(f => f.CardGuidDevice == card.CardGuidDevice,
				Instance.Connection, softDelete);

			this.AvailableCards.Remove(card);
			this.OnPropertyChanged(nameof(this.AvailableCards));

			return result;
		}

		public async Task<List<CardModel>> GetCardsNotSyncedWithServer()
		{
			var b2CId = await SystemServices.GetB2CId();

			if (b2CId == Guid.Empty)
				return null;

			var cards = await this.GetByQuery<CardModel>(c => !c.ChangesSyncedWithServer
				&& c.B2CId == b2CId, Instance.Connection, false);

			return cards;
		}

		public async Task<List<CardModel>> GetCardsNotSyncedWithDropbox()
		{
			var b2CId = await SystemServices.GetB2CId();

			if (b2CId == Guid.Empty)
				return null;

			var cards = await this.GetByQuery<CardModel>(c => !c.ChangesSyncedWithDropbox
				&& c.B2CId == b2CId, Instance.Connection, true);

			return cards;
		}
	}
}
