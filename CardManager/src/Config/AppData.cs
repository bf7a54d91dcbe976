/*
 * Holds process-wide static state for the app: navigation access, file name constants, lazily
 * created services and collections, barcode validation patterns and screen brightness levels. Most
 * service and collection properties create their backing object on first read and accept
 * replacement through the setter, so assigning null is undone by the next read.
 * CreateCancellationToken registers cancellation sources, and tasks pushed onto BackgroundTaskList
 * are tracked alongside them. CancelTasks cancels every registered source and then awaits the
 * tasks through WaitForBackgroundTasks, which clears both lists once BackgroundTaskRunning reports
 * nothing still running or waiting. The exception handlers log through the shared DbManager
 * instance before rethrowing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CardManager.Database;
using CardManager.Extensions;
using CardManager.Models;
using CardManager.Services;
using Newtonsoft.Json.Linq;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;

namespace CardManager.Config
{
    /// <summary>
    /// Mixes static members shared across the app with one instance property,
    /// IsFreeUpgradeMessageDisplayed, which exists separately on each AppData object.
    /// </summary>
    public class AppData
    {

        /// <summary>
        /// Yields null when there is no current Shell or it has no Navigation, so callers must
        /// check for null before pushing pages.
        /// </summary>
        public static INavigation AppNav =>
            Shell.Current == null || Shell.Current.Navigation == null
                ? null
                : Shell.Current.Navigation;

        public const string ApplicationVersion = "27767";
        public static string RootName { get; set; }
        public static bool IsSuspended { get; set; }
        public bool IsFreeUpgradeMessageDisplayed { get; set; }
        public static bool IsInitialSync { get; set; }
        public static Dictionary<string, NavigationPage> NavPages { get; set; } = new Dictionary<string, NavigationPage>();
        public static bool ShouldHideBannerAds { get; set; }
        public static DeployState AppState { get; set; }
        private static SyncHistory _appHistory = null;
        public static SyncHistory AppHistory
        {
            get
            {
                // Creates the SyncHistory on first read, and again on the next read after null is
                // assigned.
                return _appHistory ?? (_appHistory = new SyncHistory());
            }
            set
            {
                _appHistory = value;

            }
        }
        public static int SearchView { get; set; }

        public const string SyncHistory = "SyncHistory";
        /// <summary>
        /// These are mutable static fields rather than constants, so any code can reassign a name
        /// at runtime.
        /// </summary>
        public static class Strings
        {
            public static string Payload = "apppayload";
            public static string encryptionFileName = "cm.xml";
            public static string synchFileName = "syncFile.xml";
            public static string databaseSycFolder = "syncDb";
            public static string databaseFileNameOld = "cm.db";
            /// <summary>
            /// Holds the same value as databaseFileNameOld.
            /// </summary>
            public static string databaseFileName = "cm.db";
            /// <summary>
            /// The -shm and -wal names follow SQLite's naming for the shared-memory and
            /// write-ahead-log files that sit beside a database file.
            /// </summary>
            public static string databaseShmName = "cm.db-shm";
            public static string databaseWalName = "cm.db-wal";
            public static string databaseFileNameEnc = "cmEnc.db";
            public static string databaseShmNameEnc = "cmEnc.db-shm";
            public static string databaseWalNameEnc = "cmEnc.db-wal";

            public static string databaseFileNameWorkingBackup = "cm_bak.db";
            public static string databaseShmFileNameWorkingBackup = "cm_bak.db-shm";
            public static string databaseWalFileNameWorkingBackup = "cm_bak.db-wal";
            public static string backupExtension = "_bak";

            /// <summary>
            /// Parsed once, when Strings is first used.
            /// </summary>
            public static Guid type1Guid = new Guid("bdb5912e-47bd-4b68-9b78-9bbc186043c6");
            public static Guid type2Guid = new Guid("50719196-e5a9-41e1-b452-812c8a3b1dbd");
            public static Guid type3Guid = new Guid("d58b6fab-b3ef-4491-b002-8dd6254b06ac");
            public static Guid type4Guid = new Guid("3782a1ea-264b-47dc-a89c-e2b76526f754");

        }

        private static WebApiHelper _apiService;
        public static WebApiHelper ApiService
        {
            get
            {
                if (_apiService == null)
                {
                    // Created on first read; a replacement assigned through the setter is returned
                    // from then on.
                    _apiService = new WebApiHelper();
                }
                return _apiService;
            }
            set
            {
                _apiService = value;
            }
        }


        private static Dictionary<int, string> _messages;
        public static Dictionary<int, string> Messages
        {
            get
            {
                if (_messages == null)
                {
                    _messages = new Dictionary<int, string>();
                }

                return _messages;
            }
            set
            {
                _messages = value;
            }
        }
        /// <summary>
        /// Sources added by CreateCancellationToken are cancelled together by CancelTasks.
        /// </summary>
        private static List<CancellationTokenSource> _cancelOnLogoffList;
        public static List<CancellationTokenSource> CancelTokenList
        {
            get
            {
                if (_cancelOnLogoffList == null)
                {
                    _cancelOnLogoffList = new List<CancellationTokenSource>();
                }
                return _cancelOnLogoffList;
            }
            set
            {
                _cancelOnLogoffList = value;
            }
        }
        /// <summary>
        /// ConcurrentStack lets several threads push tasks; WaitForBackgroundTasks awaits a
        /// snapshot of it.
        /// </summary>
        private static ConcurrentStack<Task> _backgroundTaskList;
        public static ConcurrentStack<Task> BackgroundTaskList
        {
            get
            {
                if (_backgroundTaskList == null)
                {
                    _backgroundTaskList = new ConcurrentStack<Task>();
                }
                return _backgroundTaskList;
            }
            set
            {
                _backgroundTaskList = value;
            }
        }
        public static async Task CancelTasks()
        {
            // Iterates a copy, so a source added while cancelling does not disturb the loop; null
            // entries are skipped.
            foreach (var cancelToken in CancelTokenList.ToArray())
            {
                cancelToken?.Cancel();
            }
            // Tasks are awaited only after every source has been signalled, so tasks watching
            // those tokens can finish first.
            await WaitForBackgroundTasks();
        }

        public static async Task WaitForBackgroundTasks()
        {
            SemaphoreSlim semaphore = new SemaphoreSlim(1);
            await semaphore.WaitAsync();
            try
            {
                // A ConcurrentStack enumerates newest first, so the most recently pushed task is
                // awaited first; tasks pushed after this snapshot are not awaited here.
                var copyTaskList = BackgroundTaskList.ToList();
                for (var i = 0; i < copyTaskList.Count; i++)
                {
                    try
                    {
                        var _task = copyTaskList[i];
                        if (_task != null)
                            await _task;
                    }
                    catch (Exception e)
                    {
                        // A faulted or cancelled task is logged without awaiting the log write,
                        // and the loop moves on to the next task.
                        Db.LogAsync(e, false).Forget();
                    }
                }
                // Clearing happens only if no task in the stack is still pending. If a task pushed
                // meanwhile is still waiting, both lists keep their entries, including sources
                // that were already cancelled.
                if (!(await BackgroundTaskRunning))
                {
                    BackgroundTaskList.Clear();
                    CancelTokenList.Clear();
                }

            }
            finally
            {
                semaphore.Release();
            }

        }

        /// <summary>
        /// Each read starts a fresh Task.Run check. For example, one RanToCompletion task plus one
        /// WaitingForActivation task gives true. Tasks in the Created or
        /// WaitingForChildrenToComplete state count as not running.
        /// </summary>
        public static Task<bool> BackgroundTaskRunning => Task.Run(() =>
        {
            bool Result = false;
            if (BackgroundTaskList != null && BackgroundTaskList.Any())
            {
                Result = BackgroundTaskList.Any(t => t.Status == TaskStatus.Running || t.Status == TaskStatus.WaitingForActivation || t.Status == TaskStatus.WaitingToRun);
            }
            return Result;
        });

        /// <summary>
        /// Only the token is returned. The source stays in CancelTokenList, so CancelTasks can
        /// reach it, until WaitForBackgroundTasks clears the list.
        /// </summary>
        public static CancellationToken CreateCancellationToken()
        {
            var source = new CancellationTokenSource();
            var token = source.Token;
            CancelTokenList.Add(source);
            return token;
        }



        public static List<Tuple<int, string>> BarCodeEnums { get; set; }

        /// <summary>
        /// Pairs each ZXing format number with a regex for valid content. For example, UPC_A needs
        /// exactly 12 digits, so a 12-digit value matches and an 11-digit one does not. The ".*"
        /// patterns and the CODE_128 and MSI patterns also accept an empty string. BarCodeEnums is
        /// null until this method runs.
        /// </summary>
        public static void LoadBarCodeEnums()
        {
            BarCodeEnums = new List<Tuple<int, string>>
            {
                new Tuple<int, string>((int) BarcodeFormat.UPC_A, @"^[0-9]{12,12}$"),
                new Tuple<int, string>((int) BarcodeFormat.CODE_39, @"^[A-Z0-9-.$/+%\s]{1,43}$"),
                new Tuple<int, string>((int) BarcodeFormat.CODE_128, @"^[A-Za-z0-9-.$/+%\s]*$"),
                new Tuple<int, string>((int) BarcodeFormat.QR_CODE, @".*"),
                new Tuple<int, string>((int) BarcodeFormat.AZTEC, @".*"),
                new Tuple<int, string>((int) BarcodeFormat.PDF_417, @".*"),
                new Tuple<int, string>((int) BarcodeFormat.CODABAR, @"^.*"),
                new Tuple<int, string>((int) BarcodeFormat.EAN_13, @"^[0-9]{13,13}$"),
                new Tuple<int, string>((int) BarcodeFormat.EAN_8, @"^[0-9]{8,8}$"),
                new Tuple<int, string>((int) BarcodeFormat.ITF, @"^[0-9]{14,14}$"),
                new Tuple<int, string>((int) BarcodeFormat.MSI, @"^[0-9]*$")
            };
        }

        /// <summary>
        /// Reads CultureInfo.CurrentCulture on every access instead of keeping a captured value, so
        /// it follows culture changes on the calling thread.
        /// </summary>
        public static CultureInfo CultureInfo
        {
            get
            {
                return CultureInfo.CurrentCulture;
            }
        }

        /// <summary>
        /// True only for full internet access; ConstrainedInternet and Local both count as not
        /// connected.
        /// </summary>
        public static bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;

        public static DbManager Db => DbManager.Instance;
        public static string VMDictionary = "VMDictionary";
        private static float _previousBrightness;

        /// <summary>
        /// Set by the static constructor, but public fields let any code overwrite them.
        /// </summary>
        public static float MaxBrightness;
        public static float MidBrightness;

        public static float PreviousBrightness
        {
            get { return _previousBrightness; }
            // Stored without a range check.
            set
            {
                _previousBrightness = value;
            }
        }
        public static bool HasRemindedBackupChange { get; set; }

        /// <summary>
        /// The signature matches TaskScheduler.UnobservedTaskException; the AggregateException is
        /// logged with the flag set to true, then rethrown after the log write finishes.
        /// </summary>
        public static async void TaskSchedulerOnUnobservedTaskException(object sender,
            UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            var exception = unobservedTaskExceptionEventArgs.Exception;
            await Db.LogAsync(exception, true);
            throw exception;
        }

        public static async void CurrentDomainOnUnhandledException(object sender,
            UnhandledExceptionEventArgs args)
        {
            // The direct cast throws InvalidCastException if the thrown object is not an
            // Exception.
            var exception = (Exception)args.ExceptionObject;
            await Db.LogAsync(exception, true);
            throw exception;
        }

        static AppData()
        {
            // Runs once, before any static member is first used. Levels are picked from the
            // runtime platform string through SwitchPlatform; the second argument (240, then 125)
            // is on a different scale from the first and third (1 and 0.5, then 1).
            MaxBrightness = Device.RuntimePlatform.SwitchPlatform(1f, 240, 1f);
            MidBrightness = Device.RuntimePlatform.SwitchPlatform(.5f, 125, 1f);
            // Every launch starts in Release; the public setter allows a later change.
            AppState = DeployState.Release;
        }
    }
}
