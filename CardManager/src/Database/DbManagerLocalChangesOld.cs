/*
 * Holds the same local-change, feedback and logging routines, plus card helpers that work against
 * both the SQLite store and the in-memory AppData.CardList cache. DuplicateCardSaveAsync copies an
 * offline card, gives the copy a fresh Guid and the next merchant id, adds it to the cache and
 * saves it. GetNextMerchantIdAndCardNumberAsync fills in a card's MerchantId and advances its
 * barcode, using random values when the merchant name is unknown. GetCardByMerchantId pushes
 * stored SoftDeleted values into the cached cards before returning the newest match. Most methods
 * catch exceptions, pass them to LogAsync and return false or null.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;

using CardManager.Config;
using CardManager.Database.Base;
using CardManager.Models;
using CardManager.Models.Base;
using CardManager.Services;
using Microsoft.AppCenter.Crashes;  

namespace CardManager.Database
{
    public partial class DbManager : DbBase
    {
        /// <summary>
        /// Returns null when no user id is available. Otherwise it returns that user's cards not
        /// yet synced.
        /// </summary>
        public new async Task<List<CardModel>> LocalChanges() 
        {
            Guid b2CId = await SystemServices.GetB2CId();
            if (b2CId == Guid.Empty)
                return null;
            else
                return await GetByQuery<CardModel>(c => c.ChangesSyncedWithiCloud == false && c.B2CId == b2CId, Instance.Connection);
        }
        public async Task<List<CardModel>> LocalDeletions()
        {
            Guid b2CId = await SystemServices.GetB2CId();
            if (b2CId == Guid.Empty)
                return null;
            else
                return await GetByQuery<CardModel>(c => c.SoftDeleted == true && c.B2CId == b2CId, Instance.Connection);                
        }

        /// <summary>
        /// Sends feedback rows in order. A row is deleted by FeedbackDate after each success, and
        /// the loop stops at the first failure.
        /// </summary>
        public async Task UploadFeedbackAsync()
        {
            try
            {
                List<FeedbackModel> feedback = await GetAllFeedback();
                if(feedback != null && feedback.Any())
                {                    
                    foreach(FeedbackModel f in feedback)
                    {
                        if ((await AppData.ApiService.SendFeedbackAsync(f)).Success)
                            await DeleteByQuery<FeedbackModel>(fm => fm.FeedbackDate == f.FeedbackDate, Instance.Connection);
                        else
                            return;
                    }
                }
            }
            catch(Exception ex)
            {
                
            }
        }

        public async Task LogAsync(Exception exception, bool databaseOnly = false)
        {
            if (AppData.AppHistory.StopLogging)
                return;
            // More than 20 stored logs sets StopLogging, clears the table and drops this
            // exception. A null exception returns only after this check.
            List<LogModel> logs = await GetAllLogs();
            if (logs != null && logs.Count > 20)
            {
                AppData.AppHistory.StopLogging = true;
                await DeleteAllLogs();
                return;
            }
            else if (exception == null)
                return;

            LogModel log = new LogModel()
            {
                B2CId = await SystemServices.GetB2CId(),
                Source = exception.Source,
                Message = exception.Message,
                ErrorType = exception.GetType().Name,
                Method = exception.TargetSite?.Name,
                InnerErrorType = exception.InnerException?.GetType().Name,
                InnerMessage = exception.InnerException?.Message,                    
                StackTrace = exception.StackTrace,
                LogTypeId = 2,
                LogDate = DateTime.Now,
                CmDeviceVersion = "27767",
                DeviceOsVersion = DeviceInfo.VersionString,
                DevicePlatform = DeviceInfo.Platform.ToString(),
                DeviceModel = DeviceInfo.Model
            };
            // Being offline forces a local write. Online logs are posted and not stored.
            if (!AppData.IsConnected)
                databaseOnly = true;
            if (databaseOnly)
                await LogToDatabase(log);
            else
                await SystemServices.PostLogAsync(log);                
        }
        public async Task LogForStrategyAsync() 
        {
            try
            {
                // Only proceeds when AppHistory exists and CurrentBackupStrategy equals 2.
                if (AppData.AppHistory == null || AppData.AppHistory.CurrentBackupStrategy != 2)
                    return;
                List<LogModel> logs = await GetAllLogs();
                if (logs != null && logs.Any())
                {
                    if(logs.Count > 20)
                    {
                        // The list read above is still iterated and posted after the truncate.
                        AppData.AppHistory.StopLogging = true;            
                        await TruncateAsync<LogModel>(DbManager.Instance.Connection);
                    }
                    foreach(LogModel log in logs)
                    {
                        if ((await SystemServices.PostLogAsync(log)).Success)
                            await DeleteByQuery<LogModel>(ae => ae.LogDate == log.LogDate, Instance.Connection);
                        else
                            return;
                    }
                }
            }
            catch(Exception ex)
            {

            }
        }
        public async Task<bool> DuplicateCardSaveAsync(Guid? cardMerchantInfoGuid)
        {
            try
            {                
                // A null Guid is passed straight to GetAsync. A missing record is logged and
                // yields false.
                CardMerchantInfo cardMerchantInfo = await DbCardMerchantInfo.Instance.GetAsync(cardMerchantInfoGuid);
                if(cardMerchantInfo == null)
                {
                    await Instance.LogAsync(new Exception("Card with merchant id: "+ cardMerchantInfoGuid + " not found."));
                    return false;
                }
                // Cards without an offline copy are never duplicated and return false.
                if (cardMerchantInfo.HasOfflineCard)
                {
                    // Loads the card cache on first use so that the lookup below has data.
                    if(AppData.CardList == null)
                        await AppData.LoadCardsAsync();
                    // Takes the first cached card for this merchant id. If none is cached, nothing
                    // is saved.
                    CardModel card = AppData.CardList.Where(c => c.MerchantId == cardMerchantInfo.MerchantId).FirstOrDefault();
                    if (card != null)
                    {
                        // The copy gets a new Guid and Added time so it is stored as a separate
                        // row rather than overwriting the source.
                        CardModel newCard = card.DeepCopy();
                        newCard.Guid = Guid.NewGuid();
                        newCard.Added = DateTime.Now;
                        // The next id is one above the highest MerchantId among cards with this
                        // merchant name. For example, ids 5 and 7 give 8. Any exception here,
                        // including one from Max, is caught, logged, and returns false.
                        newCard.MerchantId = (await GetCardsByMerchant(cardMerchantInfo.MerchantName)).Max(c => c.MerchantId) + 1;
                        newCard.B2CId = await SystemServices.GetB2CId();
                        AppData.CardList.Add(newCard);
                        // The cached merchant data is updated from the original card, not from the
                        // new copy.
                        cardMerchantInfo.UpdateCachedData(card);
                        await Instance.SaveItemAsync(newCard); // new card to local database (shouldn't need to worry about default list)
                        return true;
                    }
                    else
                        return false;
                }
                return false;
            }
            catch(Exception ex)
            {
                await Instance.LogAsync(ex);
            }
            return false;
        }        

        /// <summary>
        /// Mutates and returns the same card instance. If an exception occurs partway, the card
        /// keeps whatever fields were already changed.
        /// </summary>
        public async Task<CardModel> GetNextMerchantIdAndCardNumberAsync(CardModel card)
        {
            try
            {
                var cardMerchantInfo = await DbCardMerchantInfo.Instance.GetByQuery<CardMerchantInfo>(cmi => cmi.MerchantName == card.MerchantName, Instance.Connection);
                if(cardMerchantInfo != null && cardMerchantInfo.Any())
                {
                    // A known merchant name reuses the MerchantId of the first matching record.
                    card.MerchantId = cardMerchantInfo.FirstOrDefault().MerchantId;
                    long barcodeNumber;
                    // A purely numeric barcode is incremented, for example "12345" becomes
                    // "12346".
                    if(long.TryParse(card.BarcodeNumber, out barcodeNumber))
                        card.BarcodeNumber = (barcodeNumber + 1).ToString();
                    else
                    {
                        try
                        {
                            // Non-numeric barcodes without this prefix are left unchanged.
                            // Prepending "1" keeps leading zeros through the parse. For example,
                            // "N60099" gives 10099, then 10100, then "N60100". If every digit is
                            // 9, the carry wraps: "N699" gives 199, then 200, then "N600".
                            if(card.BarcodeNumber.StartsWith("N6"))
                            {
                                string numOnly = "1" + card.BarcodeNumber.Substring(2, card.BarcodeNumber.Length - 2);
                                long number = long.Parse(numOnly);
                                number += 1;
                                // Substring(1) drops the leading "1" and keeps the remaining
                                // digits. For example, 100001235 becomes "00001235". Any
                                // formatting error falls back to a random barcode.
                                string cardNumber = number.ToString().Substring(1);
                                card.BarcodeNumber = "N6" + cardNumber;
                            }
                        }
                        catch(Exception ex)
                        {
                            // A null BarcodeNumber also lands here, because StartsWith throws on
                            // it.
                            card.BarcodeNumber = (new Random()).Next(1000000000).ToString();
                        }
                    }
                }
                else
                {
                    // For an unknown merchant, the id is the hash of the user id's first six
                    // characters joined with a random number. It is not checked against existing
                    // ids.
                    card.MerchantId = ((card.B2CId.ToString().Substring(0, 6) + new Random().Next(10000000)).GetHashCode());
                    card.BarcodeNumber = (new Random()).Next(1000000000).ToString();
                }
            }
            catch(Exception ex)
            {
                await Instance.LogAsync(ex);
            }
            return card;
        }

        public async Task<CardModel> GetCardByMerchantId(int merchantId)
        {
            try
            {
                // Refreshes SoftDeleted on cached cards that share a Guid with stored rows, so the
                // cache reflects deletions made in the database.
                List<CardModel> cards = await Instance.GetByQuery<CardModel>(c => c.MerchantId == merchantId);
                if(AppData.CardList != null && cards.Any())
                {
                    foreach(CardModel card in cards)
                    {
                        CardModel c = AppData.CardList.Where(ac => ac.Guid == card.Guid).FirstOrDefault();
                        if (c != null)
                            c.SoftDeleted = card.SoftDeleted;
                    }
                }
                // Returns the most recently added match, or null when there is none.
                return cards?.OrderByDescending(c => c.Added).FirstOrDefault();
            }
            catch(Exception ex)
            {
                await Instance.LogAsync(ex);
            }
            return null;
        }
        public async Task<CardMerchantInfo> GetCardMerchantInfoByMerchantId(int merchantId)
        {
            try
            {
                List<CardMerchantInfo> cardMerchantInfos = await DbCardMerchantInfo.Instance.GetByQuery<CardMerchantInfo>(c => c.MerchantId == merchantId);
                // Of the matching records, returns the one with the highest BestScore, or null if
                // none match or on error.
                return cardMerchantInfos?.OrderByDescending(c => c.BestScore).FirstOrDefault();
            }
            catch (Exception ex)
            {
                await Instance.LogAsync(ex);
            }
            return null;
        }
    }
}
