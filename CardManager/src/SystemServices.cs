using Acr.UserDialogs;
using CardManager.Config;
using CardManager.Database;
using CardManager.Dependencies;
using CardManager.Extensions;
using CardManager.Features.LogOn;
using CardManager.Models;
using CardManager.Services;
using CardManager.Views;
using CardManager.Views.FileServices;
using Cm.Common;
using MarcTron.Plugin;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager
{
    public class SystemServices
    {
        /// <summary>
        /// Lazy creates the single instance on first access to Instance, with Lazy's default
        /// thread-safe initialization. Nearly every member is static, so the instance is only
        /// needed for CopyCardModelSetImageCard.
        /// </summary>
        static readonly Lazy<SystemServices> instance = new Lazy<SystemServices>(() => new SystemServices());
        public static SystemServices Instance => instance.Value;

        /// <summary>
        /// Every Db call goes to the one DbManager singleton, so in-memory lists such as
        /// AvailableCards, CardRules, CardUrls and the CurrentBackupStrategy value are shared by
        /// all methods here and by any other code that uses DbManager.
        /// </summary>
        protected static DbManager Db => DbManager.Instance;

        public static async Task WakeUpB2CMigrationSiteAsync()
        {
            // Awaiting the API call lets any exception it throws reach the caller, because nothing
            // here catches it.
            await AppData.ApiService.WakeUpB2CMigrationSite();
        }

        public static string GetDeviceIdInternalOld()
        {
            // Each call returns a fresh random GUID and nothing stores it, so two calls never
            // return the same id.
            return Guid.NewGuid().ToString();
        }

        public static string SerialNumberOld => "YOUR_SERIAL_NUMBER";
        
        /// <summary>
        /// Moves a Dropbox token kept in Application.Properties into SecureStorage. If there is no
        /// such key, nothing changes, so the method can run on every start without side effects
        /// after the first migration.
        /// </summary>
        public static async Task MigrateDropboxAuth()
        {
            try
            {
                //If token was already stored on device move it to secure storage for the current user.
                var AppKeyDropboxtoken = "MyDropboxToken";
                if (!Xamarin.Forms.Application.Current.Properties.ContainsKey(AppKeyDropboxtoken))
                {
                    return;
                }
                // The token is saved before the property is removed, so an exception while saving
                // jumps to the catch and leaves the old key in place for the next start. A null
                // stored value is passed on as null through the ?. operator.
                await SaveDropBoxToken(Xamarin.Forms.Application.Current.Properties[AppKeyDropboxtoken]?.ToString());
                Xamarin.Forms.Application.Current.Properties.Remove(AppKeyDropboxtoken);
                // Removing the key only changes the in-memory dictionary; SavePropertiesAsync
                // writes the removal to disk so the key does not come back on the next launch.
                await Xamarin.Forms.Application.Current.SavePropertiesAsync();

            }
            catch (Exception ex)
            {
                // The log write is not awaited, so the method returns at once and a failure while
                // logging is not seen here.
                Db.LogAsync(ex, false).Forget();
            }
        }
        
        /// <summary>
        /// Startup sequence. Its order matters: tracking consent (iOS 14 and later), card types,
        /// the EULA gate, a background logo fill, Dropbox token migration, card rules, card URLs, a
        /// one-time truncated-number save, Dropbox or iCloud sync, the server-backup branch, and
        /// last a passphrase for strategies other than ServerBackup. An early return at the EULA
        /// gate or when offline under ServerBackup skips everything after it.
        /// </summary>
        public static async Task SetupAppForInitialUse()
        {
            if (Device.RuntimePlatform == Device.iOS && DeviceInfo.Version.Major >= 14)
            {
                await DependencyService.Get<IAppTracking>().IsAuthorized();
                // The result of the first IsAuthorized call is discarded; only the answer from
                // RequestAuthorizationAsync decides whether AdMob serves personalized ads.
                CrossMTAdmob.Current.UserPersonalizedAds = await DependencyService.Get<IAppTracking>().RequestAuthorizationAsync();
            }

            // Card types are set up before the EULA check, so they exist even for a user who has
            // not yet accepted.
            Db.InitializeCardTypes();

            if (!AppData.AppHistory.AcceptedEULA)
            {
                return;
            }

            // The filter runs in the background and the continuation then fills in missing logos.
            // The continuation is an async lambda, so ContinueWith yields a Task<Task> that is
            // discarded; the awaits inside it are not observed, and nothing here sees their
            // exceptions.
            _ = Db.FilterAvailableCards(AvailableCardsFilterEnum.ShowActiveOnly).ContinueWith(async obj =>
            {
                // A card counts as lacking a logo when LogoSource is blank or equals the
                // NoLogoImage marker.
                var cardsWithoutLogo = Db.AvailableCards?.Where(c => string.IsNullOrWhiteSpace(c.LogoSource) || c.LogoSource == global::Config.CardManager.Constants.NoLogoImage)?.ToList();

                foreach (var card in cardsWithoutLogo)
                {
                    // Borrows a logo from another loaded card with the same merchant name. For
                    // example, if two "Corner Bakery" cards exist and only one has a logo URL, the
                    // other one gets that URL.
                    var logoSource = GetCompanyLogoUrlFromCards(card.Merchant);

                    if (!string.IsNullOrEmpty(logoSource))
                    {
                        card.LogoSource = logoSource;
                        // Each card goes through the full SaveCard pipeline, so every updated logo
                        // also cancels background tasks and starts a background sync send.
                        await SaveCard(card);
                    }
                }
            });

            MigrateDropboxAuth().Forget();
            Db.InitializeCardRules().Forget();
            // Card URLs are awaited while the Dropbox migration and the rules load run unawaited.
            // GetCardUrlsAllAsync then refreshes the URLs from the API in the background.
            await Db.InitializeCardUrls();
            GetCardUrlsAllAsync().Forget();

            // One-time step: the flag is set after SaveTruncatedCardNumbers so the step does not
            // run again on later starts.
            if (AppData.AppHistory?.SavedTruncatedCardNumber == false)
            {
                Db.SaveTruncatedCardNumbers();
                AppData.AppHistory.SavedTruncatedCardNumber = true;
            }

            if (Db.CurrentBackupStrategy == BackupStrategyEnum.DropboxSync ||
                Db.CurrentBackupStrategy == BackupStrategyEnum.iCloudSync)
            {
                // The unsynced check must run before soft-deleted rows are removed, because
                // HasNonServerUnsynchedData counts LocalDeletions. If the order were reversed, a
                // change made only by deleting cards would look like no change at all.
                var hasUnsynchedData = await HasNonServerUnsynchedData();
                await DeleteSoftDeletedReturnIsDeleted();
                await SyncFileService.Instance.SyncData(hasUnsynchedData, false);
            }

            if (AppData.AppHistory.CurrentBackupStrategy == (int)BackupStrategyEnum.ServerBackup)
            {
                // Offline under ServerBackup the method returns here. This skips the server sends
                // and the token check; the passphrase block below applies only to other strategies
                // anyway.
                if (!AppData.IsConnected)
                {
                    return;
                }

                // Sending unsynced data and the full refresh both run unawaited.
                // RefreshAllDataFromServer calls SendUnsynchedDataForProfile again before it
                // downloads anything.
                SendUnsynchedDataForProfile().ContinueWith(arg => {
                    RefreshAllDataFromServer().Forget();
                }).Forget();

                Db.SendDatabaseObjectsToService().Forget();

                // When a B2C token can still be obtained, setup ends here; only when it can't does
                // the re-login or backup flow run.
                if (await B2CAuthenticationService.Instance.CanGetToken())
                {
                    return;
                }

                await PerformB2CReLoginOrBackup();
            }

            // For strategies other than ServerBackup, a missing or non-GUID B2C id produces a new
            // GUID. SavePassPhrase stores it as both PASSPHRASE and B2CID, so GetB2CId can parse
            // it afterwards.
            if ((BackupStrategyEnum)AppData.AppHistory?.CurrentBackupStrategy != BackupStrategyEnum.ServerBackup)
            {
                //Add backup passphrase or pin
                if (string.IsNullOrWhiteSpace(await GetPassPhrase()))
                {
                    await SavePassPhrase(Guid.NewGuid().ToString());
                }
            }
        }

        /// <summary>
        /// Stores the login-without-wiping-cards flag as true. SaveLoginWithoutWipingCards returns
        /// false only when SecureStorage threw. In that case a main-thread block shows the
        /// not-synced alert, opens BackupOptionsPage and signs out. Whether or not the flag was
        /// saved, a second main-thread block then shows the login-required alert, signs out and
        /// starts login. Both blocks are queued, so the method returns before they run. The empty
        /// catch covers only the queuing code, not exceptions inside the lambdas.
        /// </summary>
        public static async Task PerformB2CReLoginOrBackup()
        {
            try
            {
                if (!await SaveLoginWithoutWipingCards(true))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await UserDialogs.Instance.AlertAsync(Standard.Resx.AppResources.CardsNotSynchedBody, Standard.Resx.AppResources.CardsNotSynchedTitle);

                        await AppExtensions.PopToOrCreateAsync<BackupOptionsPage>(false, null, true);

                        await B2CAuthenticationService.Instance.SignOutAsync();
                    });
                }

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await UserDialogs.Instance.AlertAsync(Standard.Resx.AppResources.LoginRequiredBody, Standard.Resx.AppResources.LoginRequiredTitle);

                    await B2CAuthenticationService.Instance.SignOutAsync();

                    await Xamarin.Forms.CommonCore.CoreDependencyService.GetViewModel<ViewModels.AccountViewModel>().PerformLoginAndNavigate();
                });
            }
            catch (Exception ex)
            {
            }
        }

        public static async Task TruncateAppInfoLists()
        {
            // Everything is delegated to DbManager.ResetAsync; this method adds no steps of its
            // own.
            await DbManager.Instance.ResetAsync();
        }

        /// <summary>
        /// Returns false when offline or when pushing local changes fails. Local changes are sent
        /// before any download so that the download does not overwrite them. After that it
        /// downloads all card data for the profile, refreshes the local database from it, and
        /// reloads card rules. The result reflects only whether the download succeeded.
        /// </summary>
        public static async Task<bool> RefreshAllDataFromServer()
        {
            if (!AppData.IsConnected)
            {
                return false;
            }

            var retVal = await SendUnsynchedDataForProfile();

            if (!retVal)
            {
                return false; //Unsynched data needs to be sent first
            }

            Task<WebApiResponseModel<CardDataGroup>> loadAllCardDataTask = null;
            // The token is only checked before and after the download. It does not stop the API
            // call; it only makes the wrapper task return false early.
            var token = AppData.CreateCancellationToken();

            var refreshTask = Task.Run(async () =>
            {
                loadAllCardDataTask = AppData.ApiService.GetAllCardDataForProfile();
                // The API task is pushed onto AppData.BackgroundTaskList so AppData can track it.
                // The property-changed name tells listeners that the list changed.
                AppData.BackgroundTaskList.Push(loadAllCardDataTask);

                Db.OnPropertyChanged("AppData.BackgroundTaskList");

                if (token.IsCancellationRequested)
                {
                    System.Console.WriteLine("RefreshAllDataForProfile task was cancelled");
                    return false;
                }

                await loadAllCardDataTask;

                if (token.IsCancellationRequested)
                {
                    System.Console.WriteLine("RefreshAllDataForProfile task was cancelled");
                    return false;
                }

                return true;
            });

            // The wrapper task is tracked as well, so both it and the inner API task appear in the
            // background list.
            AppData.BackgroundTaskList.Push(refreshTask);

            await refreshTask;

            var tasks = new List<Task>();

            // The database is refreshed only when the download reports Success. Card rules are
            // then read back from the local table and passed to RefreshCardRulesAllAsync, which
            // refreshes the in-memory rules from what is stored.
            if (loadAllCardDataTask?.Result?.Success == true)
            {
                System.Console.WriteLine("Begin refresh database from server");
                // Only the refresh task is added here; it finishes at the WhenAll below. The
                // console line after it therefore prints before the refresh has finished.
                tasks.Add(Db.RefreshAllCardDataAsync(loadAllCardDataTask.Result.Response));
                System.Console.WriteLine("Complete refresh database from server");

                var cardRules = await Db.GetAll<CardRulesModel>(Db.Connection);
                await Db.RefreshCardRulesAllAsync(cardRules);
            }

            foreach (var task in tasks)
            {
                AppData.BackgroundTaskList.Push(task);
            }

            // Each refresh task is pushed for tracking before it is awaited, so a cancel issued
            // through AppData can see it while it runs.
            await Task.WhenAll(tasks);

            return loadAllCardDataTask?.Result?.Success == true;
        }

        public static async Task FilterCardsAsync(AvailableCardsFilterEnum cardsFilter)
        {
            // Without AppHistory there is nowhere to store the choice, so neither the stored
            // filter nor the list changes.
            if (AppData.AppHistory == null)
            {
                return;
            }

            // The choice is stored as an int in AppHistory before filtering, so it is kept even if
            // the filter call throws.
            AppData.AppHistory.CurrentAvailableCardsFilter = (int)cardsFilter;

            await Db.FilterAvailableCards(cardsFilter);
        }
        
        /// <summary>
        /// Saves a card locally and marks it unsynced with the server, Dropbox and iCloud, so every
        /// backup target treats it as changed. ServerSyncSuccess is always false in the result; the
        /// server upload happens later in the background through SendUnsynchedDataForProfile.
        /// </summary>
        public static async Task<SyncModel> AddEditCardInLocalDbAsync(CardModel card)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            
            // Running background tasks are cancelled first. The elapsed milliseconds around this
            // step and the whole method are printed to the console.
            await AppData.CancelTasks();

            var ms = watch.ElapsedMilliseconds;
            System.Console.WriteLine($"Cancel tasks time: {ms}");

            card.ChangesSyncedWithServer = false;
            card.ChangesSyncedWithDropbox = false;
            card.ChangesSyncedWithiCloud = false;
            var localDbSyncSuccess = await Db.AddUpdateCardAsync(card, true);
            SyncModel retVal = new SyncModel()
            {
                LocalDbSyncSuccess = localDbSyncSuccess,
                ServerSyncSuccess = false
            };

            // Started without awaiting, so the method returns once the local write is done,
            // whether or not the send succeeds.
            SendUnsynchedDataForProfile().Forget();

            ms = watch.ElapsedMilliseconds;
            System.Console.WriteLine($"Complete AddEditCardInLocalDbAsync time: {ms}");

            watch.Stop();

            return retVal;
        }

        /// <summary>
        /// Uploads one card to the server profile and then saves it locally. A null card, or a card
        /// that fails to decrypt, returns both flags false and nothing is saved. Offline, the card
        /// is saved locally with ChangesSyncedWithServer false, so a later send picks it up again.
        /// </summary>
        public static async Task<SyncModel> AddEditCardOnAzureAsync(CardModel card)
        {
            if (card == null)
            {
                return new SyncModel() { LocalDbSyncSuccess = false, ServerSyncSuccess = false };
            }

            card.ChangesSyncedWithServer = false;
            
            if (AppData.IsConnected)
            {
                // The card variable is replaced by the decrypted copy, and that copy is what is
                // uploaded and then passed to AddUpdateCardAsync.
                card = await card.DecryptCard();

                if (card == null)
                {
                    return new SyncModel() { LocalDbSyncSuccess = false, ServerSyncSuccess = false };
                }

                var updateCardToServerTask = AppData.ApiService?.AddUpdateCardInProfileAsync(card);
                // BackgroundTaskList?.Push lets AppData track the upload while it runs.
                AppData.BackgroundTaskList?.Push(updateCardToServerTask);

                var response = await updateCardToServerTask;

                if (response?.Success ?? false)
                {
                    // The server's result is a string compared with the enum name. Only a newly
                    // added card takes the server id; an update keeps the CardIdServer it already
                    // has.
                    if (response?.Response?.UpdateResult == CommonMessagesEnum.CardWasAdded.ToString())
                    {
                        card.CardIdServer = response.Response.Card.CardIdServer;
                    }
                }

                if (response?.Success ?? false)
                {
                    var b2cId = await GetB2CId();
                    // The log entry records the merchant, the server's update result and the
                    // profile id read from SecureStorage.
                    await Db?.LogInformation($"Card '{card.Merchant}' {response.Response.UpdateResult} in Profile '{b2cId}'");
                }

                // The server outcome is stored on the card, so the local save below keeps the card
                // marked unsynced when the upload failed.
                card.ChangesSyncedWithServer = response.Success;
            }

            var success = await Db?.AddUpdateCardAsync(card, true);

            return new SyncModel() { LocalDbSyncSuccess = success, ServerSyncSuccess = card.ChangesSyncedWithServer };
        }

        /// <summary>
        /// Removes a card locally with DeleteCardModel(card, true). That is the same flag
        /// RemoveCardFromAzureAsync passes when server removal fails, while the cleanup of
        /// soft-deleted rows passes false. ServerSyncSuccess is always false here; server removal
        /// happens later through the background send.
        /// </summary>
        public static async Task<SyncModel> RemoveCardFromLocalDbAsync(CardModel card)
        {
            await AppData.CancelTasks();

            var success = false;
            var changesSyncedWithServer = false;

            success = await Db.DeleteCardModel(card, true);
            
            SyncModel retVal = new SyncModel()
            {
                LocalDbSyncSuccess = success,
                ServerSyncSuccess = changesSyncedWithServer
            };

            // On a failed delete an alert is queued on the main thread; the background sync send
            // below still runs.
            if (!success && !success)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.Alert(Standard.Resx.AppResources.UnableToRemoveCard + " " + Standard.Resx.AppResources.TryAgainLater);
                });
            }

            SendUnsynchedDataForProfile().Forget();

            return retVal;
        }

        /// <summary>
        /// Removes a card from the server profile and then from the local database. Offline,
        /// nothing changes and both flags are false. Success, or the error CardNotFoundInProfile,
        /// deletes locally with false and marks the server as synced; a card already missing on the
        /// server counts as removed. Any other server error deletes locally with true and leaves
        /// the server flag false.
        /// </summary>
        public static async Task<SyncModel> RemoveCardFromAzureAsync(CardModel card)
        {
            var success = false;
            var changesSyncedWithServer = false;

            if (AppData.IsConnected)
            {
                var removeCardTask = AppData.ApiService.RemoveCardFromProfileAsync(card);
                AppData.BackgroundTaskList.Push(removeCardTask);

                var response = await removeCardTask;

                if (response.Success)
                {
                    success = await Db.DeleteCardModel(card, false);

                    changesSyncedWithServer = true;
                }
                else
                {
                    // The error message is parsed into the enum. A missing Error makes dbMessage
                    // null, which takes the else branch.
                    var dbMessage = response?.Error?.Message.ToEnum<CommonMessagesEnum>();

                    if (dbMessage == CommonMessagesEnum.CardNotFoundInProfile)
                    {
                        success = await Db.DeleteCardModel(card, false);

                        changesSyncedWithServer = true;
                    }
                    else
                    {
                        success = await Db.DeleteCardModel(card, true);
                    }
                }

                if (success)
                {
                    var b2CId = await GetB2CId();
                    // The log write runs only after a successful local delete and is not awaited.
                    Db.LogInformation($"Card '{card.Merchant}' removed from Profile '{b2CId}'.").Forget();
                }
            }

            return new SyncModel()
            {
                LocalDbSyncSuccess = success,
                ServerSyncSuccess = changesSyncedWithServer
            };
        }

        /// <summary>
        /// Validates, merges and saves a card. An existing card, found by CardGuidDevice, is
        /// decrypted and receives the incoming values. A new card gets a default barcode format.
        /// Both then get a checked barcode format, the B2C id and a merchant-info GUID, and are
        /// saved through AddEditCardInLocalDbAsync. Failures come back as WebApiResponseModel with
        /// Success false. Some carry an Error and the input card; a failed decrypt or a missing B2C
        /// id under ServerBackup returns Response null and no Error.
        /// </summary>
        public static async Task<WebApiResponseModel<CardModel>> SaveCard(CardModel cardToSave)
        {
            // Background tasks are cancelled before validation, so even a card that fails
            // validation stops running tasks.
            await AppData.CancelTasks();

            if (!cardToSave.ValidateInput())
            {
                return new WebApiResponseModel<CardModel>()
                {
                    Error = new Exception(CommonMessagesEnum.CardInputNotValid.ToString()),
                    Response = cardToSave,
                    Success = false
                };
            }

            try
            {
                var cardToAddOrUpdate = await Db.GetCardModel(cardToSave.CardGuidDevice);
                
                if (cardToAddOrUpdate != null)
                {
                    cardToAddOrUpdate = await cardToAddOrUpdate.DecryptCard();
                    if (cardToAddOrUpdate == null)
                    {
                        return new WebApiResponseModel<CardModel>()
                        {
                            Response = null,
                            Success = false
                        };
                    }
                }

                var isNewCard = false;

                if (cardToAddOrUpdate != null)
                {
                    // The incoming values are copied onto the decrypted stored card. Fields that
                    // CopyAll does not copy keep their stored values.
                    cardToSave.CopyAll(cardToAddOrUpdate);
                }
                else
                {
                    isNewCard = true;

                    cardToAddOrUpdate = cardToSave;

                    CardRulesModel rules = null;
                    // The default is the CODE_128 entry of the known barcode formats (they hold no CODE_32).
                    var defaultBarCodeEnum = AppData.BarCodeEnums.SingleOrDefault(arg => arg.Item1 == (int)ZXing.BarcodeFormat.CODE_128);

                    //Set defaults if found
                    if (cardToAddOrUpdate.MerchantId != null)
                    {
                        // SingleOrDefault throws if two rules share the same MerchantId and
                        // CardTypeId. The outer catch turns that into a failed response. Without a
                        // MerchantId no rule is looked up.
                        rules = Db.CardRules.SingleOrDefault(x => x.MerchantId == cardToAddOrUpdate.MerchantId && x.CardTypeId == cardToAddOrUpdate.CardTypeId);
                    }

                    // A scanned barcode format wins. Otherwise the merchant rule is used, and
                    // without a rule the CODE_128 default.
                    if (cardToAddOrUpdate.BarcodeFormatScanned == null)
                    {
                        cardToAddOrUpdate.BarcodeFormat = rules?.BarcodeFormat ?? defaultBarCodeEnum.Item1;
                    }
                }

                // Runs for new and existing cards alike. The checked format becomes the new
                // BarcodeFormatPrevious too, so both fields agree after every save.
                cardToAddOrUpdate.BarcodeFormat = Convert.ToInt32(cardToAddOrUpdate.ValidateOrSetNextBarCodeEnum());
                cardToAddOrUpdate.BarcodeFormatPrevious = cardToAddOrUpdate.BarcodeFormat;

                if (isNewCard)
                {
                    // Only a new card records its default format, so later edits never change
                    // BarcodeFormatDefault.
                    cardToAddOrUpdate.BarcodeFormatDefault = cardToAddOrUpdate.BarcodeFormat;
                }

                var b2cId = await GetB2CId();

                // Guid.Empty means no usable B2C id. Under ServerBackup the save is refused. For
                // any other strategy the card is saved with Guid.Empty as its B2CId.
                if (b2cId == Guid.Empty)
                {
                    if ((BackupStrategyEnum)AppData.AppHistory?.CurrentBackupStrategy == BackupStrategyEnum.ServerBackup)
                    {
                        return new WebApiResponseModel<CardModel>()
                        {
                            Response = null,
                            Success = false
                        };
                    }
                }

                cardToAddOrUpdate.B2CId = b2cId;
                
                // A merchant-info GUID is looked up by merchant name only when the card has none.
                // A lookup that returns null or an empty GUID leaves the field unchanged.
                if (cardToAddOrUpdate.CardMerchantInfoGuid == null ||
                    cardToAddOrUpdate.CardMerchantInfoGuid == default)
                {
                    var cardMerchantInfoGuid = await MerchantServices.Instance.GetCardMerchantInfoGuidAsync(cardToAddOrUpdate.Merchant);
                    
                    if (cardMerchantInfoGuid != null && cardMerchantInfoGuid != default)
                    {
                        cardToAddOrUpdate.CardMerchantInfoGuid = cardMerchantInfoGuid;
                    }
                }

                // The local write is awaited; the server or file sync runs in the background
                // afterwards.
                var syncModel = await AddEditCardInLocalDbAsync(cardToAddOrUpdate);
                
                if (!syncModel.LocalDbSyncSuccess)
                {
                    return new WebApiResponseModel<CardModel>()
                    {
                        Error = new Exception(CommonMessagesEnum.CardSaveFailure.ToString()),
                        Response = cardToSave,
                        Success = false
                    };
                }

                // On success the merged card is returned. For an update this is the stored card
                // instance, not the argument.
                return new WebApiResponseModel<CardModel>()
                {
                    Response = cardToAddOrUpdate,
                    Success = true
                };
            }
            catch (Exception ex)
            {
                // Any exception is logged without waiting and returned in Error along with the
                // input card.
                Db.LogAsync(ex, false).Forget();

                return new WebApiResponseModel<CardModel>()
                {
                    Error = ex,
                    Response = cardToSave,
                    Success = false
                };
            }
        }

        /// <summary>
        /// Runs the automatic Dropbox backup only under DropboxBackup, and only when at least one
        /// flag is true. For example, hasUnsynchedData false with deletedSoftDeletes true still
        /// backs up.
        /// </summary>
        public static async Task BackupToDropBoxCleanCardsAndMerchantInfo(bool hasUnsynchedData, bool deletedSoftDeletes)
        {
            if(AppData.AppHistory.CurrentBackupStrategy != (int)BackupStrategyEnum.DropboxBackup)
            {
                return;
            }

            if(!deletedSoftDeletes && !hasUnsynchedData)
            {
                return;
            }

            await DropboxService.Instance.PerformDropboxAutoBackupAsync();
        }

        /// <summary>
        /// Reports whether a file-based backup has pending work. For DropboxBackup and DropboxSync
        /// it checks cards not synced with Dropbox, Dropbox-unsynced merchant info, unsynced card
        /// types and soft-deleted cards. For iCloudSync it checks LocalChanges and the iCloud
        /// lists. Any non-empty list gives true; null lists count as empty because ?.Any() != true
        /// holds for them. Every other strategy returns false.
        /// </summary>
        public static async Task<bool> HasNonServerUnsynchedData()
        {
            if (Db.CurrentBackupStrategy == BackupStrategyEnum.DropboxBackup ||
                Db.CurrentBackupStrategy == BackupStrategyEnum.DropboxSync)
            {
                var cards = await Db.GetCardsNotSyncedWithDropbox();
                var cardsMerchantInfo = await Db.GetDropboxUnSyncedEncryptedCardsMerchantInfoForProfile();
                var cardTypes = await Db.GetDropboxUnSyncedCardTypesForProfile();
                var cardsSoftDeleted = await Db.LocalDeletions();

                if ((cards?.Any() != true) &&
                    (cardsMerchantInfo?.Any() != true) &&
                    (cardsSoftDeleted?.Any() != true) &&
                    cardTypes?.Any() != true
                    )
                {
                    return false;
                }

                return true;
            }
            else if (Db.CurrentBackupStrategy == BackupStrategyEnum.iCloudSync)
            {
                var cards = await Db.LocalChanges();
                var cardsMerchantInfo = await Db.GetiCloudUnSyncedEncryptedCardsMerchantInfoForProfile();
                var cardTypes = await Db.GetiCloudUnSyncedCardTypesForProfile();
                var cardsSoftDeleted = await Db.LocalDeletions();

                if ((cards?.Any() != true) &&
                    (cardsMerchantInfo?.Any() != true) &&
                    (cardsSoftDeleted?.Any() != true) &&
                    cardTypes?.Any() != true
                    )
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// For strategies other than ServerBackup, removes every soft-deleted card (with false),
        /// merchant-info entry and card type. The result is true only when all three kinds had at
        /// least one row. For example, 2 cards and 1 merchant info but no card types gives false,
        /// even though 3 rows were removed. Under ServerBackup nothing is removed and the result is
        /// false.
        /// </summary>
        public static async Task<bool> DeleteSoftDeletedReturnIsDeleted()
        {
            bool isCardsDeleted = false, isCardsMerchantInfoDeleted = false, isCardTypeDeleted = false;

            if ((BackupStrategyEnum)AppData.AppHistory?.CurrentBackupStrategy != BackupStrategyEnum.ServerBackup)
            {
                var cardsSoftDeleted = await Db.LocalDeletions();

                if (cardsSoftDeleted?.Any() == true)
                {
                    foreach (var card in cardsSoftDeleted)
                    {
                        await Db.DeleteCardModel(card, false);
                    }

                    isCardsDeleted = true;
                }

                var cardsMerchantInfoSoftDeleted = await Db.GetSoftDeletedCardsMerchantInfo();

                if (cardsMerchantInfoSoftDeleted?.Any() == true)
                {
                    foreach (var cardMerchantInfo in cardsMerchantInfoSoftDeleted)
                    {
                        await Db.RemoveCardMerchantInfoAsync(cardMerchantInfo);
                    }

                    isCardsMerchantInfoDeleted = true;
                }

                var cardTypeSoftDeleted = await Db.GetSoftDeletedCardTypesForProfile();

                if (cardTypeSoftDeleted?.Any() == true)
                {
                    foreach (var cardType in cardTypeSoftDeleted)
                    {
                        await Db.DeleteCardTypeAsync(cardType, false);
                    }

                    isCardTypeDeleted = true;
                }
            }

            return isCardsDeleted && isCardsMerchantInfoDeleted && isCardTypeDeleted;
        }

        /// <summary>
        /// Pushes pending changes to the current backup target. It returns false during the initial
        /// sync or when offline. The unsynced check runs before soft-deleted rows are removed, so
        /// deletions still count. SyncData is called for every strategy. Strategies other than
        /// ServerBackup return true whatever the outcome. Under ServerBackup the soft-delete
        /// cleanup removed nothing, so LocalDeletions still holds those cards for server removal in
        /// CompleteSendCardsToService.
        /// </summary>
        public static async Task<bool> SendUnsynchedDataForProfile()
        {
            if (AppData.IsInitialSync)
            {
                return false;
            }

            if (!AppData.IsConnected)
            {
                return false;
            }

            var unsynchedData = await HasNonServerUnsynchedData();

            var deletedSoftDeletes = await DeleteSoftDeletedReturnIsDeleted();

            if (Db.CurrentBackupStrategy == BackupStrategyEnum.DropboxBackup)
            {
                await BackupToDropBoxCleanCardsAndMerchantInfo(unsynchedData, deletedSoftDeletes);
            }
            
            await SyncFileService.Instance.SyncData(unsynchedData, false);

            if ((BackupStrategyEnum)AppData.AppHistory?.CurrentBackupStrategy != BackupStrategyEnum.ServerBackup)
            {
                return true;
            }

            // Under ServerBackup, background tasks are cancelled before the unsynced lists are
            // read. The send task is then tracked in BackgroundTaskList while it runs.
            await AppData.CancelTasks();

            var cards = await Db.GetCardsNotSyncedWithServer();
            var cardsMerchantInfo = await Db.GetServerUnSyncedCardsMerchantInfo();
            var cardTypes = await Db.GetServerUnSynchedCardTypes();

            var sendUnsynchedDataTask = CompleteSendAllCardDataToService(cards, cardsMerchantInfo, cardTypes);
            AppData.BackgroundTaskList.Push(sendUnsynchedDataTask);

            return await sendUnsynchedDataTask;
        }

        public static async Task<bool> SendUnsynchedAllCardDataToService(List<CardModel> cards, List<CardMerchantInfo> cardsMerchantInfo, List<CardTypeModel> cardTypes)
        {
            // A public entry point that sends lists the caller already gathered, without the
            // connectivity, initial-sync and strategy checks that SendUnsynchedDataForProfile
            // makes.
            return await CompleteSendAllCardDataToService(cards, cardsMerchantInfo, cardTypes);
        }
        
        /// <summary>
        /// Sends cards, then merchant info, then card types, one after another. Each step runs even
        /// if an earlier one failed, and the result is true only when all three report success.
        /// </summary>
        private static async Task<bool> CompleteSendAllCardDataToService(List<CardModel> cards, List<CardMerchantInfo> cardsMerchantInfo, List<CardTypeModel> cardTypes)
        {
            bool cardsSent = await CompleteSendCardsToService(cards);
            bool merchantInfoSent = await MerchantServices.Instance.CompleteSendCardsMerchantInfoToService(cardsMerchantInfo);
            bool cardTypesSent = await CardTypeServices.Instance.CompleteSendCardTypesToService(cardTypes);

            return cardsSent && merchantInfoSent && cardTypesSent;
        }
        
        /// <summary>
        /// Uploads each unsynced card and then removes each soft-deleted card from the server,
        /// awaiting one at a time and ANDing each result into success. For example, with 3 cards
        /// where the 2nd fails, the 3rd is still sent and the result is false. Null or empty lists
        /// count as success. Connectivity is checked once before each loop, not for every card.
        /// </summary>
        private static async Task<bool> CompleteSendCardsToService(List<CardModel> cards)
        {
            var success = true;

            if (cards?.Any() == true)
            {
                if (!AppData.IsConnected)
                {
                    return false;
                }

                foreach (var card in cards)
                {

                    var addUpdateTask = AddEditCardOnAzureAsync(card);
                    AppData.BackgroundTaskList.Push(addUpdateTask);
                    var addUpdateResult = await addUpdateTask;

                    success &= addUpdateResult.LocalDbSyncSuccess && addUpdateResult.ServerSyncSuccess;
                }
            }

            // Soft-deleted cards are read from the database here rather than passed in, so the
            // caller's lists do not control which server removals happen.
            var cardsSoftDeleted = await Db.LocalDeletions();

            if (cardsSoftDeleted?.Any() == true)
            {
                if (!AppData.IsConnected)
                {
                    return false;
                }

                foreach (var card in cardsSoftDeleted)
                {
                    var removeFromAzureTask = RemoveCardFromAzureAsync(card);
                    AppData.BackgroundTaskList.Push(removeFromAzureTask);
                    var retVal = await removeFromAzureTask;

                    success &= retVal.LocalDbSyncSuccess && retVal.ServerSyncSuccess;
                }
            }

            return success;
        }
        
        /// <summary>
        /// Returns null when offline or when the first lookup fails. If the full name has no logo,
        /// it drops the last word and retries, at most 4 times, stopping when no space is left. For
        /// example, "North Side Fresh Market" tries "North Side Fresh", then "North Side", then
        /// "North". That is at most 5 API calls in all.
        /// </summary>
        public static async Task<string> GetCompanyLogoUrlFromApi(string merchant)
        {
            if (!AppData.IsConnected)
            {
                return null;
            }

            var response = await AppData.ApiService.GetCompanyInfo(merchant);

            if (response.Success)
            {
                var retVal = response.Response.FirstOrDefault()?.Logo;

                if(retVal == null)
                {
                    for (int i = 0; merchant.Length > 0 && retVal == null && i < 4 ; i++)
                    {
                        var lastSpaceIndex = merchant.LastIndexOf(' ');

                        if (lastSpaceIndex < 0)
                        {
                            break;
                        }

                        merchant = merchant.Remove(lastSpaceIndex);

                        response = await AppData.ApiService.GetCompanyInfo(merchant);
                        retVal = response.Response.FirstOrDefault()?.Logo;
                    }
                }

                return retVal;
            }

            return null;
        }

        /// <summary>
        /// Searches only the cards already loaded in memory, with no API call. It takes the first
        /// card with exactly the same merchant name whose logo is not the NoLogoImage marker. A
        /// blank LogoSource is not excluded, so the result can be null or empty.
        /// </summary>
        public static string GetCompanyLogoUrlFromCards(string merchant)
        {
            var card = Db.AvailableCards?.FirstOrDefault(x => x.Merchant == merchant && x.LogoSource != global::Config.CardManager.Constants.NoLogoImage);

            return card?.LogoSource;
        }

        /// <summary>
        /// Uses the card's own MerchantId when it has one; a value of 0 is returned as is.
        /// Otherwise, given a merchant name, it takes the MerchantId of the first stored card with
        /// the same name and a non-null, non-zero id. Otherwise it returns null.
        /// </summary>
        public static async Task<int?> FindMerchantIdAsync(CardModel card)
        {
            var merchantId = card.MerchantId;

            if (merchantId == null && !string.IsNullOrWhiteSpace(card.Merchant))
            {
                var cardResponse = (await Db.GetCardsListByQueryEncryptedAsync(x => x.Merchant == card.Merchant && x.MerchantId != null && x.MerchantId != 0)).FirstOrDefault();
                if(cardResponse !=  null) 
                { 
                    merchantId = cardResponse?.MerchantId; 
                    return merchantId;
                }
            }
            return merchantId;
        }

        /// <summary>
        /// Only cards of pass type StoreCardOriginal get rules; all others get null. A cached rule
        /// matching the merchant id and card type is returned without an API call. Otherwise the
        /// API is asked about this one card. The API is also asked when no merchant id is found.
        /// The first rule returned is cached with RefreshCardRulesSingleAsync and then returned.
        /// </summary>
        public static async Task<CardRulesModel> GetCardRulesSingleAsync(CardModel card)
        {
            if (card.PassTypeId != (int)Cm.Common.CardServices.PassType.StoreCardOriginal)
            {
                return null;
            }

            var merchantId = await FindMerchantIdAsync(card);

            if (merchantId != null)
            {
                if (Db.CardRules != null && Db.CardRules.Any())
                {
                    var cardRules = Db.CardRules.FirstOrDefault(x => x.MerchantId == merchantId && x.CardTypeId == card.CardTypeId);

                    if(cardRules != null)
                    {
                        return cardRules;
                    }
                }
            }
            
            var result = await AppData.ApiService.GetCardRulesAsync(new List<CardModel>() { card });

            if (result != null && result.Success && result.Response != null && result.Response.FirstOrDefault() != null)
            {
                await Db.RefreshCardRulesSingleAsync(result.Response.FirstOrDefault());

                return result.Response.FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Works only from cached CardUrls and MerchanIdGroupId, which GetCardUrlsAllAsync fills;
        /// it makes no API call. URLs are linked to a merchant through a shared MerchantGroupId.
        /// Entries matching the card's CardTypeId are preferred, then entries with CardTypeId 3.
        /// Without a match the result is null, not an empty sequence.
        /// </summary>
        public static async Task<IEnumerable<CardUrlsModel>> GetCardUrlsSingleAsync(CardModel card)
        {
            var merchantId = await FindMerchantIdAsync(card);
            
            if (merchantId != null)
            {
                if (Db.CardUrls != null && Db.CardUrls.Any())
                {
                    if (Db.MerchanIdGroupId != null && Db.MerchanIdGroupId.Any())
                    {
                        var groupCardUrls = (from u in Db.CardUrls
                                             join m in Db.MerchanIdGroupId on u.MerchantGroupId equals m.MerchantGroupId
                                             where m.MerchantId == merchantId
                                             select new
                                             {
                                                 // Each match is projected into a new CardUrlsModel,
                                                 // so callers get copies rather than the cached
                                                 // objects.
                                                 u,
                                                 m
                                             }).Select(c => new CardUrlsModel
                                             {
                                                 CardTypeId = c.u.CardTypeId,
                                                 CardUrlsId = c.u.CardUrlsId,
                                                 MerchantGroupId = c.u.MerchantGroupId,
                                                 UrlString = c.u.UrlString,
                                                 UrlTypeId = c.u.UrlTypeId
                                             })?.ToList();

                        if (groupCardUrls != null && groupCardUrls.Any())
                        {
                            // The returned Where sequences are lazy and run again over
                            // groupCardUrls each time they are enumerated.
                            var specificCardUrls = groupCardUrls.Where(x => x.CardTypeId == card.CardTypeId);

                            if(specificCardUrls != null && specificCardUrls.Any())
                            {
                                return specificCardUrls;
                            }
                            
                            var consumerAppCardUrls = groupCardUrls.Where(x => x.CardTypeId == 3);

                            if (consumerAppCardUrls != null && consumerAppCardUrls.Any())
                            {
                                return consumerAppCardUrls;
                            }
                        }
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Builds the result from three full copies of the input, each with one character code
        /// replaced by the next character of Constants.Replace. A 5-character input therefore gives
        /// 15 characters. Constants.Replace must hold at least 3 characters, or First throws.
        /// </summary>
        public static string GetInformation(string input)
        {
            var retVal = new StringBuilder();

            retVal.Append(input.Replace((char)52, global::Config.CardManager.Constants.Replace.ToCharArray().First()));//four
            retVal.Append(input.Replace((char)100, global::Config.CardManager.Constants.Replace.ToCharArray().Skip(1).Take(1).First()));//d
            retVal.Append(input.Replace((char)102, global::Config.CardManager.Constants.Replace.ToCharArray().Skip(2).Take(1).First()));//f

            return retVal.ToString();
        }

        /// <summary>
        /// Task.Run moves the API call to the thread pool. The local URL table is refreshed only on
        /// a successful, non-null response, and its result is returned; anything else returns
        /// false.
        /// </summary>
        public static async Task<bool> GetCardUrlsAllAsync()
        {
            var responseAppData = await Task.Run(async () =>
            {
                return await AppData.ApiService.GetCardUrlsAllAsync();
            });

            if (responseAppData?.Success == true)
            {
                if(responseAppData.Response != null)
                {
                    return await Db.RefreshCardUrlsAllAsync(responseAppData.Response);
                }
            }

            return false;
        }

        public static float GetBrightness()
        {
            // Reads brightness through the platform's IScreenBrightness implementation registered
            // with DependencyService.
            return DependencyService.Get<IScreenBrightness>().GetBrightness();
        }
        
        public static void ChangeBrightness(float brightness)
        {
            // The change is queued on the main thread, so this returns before the brightness
            // actually changes.
            Device.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<IScreenBrightness>().ChangeBrightness(brightness);
            });
        }

        /// <summary>
        /// Without a name, it uses the type name of the top page on the Shell navigation stack. A
        /// null or empty name means no event is logged.
        /// </summary>
        public static void LogNavigation(string screenName = null)
        {
            if (screenName == null)
            {
                screenName = Shell.Current?.Navigation?.NavigationStack?.LastOrDefault()?.GetType()?.Name;
            }

            if (string.IsNullOrEmpty(screenName))
            {
                return;
            }

            DependencyService.Get<CardManager.Dependencies.IAnalyticsService>().LogNavigation(screenName);
        }

        public static void LogLoginEvent(BackupStrategyEnum loginStrategy)
        {
            // Only NoBackup and ServerBackup produce a login event; any other strategy logs
            // nothing.
            switch (loginStrategy)
            {
                case BackupStrategyEnum.NoBackup:
                    DependencyService.Get<IAnalyticsService>().LogEvent("login", "loginType", "offline");
                    break;
                case BackupStrategyEnum.ServerBackup:
                    DependencyService.Get<IAnalyticsService>().LogEvent("login", "loginType", "server");
                    break;
            }
        }

        public static void LogBackupEvent(BackupActionEnum backupAction)
        {
            string backupEvent = "backup";
            string backupTypekey = "backup_type";

            // The position of the default label does not affect matching in C#. Values not listed
            // fall to default and log nothing.
            switch (backupAction)
            {
                default:
                    break;
                case BackupActionEnum.LocalSave:
                    DependencyService.Get<IAnalyticsService>().LogEvent(backupEvent, backupTypekey, "Local Backup");
                    break;
                case BackupActionEnum.LocalRestore:
                    DependencyService.Get<IAnalyticsService>().LogEvent(backupEvent, backupTypekey, "Local Restore");
                    break;
                case BackupActionEnum.DropboxSave:
                    DependencyService.Get<IAnalyticsService>().LogEvent(backupEvent, backupTypekey, "Dropbox Backup");
                    break;
                case BackupActionEnum.DropboxRestore:
                    DependencyService.Get<IAnalyticsService>().LogEvent(backupEvent, backupTypekey, "Dropbox Restore");
                    break;
                case BackupActionEnum.ICloudSave:
                    DependencyService.Get<IAnalyticsService>().LogEvent(backupEvent, backupTypekey, "ICloud Backup");
                    break;
                case BackupActionEnum.ICloudRestore:
                    DependencyService.Get<IAnalyticsService>().LogEvent(backupEvent, backupTypekey, "ICloud Restore");
                    break;
            }
        }

        public static void LogAttemptSale(string saleSource)
        {
            DependencyService.Get<IAnalyticsService>().LogEvent("BEGIN_CHECKOUT", "source", saleSource);
        }

        /// <summary>
        /// Once StopLogging is set, every call returns null without posting. With more than 20
        /// stored logs (21 or more), logging is stopped, the stored logs are deleted and null is
        /// returned. Callers must therefore handle a null result as well as a failed response.
        /// </summary>
        public static async Task<WebApiResponseModel<string>> PostLogAsync(LogModel log)
        {

            if (AppData.AppHistory.StopLogging)
            {
                return null;
            }

            var logs = await DbManager.Instance.GetAllLogs();

            if (logs != null && logs.Count > 20)
            {
                AppData.AppHistory.StopLogging = true;
                await DbManager.Instance.DeleteAllLogs();
                return null;
            }

            return await AppData.ApiService.PostLogAsync(log);
        }

        public static long GetUtcTicks()
        {
            // Ticks are 100-nanosecond units since 0001-01-01 in UTC, so values from different
            // time zones can be compared.
            return DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// Compares device UTC with server UTC and accepts a difference of under 20 seconds in
        /// either direction. For example, 15 s ahead gives true and 25 s behind gives false. The
        /// device time is taken before the request, so request latency adds to the difference. On a
        /// failed response IsTimeCorrect keeps its old value and the result is false.
        /// </summary>
        public static async Task<bool> IsDeviceTimeValid()
        {
            var deviceTime = DateTime.UtcNow;

            var timeZoneResponse = await CardManager.Config.AppData.ApiService.GetUtcTime();

            if (timeZoneResponse.Success && timeZoneResponse.Response != null)
            {
                var server_UTCTime = timeZoneResponse.Response.utc_datetime;

                if (Math.Abs((deviceTime - server_UTCTime).TotalSeconds) < 20) //if device time is within 20 seconds
                {
                    // The flag is stored as the string "True" or "False", not as a bool.
                    AppData.AppHistory.IsTimeCorrect = true.ToString();
                    return true;
                }

                AppData.AppHistory.IsTimeCorrect = false.ToString();
            }

            return false;
        }

        #region SecureStorage

        /// <summary>
        /// Every setter in this region returns true after writing and false after an exception,
        /// which it reports as an analytics event with the exception message. Getters return null
        /// on an exception.
        /// </summary>
        public static async Task<bool> SaveEmailAddress(string emailAddress)
        {
            try
            {
                await SecureStorage.SetAsync(global::Config.CardManager.Constants.EMAILADDRESS, emailAddress);

                return true;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAnalyticsService>().LogEvent("security", "save_email_address", ex.Message);
            }

            return false;
        }

        public static async Task<string> GetEmailAddress()
        {
            try
            {
                return await SecureStorage.GetAsync(global::Config.CardManager.Constants.EMAILADDRESS);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAnalyticsService>().LogEvent("security", "get_email_address", ex.Message);
            }

            return null;//default           
        }

        /// <summary>
        /// The same value is written as both PASSPHRASE and B2CID. GetPassPhrase reads B2CID, not
        /// PASSPHRASE, so only a GUID-formatted passphrase can be read back.
        /// </summary>
        public static async Task<bool> SavePassPhrase(string passPhrase)
        {
            try
            {
                await SecureStorage.SetAsync(global::Config.CardManager.Constants.PASSPHRASE, passPhrase);
                await SecureStorage.SetAsync(global::Config.CardManager.Constants.B2CID, passPhrase);//B2CID is same as phrase if offline
                return true;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAnalyticsService>().LogEvent("security", "save_pass_phrase", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Returns the B2C id as a string, or null when it is missing or not a GUID. default(Guid)
        /// equals Guid.Empty, so the two checks are the same test.
        /// </summary>
        public static async Task<string> GetPassPhrase()
        {
            var externalB2CId = await GetB2CId();

            if(externalB2CId == default(Guid) || externalB2CId == Guid.Empty)
            {
                return default(string);
            }
            
            return externalB2CId.ToString();
        }

        /// <summary>
        /// Saving a PIN also overwrites B2CID with it. A PIN that is not a GUID then makes GetB2CId
        /// return Guid.Empty.
        /// </summary>
        public static async Task<bool> SavePin(string pin)
        {
            try
            {
                await SecureStorage.SetAsync(global::Config.CardManager.Constants.PIN, pin);
                await SecureStorage.SetAsync(global::Config.CardManager.Constants.B2CID, pin);
                return true;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAnalyticsService>().LogEvent("security", "save_pin", ex.Message);
            }

            return false;
        }

        public static string GetPin()
        {
            return "YOUR_PIN_PLACEHOLDER";
        }

        public static async Task<bool> SaveB2CID(string b2CIdString)
        {
            try
            {
                await SecureStorage.SetAsync(global::Config.CardManager.Constants.B2CID, b2CIdString);
                return true;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAnalyticsService>().LogEvent("security", "save_b2c_id", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// A missing value, a value that is not a GUID (TryParse leaves Guid.Empty) and any
        /// exception all give Guid.Empty. Callers such as SaveCard and GetPassPhrase treat
        /// Guid.Empty as meaning no id.
        /// </summary>
        public static async Task<Guid> GetB2CId()
        {
            try
            {
                var b2cIdString = await SecureStorage.GetAsync(global::Config.CardManager.Constants.B2CID);

                if(b2cIdString == null)
                {
                    return default(Guid);
                }
                
                Guid.TryParse(b2cIdString, out var valueOrDefault);

                return valueOrDefault;
            }
            catch (Exception)
            {
                return default;
            }
        }

        public static async Task<bool> SaveDeviceId(string deviceId)
        {
            try
            {
                await SecureStorage.SetAsync(global::Config.CardManager.Constants.DEVICEID, deviceId);
                return true;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAnalyticsService>().LogEvent("security", "save_device_id", ex.Message);
            }

            return false;
        }

        public static async Task<string> GetDeviceId()
        {
            try
            {
                return await SecureStorage.GetAsync(global::Config.CardManager.Constants.DEVICEID);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAnalyticsService>().LogEvent("security", "get_device_id", ex.Message);
            }

            return null;//default
        }

        public static async Task<bool> SaveSerialNumber(string serialNumber)
        {
            try
            {
                await SecureStorage.SetAsync(global::Config.CardManager.Constants.SERIALNUMBER, serialNumber);
                return true;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAnalyticsService>().LogEvent("security", "save_b2c_id", ex.Message);
            }

            return false;
        }

        public static async Task<string> GetSerialNumber()
        {
            try
            {
                return await SecureStorage.GetAsync(global::Config.CardManager.Constants.SERIALNUMBER);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAnalyticsService>().LogEvent("security", "get_serial_number", ex.Message);
            }

            return null;//default
        }

        public static async Task<bool> SaveDropBoxToken(string accessToken)
        {
            try
            {
                await SecureStorage.SetAsync(global::Config.CardManager.Constants.DROPBOXACCESSTOKEN, accessToken);
                return true;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAnalyticsService>().LogEvent("security", "save_dropbox_token", ex.Message);
            }

            return false;
        }
        
        public static async Task<string> GetDropBoxToken()
        {
            try
            {
                // ConfigureAwait(false) lets the continuation inside this method resume off the UI
                // thread. Code awaiting this method still resumes on its own context.
                return await SecureStorage.GetAsync(global::Config.CardManager.Constants.DROPBOXACCESSTOKEN).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAnalyticsService>().LogEvent("security", "get_dropbox_token", ex.Message);
            }
            
            return null;//default
        }

        public static async Task<bool> SaveLoginWithoutWipingCards(bool isLoginWithouWipingCardsEnabled)
        {
            try
            {
                // Stored as "True" or "False" through bool.ToString.
                await SecureStorage.SetAsync(global::Config.CardManager.Constants.ISLOGINWITHOUTWIPINGCARDSENABLED, isLoginWithouWipingCardsEnabled.ToString());
                return true;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAnalyticsService>().LogEvent("security", "save_emergency_backup_type", ex.Message);
            }

            return false;
        }

        public static async Task<bool> GetLoginWithoutWipingCards()
        {
            try
            {
                string boolString = await SecureStorage.GetAsync(global::Config.CardManager.Constants.ISLOGINWITHOUTWIPINGCARDSENABLED);

                // TryParse ignores case and gives false for a missing or invalid string, so an
                // unset flag reads as false.
                bool.TryParse(boolString, out bool retVal);

                return retVal;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAnalyticsService>().LogEvent("security", "get_emergency_backup_type", ex.Message);
            }

            return false;
        }
        #endregion SecureStorage

        #region IsPermissionGranted
        /// <summary>
        /// Checks the camera permission and asks for it if not granted. Granted returns true. Any
        /// other status except Unknown queues an alert plus a jump to app settings and returns
        /// false without waiting for them. Unknown returns false silently. An exception is printed
        /// and shows only the alert, without opening settings. The three methods below follow the
        /// same steps for photos, storage read and storage write.
        /// </summary>
        public static async Task<bool> IsCameraPermissionGranted()
        {
            try
            {
                var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.Camera>();
                }

                if (status == PermissionStatus.Granted)
                {
                    return true;
                }

                if (status != PermissionStatus.Unknown)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await UserDialogs.Instance.AlertAsync(string.Format(Standard.Resx.AppResources.UnableToAccessBody, Standard.Resx.AppResources.Camera),
                            string.Format(Standard.Resx.AppResources.UnableToAccessTitle, Standard.Resx.AppResources.Camera));
                        DependencyService.Get<IAppSettingsHelper>()?.OpenAppSettings();
                    });

                    return false;
                }

                return false;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                
                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.Alert(string.Format(Standard.Resx.AppResources.UnableToAccessBody, Standard.Resx.AppResources.Camera),
                        string.Format(Standard.Resx.AppResources.UnableToAccessTitle, Standard.Resx.AppResources.Camera));
                });

                return false;
            }
        }

        /// <summary>
        /// Same flow as the camera check, for the photos permission.
        /// </summary>
        public static async Task<bool> IsPickPhotoPermissionGranted()
        {
            try
            {
                var status = await Permissions.CheckStatusAsync<Permissions.Photos>();

                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.Photos>();
                }

                if (status == PermissionStatus.Granted)
                {
                    return true;
                }

                if (status != PermissionStatus.Unknown)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await UserDialogs.Instance.AlertAsync(string.Format(Standard.Resx.AppResources.UnableToAccessBody, Standard.Resx.AppResources.Photos),
                            string.Format(Standard.Resx.AppResources.UnableToAccessTitle, Standard.Resx.AppResources.Photos));
                        DependencyService.Get<IAppSettingsHelper>()?.OpenAppSettings();
                    });

                    return false;
                }

                return false;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());

                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.Alert(string.Format(Standard.Resx.AppResources.UnableToAccessBody, Standard.Resx.AppResources.Photos),
                        string.Format(Standard.Resx.AppResources.UnableToAccessTitle, Standard.Resx.AppResources.Photos));
                });

                return false;
            }
        }

        /// <summary>
        /// Same flow as the camera check, for read access to storage.
        /// </summary>
        public static async Task<bool> IsStorageReadPermissionGranted()
        {
            try
            {
                var status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.StorageRead>();
                }

                if (status == PermissionStatus.Granted)
                {
                    return true;
                }

                if (status != PermissionStatus.Unknown)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await UserDialogs.Instance.AlertAsync(string.Format(Standard.Resx.AppResources.UnableToAccessBody, Standard.Resx.AppResources.Storage),
                            string.Format(Standard.Resx.AppResources.UnableToAccessTitle, Standard.Resx.AppResources.Storage));
                        DependencyService.Get<IAppSettingsHelper>()?.OpenAppSettings();
                    });

                    return false;
                }

                return false;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());

                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.Alert(string.Format(Standard.Resx.AppResources.UnableToAccessBody, Standard.Resx.AppResources.Storage),
                        string.Format(Standard.Resx.AppResources.UnableToAccessTitle, Standard.Resx.AppResources.Storage));
                });

                return false;
            }
        }

        /// <summary>
        /// Same flow as the camera check, for write access to storage; the alert reuses the storage
        /// text.
        /// </summary>
        public static async Task<bool> IsStorageWritePermissionGranted()
        {
            try
            {
                var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();

                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.StorageWrite>();
                }

                if (status == PermissionStatus.Granted)
                {
                    return true;
                }

                if (status != PermissionStatus.Unknown)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await UserDialogs.Instance.AlertAsync(string.Format(Standard.Resx.AppResources.UnableToAccessBody, Standard.Resx.AppResources.Storage),
                            string.Format(Standard.Resx.AppResources.UnableToAccessTitle, Standard.Resx.AppResources.Storage));
                        DependencyService.Get<IAppSettingsHelper>()?.OpenAppSettings();
                    });

                    return false;
                }

                return false;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());

                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.Alert(string.Format(Standard.Resx.AppResources.UnableToAccessBody, Standard.Resx.AppResources.Storage),
                        string.Format(Standard.Resx.AppResources.UnableToAccessTitle, Standard.Resx.AppResources.Storage));
                });

                return false;
            }
        }

        #endregion

        /// <summary>
        /// Runs on the thread pool and returns at once. It shows a notice, waits for it to be
        /// dismissed, then decrypts every stored card and writes one comma-joined line per card to
        /// ExportedCards.txt in the cache directory. It then opens the share sheet for that file.
        /// WriteAllLines replaces any earlier export. Any exception is swallowed.
        /// </summary>
        public static void ExportToCsvAndEmail()
        {
            Task.Run(async () =>
            {
                try
                {
                    await UserDialogs.Instance.AlertAsync("Pass Cards will be removed from the store. Please backup your cards", "Notice");

                    var cards = await Db.GetAll<CardModel>(Db.Connection);
                    var cardList = new List<string>();

                    foreach (var card in cards)
                    {
                        var decryptedCard = await card.DecryptCard();

                        var cardInLine = $"{decryptedCard.Merchant},{decryptedCard.CardNumber},{decryptedCard.Pin}, {decryptedCard.Balance}, {decryptedCard.CardNumber}, {decryptedCard.Notes}, {decryptedCard.ExpirationDate}";

                        cardList.Add(cardInLine);
                    }

                    var file = System.IO.Path.Combine(FileSystem.CacheDirectory, "ExportedCards.txt");
                    System.IO.File.WriteAllLines(file, cardList);

                    await Share.RequestAsync(new ShareFileRequest
                    {
                        Title = "Exported Cards",
                        File = new ShareFile(file)
                    });
                }
                catch (Exception ex)
                {

                }
            });
        }

        #region Rating

        /// <summary>
        /// Prompts only after the EULA is accepted and when 30 or more whole days have passed since
        /// the last request, or no request was ever made. The user must also have paid for
        /// something (ads removed, more than 4 purchased images, unlimited images or passes) or
        /// used the app more than once. For example, a request made 29 days ago gives no prompt,
        /// and 30 days ago does.
        /// </summary>
        public static void CheckRequestRating()
        {
            int daysToWaitForNextRatingInt = 30;

            if (AppData.AppHistory != null)
            {
                if (AppData.AppHistory?.AcceptedEULA == true)
                {
                    if ((DateTime.Now - AppData.AppHistory.RateApplicationRequestDate).Days >= daysToWaitForNextRatingInt || AppData.AppHistory.RateApplicationRequestDate == default(DateTime))
                    {
                        if(AppData.AppHistory.RemovedAdsPurchased ||
                            AppSecureStorage.Instance.PurchasedImageCount > 4 ||
                            AppSecureStorage.Instance.UnlimitedImages ||
                            AppSecureStorage.Instance.UnlimitedPasses)//user has paid something at least once
                        {
                            RateApplicationAsync();
                            return;
                        }
                        else if (AppData.AppHistory.TotalAppUses > 1)
                        {
                            RateApplicationAsync();
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Not async despite its name; it queues the dialog on the main thread and returns at once.
        /// Answering "No" stores today as the request date, which starts the 30-day wait again.
        /// Answering "Yes" opens the platform review with that platform's store id and then also
        /// stores the date. Platforms other than iOS and Android pass an empty id.
        /// </summary>
        public static void RateApplicationAsync()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!await UserDialogs.Instance.ConfirmAsync(Standard.Resx.AppResources.EnjoyingPassCardPrompt, null, Standard.Resx.AppResources.Yes, Standard.Resx.AppResources.No))
                {
                    AppData.AppHistory.RateApplicationRequestDate = DateTime.Now;
                    return;
                }

                string appId = string.Empty;

                System.Console.WriteLine("Rating started");

                if (Device.RuntimePlatform == Device.iOS)
                {
                    appId = "YOUR_APPLE_STORE_APP_ID";
                }
                if (Device.RuntimePlatform == Device.Android)
                {
                    appId = "com.example.cardmanager";
                }

                DependencyService.Get<IReview>().RateApplication(appId);

                AppData.AppHistory.RateApplicationRequestDate = DateTime.Now;
                System.Console.WriteLine("Rating complete");
            });
        }
        #endregion Rating

        public static void SetManualThemeChanges()
        {
            // Copies the dark or light placeholder color into the Syncfusion hint key, so both
            // textColorPlaceholder resources must exist as Color values or the indexer or cast
            // throws.
            if (Application.Current.UserAppTheme == OSAppTheme.Dark)
            {
                //syncfusion
                Application.Current.Resources["SfTextInputLayoutFloatedHintDisabledColor"] = (Color)Application.Current.Resources["textColorPlaceholderDark"];
            }
            else
            {
                //syncfusion
                Application.Current.Resources["SfTextInputLayoutFloatedHintDisabledColor"] = (Color)Application.Current.Resources["textColorPlaceholderLight"];
            }
        }

        /// <summary>
        /// If either card is null it returns null and copies nothing. Otherwise it copies the
        /// source into destCard and also into ImageService's CurrentCard, which the image service
        /// shares with other code, and returns destCard.
        /// </summary>
        public CardModel CopyCardModelSetImageCard(CardModel sourceCard, CardModel destCard)
        {
            if (sourceCard == null || destCard == null)
            {
                return null;
            }

            sourceCard.CopyAll(destCard);

            //image
            sourceCard.CopyAll(ImageService.Instance.CurrentCard);

            return destCard;
        }

        /// <summary>
        /// androidOnly skips iOS and iOSOnly skips Android; any other platform always continues.
        /// The hide is issued twice on the main thread, now and again 500 ms later from a
        /// background task, and the method returns before either runs.
        /// </summary>
        public static void HideSoftKeyBoard(bool androidOnly = false, bool iOSOnly = false)
        {
            if (androidOnly && Device.RuntimePlatform == Device.iOS)
            {
                return;
            }

            if (iOSOnly && Device.RuntimePlatform == Device.Android)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() => { DependencyService.Get<IToggleKeyboard>().HideKeyboard(); });

            Task.Run(async () =>
            {
                await Task.Delay(500);
                Device.BeginInvokeOnMainThread(() => { DependencyService.Get<IToggleKeyboard>().HideKeyboard(); });
            });
        }

        /// <summary>
        /// Uses the same platform filters as HideSoftKeyBoard but has no default arguments, and it
        /// shows the keyboard only once.
        /// </summary>
        public static void DisplaySoftKeyBoard(bool androidOnly, bool iOSOnly)
        {
            if (androidOnly && Device.RuntimePlatform == Device.iOS)
            {
                return;
            }

            if (iOSOnly && Device.RuntimePlatform == Device.Android)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() => { DependencyService.Get<IToggleKeyboard>().ShowKeyboard(); });
        }

        public static void OpenTermsOfService()
        {
            // Launcher.OpenAsync is not awaited, so a failure to open the browser does not reach
            // the caller.
            Launcher.OpenAsync(new Uri("http://www.cardvendor.example/home/termsofservice"));
        }

        public static void OpenPrivacyPolicy()
        {
            // Also not awaited, for the same reason as OpenTermsOfService.
            Launcher.OpenAsync(new Uri("http://www.cardvendor.example/home/privacylegal"));
        }

    }
}
