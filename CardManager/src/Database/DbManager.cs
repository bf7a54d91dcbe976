using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CardManager.Config;
using CardManager.Database.Base;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.Services;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager.Database
{
    public partial class DbManager : DbBase
    {
        #region Variables

        private ObservableCollection<CardRulesModel> _cardRules;
        private ObservableCollection<CardModel> _availableCards;
        private ObservableCollection<CardModel> _availableCardsDistinct;
        private ObservableCollection<CardUrlsModel> _CardUrls;

    
        private ObservableCollection<MerchanIdGroupId> _merchanIdGroupId;
        private ObservableCollection<CardMerchantInfo> _cardMerchantInfo;

        private CardDataGroup _cardMerchantGroup;
        private ObservableCollection<CardTypeModel> _cardTypes;

        #endregion

          #region Card Rules

        public ObservableCollection<CardRulesModel> CardRules
        {
            // Created on first read, so CardRules is never null.
            get => _cardRules ?? (_cardRules = new ObservableCollection<CardRulesModel>());
            set
            {
                // Equals on collections compares references, so assigning a new collection with
                // the same items still raises a change.
                if (Equals(CardRules, value))
                    return;
                _cardRules = value;
                OnPropertyChanged(nameof(CardRules));
            }
        }

        /// <summary>
        /// Add or update cardRule list
        /// </summary>
        /// <param name="cardRules"></param>
        /// <returns></returns>
        internal async Task<bool> AddUpdateCardRulesAsync(List<CardRulesModel> cardRules)
        {
            var success = true;
            // Every rule is attempted even after a failure; the result is false if any single save
            // failed.
            foreach (var cardRule in cardRules)
            {
                var result = await AddUpdateCardRuleAsync(cardRule, false);
                if (result == false)
                    success = false;
            }

            return success;
        }

        /// <summary>
        /// Add or update CardRule
        /// </summary>
        /// <param name="cardRule">CardRule to add</param>
        /// <returns>bool</returns>
        internal async Task<bool> AddUpdateCardRuleAsync(CardRulesModel cardRule, bool refreshList = true)
        {
            return await AddOrUpdate<CardRulesModel, int>(cardRule, x => x.CardRulesId, Instance.Connection);
        }

        internal async Task<List<CardRulesModel>> GetAllCardRules()
        {
            return await GetAll<CardRulesModel>(Instance.Connection, false).ConfigureAwait(false);
        }

        internal async Task InitializeCardRules()
        {
            CardRules = (await GetAllCardRules()).ToObservable();
        }

        internal async Task<bool> RefreshCardRulesAllAsync(List<CardRulesModel> cardRules)
        {
            var updateResult = await AddUpdateCardRulesAsync(cardRules);
            // Stale rules are deleted only when every rule was saved, so a partial failure never
            // removes rows.
            if (updateResult)
            {
                await CleanCardRules(cardRules);
            }

            var allCardRules = await GetAll<CardRulesModel>(Instance.Connection, false);
            // The collection is refilled in place rather than replaced, so anything bound to
            // CardRules keeps the same instance.
            CardRules.Clear();
            allCardRules.ForEach(obj =>
            {
                CardRules.Add(obj);
            });
            OnPropertyChanged(nameof(CardRules));
            
            return updateResult;
        }

        internal async Task<bool> RefreshCardRulesSingleAsync(CardRulesModel cardRule)
        {
            var result = await AddUpdateCardRuleAsync(cardRule);
            // Only a rule with a new id is appended; an entry with an existing id is left as is in
            // the collection.
            if (!CardRules.Any(x => x.CardRulesId == cardRule.CardRulesId))
            {
                CardRules.Add(cardRule);
            }

            OnPropertyChanged(nameof(CardRules));
            return result;
        }

        /// <summary>
        /// Remove any CardRulesModels not present in a given list
        /// </summary>
        /// <param name="modelsToKeep"></param>
        /// <returns></returns>
        public async Task<bool> CleanCardRules(IEnumerable<CardRulesModel> modelsToKeep)
        {
            var cardRules = await GetAll<CardRulesModel>(Instance.Connection, false);
            // Except also drops duplicates, so each stale id is deleted once.
            var models = cardRules.Except(modelsToKeep, new CardRulesModelEqualityComparer());
            foreach (var model in models)
            {
                await DeleteByQuery<CardRulesModel>(m => m.CardRulesId == model.CardRulesId, Instance.Connection, true);
            }

            return true;
        }

        #endregion

         #region Cards

        public ObservableCollection<CardModel> AvailableCards
        {
            get => _availableCards ?? (_availableCards = new ObservableCollection<CardModel>());
            set
            {
                if (Equals(AvailableCards, value))
                    return;
                _availableCards = value;
                OnPropertyChanged(nameof(AvailableCards));
            }
        }

        public ObservableCollection<CardModel> AvailableCardsDistinct
        {
            // No lazy creation here, so this can be null until it is set.
            get => _availableCardsDistinct;
            set
            {
                if (Equals(AvailableCardsDistinct, value))
                    return;
                _availableCardsDistinct = value;
                OnPropertyChanged(nameof(AvailableCardsDistinct));
            }
        }


        /// <summary>
        /// Get all cards
        /// </summary>
        /// <returns></returns>
        internal async Task<List<CardModel>> GetAllCards()
        {
            var cards = await GetAll<CardModel>(Instance.Connection, false);
            return cards;
        }

        /// <summary>
        /// Get all cards asynchronously
        /// </summary>
        /// <returns></returns>
        internal async Task<ObservableCollection<CardModel>> GetAllCardsEncryptedAsync()
        {
            var cards = await GetAll<CardModel>(Instance.Connection, false);
            var list = new List<CardModel>();
            // No cards gives an empty collection, never null.
            if (cards == null || !cards.Any())
            {
             return list.ToObservable();   
            }
                                               
            foreach (var model in cards)
            {
                list.Add(model);
            }

            return list.ToObservable();
        }
        
        /// <summary>
        /// Gets the first card by query async
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        internal async Task<CardModel> GetFirstCardByQueryEncryptedAsync(Expression<Func<CardModel, bool>> exp, bool includeDeleted = false)
        {
            var cards = await GetByQuery<CardModel>(exp, Instance.Connection, includeDeleted);
            // Null when nothing matches the query.
            return cards?.FirstOrDefault();
        }
        
        /// <summary>
        /// Gets the cards by query encrypted async
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        internal async Task<ObservableCollection<CardModel>> GetCardsByQueryEncryptedAsync(Expression<Func<CardModel, bool>> exp, bool includeDeleted = false)
        {
            var cards = await GetByQuery<CardModel>(exp, Instance.Connection, includeDeleted);
            var list = new List<CardModel>();
            foreach (var card in cards)
            {
                list.Add(card);
            }
            
            return list.ToObservable();
        }
        
        /// <summary>
        /// Gets the cards by query encrypted async
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        internal async Task<List<CardModel>> GetCardsListByQueryEncryptedAsync(Expression<Func<CardModel, bool>> exp, bool includeDeleted = false)
        {
            var cards = await GetByQuery<CardModel>(exp, Instance.Connection, includeDeleted);
            var list = new List<CardModel>();
            foreach (var card in cards)
            {
                list.Add(card);
            }
            
            return list;
        }

        /// <summary>
        /// Truncates the cards.
        /// </summary>
        /// <returns>The cards.</returns>
        internal async Task<bool> TruncateCardsAsync()
        {
            await TruncateAsync<CardModel>(Instance.Connection);
            // The in-memory list is cleared too so the UI matches the emptied table.
            AvailableCards.Clear();
            OnPropertyChanged(nameof(AvailableCards));
            
            return true;
        }

        /// <summary>
        /// Add or update CardModels
        /// </summary>
        /// <param name="cards"></param>
        /// <returns></returns>
        internal async Task<bool> AddUpdateCardsAsync(List<CardModel> cards)
        {
            var success = true;
            // Every card is attempted even after a failure; the result is false if any single save
            // failed.
            foreach (var card in cards)
            {
                var result = await AddUpdateCardAsync(card, false);
                if (result == false)
                    success = false;
            }

            return success;
        }
        
        /// <summary>
        /// Add or update CardModel
        /// </summary>
        /// <param name="card">Card model to add</param>
        /// <returns>bool</returns>
        internal async Task<bool> AddUpdateCardAsync(CardModel card, bool refreshList = true)
        {
            if (card == null)
                return false;
            
            // CardGuidDevice is the key for AddOrUpdate, so a card without one gets a new GUID and
            // is inserted rather than matched.
            if (card.CardGuidDevice == null || card.CardGuidDevice == Guid.Empty)
                card.CardGuidDevice = Guid.NewGuid();

            // Every save stamps a new ModifiedTicks, including saves that only change sync flags
            // or the truncated number.
            card.ModifiedTicks = SystemServices.GetUtcTicks();
            // The truncated number is rebuilt from the decrypted card number on every save, so it
            // never goes stale after the number changes.
            card.TruncatedCardNumber = (await card?.DecryptCardNumber())?.TruncateCardNumber();

            var result = await AddOrUpdate<CardModel, Guid?>(card, x => x.CardGuidDevice, Instance.Connection);

            // Batch callers pass false so the available list is reloaded once by the caller rather
            // than once per card.
            if (refreshList)
            {
                await FilterAvailableCards((AvailableCardsFilterEnum)AppData.AppHistory.CurrentAvailableCardsFilter);
            }

            return result;
        }

        /// <summary>
        /// Remove CardModels
        /// </summary>
        /// <param name="cardsToDelete"></param>
        /// <returns></returns>
        internal async Task<bool> DeleteCards(List<CardModel> cardsToDelete, bool softDelete)
        {
            var success = true;
            foreach (var card in cardsToDelete)
            {
                var result = await DeleteCardModel(card, softDelete);
                if (result == false) success = false;
            }
            
            return success;
        }

        internal async Task<List<CardModel>> GetUnSyncedEncryptedCards()
        {
            return await GetByQuery<CardModel>(c => c.ChangesSyncedWithServer == false, Instance.Connection, false);
        }

        /// <summary>
        /// Marks all cards as synced with Dropbox to true
        /// </summary>
        /// <returns></returns>
        internal async Task<bool> MarkCardsDropboxSynched()
        {
            var cards = await GetAll<CardModel>(Instance.Connection, false);
            // Saving through AddUpdateCardsAsync also bumps ModifiedTicks and recomputes the
            // truncated number on every card, without reloading the visible list.
            foreach (var card in cards)
            {
                card.ChangesSyncedWithDropbox = true;
            }

            return await AddUpdateCardsAsync(cards);
        }
        
        /// <summary>
        /// Marks all cards as synced with iCLoud to true
        /// </summary>
        /// <returns></returns>
        internal async Task<bool> MarkCardsiCloudSynched()
        {
            var cards = await GetAll<CardModel>(Instance.Connection, false);
            // Saving through AddUpdateCardsAsync also bumps ModifiedTicks and recomputes the
            // truncated number on every card, without reloading the visible list.
            foreach (var card in cards)
            {
                card.ChangesSyncedWithiCloud = true;
            }

            return await AddUpdateCardsAsync(cards);
        }

        /// <summary>
        /// Adds/updates the database from the server API call
        /// Only keeps cards in both the local device database and the server database
        /// Removes cards in device database not in API (deleted outside this app instance)
        /// </summary>
        /// <param name="cards"></param>
        /// <returns></returns>
        internal async Task<bool> RefreshCardsFromServerAsync(List<CardModel> cards)
        {
            // An empty or null server list returns false before any cleaning, so an empty response
            // never wipes the local cards.
            if (cards == null || !cards.Any())
                return false;

            var b2cId = await SystemServices.GetB2CId();
            if (b2cId == Guid.Empty)
                return false;

            var cardsFromServerList = new List<CardModel>();
            foreach (var card in cards)
            {
                // Each card is stamped as synced and tied to the current B2C id before saving, so
                // it does not show up as pending in the next sync check.
                card.ChangesSyncedWithServer = true;
                card.B2CId = b2cId;
                cardsFromServerList.Add(card);
            }

            var updateResult = await AddUpdateCardsAsync(cardsFromServerList);
            // Local cards are pruned only if every server card was saved; a partial write leaves
            // local rows in place.
            if (updateResult)
            {
                await CleanCards(cards);
            }
            
            // The visible list is reloaded even when the update failed, so it always reflects what
            // is now in the database.
            await FilterAvailableCards((AvailableCardsFilterEnum)AppData.AppHistory.CurrentAvailableCardsFilter);
            OnPropertyChanged(nameof(AvailableCards));
          
            return updateResult;
        }
        
        /// <summary>
        /// Remove any CardModels not present in a given list
        /// </summary>
        /// <param name="modelsToKeep">Cards to keep after refreshing the cards list from the server</param>
        /// <returns></returns>
        public async Task<bool> CleanCards(IEnumerable<CardModel> modelsToKeep)
        {
            var cards = await GetAll<CardModel>(Instance.Connection, false);

            // if we have any cards locally not marked as synced with server don't delete as we could be in the middle of a sync process
            var allCardsToSyncWithServer = await GetCardsNotSyncedWithServer();
            if (allCardsToSyncWithServer != null && allCardsToSyncWithServer.Count > 0)
                return false;

            // Cards to keep are matched with CardModelEqualityComparer, but rows are deleted by
            // CardIdServer, so every local row sharing that server id is removed.
            var cardsToDelete = cards?.Except(modelsToKeep, new CardModelEqualityComparer());
            foreach (var model in cardsToDelete)
            {
                await DeleteByQuery<CardModel>(m => m.CardIdServer == model.CardIdServer, Instance.Connection, true);
            }

            return true;
        }
        
        /// <summary>
        /// Gets the cards in list1 not in list2.
        /// </summary>
        /// <returns>The cards in list1 not in list2.</returns>
        /// <param name="cardsList1">Cards list1.</param>
        /// <param name="cardsList2">Cards list2.</param>
        public IEnumerable<CardModel> GetCardsInList1NotInList2(IEnumerable<CardModel> cardsList1, IEnumerable<CardModel> cardsList2)
        {
            // A null first list gives null, not an empty sequence, so callers must check for null.
            if (cardsList1 == null)
                return null;
            
            return cardsList1.Except(cardsList2, new CardModelEqualityGuidComparer());
        }
        
        /// <summary>
        /// Gets the cards in both list1 and list2.
        /// </summary>
        /// <returns>The cards in both list1 and list2.</returns>
        /// <param name="cardsList1">Cards list1.</param>
        /// <param name="cardsList2">Cards list2.</param>
        public IEnumerable<CardModel> GetCardsInList1AndList2(IEnumerable<CardModel> cardsList1, IEnumerable<CardModel> cardsList2)
        {
            if (cardsList1 == null)
                return null;
            
            // Intersect yields items from the first list only, each at most once.
            return cardsList1.Intersect(cardsList2, new CardModelEqualityGuidAndFirstDateGreaterComparer());
        }
        
        /// <summary>
        /// Loads the active cards into available cards.
        /// </summary>
        /// <returns>The active cards into available cards.</returns>
        private async Task LoadActiveCardsIntoAvailableCards()
        {
            if (AvailableCards == null)
                return;

            var activeAvailableCards = await GetCardsByQueryEncryptedAsync(c => c.IsCompleted == false, false);
            // Active cards are shown sorted by merchant; completed cards keep query order.
            var sortedActiveAvailableCards = activeAvailableCards?.OrderBy(x => x.Merchant);
            
            // Cleared and refilled in place so bound views keep the same collection instance, in
            // one go on the main thread, so that two reloads can't interleave.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                AvailableCards.Clear();
                foreach (var card in sortedActiveAvailableCards)
                {
                    AvailableCards.Add(card);
                }
            });
        }
        
        /// <summary>
        /// Loads the completed cards into available cards.
        /// </summary>
        /// <returns>The completed cards into available cards.</returns>
        private async Task LoadCompletedCardsIntoAvailableCards()
        {
            if (AvailableCards == null)
                return;
            
            var completedAvailableCards = await GetCardsByQueryEncryptedAsync(arg => arg.IsCompleted == true, false);

            await Device.InvokeOnMainThreadAsync(() =>
            {
                AvailableCards.Clear();
                foreach (var card in completedAvailableCards)
                {
                    AvailableCards.Add(card);
                }
            });
        }
        
        /// <summary>
        /// Filters the available cards based on user preference
        /// </summary>
        /// <param name="filterEnum"></param>
        /// <returns></returns>
        public async Task FilterAvailableCards(AvailableCardsFilterEnum filterEnum)
        {
            // now check cards against filters
            switch (filterEnum)
            {
                // Any other filter value leaves AvailableCards untouched, but it is still saved as
                // the preference below.
                case AvailableCardsFilterEnum.ShowActiveOnly:
                    await LoadActiveCardsIntoAvailableCards();
                    OnPropertyChanged(nameof(AvailableCards));
                    break;
                case AvailableCardsFilterEnum.ShowCompletedOnly:
                    await LoadCompletedCardsIntoAvailableCards();
                    OnPropertyChanged(nameof(AvailableCards));
                    break;
            }

            // finally update filter preference
            AppData.AppHistory.CurrentAvailableCardsFilter = (int)filterEnum;
        }

        /// <summary>
        /// Saves the truncated card numbers
        /// </summary>
        /// <returns></returns>
        public async Task SaveTruncatedCardNumbers()
        {
            var cards = await GetAllCardsEncryptedAsync();
            if (cards == null || !cards.Any())
            {
                return;
            }
            
            foreach (var card in cards)
            {
                // Only cards missing a truncated number are saved again; each such save also bumps
                // ModifiedTicks.
                if (string.IsNullOrEmpty(card.TruncatedCardNumber))
                    await AddUpdateCardAsync(card, false);
            }
        }
        
        #endregion

        #region Properties

        /// <summary>
        /// Private so the class is used only through Instance.
        /// </summary>
        private DbManager()
        {
        }

        public BackupStrategyEnum CurrentBackupStrategy
        {
            // Stored as an int in AppHistory and cast back on each read.
            get => (BackupStrategyEnum)AppData.AppHistory.CurrentBackupStrategy;
            set
            {
                if (CurrentBackupStrategy == value) return;
                if (AppData.AppHistory?.CurrentBackupStrategy != (int) value)
                {
                    AppData.AppHistory.CurrentBackupStrategy = (int) value;
                }
                OnPropertyChanged();
            }
        }
        
        public bool RemoveAdsPurchased
        {
            get => AppData.AppHistory.RemovedAdsPurchased;
            set
            {
                if (RemoveAdsPurchased != value)
                {
                    AppData.AppHistory.RemovedAdsPurchased = value;
                }
                // The change notification is raised on every set, even when the value is
                // unchanged.
                OnPropertyChanged();
            }
        }

        #endregion
        
        #region Methods

    public override async Task<bool> Init()
    {
        // Application tables
        await CreateTableAsync<LogModel>(Instance.Connection);
        await CreateTableAsync<FeedbackModel>(Instance.Connection);              
        await CreateTableAsync<SecureNonDbProfileModel>(Instance.Connection);         
        await CreateTableAsync<CardModel>(Instance.Connection);
        await CreateTableAsync<CardTypeModel>(Instance.Connection);
        await CreateTableAsync<CardRulesModel>(Instance.Connection);               
        await CreateTableAsync<CardUrlsModel>(Instance.Connection);         
        await CreateTableAsync<MerchanIdGroupId>(Instance.Connection);                 
        await CreateTableAsync<CardMerchantInfo>(Instance.Connection);            
            
        await Instance.RemoveEncryptionAsync();
        return true;
    }
        
        /// <summary>
        /// Resets database
        /// </summary>
        /// <returns></returns>
        public async Task ResetAsync()
        {
          
            // Only cards, merchant info and the profile are cleared; rules, types, URLs, logs and
            // feedback are kept.
            await TruncateAsync<CardModel>(Instance.Connection);                       
            await TruncateAsync<CardMerchantInfo>(Instance.Connection);
            await TruncateAsync<SecureNonDbProfileModel>(Instance.Connection);   
        }
        
        public bool EncryptDatabase(string unEncryptedPath, string encryptedPath)
        {
            return DbBase.PerformEncryptDatabase(unEncryptedPath, encryptedPath);
        }
        
        private async Task<bool> RemoveEncryptionAsync()
        {
            var encryptionPassword = await SystemServices.GetPassPhrase();
            var cards = await Instance.GetAllCards();
            return await DatabaseSyncService.Instance.RemoveEncryption(encryptionPassword, cards);
        }

        /// <summary>
        /// Writes the database.
        /// </summary>
        /// <returns>The database.</returns>
        /// <param name="bytesList">Files to write.</param>
        public async Task<bool> WriteDatabaseToWorkingDirectory(List<FileModel> bytesList)
        {
            // The connection is closed before any file is touched so the working database file can
            // be moved, deleted and overwritten while nothing holds it open.
            await CloseConnectionAsync(Instance.Connection);

            var backedUp = false;
            try
            {
                if (WorkingDbExists())
                {
                    BackupAndDeleteWorkingDb();
                    backedUp = true;
                }

                var folder = Folder;
                WriteBytesToFolder(bytesList, folder);

                return true;
            }
            catch (Exception)
            {
                //if failure then reset working and local database files back to what they were before preventing possibility of data loss
                var pathList = GetWorkingAndLocalBackupPaths();
                // Backups are copied back when the old file was backed up and deleted, or when the
                // working database is gone. If the failure came before the backup and the working
                // file still exists, nothing is overwritten.
                if (backedUp || !WorkingDbExists())
                {
                    foreach (var paths in pathList)
                    {
                        // Item2 is the backup source and Item1 the working destination. Overwrite
                        // is on so a partly written file at the destination is replaced.
                        File.Copy(paths.Item2, paths.Item1, true);
                    }
                }

                return false;
            }
        }
        #endregion
    }
}
