/*
 * Reads the current user's unsynced or soft-deleted cards from the local SQLite store, and pushes
 * queued feedback and error logs to remote services. The upload loops send one row at a time and
 * delete it locally only after a successful send, stopping at the first failure so that unsent
 * rows stay for a later call. LogAsync and LogForStrategyAsync share the
 * AppData.AppHistory.StopLogging flag. Once more than 20 logs are stored, logging is switched off
 * and the log table is cleared. Exceptions inside the upload loops are caught and dropped.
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
        /// Returns null instead of an empty list when GetB2CId yields Guid.Empty, so callers must
        /// check for null. Otherwise it returns only rows of that user whose
        /// ChangesSyncedWithiCloud is false.
        /// </summary>
        public new async Task<List<CardModel>> LocalChanges() 
        {
            Guid b2CId = await SystemServices.GetB2CId();
            if (b2CId == Guid.Empty)
                return null;
            else
                return await GetByQuery<CardModel>(c => c.ChangesSyncedWithiCloud == false && c.B2CId == b2CId, Instance.Connection);
        }
        /// <summary>
        /// Follows the same null rule as LocalChanges, but selects the user's soft-deleted rows.
        /// </summary>
        public async Task<List<CardModel>> LocalDeletions()
        {
            Guid b2CId = await SystemServices.GetB2CId();
            if (b2CId == Guid.Empty)
                return null;
            else
                return await GetByQuery<CardModel>(c => c.SoftDeleted == true && c.B2CId == b2CId, Instance.Connection);                
        }

        public async Task UploadFeedbackAsync()
        {
            try
            {
                List<FeedbackModel> feedback = await GetAllFeedback();
                if (feedback != null && feedback.Any())
                {                    
                    foreach (FeedbackModel f in feedback)
                    {
                        // The delete matches on FeedbackDate, so any other stored feedback with
                        // the same date is removed along with the one just sent. A failed send
                        // returns at once, and this row and all later ones stay stored.
                        if ((await AppData.ApiService.SendFeedbackAsync(f)).Success)
                        {
                            await DeleteByQuery<FeedbackModel>(fm => fm.FeedbackDate == f.FeedbackDate, Instance.Connection);
                        }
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
            // The flag check comes before anything else, so once it is set no exception is
            // recorded, either locally or remotely.
            if (AppData.AppHistory.StopLogging)
                return;
            List<LogModel> logs = await GetAllLogs();
            // With 21 or more stored logs, the table is cleared and the method returns without
            // recording the given exception. A null exception still reaches this cleanup step
            // before it returns.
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
                LogTypeId = (int)LogType.Error,
                LogDate = DateTime.Now,
                CmDeviceVersion = AppData.ApplicationVersion,
                DeviceOsVersion = DeviceInfo.VersionString,
                DevicePlatform = DeviceInfo.Platform.ToString(),
                DeviceModel = DeviceInfo.Model
            };
            // When offline, the log is always written locally. When online it is only posted, and
            // the result of PostLogAsync is ignored.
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
                // Runs only when the current backup strategy is ServerBackup and AppHistory is
                // present.
                if (AppData.AppHistory == null || AppData.AppHistory.CurrentBackupStrategy != (int)BackupStrategyEnum.ServerBackup)
                    return;
                List<LogModel> logs = await GetAllLogs();
                if (logs != null && logs.Any())
                {
                    // Truncating does not empty the list already read, so every entry in it is
                    // still posted below. The per-row deletes then find nothing to remove.
                    if(logs.Count > 20)
                    {
                        AppData.AppHistory.StopLogging = true;
                        await TruncateAsync<LogModel>(DbManager.Instance.Connection);
                    }
                    foreach(LogModel log in logs)
                    {
                        // Each log is deleted by LogDate only after it posts successfully. The
                        // first failure stops the loop and leaves the rest in the table.
                        if ((await SystemServices.PostLogAsync(log)).Success)
                        {
                            await DeleteByQuery<LogModel>(ae => ae.LogDate == log.LogDate, Instance.Connection);
                        }
                        else
                            return;
                    }
                }
            }
            catch(Exception ex)
            {

            }
        }
    }
}
