/*
 * Saves card types to the local database and pushes pending changes to the server. SaveCardType
 * and AddEditCardTypeInLocalDbAsync cancel running background work, write the record with all
 * three sync flags cleared, and start a profile sync without waiting for it.
 * CompleteSendCardTypesToService is the sync side: it sends each given card type through
 * AddEditCardTypeOnAzureAsync, then removes every soft-deleted one through
 * RemoveCardTypeFromAzureAsync. Each request task is pushed onto AppData.BackgroundTaskList before
 * it is awaited, and results come back as SyncModel pairs of local and server success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cm.Common;
using CardManager.Config;
using CardManager.Database;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.Views;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager.Services
{
	/// <summary>
	/// Handles crud operations for CardType
	/// </summary>
	public class CardTypeServices
	{

		#region Properties

		/// <summary>
		/// Shared instance
		/// </summary>
		private static readonly Lazy<CardTypeServices> instance = new Lazy<CardTypeServices>(() => new CardTypeServices());

		public static CardTypeServices Instance { get => instance.Value; }

		protected DbManager Db { get { return DbManager.Instance; } }

		#endregion

		#region Services

		public async Task<WebApiResponseModel<CardTypeModel>> SaveCardType(CardTypeModel CardTypeToSave)
		{
			// cancel all other tasks
			await AppData.CancelTasks();

			// Only a failed local write is reported as an error; Response is the passed model in
			// both cases.
			if (!(await AddEditCardTypeInLocalDbAsync(CardTypeToSave)).LocalDbSyncSuccess)
			{
				return new WebApiResponseModel<CardTypeModel>
				{
					Error = new Exception(CommonMessagesEnum.FailedToUpdateDB.ToString()),
					Response = CardTypeToSave,
					Success = false
				};
			}
			return new WebApiResponseModel<CardTypeModel>
			{
				Response = CardTypeToSave,
				Success = true
			};
		}

		/// <summary>
		/// Adds/updates CardType in local db and starts sending the unsynced data of the profile
		/// </summary>
		/// <param name="CardType"></param>
		/// <returns></returns>
		public async Task<SyncModel> AddEditCardTypeInLocalDbAsync(CardTypeModel CardType)
		{
			var sw = System.Diagnostics.Stopwatch.StartNew();
			await AppData.CancelTasks();

			var cancelTime = sw.ElapsedMilliseconds;
			Console.WriteLine($"Cancel tasks time: {cancelTime}");

			// Clearing the flags marks the record as pending for every sync target.
			CardType.ChangesSyncedWithServer = false;
			CardType.ChangesSyncedWithDropbox = false;
			CardType.ChangesSyncedWithiCloud = false;
			var success = await Db.AddUpdateCardTypeAsync(CardType);

			var syncModel = new SyncModel()
			{
				LocalDbSyncSuccess = success,
				ServerSyncSuccess = false
			};
			// Not awaited: the method returns after the local write, so LocalDbSyncSuccess
			// reflects only the database and ServerSyncSuccess is always false here.
			SystemServices.SendUnsynchedDataForProfile().Forget();

			var endTime = sw.ElapsedMilliseconds;
			AppExtensions.DebugIt($"Complete AddEditCardTypeInLocalDbAsync time: {endTime}");
			sw.Stop();


			return syncModel;
		}

		public async Task<bool> CompleteSendCardTypesToService(List<CardTypeModel> cardTypes)
		{
			// success starts true and is ANDed with both flags of every result, so one failed item
			// makes the whole call false while the loop still processes the rest; with nothing to
			// add or delete it stays true.
			var success = true;

			// add/update needs to return the azure id so sync and coorelate the data
			if (cardTypes != null && cardTypes.Any())
			{
				// Connectivity is checked only when there is work; being offline at the delete
				// stage returns false even after every add succeeded.
				if (!AppData.IsConnected)
				{
					return false;
				}
				foreach (var cardType in cardTypes)
				{
					var taskCardTypeSync = AddEditCardTypeOnAzureAsync(cardType);
					AppData.BackgroundTaskList.Push(taskCardTypeSync);

					var syncModel = await taskCardTypeSync;
					success &= syncModel.LocalDbSyncSuccess & syncModel.ServerSyncSuccess;
				}
			}

			// remove soft deleted records
			var cardTypesDeleted = await DbManager.Instance?.GetSoftDeletedCardTypesForProfile();
			if (cardTypesDeleted != null && cardTypesDeleted.Any())
			{
				if (!AppData.IsConnected)
				{
					return false;
				}
				foreach (var cardType in cardTypesDeleted)
				{
					var taskCardTypeSync = RemoveCardTypeFromAzureAsync(cardType);
					AppData.BackgroundTaskList.Push(taskCardTypeSync);

					var syncModel = await taskCardTypeSync;
					success &= syncModel.LocalDbSyncSuccess & syncModel.ServerSyncSuccess;
				}
			}
			return success;
		}


		/// <summary>
		/// Adds CardType to Azure and,as soon as it is downloaded, adds/updates CardType in local db
		/// cardTypeModelFromLocalDb is filled with server data and then returned
		/// </summary>
		/// <param name="cardType"></param>
		/// <returns></returns>
		public async Task<SyncModel> AddEditCardTypeOnAzureAsync(CardTypeModel cardType)
		{
			if (cardType == null)
			{
				return new SyncModel { LocalDbSyncSuccess = false, ServerSyncSuccess = false };
			}
			cardType.ChangesSyncedWithServer = false;
			// Without a connection no request is made and ChangesSyncedWithServer stays false; the
			// local save below runs either way.
			if (AppData.IsConnected)
			{
				var taskWebServiceAddCardType = AppData.ApiService?.AddUpdateCardTypeInProfileAsync(cardType);
				AppData.BackgroundTaskList?.Push(taskWebServiceAddCardType);

				var result = await taskWebServiceAddCardType;
				if (result?.Success == true)
				{
					// The server id is copied only when the server reports a new add; an update
					// keeps the existing id.
					if (result?.Response?.UpdateResult == CommonMessagesEnum.AddSuccess.ToString())
					{
						cardType.CardTypeIdServer = result.Response.CardType.CardTypeIdServer;
					}
				}
				cardType.ChangesSyncedWithServer = result.Success;
			}

			//add/update in local db
			var dbSuccess = await DbManager.Instance?.AddUpdateCardTypeAsync(cardType, changesSynchedWithServer: true);

			return new SyncModel()
			{
				LocalDbSyncSuccess = dbSuccess,
				ServerSyncSuccess = cardType.ChangesSyncedWithServer
			};
		}
		public async Task<SyncModel> RemoveCardTypeFromAzureAsync(CardTypeModel CardType)
		{
			var serverSyncSuccess = false;
			// A server success or an IdNotFound error counts as a server success and calls the
			// local delete with false; any other server error, or being offline, calls it with
			// true and leaves ServerSyncSuccess false.
			if (AppData.IsConnected)
			{
				var taskWebServiceRemoveCardType = AppData.ApiService.RemoveCardTypeFromProfileAsync(CardType);
				AppData.BackgroundTaskList.Push(taskWebServiceRemoveCardType);

				var result = await taskWebServiceRemoveCardType;
				if (result.Success)
				{
					var sqlSuccess = await DbManager.Instance.DeleteCardTypeAsync(CardType, false);
					return new SyncModel { LocalDbSyncSuccess = sqlSuccess, ServerSyncSuccess = true };
				}

				var exceptionMessage = result?.Error?.Message?.ToEnum<CommonMessagesEnum>();

				// item was not on the server, so just remove the CardType locally
				if (exceptionMessage == CommonMessagesEnum.IdNotFound)
				{
					var sqlSuccess = await DbManager.Instance.DeleteCardTypeAsync(CardType, false);
					return new SyncModel { LocalDbSyncSuccess = sqlSuccess, ServerSyncSuccess = true };
				}

				// there was a problem with server sync
				var sqlSuccessEmptyImage = await DbManager.Instance.DeleteCardTypeAsync(CardType, true);
				return new SyncModel { LocalDbSyncSuccess = sqlSuccessEmptyImage, ServerSyncSuccess = serverSyncSuccess };
			}

			// if we are here, we were not connected
			var sqlSuccessEmptyImageNotConnected = await DbManager.Instance.DeleteCardTypeAsync(CardType, true);
			return new SyncModel { LocalDbSyncSuccess = sqlSuccessEmptyImageNotConnected, ServerSyncSuccess = serverSyncSuccess };
		}
		#endregion
	}
}
