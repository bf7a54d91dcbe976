/*
 * Deletes and queries card merchant records on the shared database connection. The single-item
 * delete also updates the in-memory state through CardMerchantInfo.Remove and raises a change
 * notification for AvailableCards. The queries are scoped to the current B2C id from
 * SystemServices and return null rather than an empty list when that id is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CardManager.Database.Base;
using CardManager.Models;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager.Database
{
    public partial class DbManager : DbBase
    {
        #region Card Merchants

        public async Task<bool> DeleteCardMerchAsync(CardMerchantInfo cardMerchantInfo, bool softDelete = false)
        {
            // A null argument returns false without touching the database.
            if (cardMerchantInfo == null) return false;

            var success = await DeleteByQuery<CardMerchantInfo>(f => f.CardMerchantInfoGuid == cardMerchantInfo.CardMerchantInfoGuid, Instance.Connection, softDelete);

            // The in-memory removal and notification run even when the database delete reported
            // failure.
            CardMerchantInfo.Remove(cardMerchantInfo);
            OnPropertyChanged("AvailableCards");

            return success;
        }
        /// <summary>
        /// Deletes each item in turn and keeps going after a failure, so one failed item gives
        /// false while the rest are still deleted; an empty list gives true.
        /// </summary>
        private async Task<bool> DeleteCardMerchAsync(List<CardMerchantInfo> cardsMerchInfoToDelete, bool softDelete = false)
        {
            bool success = true;

            foreach (var merch in cardsMerchInfoToDelete)
            {
                if (!await DeleteByQuery<CardMerchantInfo>(m => m.CardMerchantInfoGuid == merch.CardMerchantInfoGuid, Instance.Connection, softDelete))
                    success = false;
            }

            return success;
        }

        //Query
        public async Task<List<CardMerchantInfo>> GetSoftDeletedCardsMerchantInfo()
        {
            Guid b2CId = await SystemServices.GetB2CId();
            if (b2CId == Guid.Empty) return null;

            var cards = await GetByQuery<CardMerchantInfo>(c => c.SoftDeleted == true
                && c.B2CId == b2CId, Instance.Connection, enableChildren: true);

            // Copies the query results into a new list.
            var result = new List<CardMerchantInfo>();
            foreach (var card in cards)
                result.Add(card);

            return result;
        }
        public async Task<List<CardMerchantInfo>> GetCardMerchantBDBSThatNeedICloudUpdate()
        {
            Guid b2CId = await SystemServices.GetB2CId();
            if (b2CId == Guid.Empty) return null;

            // Selects records whose changes are flagged as not yet synced with iCloud.
            return await GetByQuery<CardMerchantInfo>(c => c.ChangesSyncedWithiCloud == false && c.B2CId == b2CId, Instance.Connection, enableChildren: true);
        }
        public async Task<List<CardMerchantInfo>> GetCardMerchantBDBSThatNeedDropboxUpdate()
        {
            Guid b2CId = await SystemServices.GetB2CId();
            if (b2CId == Guid.Empty) return null;

            return await GetByQuery<CardMerchantInfo>(c => c.ChangesSyncedWithDropbox == false && c.B2CId == b2CId, Instance.Connection, enableChildren: true);
        }

        public async Task<bool> TryGetExistingFavoriteAsync(Guid? cardMerchantInfoGuid)
        {
            // A null or empty Guid returns false without running a query.
            if (!cardMerchantInfoGuid.HasValue || cardMerchantInfoGuid == Guid.Empty) return false;

            // The null-conditional treats a null query result the same as no match.
            return (await GetByQuery<CardMerchantInfo>(x => x.CardMerchantInfoGuid == cardMerchantInfoGuid, Instance.Connection, enableChildren: false))?.FirstOrDefault() != null;
        }

        #endregion
    }
}
