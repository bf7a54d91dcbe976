/*
 * Saves the merchant details attached to cards in the local database and sends them to the server
 * API. A local save marks the record as unsynced for the server, Dropbox and iCloud, then starts a
 * background upload of all unsynced profile data without waiting for it.
 * CompleteSendCardsMerchantInfoToService works through the pending records first and the
 * soft-deleted ones after, sending each to the API one at a time. Every server task is also pushed
 * onto AppData.BackgroundTaskList, and AppData.CancelTasks is awaited before local saves.
 */
using Cm.Common;
using CardManager.Config;
using CardManager.Database;
using CardManager.Extensions;
using CardManager.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager.Services
{
    public class MerchantServices
    {
        #region SingleTone Implementation
        private static readonly Lazy<MerchantServices> instance = new Lazy<MerchantServices>(() => { return new MerchantServices(); });

        public static MerchantServices Instance
        {
            get { return instance.Value; }
        }

        #endregion

        protected DbManager Db
        {
            get
            {
                return DbManager.Instance;
            }
        }

        public async Task<WebApiResponseModel<CardMerchantInfo>> SaveCardMerchantInfo(CardMerchantInfo cardMerchantInfoToSave)
        {
            // Pending background tasks are cancelled before the local write. Success here reflects
            // only the local save, because syncing with the server is left to the background
            // upload.
            await AppData.CancelTasks();

            var localDbRes = await AddEditCardMerchantInfoInLocalDbAsync(cardMerchantInfoToSave);
            if (!localDbRes.LocalDbSyncSuccess)
            {
                return new WebApiResponseModel<CardMerchantInfo>
                {
                    Error = new Exception(CommonMessagesEnum.MerchantInfoSaveFailed.ToString()),
                    Response = cardMerchantInfoToSave,
                    Success = false
                };
            }

            return new WebApiResponseModel<CardMerchantInfo>
            {
                Response = cardMerchantInfoToSave,
                Success = true
            };
        }


        public async Task<SyncModel> AddEditCardMerchantInfoInLocalDbAsync(CardMerchantInfo cardMerchantInfo)
        {
            // The cancel step and the whole method are each timed, and the times are written to
            // the console.
            var stopWatch = Stopwatch.StartNew();               // Stop Watch
            await AppData.CancelTasks();
            var elapsedTime = stopWatch.ElapsedMilliseconds;
            Console.WriteLine($"Cancel tasks time: {elapsedTime}");
            // All three sync flags are cleared, so every sync target treats this record as
            // changed.
            cardMerchantInfo.ChangesSyncedWithServer = false;
            cardMerchantInfo.ChangesSyncedWithDropbox = false;
            cardMerchantInfo.ChangesSyncedWithiCloud = false;

            var localDbRes = await Db.AddUpdateCardMerchantInfoAsync(cardMerchantInfo);

            var syncRes = new SyncModel
            {
                LocalDbSyncSuccess = localDbRes,
                ServerSyncSuccess = false
            };
            // Forget starts the upload without awaiting it, so this method returns before the
            // server is contacted. For that reason ServerSyncSuccess is always false in the
            // result.
            SystemServices.SendUnsynchedDataForProfile().Forget();
            elapsedTime = stopWatch.ElapsedMilliseconds;
            Console.WriteLine($"Complete AddEditCardMerchantInfoInLocalDbAsync time: {elapsedTime}");
            stopWatch.Stop();
            return syncRes;

        }

        /// <summary>
        /// Sends all unsynced data for CardMerchantInfo to the server
        /// </summary>
        public async Task<bool> CompleteSendCardsMerchantInfoToService(List<CardMerchantInfo> cardsMerchantInfo)
        {
            // success starts as true and is combined with each record's local and server results.
            // One failure therefore makes the whole result false, while the loop still sends the
            // remaining records. A null or empty list skips straight to the deletions.
            var success = true;

            if (cardsMerchantInfo != null && cardsMerchantInfo.Any())
            {

                // When offline with pending records, the method returns false before any deletion
                // is handled.
                if (!AppData.IsConnected)
                {
                    return false;
                }

                foreach (var cardMerchantInfo in cardsMerchantInfo)
                {

                    var addUpdateTask = AddEditCardMerchantInfoOnAzureAsync(cardMerchantInfo);
                    AppData.BackgroundTaskList.Push(addUpdateTask);

                    // Each task is awaited before the next one is created, so records go to the
                    // server one after another.
                    var syncRes = await addUpdateTask;

                    success = success && syncRes.LocalDbSyncSuccess && syncRes.ServerSyncSuccess;

                }
            }

            // Soft-deleted records are read from the local database and removed on the server only
            // after the adds and updates are done.
            var deletedCardsMerchantInfo = await DbManager.Instance?.GetSoftDeletedCardsMerchantInfo();
            if (deletedCardsMerchantInfo != null && deletedCardsMerchantInfo.Any())
            {

                if (!AppData.IsConnected)
                {
                    return false;
                }

                foreach (var deletedMerchantInfo in deletedCardsMerchantInfo)
                {
                    var deleteMerchantInfoTask = RemoveCardMerchantInfoFromAzureAsync(deletedMerchantInfo);
                    AppData.BackgroundTaskList.Push(deleteMerchantInfoTask);

                    var syncRes = await deleteMerchantInfoTask;

                    success = success && syncRes.LocalDbSyncSuccess && syncRes.ServerSyncSuccess;
                }
            }

            return success;
        }

        /// <summary>
        /// Add/Update a CardMerchantInfo in Azure
        /// </summary>
        public async Task<SyncModel> AddEditCardMerchantInfoOnAzureAsync(CardMerchantInfo merchantInfo)
        {
            // Null input reports failure for both targets and touches neither the server nor the
            // database.
            if (merchantInfo == null)
            {
                return new SyncModel
                {
                    LocalDbSyncSuccess = false,
                    ServerSyncSuccess = false
                };
            }

            // The flag is cleared first. If the device is offline or the API call fails, the local
            // save then keeps the record marked as unsynced.
            merchantInfo.ChangesSyncedWithServer = false;

            if (AppData.IsConnected)
            {
                var addUpdateTask = AppData.ApiService?.AddUpdateCardMerchantInfoInProfileAsync(merchantInfo);
                AppData.BackgroundTaskList?.Push(addUpdateTask);

                var addUpdateRes = await addUpdateTask;

                merchantInfo.ChangesSyncedWithServer = addUpdateRes.Success;
            }

            // The record is saved locally together with the server outcome, so a successful upload
            // is stored as synced.
            var resLocalDb = await DbManager.Instance?.AddUpdateCardMerchantInfoAsync(merchantInfo, merchantInfo.ChangesSyncedWithServer);

            return new SyncModel
            {
                LocalDbSyncSuccess = resLocalDb,
                ServerSyncSuccess = merchantInfo.ChangesSyncedWithServer
            };

        }

        /// <summary>
        /// Remove a CardMerchantInfo from Azure
        /// </summary>
        public async Task<SyncModel> RemoveCardMerchantInfoFromAzureAsync(CardMerchantInfo cardMerchantInfo)
        {
            var resLocalDb = false;
            var res = false;
            // When offline, nothing is called, both results stay false, and the local record is
            // left as it is.
            if (AppData.IsConnected)
            {
                var removeTask = AppData.ApiService.RemoveCardMerchantInfoFromProfileAsync(cardMerchantInfo);
                AppData.BackgroundTaskList.Push(removeTask);

                var removeRes = await removeTask;

                if (removeRes.Success)
                {
                    resLocalDb = await DbManager.Instance.RemoveCardMerchantInfoAsync(cardMerchantInfo);
                    res = true;
                }
                else
                {
                    // A SensitiveCardsInCloudExist error is handled like success: the local record
                    // is removed and the server result is reported as true. Any other error still
                    // calls the removal, passing true as the second argument, and reports a server
                    // failure.
                    if (removeRes?.Error?.Message.ToEnum<CommonMessagesEnum>() == CommonMessagesEnum.SensitiveCardsInCloudExist)
                    {
                        resLocalDb = await DbManager.Instance.RemoveCardMerchantInfoAsync(cardMerchantInfo);
                        res = true;
                    }
                    else
                    {
                        resLocalDb = await DbManager.Instance.RemoveCardMerchantInfoAsync(cardMerchantInfo, true);
                    }
                }
            }
            
            if(resLocalDb)
            {
                var guidB2C = await SystemServices.GetB2CId();
            }

            return new SyncModel
            {
                LocalDbSyncSuccess = resLocalDb,
                ServerSyncSuccess = res
            };
        }

        /// <summary>
        /// Returns CardMerchantInfo Guid for a card.
        /// </summary>
        public async Task<Guid?> GetCardMerchantInfoGuidAsync(string merchant)
        {
            // Finds the first card whose Merchant matches exactly and returns its merchant-info
            // Guid. Returns null when the name is blank or no card matches.
            if (string.IsNullOrWhiteSpace(merchant))
            {
                return null;
            }

            var card = await DbManager.Instance.GetFirstCardByQueryEncryptedAsync(x => x.Merchant == merchant);

            return card?.CardMerchantInfoGuid;
        }
    }
}
