/*
 * Records feedback and log entries, sending them to the web service when the device is online and
 * storing them in the local database otherwise. Both paths stamp each entry with the user's B2C
 * id, the local time, the app version and device details first. Stored entries are read back
 * through per-model decryption. SendDatabaseObjectsToService hands stored logs and feedback to the
 * upload routines, and only under the server backup strategy.
 */
using CardManager.Config;
using static CardManager.Config.AppData;
using CardManager.Database.Base;
using CardManager.Extensions;
using CardManager.Models;
using Xamarin.Essentials;
using System.Threading.Tasks;
using System;
using static Xamarin.Essentials.DeviceInfo;
using static Xamarin.Essentials.VersionTracking;
using Cm.Common;
using System.Collections.Generic;
using System.Diagnostics;
using static CardManager.Extensions.AppExtensions;
using SQLite;
using System.Linq.Expressions;
using Xamarin.Forms.CommonCore;

namespace CardManager.Database
{
    public partial class DbManager : DbBase
    {
        #region Feedback

        /// <summary>
        /// The data is copied into a new model before saving, so the caller's object is not the one
        /// passed to AddOrUpdate.
        /// </summary>
        private async Task LogFeedbackToDatabase(FeedbackModel feedbackModel)
        {
            FeedbackModel model = new FeedbackModel();
            feedbackModel.CopyAll(model);
            await AddOrUpdate(model, Instance.Connection);
            return;
        }
        /// <summary>
        /// Decrypts one record at a time, awaiting each, and returns the results in the order the
        /// store gave them.
        /// </summary>
        private async Task<List<FeedbackModel>> GetAllFeedback()
        {
            List<FeedbackModel> feedbackModels = await GetAll<FeedbackModel>(Instance.Connection);
            List<FeedbackModel> returnList = new List<FeedbackModel>();
            foreach (FeedbackModel model in feedbackModels)
            {
                returnList.Add(await model.DecryptFeedback());
            }
            return returnList;
        }
        public async Task SendFeedback(FeedbackModel feedbackModel, Boolean databaseOnly = false)
        {
            feedbackModel.FeedbackDate = DateTime.Now;
            feedbackModel.B2CId = await SystemServices.GetB2CId();
            // A caller-supplied address wins. Only a null, empty or whitespace address is replaced
            // by the stored account address.
            feedbackModel.EmailAddress = String.IsNullOrWhiteSpace(feedbackModel.EmailAddress) ? await SystemServices.GetEmailAddress() : feedbackModel.EmailAddress;

            feedbackModel.CmDeviceVersion = AppData.ApplicationVersion;
            feedbackModel.DeviceOsVersion = VersionString;
            feedbackModel.DevicePlatform = DeviceInfo.Platform.ToString();
            feedbackModel.DeviceModel = Model;

            // Being offline always forces a local save, whatever the caller asked for.
            if (!AppData.IsConnected)
                databaseOnly = true;

            if (databaseOnly)
            {
                await LogFeedbackToDatabase(feedbackModel);
                return;
            }

            WebApiResponseModel<string> response = await AppData.ApiService.SendFeedbackAsync(feedbackModel);

            // A failed service call falls back to the local table, so the feedback is not dropped.
            if (!response.Success)
                await LogFeedbackToDatabase(feedbackModel);

            return;
        }
        #endregion




        #region Logger


        private async Task LogToDatabase(LogModel logModel)
        {
            LogModel model = new LogModel();
            logModel.CopyAll(model);
            await AddOrUpdate(model, Instance.Connection);
            return;
        }
        /// <summary>
        /// Log decryption is synchronous, unlike feedback decryption, so the list is built in one
        /// pass without awaiting each record.
        /// </summary>
        public async Task<List<LogModel>> GetAllLogs()
        {
            List<LogModel> logModels = await GetAll<LogModel>(Instance.Connection);
            List<LogModel> returnList = new List<LogModel>();
            foreach (LogModel model in logModels)
            {
                returnList.Add(model.DecryptLog());
            }
            return returnList;
        }
        public async Task DeleteAllLogs()
        {
            await TruncateAsync<LogModel>(Instance.Connection);
        }

        /// <summary>
        /// Warnings are recorded only under the server backup strategy; under any other strategy
        /// the call returns without storing or sending anything. When a warning is sent, the
        /// service result is not checked and no local copy is made.
        /// </summary>
        public async Task LogWarning(String message, Boolean databaseOnly = false)
        {
            if (AppData.AppHistory.CurrentBackupStrategy != (int)BackupStrategyEnum.ServerBackup)
                return;

            Guid b2cid = await SystemServices.GetB2CId();
            LogModel logModel = new LogModel
            {
                B2CId = b2cid,
                Source = null,
                Message = message,
                ErrorType = null,
                Method = null,
                InnerErrorType = null,
                InnerMessage = null,
                StackTrace = null,
                LogTypeId = (int)LogType.Warning,
                LogDate = DateTime.Now,
                CmDeviceVersion = AppData.ApplicationVersion,
                DeviceOsVersion = VersionString,
                DevicePlatform = DeviceInfo.Platform.ToString(),
                DeviceModel = Model,
            };
            if (!AppData.IsConnected)
                databaseOnly = true;
            if (databaseOnly)
            {
                await LogToDatabase(logModel);
                return;
            }
            await SystemServices.PostLogAsync(logModel);
        }
        public async Task LogInformation(String message, Boolean databaseOnly = false)
        {
            Guid b2cid = await SystemServices.GetB2CId();
            LogModel logModel = new LogModel
            {
                B2CId = b2cid,
                Source = null,
                Message = message,
                ErrorType = null,
                Method = null,
                InnerErrorType = null,
                InnerMessage = null,
                StackTrace = null,
                LogTypeId = (int)LogType.Information,
                LogDate = DateTime.Now,
                CmDeviceVersion = AppData.ApplicationVersion,
                DeviceOsVersion = VersionString,
                DevicePlatform = DeviceInfo.Platform.ToString(),
                DeviceModel = Model,
            };

            if (!AppData.IsConnected)
                databaseOnly = true;
            if (databaseOnly)
            {
                await LogToDatabase(logModel);
                return;
            }
            WebApiResponseModel<string> logSuccess = await SystemServices.PostLogAsync(logModel);
            // Only an explicit Success of false triggers the local fallback. A null response gives
            // null, which does not equal false, so that entry is not stored.
            if (logSuccess?.Success == false)
                await LogToDatabase(logModel);
            return;
        }
        /// <summary>
        /// Logs are processed before feedback, each awaited in turn.
        /// </summary>
        public async Task SendDatabaseObjectsToService()
        {
            if (AppData.AppHistory.CurrentBackupStrategy != (int)Config.BackupStrategyEnum.ServerBackup)
                return;
            await LogForStrategyAsync();
            await UploadFeedbackAsync();

            return;
        }
        #endregion







    }

}
