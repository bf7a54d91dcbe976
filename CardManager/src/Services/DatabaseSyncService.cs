/*
 * Reconciles the working card database with a second, sync-side database for Dropbox or iCloud
 * sync. SyncWithWorkingDatabaseAsync opens the sync connection and loads cards, merchant info and
 * card types from both sides. It then decrypts client-encrypted working cards and runs adds,
 * updates and, unless this is the initial sync, deletes. Each of these steps computes differences
 * through DbManager and writes through the shared AddOrUpdate helpers, which flag every record as
 * synced with the chosen provider before saving it. Afterwards the card filter and card types are
 * reloaded, and the overall result is true only if every step reported success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CardManager.Config;
using CardManager.Database;
using CardManager.Extensions;
using CardManager.Models;

namespace CardManager.Services
{
    public class DatabaseSyncService
    {
        /// <summary>
        /// Created on first access of Instance; Lazy's default mode makes that creation
        /// thread-safe.
        /// </summary>
        private static readonly Lazy<DatabaseSyncService> instance = new Lazy<DatabaseSyncService> (() => new DatabaseSyncService ());
        public static DatabaseSyncService Instance {
            get { return instance.Value; }
        }
        readonly System.Threading.SemaphoreSlim _semaphore;

        /// <summary>
        /// Resolved on each access rather than stored, so every call goes through
        /// DbManager.Instance.
        /// </summary>
        public DbManager Db => DbManager.Instance;

        public DatabaseSyncService ()
        {
            _semaphore = new System.Threading.SemaphoreSlim (1, 1);

        }

        #region Sync Business
        /// <summary>
        /// Compares the current Cards database against the synced database and applies the card differences to keep the database current.
        /// </summary>
        /// <returns>True if all sync steps succeeded.</returns>
        /// <param name="backupActionEnum">Backup action enum.</param>
        public async Task<bool> SyncWithWorkingDatabaseAsync(bool softDelete, BackupActionEnum backupActionEnum, string newPassPhrase, bool isInitialSync = false)
        {
            // Only the two cloud sync actions are handled; any other action returns false before
            // any connection is opened or data read, which is why the switches in the AddOrUpdate
            // helpers need no default case.
            if (backupActionEnum != BackupActionEnum.DropboxSync && backupActionEnum != BackupActionEnum.iCloudSync)
                return false;

            // The sync connection must be initialised before the reads below use
            // Db.SyncConnection.
            Db.InitSyncConnection();

            // Sync-side reads pass false and working-side reads pass true as the second argument;
            // read failures for cards and merchant info are not caught here and propagate to the
            // caller.
            List<CardModel> syncNotSoftDeletedCards = await Db.GetAll<CardModel>(Db.SyncConnection, false);
            List<CardModel> currentCardsIncludeSoftDeleted = await Db.GetAll<CardModel>(Db.Connection, true);
            List<CardMerchantInfo> syncNotSoftDeletedCardsMerchInfo = await Db.GetAll<CardMerchantInfo>(Db.SyncConnection, false);
            List<CardMerchantInfo> currentCardsMerchInfoIncludeSoftDeleted = await Db.GetAll<CardMerchantInfo>(Db.Connection, true);

            List<CardTypeModel> syncNotSoftDeletedCardTypes = new List<CardTypeModel>();
            List<CardTypeModel> currentCardTypesIncludeSoftDeleted = new List<CardTypeModel>();
            bool syncCardTypesLoaded = true;
            // A failed card type read is swallowed and leaves an empty list. For the backup side,
            // card type deletes are then skipped.
            try
            {
                syncNotSoftDeletedCardTypes = await Db.GetAll<CardTypeModel>(Db.SyncConnection, false);
            }
            catch (Exception)
            {
                syncCardTypesLoaded = false;
            }
            try
            {
                // A failure here is swallowed without clearing syncCardTypesLoaded, leaving the
                // working card type list empty for adds, updates and deletes.
                currentCardTypesIncludeSoftDeleted = await Db.GetAll<CardTypeModel>(Db.Connection, true);
            }
            catch (Exception)
            {
            }

            // Decryption runs before any comparison; its returned flag is not used, so a failed
            // re-save does not change this method's result.
            await RemoveEncryption(newPassPhrase, currentCardsIncludeSoftDeleted);

            // Adds, updates and deletes each run regardless of the others' outcome; for example
            // adds false, updates true and deletes true still yields false at the end.
            bool addsResult = await SyncAddsAsync(syncNotSoftDeletedCards, currentCardsIncludeSoftDeleted, syncNotSoftDeletedCardsMerchInfo, currentCardsMerchInfoIncludeSoftDeleted,
                syncNotSoftDeletedCardTypes, currentCardTypesIncludeSoftDeleted, backupActionEnum);
            bool updatesResult = await SyncUpdatesAsync(syncNotSoftDeletedCards, currentCardsIncludeSoftDeleted, syncNotSoftDeletedCardsMerchInfo, currentCardsMerchInfoIncludeSoftDeleted,
                syncNotSoftDeletedCardTypes, currentCardTypesIncludeSoftDeleted, backupActionEnum);
            bool deleteResult = true;
            // On the initial sync nothing is deleted, so working records absent from the sync side
            // are kept and deleteResult stays true.
            if (isInitialSync == false)
            {
                // Example: if the sync card type read failed, the working card type list is passed
                // as both lists, so its difference with itself is empty.
                deleteResult = await SyncDeletesAsync(syncNotSoftDeletedCards, currentCardsIncludeSoftDeleted, syncNotSoftDeletedCardsMerchInfo, currentCardsMerchInfoIncludeSoftDeleted,
                    syncCardTypesLoaded ? syncNotSoftDeletedCardTypes : currentCardTypesIncludeSoftDeleted, currentCardTypesIncludeSoftDeleted, softDelete);
            }
            // After the writes, the filter stored in AppData.AppHistory is reapplied and card
            // types are reinitialised from the updated data.
            await Db.FilterAvailableCards((AvailableCardsFilterEnum)AppData.AppHistory.CurrentAvailableCardsFilter);
            await Db.InitializeCardTypes();
            return addsResult && updatesResult && deleteResult;
        }

        /// <summary>
        /// Decrypts each client-encrypted card with passPhrase and saves the decrypted copy through
        /// AddUpdateCardAsync; unencrypted cards are skipped. A failed save sets the result to
        /// false but the loop continues, and a null list counts as success.
        /// </summary>
        public async Task<bool> RemoveEncryption(string passPhrase, List<CardModel> currentCards)
        {
            bool success = true;
            if (currentCards == null)
                return true;

            foreach (CardModel card in currentCards)
            {
                if (card.IsClientEncrypted)
                {
                    var decryptedCard = card.PerformDecryptCard(passPhrase);
                    var decryptedSuccess = await Db.AddUpdateCardAsync(decryptedCard, false);
                    if(!decryptedSuccess)
                    {
                        success = false;
                    }
                }
            }
            return success;
        }
        
        /// <summary>
        /// Records that Db reports as present on the sync side but not in the working lists are
        /// written to the working database. When all three difference sets are null or empty it
        /// returns true without writing; otherwise all three helpers run, even for sets that are
        /// empty.
        /// </summary>
        private async Task<bool> SyncAddsAsync(List<CardModel> syncNotSoftDeletedCards, List<CardModel> currentCards, List<CardMerchantInfo> syncNotSoftDeletedCardsMerchInfo, List<CardMerchantInfo> currentCardsMerchInfo,
            List<CardTypeModel> syncNotSoftDeletedCardTypes, List<CardTypeModel> currentCardTypes, BackupActionEnum backupActionEnum)
        {
            var newCards = Db.GetCardsInList1NotInList2(syncNotSoftDeletedCards, currentCards);
            var newCardsMerchInfo = Db.GetCardsMerchInfoInList1NotInList2(syncNotSoftDeletedCardsMerchInfo, currentCardsMerchInfo);
            var newCardTypes = Db.GetCardTypesInList1NotInList2(syncNotSoftDeletedCardTypes, currentCardTypes);
            if ((newCards == null || !newCards.Any()) && (newCardsMerchInfo == null || !newCardsMerchInfo.Any()) && (newCardTypes == null || !newCardTypes.Any()))
                return true;

            bool cardsSuccess = await AddOrUpdateCards(backupActionEnum, newCards);
            bool cardMerchInfoSuccess = await AddOrUpdateCardsMerchInfo(backupActionEnum, newCardsMerchInfo);
            bool cardTypeSuccess = await AddOrUpdateCardTypes(backupActionEnum, newCardTypes);
           
            return cardsSuccess && cardMerchInfoSuccess && cardTypeSuccess;
        }

        /// <summary>
        /// Same shape as SyncAddsAsync but for records Db reports as present on both sides;
        /// whatever records Db returns as matched are flagged and written back through the same
        /// helpers.
        /// </summary>
        private async Task<bool> SyncUpdatesAsync(List<CardModel> syncCards, List<CardModel> currentCards, List<CardMerchantInfo> syncNotSoftDeletedCardsMerchInfo, List<CardMerchantInfo> currentCardsMerchInfo,
            List<CardTypeModel> syncNotSoftDeletedCardTypes, List<CardTypeModel> currentCardTypes, BackupActionEnum backupActionEnum)
        {
            var matchedCards = Db.GetCardsInList1AndList2(syncCards, currentCards);
            var matchedCardsMerchInfo = Db.GetCardsMerchInfoInList1AndList2(syncNotSoftDeletedCardsMerchInfo, currentCardsMerchInfo);
            var matchedCardTypes = Db.GetCardTypesInList1AndList2(syncNotSoftDeletedCardTypes, currentCardTypes);
            if ((matchedCards == null || !matchedCards.Any()) && (matchedCardsMerchInfo == null || !matchedCardsMerchInfo.Any()) && (matchedCardTypes == null || !matchedCardTypes.Any()))
                return true;

            bool cardSuccess = await AddOrUpdateCards(backupActionEnum, matchedCards);

            bool cardMerchInfoSuccess = await AddOrUpdateCardsMerchInfo(backupActionEnum, matchedCardsMerchInfo);

            bool cardTypeSuccess = await AddOrUpdateCardTypes(backupActionEnum, matchedCardTypes);

            return cardSuccess && cardMerchInfoSuccess && cardTypeSuccess;
        }

        /// <summary>
        /// Flags each card as synced with the chosen provider, then saves it on its own; a failed
        /// save marks the result false without stopping the loop.
        /// </summary>
        private async Task<bool> AddOrUpdateCards(BackupActionEnum backupActionEnum, IEnumerable<CardModel> matchedCards)
        {
            bool success = true;
            foreach (CardModel card in matchedCards)
            {
                switch (backupActionEnum)
                {
                    case BackupActionEnum.DropboxSync:
                        card.ChangesSyncedWithDropbox = true;
                        break;
                    case BackupActionEnum.iCloudSync:
                        card.ChangesSyncedWithiCloud = true;
                        break;
                }

                var successUpdateAdd = await Db.AddUpdateCardAsync(card, false);
                if (!successUpdateAdd)
                    success = false;
            }
            return success;
        }

        /// <summary>
        /// Same per-record pattern as AddOrUpdateCards, applied to merchant info records.
        /// </summary>
        private async Task<bool> AddOrUpdateCardsMerchInfo(BackupActionEnum backupActionEnum, IEnumerable<CardMerchantInfo> matchedCardsMerchInfo)
        {
            bool success = true;
            foreach (CardMerchantInfo cardMerchInfo in matchedCardsMerchInfo)
            {
                switch (backupActionEnum)
                {
                    case BackupActionEnum.DropboxSync:
                        cardMerchInfo.ChangesSyncedWithDropbox = true;
                        break;
                    case BackupActionEnum.iCloudSync:
                        cardMerchInfo.ChangesSyncedWithiCloud = true;
                        break;
                }
                var successUpdateAdd = await Db.AddUpdateCardMerchantInfoAsync(cardMerchInfo, false);
                if (!successUpdateAdd)
                    success = false;
            }
            return success;
        }

        /// <summary>
        /// Unlike the card helpers, card types are flagged in a loop first and then saved in one
        /// batch call, so the result reflects that single call; the batch call is made even for an
        /// empty set.
        /// </summary>
        private async Task<bool> AddOrUpdateCardTypes(BackupActionEnum backupActionEnum, IEnumerable<CardTypeModel> matchedCardTypes)
        {
            bool success = true;
            foreach (CardTypeModel cardType in matchedCardTypes)
            {
                switch (backupActionEnum)
                {
                    case BackupActionEnum.DropboxSync:
                        cardType.ChangesSyncedWithDropbox = true;
                        break;
                    case BackupActionEnum.iCloudSync:
                        cardType.ChangesSyncedWithiCloud = true;
                        break;
                }
            }

            var successUpdateAdds = await Db.AddUpdateCardTypesAsync(matchedCardTypes?.ToList(), false);
            if (!successUpdateAdds)
                success = false; 

            return success;
        }

        /// <summary>
        /// Working-side records that Db reports as absent from the sync side are deleted, soft or
        /// hard according to softDelete. Deletes run in the order cards, merchant info, card types,
        /// and all three run even if an earlier one fails.
        /// </summary>
        private async Task<bool> SyncDeletesAsync(List<CardModel> syncNotSoftDeletedCards, List<CardModel> currentCards, List<CardMerchantInfo> syncNotSoftDeletedCardsMerchInfo, List<CardMerchantInfo> currentCardsMerchInfo,
            List<CardTypeModel> syncNotSoftDeletedCardTypes, List<CardTypeModel> currentCardTypes, bool softDelete)
        {
            var deletedCards = Db.GetCardsInList1NotInList2(currentCards, syncNotSoftDeletedCards);
            var deletedCardsMerchInfo = Db.GetCardsMerchInfoInList1NotInList2(currentCardsMerchInfo, syncNotSoftDeletedCardsMerchInfo);
            var deletedCardTypes = Db.GetCardTypesInList1NotInList2(currentCardTypes, syncNotSoftDeletedCardTypes);
            if ((deletedCards == null || !deletedCards.Any()) && (deletedCardsMerchInfo == null || !deletedCardsMerchInfo.Any()) && (deletedCardTypes == null || !deletedCardTypes.Any()))
                return true;

            var cardsDeleted = await Db.DeleteCards(deletedCards.ToList(), softDelete);
            var merchInfoDeleted = await Db.DeleteCardsMerchInfo(deletedCardsMerchInfo.ToList(), softDelete);
            var cardTypesDeleted = await Db.DeleteCardTypes(deletedCardTypes.ToList(), softDelete);

            return cardsDeleted && merchInfoDeleted && cardTypesDeleted;
        }
        #endregion
    }
}
