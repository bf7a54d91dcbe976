/*
 * Keeps merchant info records for cards in the local database and mirrors them in a bindable
 * collection. Single-record saves stamp the sync state, owner id and modification ticks, and
 * assign a key when one is missing, before an upsert keyed on CardMerchantInfoGuid. The batch save
 * and the mark-synced pass both go through that single-record path. Queries read through the
 * shared connection, and InitializeCardsMerchantInfo loads every row into the collection.
 */
using System;
using Cm.Common;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CardManager.Models;
using CardManager.Config;
using static CardManager.Config.AppData;
using System.Linq.Expressions;
using CardManager.Database.Base;
using System.Collections.ObjectModel;
using Xamarin.Forms.CommonCore;

namespace CardManager.Database
{
    public partial class DbManager : DbBase
    {
        /// <summary>
        /// The getter creates an empty collection on demand, so after null is assigned the next
        /// read returns a fresh empty collection. The setter raises a change only when a different
        /// instance is assigned.
        /// </summary>
        public ObservableCollection<CardMerchantInfo> CardMerchantInfo
        {
			get { return _cardMerchantInfo ?? (_cardMerchantInfo = new ObservableCollection<CardMerchantInfo>()); }
            set
            {
                if (Equals(CardMerchantInfo, value)) return;
                _cardMerchantInfo = value;
                OnPropertyChanged();
            } }
        internal async Task<Boolean> AddUpdateCardMerchantInfoAsync(CardMerchantInfo cardMerchantInfo, Boolean changesSynchedWithServer = false)
        {
            if (cardMerchantInfo == null)
                return false;
            
            Guid b2CId = await SystemServices.GetB2CId();
            // With no B2C id available, the save is refused only under the server backup strategy.
            // Under any other strategy the record is stored with an empty id.
            if(b2CId == Guid.Empty)
            {
                if (AppData.AppHistory?.CurrentBackupStrategy == (int)BackupStrategyEnum.ServerBackup)
                    return false;
            }
            cardMerchantInfo.ChangesSyncedWithServer = changesSynchedWithServer;
            cardMerchantInfo.B2CId = b2CId;
            cardMerchantInfo.ModifiedTicks = SystemServices.GetUtcTicks();


            // A record that arrives without a key gets a new Guid here, so the upsert below
            // inserts it as a new row instead of matching one stored under the default key.
            if (cardMerchantInfo.CardMerchantInfoGuid == default)
                cardMerchantInfo.CardMerchantInfoGuid = Guid.NewGuid();


            return await this.AddOrUpdate(cardMerchantInfo, x => x.CardMerchantInfoGuid, Instance.Connection);
        }

        internal async Task<Boolean> AddUpdateCardsMerchantInfoAsync(List<CardMerchantInfo> cardsMerchantInfo, Boolean setChangesSynchedWithServerTrue = false)
        {
			// An empty or null batch counts as success. Otherwise every record is attempted, and
			// one failure makes the whole result false without stopping the loop.
			if (cardsMerchantInfo == null || !cardsMerchantInfo.Any())
                return true;
            Boolean success = true;
            foreach (var cardMerchantInfo in cardsMerchantInfo)
            {
                if (!await AddUpdateCardMerchantInfoAsync(cardMerchantInfo, setChangesSynchedWithServerTrue))
                    success = false;
            }
            return success;
        }

        internal async Task TruncateCardMerchantInfo()
        {
            await TruncateAsync<CardMerchantInfo>(Instance.Connection);
        }

        //########################  QUERIES ############################
        internal async Task<CardMerchantInfo> GetFirstCardsMerchantInfoByQueryAsync(Expression<Func<CardMerchantInfo, Boolean>> exp, Boolean includeDeleted = false)
        {
           return   (await GetByQuery(exp, Instance.Connection, includeDeleted))?.FirstOrDefault();
        }

        internal async Task<ObservableCollection<CardMerchantInfo>> GetCardsMerchantInfoByQueryAsync(Expression<Func<CardMerchantInfo, Boolean>> exp, Boolean includeDeleted = false)
        {
            List<CardMerchantInfo> resultList = await GetByQuery(exp, Instance.Connection, includeDeleted);
            List<CardMerchantInfo> returnedList = new List<CardMerchantInfo>();
            foreach (var item in resultList)
            {
                returnedList.Add(item);
            }
            return returnedList.ToObservable();
        }
        internal async Task<List<CardMerchantInfo>> GetAllCardsMerchantInfo()
        {
            return await GetAll<CardMerchantInfo>(Instance.Connection).ConfigureAwait(false);
        }
        internal async Task InitializeCardsMerchantInfo()
        {
            CardMerchantInfo = (await GetAllCardsMerchantInfo())?.ToObservable();
        }
        /// <summary>
        /// Every stored record gets its Dropbox flag set and is saved again through
        /// AddUpdateCardsMerchantInfoAsync with the default argument. That call also sets
        /// ChangesSyncedWithServer to false and refreshes ModifiedTicks on each record.
        /// </summary>
        internal async Task<Boolean> MarkCardsMerchantInfoDropboxSynched()
        {
            var allMerchantInfo = await GetAll<CardMerchantInfo>(Instance.Connection);
            foreach (var item in allMerchantInfo)
            {
                item.ChangesSyncedWithDropbox = true;
            }
            return await AddUpdateCardsMerchantInfoAsync(allMerchantInfo);

        }





    }




}
