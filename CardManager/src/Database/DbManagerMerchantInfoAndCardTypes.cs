/*
 * Keeps the local store of card merchant info, card types and the single card data group aligned
 * with lists that arrive from sync, and exposes the loaded card types and group as properties that
 * raise change notifications. Each refresh method first adds or updates the incoming rows. It then
 * deletes stored rows that fail the same-guid check against the incoming list, and finally reloads
 * the bindable collection. RefreshAllCardDataAsync runs this for cards, merchant info and card
 * types, in that order. The unsynced queries narrow pending rows to the current profile for
 * Dropbox or iCloud, and the nested comparers drive the set difference and intersection between
 * local and remote lists.
 */
using CardManager.Database.Base;
using CardManager.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using CardManager.Standard.Resx;
using static CardManager.Config.AppData;
using CardManager.Config;
using System.Runtime.ConstrainedExecution;
using System.Linq.Expressions;
using System.Reflection.Emit;
using System.Collections;

namespace CardManager.Database
{
    public partial class DbManager : DbBase
    {
        /// <summary>
        /// Eagerly created shared instance. Every query and removal below goes through
        /// Instance.Connection rather than this object's own connection, so all DbManager objects
        /// read and write the singleton's store.
        /// </summary>
        public static DbManager Instance { get; } = new DbManager();

        /// <summary>
        /// Wraps the single item in a one-element list so it follows the same stamping and removal
        /// path as bulk deletes. A null item returns false without touching the store.
        /// </summary>
        internal async Task<bool> RemoveCardMerchantInfoAsync(CardMerchantInfo cardMerchantInfo, bool softDelete = false)
        {
            if (cardMerchantInfo is null)
            {
                return false;
            }

            List<CardMerchantInfo> cardMerchInfoToDelete = new List<CardMerchantInfo>();
            cardMerchInfoToDelete.Add(cardMerchantInfo);

            return await DeleteCardsMerchInfo(cardMerchInfoToDelete, softDelete);
        }

        /// <summary>
        /// The source is the server-unsynced set, so a row already synced with the server but still
        /// pending for Dropbox is never returned here. CurrentProfile is read once before
        /// filtering, so each row is compared against the same profile name.
        /// </summary>
        internal async Task<List<CardMerchantInfo>> GetDropboxUnSyncedEncryptedCardsMerchantInfoForProfile()
        {
            List<CardMerchantInfo> unSyncedEncryptedCards = await GetServerUnSyncedCardsMerchantInfo();
            var profileName = CurrentProfile;

            var cards = unSyncedEncryptedCards.Where(c => c.ChangesSyncedWithDropbox == false
                && c.EncryptProfileDropbox && c.ProfileNameDropbox == profileName);
            return cards?.ToList();
        }

        /// <summary>
        /// Same narrowing as the Dropbox query, but it uses the iCloud flags: the row must be
        /// unsynced with iCloud, have iCloud profile encryption on, and carry the current profile's
        /// iCloud name.
        /// </summary>
        internal async Task<List<CardMerchantInfo>> GetiCloudUnSyncedEncryptedCardsMerchantInfoForProfile()
        {
            List<CardMerchantInfo> unSyncedEncryptedCards = await GetServerUnSyncedCardsMerchantInfo();
            var profileName = CurrentProfile;

            var cards = unSyncedEncryptedCards.Where(c => c.ChangesSyncedWithiCloud == false
            && c.EncryptProfileIcloud && c.ProfileNameIcloud == profileName);
            return cards?.ToList();
        }

        /// <summary>
        /// This is a set difference by CardMerchantInfoGuid alone, so ModifiedTicks plays no part.
        /// A null first list yields null rather than an empty sequence.
        /// </summary>
        public IEnumerable<CardMerchantInfo> GetCardsMerchInfoInList1NotInList2(IEnumerable<CardMerchantInfo> cardsMerchInfoList1, IEnumerable<CardMerchantInfo> cardsMerchInfoList2)
        {
            return cardsMerchInfoList1?.Except(cardsMerchInfoList2, new CardMerchantInfoEqualityComparer());
        }

        /// <summary>
        /// Matches need the same guid plus a strictly newer ModifiedTicks on the comparer's second
        /// argument. As a result, an item present in both lists with equal ticks is left out of the
        /// result.
        /// </summary>
        public IEnumerable<CardMerchantInfo> GetCardsMerchInfoInList1AndList2(IEnumerable<CardMerchantInfo> cardsMerchInfoList1, IEnumerable<CardMerchantInfo> cardsMerchInfoList2)
        {
            return cardsMerchInfoList1?.Intersect(cardsMerchInfoList2, new CardMerchantInfoEqualityGuidAndFirstDateGreaterComparer());
        }

        /// <summary>
        /// Rows are copied into a new list before conversion, so the returned collection is
        /// separate from the list the query produced. includeDeleted is handed straight to
        /// GetByQuery.
        /// </summary>
        internal async Task<ObservableCollection<CardMerchantInfo>> GetCardsMerchInfoByQueryAsync(Expression<Func<CardMerchantInfo, bool>> exp, bool includeDeleted = false)
        {
            List<CardMerchantInfo> list = await GetByQuery(exp, Instance.Connection, includeDeleted);

            List<CardMerchantInfo> models = new List<CardMerchantInfo>();

            foreach (var model in list)
            {
                models.Add(model);
            }

            return models.ToObservable();
        }

        /// <summary>
        /// Pending changes are the rows whose ChangesSyncedWithServer flag is false. Both
        /// profile-scoped merchant info queries above start from this list.
        /// </summary>
        internal async Task<List<CardMerchantInfo>> GetServerUnSyncedCardsMerchantInfo()
        {
            return await GetByQuery<CardMerchantInfo>
                (cmi => cmi.ChangesSyncedWithServer == false, Instance.Connection);
        }

        /// <summary>
        /// A null or empty list returns false rather than true. Every item is attempted even after
        /// a failure, and the result is true only when all removals succeed.
        /// </summary>
        internal async Task<bool> DeleteCardsMerchInfo(List<CardMerchantInfo> cardsMerchInfoToDelete, bool softDelete)
        {
            bool res = true;

            if (cardsMerchInfoToDelete == null || cardsMerchInfoToDelete.Any() == false)
            {
                return false;
            }

            foreach (var cardMerchInfo in cardsMerchInfoToDelete)
            {
                // Change notification is turned off on the item before ModifiedTicks is stamped
                // with the current UTC ticks. The stamped object is then what RemoveAsync
                // receives.
                cardMerchInfo.LocalProperties.NotifyChanges = false;
                cardMerchInfo.ModifiedTicks = SystemServices.GetUtcTicks();
                bool currentRes = await RemoveAsync(cardMerchInfo, Instance.Connection, softDelete);
                if (currentRes == false)
                {
                    res = false;
                }
            }

            return res;
        }

        /// <summary>
        /// Passing true matches the card types path, where that argument marks the written rows as
        /// synced with the server. Cleanup runs only when every add or update succeeded, so a
        /// partial failure leaves rows missing from the list in place.
        /// </summary>
        internal async Task<bool> RefreshCardMerchantInfosAllAsync(List<CardMerchantInfo> cardMerchantInfo)
        {
            bool updateResult = await AddUpdateCardsMerchantInfoAsync(cardMerchantInfo, true);

            if (updateResult)
            {
               await CleanCardsMerchantInfo(cardMerchantInfo);
            }

            // Null or empty input returns false before CardMerchantInfo is reloaded or any
            // notification is raised.
            if (cardMerchantInfo?.Any() != true)
            {
                return false;
            }

            // The property is rebuilt from every stored row, not just the rows passed in. A change
            // notification is then raised explicitly.
            CardMerchantInfo = (await GetAll<CardMerchantInfo>(Instance.Connection)).ToObservable();
            OnPropertyChanged(nameof(CardMerchantInfo));

            return updateResult;
        }

        /// <summary>
        /// A null keep-list is turned into an empty one. In that case the same-guid check has
        /// nothing to match, and every stored row becomes a removal candidate.
        /// </summary>
        public async Task<bool> CleanCardsMerchantInfo(List<CardMerchantInfo> modelsToKeep)
        {
            bool res = true;

            if (modelsToKeep == null)
            {
                modelsToKeep = new List<CardMerchantInfo>();
            }

            List<CardMerchantInfo> allModels = await GetAll<CardMerchantInfo>(Instance.Connection, true);

            if (allModels == null)
            {
                return false;
            }

            // Each stored row is checked against the keep-list. Rows that fail the same-guid check
            // are removed with softDelete false, and one failed removal makes the result false
            // without stopping the loop.
            foreach (var model in allModels)
            {
                bool needToRemove = !CompareCardsMerchInfoHaveSameGuid(model, modelsToKeep, out CardMerchantInfo modelCloned);

                if (!needToRemove)
                {
                    continue;
                }

                bool remove = await RemoveAsync(model, Instance.Connection, false);
                if (!remove)
                {
                    res = false;
                }
            }

            return res;
        }

        /// <summary>
        /// Identity is CardMerchantInfoGuid alone, and the hash uses the same field, so two copies
        /// of one row with different timestamps compare equal.
        /// </summary>
        public class CardMerchantInfoEqualityComparer : IEqualityComparer<CardMerchantInfo>
        {
            public bool Equals(CardMerchantInfo x, CardMerchantInfo y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                {
                    return false;
                }

                return x.CardMerchantInfoGuid.Equals(y.CardMerchantInfoGuid);
            }

            public int GetHashCode(CardMerchantInfo obj)
            {
                return obj.CardMerchantInfoGuid.GetHashCode();
            }
        }

        /// <summary>
        /// The hash uses only the guid, so candidates group by guid, and Equals then also requires
        /// y to be newer. For example, with the same guid, x at 100 ticks and y at 200 gives true,
        /// swapping them gives false, and both at 100 gives false. The same object passed twice is
        /// still equal.
        /// </summary>
        public class CardMerchantInfoEqualityGuidAndFirstDateGreaterComparer : IEqualityComparer<CardMerchantInfo>
        {
            public bool Equals(CardMerchantInfo x, CardMerchantInfo y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                {
                    return false;
                }

                return x.CardMerchantInfoGuid.Equals(y.CardMerchantInfoGuid) && y.ModifiedTicks > x.ModifiedTicks;
            }

            public int GetHashCode(CardMerchantInfo obj)
            {
                return obj.CardMerchantInfoGuid.GetHashCode();
            }
        }

        /// <summary>
        /// Only MerchantId decides equality and the hash, so two entries with the same MerchantId
        /// but different group ids count as duplicates.
        /// </summary>
        public class MerchantGroupEqualityComparer : IEqualityComparer<MerchanIdGroupId>
        {
            public bool Equals(MerchanIdGroupId x, MerchanIdGroupId y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                {
                    return false;
                }

                return x.MerchantId.Equals(y.MerchantId);
            }

            public int GetHashCode(MerchanIdGroupId obj)
            {
                return obj.MerchantId.GetHashCode();
            }
        }


        /// <summary>
        /// The getter never returns null. If the backing field is null, for example after
        /// InitializeCardMerchantGroup stores a FirstOrDefault result of null, the next read
        /// creates and keeps an empty CardDataGroup.
        /// </summary>
        public CardDataGroup CardMerchantGroup
        {
            get
            {
                if (_cardMerchantGroup is null)
                {
                    _cardMerchantGroup = new CardDataGroup();
                }

                return _cardMerchantGroup;
            }
            set
            {
                // Assigning a value equal to the current one is a no-op and raises no
                // notification.
                if (Equals(_cardMerchantGroup, value))
                {
                    return;
                }

                _cardMerchantGroup = value;
                OnPropertyChanged(nameof(CardMerchantGroup));
            }
        }

        /// <summary>
        /// Merchant info is written before card models. success is never changed, so callers get
        /// true whenever both calls finish without throwing, whatever those calls return.
        /// </summary>
        internal async Task<bool> AddUpdateCardMerchantGroupAsync(CardDataGroup cardMerchantGroup)
        {
            bool success = true;

            await AddUpdateCardsMerchantInfoAsync(cardMerchantGroup.CardsMerchantInfo);
            await AddUpdateCardsAsync(cardMerchantGroup.CardModels);

            return success;
        }

        /// <summary>
        /// Only the first stored group is returned, or null when the store has none.
        /// ConfigureAwait(false) lets the continuation resume off the caller's context.
        /// </summary>
        internal async Task<CardDataGroup> GetAllCardMerchantGroup()
        {
            List<CardDataGroup> cardMerchantGroups = await GetAll<CardDataGroup>(Instance.Connection).ConfigureAwait(false);
            return cardMerchantGroups?.FirstOrDefault();
        }

        internal async Task InitializeCardMerchantGroup()
        {
            CardMerchantGroup = await GetAllCardMerchantGroup();
        }

        /// <summary>
        /// A null guid returns null without querying. Otherwise the first card whose CardGuidDevice
        /// matches is returned, or null when there is none.
        /// </summary>
        internal async Task<CardModel> SearchCardsAsync(Guid? cardGuidDevice)
        {
            if (cardGuidDevice is null)
            {
                return null;
            }

            List<CardModel> models = await GetByQuery<CardModel>(x => x.CardGuidDevice == cardGuidDevice, Instance.Connection);

            return models?.FirstOrDefault();
        }

        /// <summary>
        /// The three refreshes are awaited one after another, so every one runs whatever the
        /// earlier ones return. The result is true only when all three succeed, and a null cardData
        /// hands null to each refresh.
        /// </summary>
        internal async Task<bool> RefreshAllCardDataAsync(CardDataGroup cardData)
        {
            bool cardsRefreshed = await RefreshCardsFromServerAsync(cardData?.CardModels);
            bool merchantInfoRefreshed = await RefreshCardMerchantInfosAllAsync(cardData?.CardsMerchantInfo);
            bool cardTypesRefreshed = await RefreshCardTypesAllAsync(cardData?.CardTypes);

            return cardsRefreshed & merchantInfoRefreshed & cardTypesRefreshed;
        }

        public ObservableCollection<CardTypeModel> CardTypes
        {
            get
            {
                // The getter always yields a collection, creating and keeping an empty one when
                // the field is null.
                return _cardTypes ?? (_cardTypes = new ObservableCollection<CardTypeModel>());
            }
            set
            {
                // The comparison goes through the getter, so assigning null over a null field
                // compares an empty collection with null. That assignment stores null and
                // notifies, and the next read creates a fresh empty collection.
                if (Equals(CardTypes, value))
                {
                    return;
                }

                _cardTypes = value;
                OnPropertyChanged(nameof(CardTypes));
            }
        }

        internal async Task<List<CardTypeModel>> GetAllCardTypes()
        {
            return await GetAll<CardTypeModel>(Instance.Connection).ConfigureAwait(false);
        }

        /// <summary>
        /// cardTypes must not be null, because foreach over null throws. Each type is written with
        /// a fresh ModifiedTicks and the given sync flag, and one failure makes the result false
        /// without stopping the rest.
        /// </summary>
        internal async Task<bool> AddUpdateCardTypesAsync(List<CardTypeModel> cardTypes, bool changesSynchedWithServer = false)
        {
            bool success = true;

            foreach (CardTypeModel cardType in cardTypes)
            {
                if (!await AddUpdateCardTypeAsync(cardType, changesSynchedWithServer, true))
                {
                    success = false;
                }
            }

            return success;
        }

        internal async Task<bool> AddUpdateCardTypeAsync(CardTypeModel cardType, bool changesSynchedWithServer = false, bool updateModifiedTicks = true)
        {
            if (cardType is null)
            {
                return false;
            }

            // A type without a guid gets a new one here. This change to the caller's object stays
            // even when the method later returns false.
            if (cardType.CardTypeGuid == default(Guid))
            {
                cardType.CardTypeGuid = Guid.NewGuid();
            }

            Guid b2cId = await SystemServices.GetB2CId();

            // A missing B2C id blocks the write only under the ServerBackup strategy. Under any
            // other strategy the row is stored with Guid.Empty as its B2CId.
            if (b2cId == Guid.Empty)
            {
                if (CardManager.Config.AppData.AppHistory?.CurrentBackupStrategy == (int)CardManager.Config.BackupStrategyEnum.ServerBackup)
                {
                    return false;
                }
            }

            cardType.B2CId = b2cId;

            // Passing false keeps the caller's ModifiedTicks, which InitializeCardTypes relies on
            // to keep its seeded types at the earliest timestamp.
            if (updateModifiedTicks)
            {
                cardType.ModifiedTicks = SystemServices.GetUtcTicks();
            }
            cardType.ChangesSyncedWithServer = changesSynchedWithServer;
            // ChangesSyncedWithServer is always overwritten with the argument, and the row is
            // added or updated keyed by CardTypeGuid.
            return await AddOrUpdate(cardType, x => x.CardTypeGuid, Instance.Connection);
        }

        internal async Task<List<CardTypeModel>> GetServerUnSynchedCardTypes()
        {
            return await GetByQuery<CardTypeModel>(c => c.ChangesSyncedWithServer == false, Instance.Connection);
        }

        /// <summary>
        /// Unlike the merchant info version, this starts from the Dropbox-unsynced card types
        /// rather than the server-unsynced set. It then keeps only types with Dropbox profile
        /// encryption on and the current profile's Dropbox name.
        /// </summary>
        internal async Task<List<CardTypeModel>> GetDropboxUnSyncedCardTypesForProfile()
        {
            List<CardTypeModel> unSyncedEncryptedCardTypes = await GetCardTypesNotSyncedWithDropbox();
            var profileName = DbManager.CurrentProfile;

            var cardTypes = unSyncedEncryptedCardTypes.Where(c => c.ChangesSyncedWithDropbox == false
            && c.EncryptProfileDropbox && c.ProfileNameDropbox == profileName);
            return cardTypes?.ToList();
        }

        /// <summary>
        /// This is the iCloud counterpart, starting from the iCloud-unsynced types and filtering on
        /// the iCloud encryption flag and profile name.
        /// </summary>
        internal async Task<List<CardTypeModel>> GetiCloudUnSyncedCardTypesForProfile()
        {
            List<CardTypeModel> unSyncedEncryptedCardTypes = await GetCardTypesNotSyncedWithiCloud();
            var profileName = DbManager.CurrentProfile;

            var cardTypes = unSyncedEncryptedCardTypes.Where(c => c.ChangesSyncedWithiCloud == false
            && c.EncryptProfileIcloud && c.ProfileNameIcloud == profileName);
            return cardTypes?.ToList();
        }

        /// <summary>
        /// The result holds the soft-deleted types whose Dropbox profile encryption is on and whose
        /// Dropbox profile name matches the current profile.
        /// </summary>
        internal async Task<List<CardTypeModel>> GetSoftDeletedCardTypesForProfile()
        {
            List<CardTypeModel> deletedCardTypes = await GetSoftDeletedCardTypes();
            var profileName = DbManager.CurrentProfile;

            var cardTypes = deletedCardTypes.Where(c => c.EncryptProfileDropbox && c.ProfileNameDropbox == profileName);
            var cardTypes2 = deletedCardTypes.Where(c => c.EncryptProfileDropbox==false
            || c.EncryptProfileDropbox && c.ProfileNameDropbox != profileName);
            List<CardTypeModel> cardTypes1ForProfile = cardTypes.ToList();

            List<CardTypeModel> cardTypes2NotForCurrentProfile = cardTypes2.ToList();
            foreach (var item in cardTypes2NotForCurrentProfile.ToList())
            {
                if (cardTypes1ForProfile.Exists(c => c.CardTypeGuid == item.CardTypeGuid))
                {
                    cardTypes2NotForCurrentProfile.Remove(item);
                }
            }
            return cardTypes1ForProfile;
        }

        /// <summary>
        /// This is a set difference by CardTypeGuid alone. A null first list yields null.
        /// </summary>
        public IEnumerable<CardTypeModel> GetCardTypesInList1NotInList2(IEnumerable<CardTypeModel> cardTypesList1, IEnumerable<CardTypeModel> cardTypesList2)
        {
            return cardTypesList1?.Except(cardTypesList2, new CardTypeEqualityComparer());
        }

        /// <summary>
        /// Matches need the same guid and strictly newer ModifiedTicks on the comparer's second
        /// argument, so copies with equal timestamps are not returned.
        /// </summary>
        public IEnumerable<CardTypeModel> GetCardTypesInList1AndList2(IEnumerable<CardTypeModel> cardTypesList1, IEnumerable<CardTypeModel> cardTypesList2)
        {
            return cardTypesList1?.Intersect(cardTypesList2, new CardTypeEqualityGuidAndFirstDateGreaterComparer());
        }

        /// <summary>
        /// This follows the same rules as DeleteCardsMerchInfo. Empty or null input returns false,
        /// every item is stamped and attempted, and any single failure makes the result false.
        /// </summary>
        internal async Task<bool> DeleteCardTypes(List<CardTypeModel> cardTypesToDelete, bool softDelete)
        {
            bool res = true;

            if (cardTypesToDelete == null || cardTypesToDelete.Any() == false)
            {
                return false;
            }

            foreach (var cardType in cardTypesToDelete)
            {
                cardType.LocalProperties.NotifyChanges = false;
                cardType.ModifiedTicks = SystemServices.GetUtcTicks();
                bool currentRes = await RemoveAsync(cardType, Instance.Connection, softDelete);
                if (currentRes == false)
                {
                    res = false;
                }
            }

            return res;
        }

        /// <summary>
        /// A null type returns false. Otherwise the type goes through the bulk delete as a
        /// one-element list.
        /// </summary>
        internal async Task<bool> DeleteCardTypeAsync(CardTypeModel cardType, bool softDelete = false)
        {
            if (cardType == null)
            {
                return false;
            }

            List<CardTypeModel> cardTypesToDelete = new List<CardTypeModel>();
            cardTypesToDelete.Add(cardType);

            return await DeleteCardTypes(cardTypesToDelete, softDelete);
        }

        /// <summary>
        /// When no types can be read, each guid check below sees no match, so all three predefined
        /// types are seeded.
        /// </summary>
        internal async Task InitializeCardTypes()
        {
            List<CardTypeModel> cardTypes = await GetAllCardTypes();

            // DateTime.MinValue.Ticks is 0, so seeded types carry the oldest possible timestamp.
            // Any stored copy with the same guid and a real timestamp therefore compares as newer
            // under the guid-and-date comparer.
            long earliestDateTime = DateTime.MinValue.Ticks;

            // Create predefined entities if they do not exist
            if (cardTypes?.Any(c => c.CardTypeGuid == Strings.type1Guid) != true)
            {
                // The write passes true for server sync and false for stamping, so the 0 ticks
                // survive. The Dropbox and iCloud synced flags keep the seeded type out of the
                // unsynced profile lists. The resource keys used for colours must exist in the
                // application resources.
                await Instance.AddUpdateCardTypeAsync(new CardTypeModel()
                {
                    CardTypeName = AppResources.Gift,
                    Order = 1,
                    IconString = "\U000f0585",
                    ColorLight = Application.Current.Resources["blueDark"].ToString(),
                    ColorDark = Color.White.ToString(),
                    CardTypeGuid = Strings.type1Guid,
                    ChangesSyncedWithDropbox = true,
                    ChangesSyncedWithiCloud = true,
                    ModifiedTicks = earliestDateTime
                }, true, false);
            }

            // The second predefined type is seeded the same way under its own guid, order and
            // colour key.
            if (cardTypes?.Any(c => c.CardTypeGuid == Strings.type2Guid) != true)
            {
                await Instance.AddUpdateCardTypeAsync(new CardTypeModel()
                {
                    CardTypeName = AppResources.Loyalty,
                    Order = 2,
                    IconString = "\U000f1218",
                    ColorLight = Application.Current.Resources["violet"].ToString(),
                    ColorDark = Color.White.ToString(),
                    CardTypeGuid = Strings.type2Guid,
                    ChangesSyncedWithDropbox = true,
                    ChangesSyncedWithiCloud = true,
                    ModifiedTicks = earliestDateTime
                }, true, false);
            }

            // The third predefined type follows the same pattern. The results of all three writes
            // are ignored, so a write blocked by the missing B2C id check leaves that type absent.
            if (cardTypes?.Any(c => c.CardTypeGuid == Strings.type3Guid) != true)
            {
                await Instance.AddUpdateCardTypeAsync(new CardTypeModel()
                {
                    CardTypeName = AppResources.Membership,
                    Order = 3,
                    IconString = "\U000f0586",
                    ColorLight = Application.Current.Resources["green"].ToString(),
                    ColorDark = Color.White.ToString(),
                    CardTypeGuid = Strings.type3Guid,
                    ChangesSyncedWithDropbox = true,
                    ChangesSyncedWithiCloud = true,
                    ModifiedTicks = earliestDateTime
                }, true, false);
            }

            // The store is reread so CardTypes reflects what was actually written, including any
            // seeding that failed.
            cardTypes = await GetAllCardTypes();

            CardTypes = cardTypes?.ToObservable();
        }

        /// <summary>
        /// The explicit notification fires even when the setter saw an equal collection and stayed
        /// silent.
        /// </summary>
        internal async Task RefreshCardTypesAllAsync()
        {
            CardTypes = (await GetAll<CardTypeModel>(Instance.Connection)).ToObservable();
            OnPropertyChanged(nameof(CardTypes));
        }

        internal async Task<bool> RefreshCardTypesAllAsync(List<CardTypeModel> cardTypes)
        {
            // Null or empty input returns false and leaves the stored types and CardTypes as they
            // were, as the cards refresh does with an empty server list.
            if (cardTypes?.Any() != true)
            {
                return false;
            }

            // Incoming types are marked as synced with the server. Stored types missing from the
            // list are deleted only when every write succeeded.
            bool updateResult = await AddUpdateCardTypesAsync(cardTypes, true);

            if (updateResult)
            {
                await CleanCardTypesInfo(cardTypes);
            }

            // The reload covers all stored types, and the explicit notification fires whether or
            // not the setter already raised one.
            CardTypes = (await GetAll<CardTypeModel>(Instance.Connection)).ToObservable();
            OnPropertyChanged(nameof(CardTypes));

            return updateResult;
        }

        /// <summary>
        /// This mirrors CleanCardsMerchantInfo: a null keep-list removes every stored type that
        /// fails the same-guid check, and removals are hard deletes. ConfigureAwait(false) lets the
        /// loop continue off the caller's context.
        /// </summary>
        public async Task<bool> CleanCardTypesInfo(List<CardTypeModel> modelsToKeep)
        {
            bool res = true;

            if (modelsToKeep == null)
            {
                modelsToKeep = new List<CardTypeModel>();
            }

            List<CardTypeModel> allModels = await GetAll<CardTypeModel>(Instance.Connection, true).ConfigureAwait(false);

            if (allModels == null)
            {
                return false;
            }

            foreach (var model in allModels)
            {
                bool needToRemove = !CompareCardTypesHaveSameGuid(model, modelsToKeep, out CardTypeModel modelCloned);

                if (!needToRemove)
                {
                    continue;
                }

                bool remove = await RemoveAsync(model, Instance.Connection, false);
                if (!remove)
                {
                    res = false;
                }
            }

            return res;
        }

        /// <summary>
        /// Identity and hash use CardTypeGuid only, so timestamps never affect the result.
        /// </summary>
        public class CardTypeEqualityComparer : IEqualityComparer<CardTypeModel>
        {
            public bool Equals(CardTypeModel x, CardTypeModel y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                {
                    return false;
                }

                return x.CardTypeGuid.Equals(y.CardTypeGuid);
            }

            public int GetHashCode(CardTypeModel obj)
            {
                return obj.CardTypeGuid.GetHashCode();
            }
        }

        /// <summary>
        /// As with the merchant info variant, Equals requires y's ModifiedTicks to be strictly
        /// greater. For example, 0 against 500 with the same guid matches one way only, and equal
        /// ticks never match.
        /// </summary>
        public class CardTypeEqualityGuidAndFirstDateGreaterComparer : IEqualityComparer<CardTypeModel>
        {
            public bool Equals(CardTypeModel x, CardTypeModel y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                {
                    return false;
                }

                return x.CardTypeGuid.Equals(y.CardTypeGuid) && y.ModifiedTicks > x.ModifiedTicks;
            }

            public int GetHashCode(CardTypeModel obj)
            {
                return obj.CardTypeGuid.GetHashCode();
            }
        }

        /// <summary>
        /// Cards are matched by their server id, CardIdServer, not by their device guid.
        /// </summary>
        public class CardModelEqualityComparer : IEqualityComparer<CardModel>
        {
            public bool Equals(CardModel x, CardModel y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                {
                    return false;
                }

                return x.CardIdServer.Equals(y.CardIdServer);
            }

            public int GetHashCode(CardModel obj)
            {
                return obj.CardIdServer.GetHashCode();
            }
        }

        /// <summary>
        /// Cards are matched by CardGuidDevice, the same key SearchCardsAsync queries on.
        /// </summary>
        public class CardModelEqualityGuidComparer : IEqualityComparer<CardModel>
        {
            public bool Equals(CardModel x, CardModel y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                {
                    return false;
                }

                return x.CardGuidDevice.Equals(y.CardGuidDevice);
            }

            public int GetHashCode(CardModel obj)
            {
                return obj.CardGuidDevice.GetHashCode();
            }
        }

        /// <summary>
        /// Matches need the same CardGuidDevice plus a strictly newer ModifiedTicks on y. The hash
        /// uses only the device guid.
        /// </summary>
        public class CardModelEqualityGuidAndFirstDateGreaterComparer : IEqualityComparer<CardModel>
        {
            public bool Equals(CardModel x, CardModel y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                {
                    return false;
                }

                return x.CardGuidDevice.Equals(y.CardGuidDevice) && y.ModifiedTicks > x.ModifiedTicks;
            }

            public int GetHashCode(CardModel obj)
			{
				return obj.CardGuidDevice.GetHashCode();
			}
		}


        /// <summary>
        /// Rules are matched by CardRulesId alone.
        /// </summary>
        public class CardRulesModelEqualityComparer : IEqualityComparer<CardRulesModel>
        {
            public bool Equals(CardRulesModel x, CardRulesModel y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                {
                    return false;
                }

                return x.CardRulesId.Equals(y.CardRulesId);
            }

            public int GetHashCode(CardRulesModel obj)
            {
                return obj.CardRulesId.GetHashCode();
            }
        }

        /// <summary>
        /// URL sets are matched by CardUrlsId alone, and the hash uses the same field.
        /// </summary>
        public class CardUrlsModelEqualityComparer : IEqualityComparer<CardUrlsModel>
        {
            public bool Equals(CardUrlsModel x, CardUrlsModel y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                {
                    return false;
                }

                return x.CardUrlsId.Equals(y.CardUrlsId);
            }

            public int GetHashCode(CardUrlsModel obj)
            {
                return obj.CardUrlsId.GetHashCode();
            }
        }
    }
}
