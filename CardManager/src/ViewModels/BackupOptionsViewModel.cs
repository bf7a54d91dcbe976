/*
 * Backs the backup screen: user commands become backup, restore and sync actions against local,
 * Dropbox or iCloud storage. Most commands check connectivity, set Authenticating,
 * HideLoginObjects and PinInstructions, and then either authorize Dropbox with a callback or call
 * BackupActionAsync directly. BackupActionAsync chooses the storage by setting BackupFileLocation,
 * which FileService reads, and then runs ManualSaveBackupFileAndDatabase, RestoreData or a sync;
 * its finally block resets the UI flags. SyncType is a computed view of
 * AppData.AppHistory.CurrentBackupStrategy, and setting it to a new value stores the strategy and
 * queues SetupSync, which runs the matching setup command.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using CardManager.Config;
using CardManager.Services;
using CardManager.Services.FileServices;
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using Config.CardManager;
using Syncfusion.SfPicker.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager.ViewModels;

public class BackupOptionsViewModel : CoreViewModel
{
    /// <summary>
    /// Shared service instance, used to authorize Dropbox before the Dropbox commands run their
    /// action and to clear the stored token on disconnect.
    /// </summary>
    private readonly DropboxService dropBoxService = DropboxService.Instance;
    /// <summary>
    /// Shared local service. The constructor asks it for the backup folder, and
    /// PopulateBackupLocation writes the answer back into its FileBackupLocation.
    /// </summary>
    private readonly IFileService localFileService = LocalFileService.Instance;
    private bool hideLoginObjects;
    /// <summary>
    /// Cache behind SyncSegments. The getter builds it on first read, and a theme change replaces
    /// it with freshly coloured segments.
    /// </summary>
    private ObservableCollection<SfSegmentItem> _syncSegments;

    public BackupOptionsViewModel()
    {
        //https://help.syncfusion.com/cr/xamarin-forms/Syncfusion.XForms.SfSegmentItem.html
        Application.Current.RequestedThemeChanged += Current_RequestedThemeChanged;

        // When connectivity changes, HandleConnectivityChanged checks the device time again, but
        // only if internet access is reported.
        Connectivity.ConnectivityChanged += HandleConnectivityChanged;
        // Not awaited, so the constructor carries on at once. IsDeviceTimeCorrect keeps its
        // default of false until the check finishes, and SetupSync treats false as a clock
        // warning.
        ValidateTime();

        // Only the Start and Complete arguments of SyncFileService's sync message change the mini
        // spinner; any other argument is ignored.
        MessagingCenter.Subscribe<SyncFileService, string>(this, Constants.Sync,
            (sender, arg) =>
            {
                if (arg == Constants.Start)
                {
                    MiniSpinnerText = Standard.Resx.AppResources.SynchProgressMessage;
                    ShowMiniSpinner = true;
                }
                else if (arg == Constants.Complete)
                {
                    ShowMiniSpinner = false;
                }
            });


        // Placeholder text stays until the local service reports a folder. The handler is attached
        // before GetFileBackupLocation so that a report raised during that call is still caught.
        LocalFileBackupText = Standard.Resx.AppResources.FileBackupLoading;
        localFileService.OnBackupLocationReceived += PopulateBackupLocation;
        localFileService.GetFileBackupLocation();


        //Clear pin for dropbox backup
        DropBoxClearPinCommand = new CoreCommand(async _ => { await SystemServices.SavePin(null); });

        // Restoring needs network access. The restore itself runs in the callback given to
        // AuthorizeDropBoxAsync, so it only happens if the Dropbox service invokes that callback.
        DropBoxRestoreCommand = new CoreCommand(async _ =>
        {
            if (!AppData.IsConnected)
            {
                ShowNetworkConnectionErrorMessageDoNothing();
                return;
            }

            // While Authenticating is true, DisplayContent will not reveal the login objects;
            // BackupActionAsync's finally block clears it.
            Authenticating = true;
            HideLoginObjects = true;
            // The setter returns early when the value is unchanged, so this explicit call makes
            // sure a notification is raised even if the flag was already true.
            OnPropertyChanged(nameof(HideLoginObjects));
            PinInstructions = usePinInstructions;
            await dropBoxService.AuthorizeDropBoxAsync(async () => { await BackupActionAsync(BackupActionEnum.DropboxRestore); });
            HideLoginObjects = false;
        });

        // Same flow as the Dropbox restore, except that BackupService.CheckAcceptBackupChangeAsync
        // runs first and the user sees the instructions for creating a pin.
        DropboxSaveCommand = new CoreCommand(async _ =>
        {
            if (!AppData.IsConnected)
            {
                ShowNetworkConnectionErrorMessageDoNothing();
                return;
            }

            await BackupService.CheckAcceptBackupChangeAsync();

            Authenticating = true;
            HideLoginObjects = true;
            OnPropertyChanged(nameof(HideLoginObjects));
            PinInstructions = createPinInstructions;
            await dropBoxService.AuthorizeDropBoxAsync(async () => { await BackupActionAsync(BackupActionEnum.DropboxSave); });
            HideLoginObjects = false;
        });

        // No connectivity check, since local actions are exempt in BackupActionAsync. The command
        // can execute only while LocalFileBackupLocation is non-null, that is after
        // PopulateBackupLocation has run.
        LocalRestoreCommand = new CoreCommand(async _ =>
            {
                await UserDialogs.Instance.AlertAsync(
                    Standard.Resx.AppResources.LocalBackupWarningBody,
                    Standard.Resx.AppResources.LocalBackupWarningTitle);

                HideLoginObjects = true;
                OnPropertyChanged(nameof(HideLoginObjects));
                PinInstructions = usePinInstructions;
                await BackupActionAsync(BackupActionEnum.LocalRestore);
            }
            , () => LocalFileBackupLocation != null, this);


        // Local save: shows the same awaited warning, asks about the backup change, shows the
        // create-pin text, and then saves to the local file service.
        LocalSaveCommand = new CoreCommand(async _ =>
            {
                await UserDialogs.Instance.AlertAsync(
                    Standard.Resx.AppResources.LocalBackupWarningBody,
                    Standard.Resx.AppResources.LocalBackupWarningTitle);

                await BackupService.CheckAcceptBackupChangeAsync();

                HideLoginObjects = true;
                OnPropertyChanged(nameof(HideLoginObjects));
                PinInstructions = createPinInstructions;
                await BackupActionAsync(BackupActionEnum.LocalSave);
            }
            , () => LocalFileBackupLocation != null, this);


        // No connectivity check here; BackupActionAsync shows the network error if the device is
        // offline.
        ICloudRestoreCommand = new CoreCommand(async _ =>
        {
            Authenticating = true;
            HideLoginObjects = true;
            OnPropertyChanged(nameof(HideLoginObjects));
            PinInstructions = usePinInstructions;
            await BackupActionAsync(BackupActionEnum.ICloudRestore);
            HideLoginObjects = false;
        });

        // The iCloud counterpart of the local save, without the warning alert; connectivity is
        // checked later by BackupActionAsync.
        ICloudSaveCommand = new CoreCommand(async _ =>
        {
            await BackupService.CheckAcceptBackupChangeAsync();
            Authenticating = true;
            HideLoginObjects = true;
            OnPropertyChanged(nameof(HideLoginObjects));
            PinInstructions = createPinInstructions;
            await BackupActionAsync(BackupActionEnum.ICloudSave);
            HideLoginObjects = false;
        });

        // Only removes the stored Dropbox token; the selected sync strategy is not changed here.
        DropBoxDisconnectCommand = new CoreCommand(async _ => { await dropBoxService.ClearDropBoxToken(); });


        ServerSyncCommand = new CoreCommand(obj => { });


        // The parameter is read as a BackupActionEnum by name, for example "DropboxSave". A null
        // parameter returns silently. BackupFileLocation is forced to Dropbox, so the
        // BackupService is built on DropboxFileService whatever the parameter says.
        SavePinCommand = new CoreCommand(async obj =>
                                         {
                                             if (!AppData.IsConnected)
                                             {
                                                 ShowNetworkConnectionErrorMessageDoNothing();
                                                 return;
                                             }

                                             if (obj == null)
                                             {
                                                 return;
                                             }

                                             BackupActionEnum parameter = obj.ToString().ToEnum<BackupActionEnum>();
                                             LoadingMessageOverlay = "Saving Pin";
                                             IsLoadingOverlay = true;
                                             BackupFileLocation = BackupFileLocationEnum.Dropbox;
                                             await new BackupService(FileService).SavePin(parameter, Pin);

                                             IsLoadingOverlay = false;
                                         }
                                        );

        // IsInitialSync is set before any check. On no network or a cancelled dialog, SyncType
        // goes back to NoSync. That stores NoBackup and queues SetupSync(0), which does nothing
        // for NoSync.
        SetUpDropboxSyncCommand = new CoreCommand(async _ =>
        {
            AppData.IsInitialSync = true;
            if (!AppData.IsConnected)
            {
                ShowNetworkConnectionErrorMessageDoNothing();
                SyncType = (int)SyncTypeEnum.NoSync;
                return;
            }

            await BackupService.CheckAcceptBackupChangeAsync();

            bool setupContinue = await UserDialogs.Instance.ConfirmAsync(
                Standard.Resx.AppResources.DropBoxSyncConfirmBody,
                Standard.Resx.AppResources.DropBoxSyncConfirmTitle,
                Standard.Resx.AppResources.Continue,
                Standard.Resx.AppResources.Cancel);
            
            if (!setupContinue)
            {
                SyncType = (int)SyncTypeEnum.NoSync;
                return;
            }
    
            // Dropbox authorization comes after the user confirms; the sync action runs inside its
            // callback.
            await dropBoxService.AuthorizeDropBoxAsync(async () => { await BackupActionAsync(BackupActionEnum.DropboxSync); });
        });

        // Same as the Dropbox setup but without an authorization step; once confirmed, it goes
        // straight to BackupActionAsync.
        SetUpiCloudSyncCommand = new CoreCommand(async _ =>
        {
            AppData.IsInitialSync = true;
            if (!AppData.IsConnected)
            {
                ShowNetworkConnectionErrorMessageDoNothing();
                SyncType = (int)SyncTypeEnum.NoSync;
                return;
            }

            await BackupService.CheckAcceptBackupChangeAsync();

            bool setupContinue = await UserDialogs.Instance.ConfirmAsync(
                Standard.Resx.AppResources.iCloudSyncConfirmBody,
                Standard.Resx.AppResources.iCloudSyncConfirmTitle,
                Standard.Resx.AppResources.Continue,
                Standard.Resx.AppResources.Cancel);
            
            if (!setupContinue)
            {
                SyncType = (int)SyncTypeEnum.NoSync;
                return;
            }

            await BackupActionAsync(BackupActionEnum.iCloudSync);
        });

        // Enabled only through CanSyncNow, that is when a sync strategy is active.
        SyncNowCommand = new CoreCommand(async _ => { await BackupActionAsync(BackupActionEnum.SyncNow); }
            , () => CanSyncNow(), this);
    }

    /// <summary>
    /// True only for the two sync strategies. Manual backup strategies such as DropboxBackup return
    /// false, and BackupActionAsync repeats this check for SyncNow.
    /// </summary>
    private bool CanSyncNow()
    {
        return (Db.CurrentBackupStrategy == BackupStrategyEnum.iCloudSync || Db.CurrentBackupStrategy == BackupStrategyEnum.DropboxSync);
        
    }
    
    public ICommand DropBoxClearPinCommand { get; }
    public ICommand DropBoxRestoreCommand { get; }
    public ICommand DropboxSaveCommand { get; }
    public ICommand LocalSaveCommand { get; }
    public ICommand LocalRestoreCommand { get; }
    public ICommand ICloudSaveCommand { get; }
    public ICommand ICloudRestoreCommand { get; }
    public ICommand DropBoxDisconnectCommand { get; }
    public ICommand ServerSyncCommand { get; }
    public ICommand SavePinCommand { get; }
    public ICommand SetUpDropboxSyncCommand { get; }
    public ICommand SetUpiCloudSyncCommand { get; }
    public ICommand SyncNowCommand { get; }


    /// <summary>
    /// The values 0, 1 and 2 follow the order in which GenerateSyncButtons adds its segments: Off,
    /// Dropbox, then iCloud on iOS only.
    /// </summary>
    private enum SyncTypeEnum
    {
        NoSync,
        DropboxSync,
        iCloudSync
    }




    /// <summary>
    /// Stores the result of the device-time check; SetupSync reads it before enabling a sync.
    /// </summary>
    private async Task ValidateTime()
    {
        IsDeviceTimeCorrect = await SystemServices.IsDeviceTimeValid();
    }

    public bool DrobboxBackupDisclaimerVisible
    {
        get => drobboxBackupDisclaimerVisible;
        set
        {
            if (drobboxBackupDisclaimerVisible == value) return;
            drobboxBackupDisclaimerVisible = value;
            OnPropertyChanged();
        }
    }

    public string Pin
    {
        get => pin;
        set
        {
            if (string.Equals(pin, value, StringComparison.Ordinal)) return;
            pin = value;
            OnPropertyChanged();
        }
    }

    public bool SyncEnabled
    {
        get => syncEnabled;
        set
        {
            if (syncEnabled == value) return;
            syncEnabled = value;
            OnPropertyChanged();
        }
    }

    public bool HideLoginObjects
    {
        get => hideLoginObjects;
        set
        {
            if (hideLoginObjects == value) return;
            hideLoginObjects = value;
            OnPropertyChanged(nameof(HideLoginObjects));
        }
    }

    public string PinInstructions
    {
        get => pinInstructions;
        set
        {
            if (string.Equals(pinInstructions, value, StringComparison.Ordinal)) return;
            pinInstructions = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// No backing field: the value is read from and written to AppData.AppHistory, so other code
    /// that uses AppHistory sees the same flag.
    /// </summary>
    public bool BackupPinValidated
    {
        get => AppData.AppHistory.BackupPinValidated;
        set
        {
            if (BackupPinValidated == value) return;
            AppData.AppHistory.BackupPinValidated = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// FileService is derived from this value, so both change notifications are raised.
    /// </summary>
    public BackupFileLocationEnum BackupFileLocation
    {
        get => backupFileLocation;
        set
        {
            if (backupFileLocation == value) return;

            backupFileLocation = value;

            OnPropertyChanged(nameof(FileService));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Any location outside the three listed cases yields null.
    /// </summary>
    public IFileService FileService => BackupFileLocation switch
    {
        BackupFileLocationEnum.Local => LocalFileService.Instance,
        BackupFileLocationEnum.Dropbox => DropboxFileService.Instance,
        BackupFileLocationEnum.ICloud => ICloudFileService.Instance,
        _ => null
    };

    public string LocalFileBackupLocation
    {
        get => localFileBackupLocation;
        set
        {
            if (string.Equals(localFileBackupLocation, value, StringComparison.Ordinal)) return;
            localFileBackupLocation = value;
            OnPropertyChanged();
        }
    }

    public string LocalFileBackupText
    {
        get => localFileBackupText;
        set
        {
            if (string.Equals(localFileBackupText, value, StringComparison.Ordinal)) return;
            localFileBackupText = value;
            OnPropertyChanged();
        }
    }

    public bool Authenticating
    {
        get => authenticating;
        set
        {
            if (authenticating == value) return;
            authenticating = value;
            OnPropertyChanged();
        }
    }

    //https://help.syncfusion.com/cr/xamarin-forms/Syncfusion.XForms.SfSegmentItem.html
    public ObservableCollection<SfSegmentItem> SyncSegments
    {
        // Built lazily on first read. The setter compares by reference, so assigning a newly
        // generated collection always replaces the cache and raises a notification.
        get => _syncSegments ??= GenerateSyncButtons();
        set
        {
            if (Equals(SyncSegments, value)) return;
            _syncSegments = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Not stored here. The getter converts the persisted backup strategy into a SyncTypeEnum
    /// index, and the setter writes the strategy back.
    /// </summary>
    public int SyncType
    {
        get => ConvertBackupStrategyToSycType();
        set
        {
            if (SyncType == value) return;
            //If another value is selected for Sync Type, start a new backup and sync for that backup option 
            if (ConvertBackupStrategyToSycType() != value)
            {
                // Queued to run after this setter returns, by which time the new strategy is
                // already stored below. Example: moving from Off (0) to Dropbox (1) stores
                // DropboxSync, raises the change, and then SetupSync(1) runs the Dropbox setup
                // command.
                Device.BeginInvokeOnMainThread(async () => await SetupSync(value));
            }

            // Values outside 0 to 2 leave the stored strategy unchanged, but the change
            // notification below is still raised.
            switch (value)
            {
                case (int)SyncTypeEnum.NoSync:
                    AppData.AppHistory.CurrentBackupStrategy = (int)BackupStrategyEnum.NoBackup;
                    break;
                case (int)SyncTypeEnum.DropboxSync:
                    AppData.AppHistory.CurrentBackupStrategy = (int)BackupStrategyEnum.DropboxSync;
                    break;
                case (int)SyncTypeEnum.iCloudSync:
                    AppData.AppHistory.CurrentBackupStrategy = (int)BackupStrategyEnum.iCloudSync;
                    break;
            }

            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Any strategy other than the three listed, for example DropboxBackup after a manual Dropbox
    /// save, maps to NoSync, so the selector then shows Off.
    /// </summary>
    private static int ConvertBackupStrategyToSycType()
    {
        return (BackupStrategyEnum)AppData.AppHistory.CurrentBackupStrategy switch
        {
            BackupStrategyEnum.NoBackup => (int)SyncTypeEnum.NoSync,
            BackupStrategyEnum.DropboxSync => (int)SyncTypeEnum.DropboxSync,
            BackupStrategyEnum.iCloudSync => (int)SyncTypeEnum.iCloudSync,
            _ => (int)SyncTypeEnum.NoSync
        };
    }

    public bool IsDeviceTimeCorrect
    {
        get => isDeviceTimeCorrect;
        set
        {
            if (isDeviceTimeCorrect == value) return;
            isDeviceTimeCorrect = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Shown before a save, when a new pin is set; the other text is shown before a restore.
    /// </summary>
    static readonly string createPinInstructions = "Enter pin to backup and restore your data. Your data will not be able to be restored without the pin, and we are unable to recover your pin.";

    private string usePinInstructions =
        "Enter your pin previously used to backup your cards.";

    private bool drobboxBackupDisclaimerVisible;
    private string pin;
    private bool syncEnabled;
    private string pinInstructions;
    private BackupFileLocationEnum backupFileLocation;
    private string localFileBackupLocation;
    private string localFileBackupText;
    private bool authenticating;
    private bool isDeviceTimeCorrect;

    /// <summary>
    /// Detaches the theme and connectivity handlers attached in the constructor.
    /// </summary>
    ~BackupOptionsViewModel()
    {
        Application.Current.RequestedThemeChanged -= Current_RequestedThemeChanged;

        Connectivity.ConnectivityChanged -= HandleConnectivityChanged;
    }

    /// <summary>
    /// Segment colours are fixed from the theme when they are built, so a theme change rebuilds the
    /// whole collection.
    /// </summary>
    private void Current_RequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
    {
        SyncSegments = GenerateSyncButtons();
    }

    private void HandleConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            ValidateTime();
        }
    }

    /// <summary>
    /// Stores the folder both in the local service and in LocalFileBackupLocation; a non-null value
    /// enables the local commands.
    /// </summary>
    private void PopulateBackupLocation(string backupLocation)
    {
        localFileService.FileBackupLocation = backupLocation;
        LocalFileBackupLocation = backupLocation;
        LocalFileBackupText = string.Format(Standard.Resx.AppResources.LocalBackupMessage, backupLocation);
    }

    /// <summary>
    /// The clock warning applies only to real sync choices; choosing NoSync skips it and falls
    /// through the switch without any action.
    /// </summary>
    public async Task SetupSync(int syncType)
    {
        if (!IsDeviceTimeCorrect && syncType != (int)SyncTypeEnum.NoSync)
        {
            bool accept = await UserDialogs.Instance.ConfirmAsync(
                Standard.Resx.AppResources.SyncTimeWarningBody,
                Standard.Resx.AppResources.SyncTimeWarningTitle,
                Standard.Resx.AppResources.Continue,
                Standard.Resx.AppResources.Cancel
            );
            if (!accept)
            {
                // If the user declines, SyncType is set back to NoSync. The strategy just stored
                // becomes NoBackup, and another SetupSync(0) is queued, which does nothing.
                SyncType = (int)SyncTypeEnum.NoSync;
                return;
            }
        }

        switch (syncType)
        {
            case (int)SyncTypeEnum.DropboxSync:
                SetUpDropboxSyncCommand.Execute(null);
                break;
            case (int)SyncTypeEnum.iCloudSync:
                SetUpiCloudSyncCommand.Execute(null);
                break;
        }
    }

    /// <summary>
    /// Off and Dropbox segments are always created; the iCloud segment is added only when
    /// Device.RuntimePlatform is "iOS". Every segment gets its final colours from
    /// Application.Current.UserAppTheme.
    /// </summary>
    public ObservableCollection<SfSegmentItem> GenerateSyncButtons()
    {
        //Off
        SfSegmentItem offSegment = new()
            { IconFont = "\uDB81\uDCE8", Text = Standard.Resx.AppResources.Off };

        offSegment.SetDynamicResource(SfSegmentItem.FontColorProperty,
            "grayDark-white");
        offSegment.SetDynamicResource(SfSegmentItem.FontIconFontColorProperty,
            "grayDark-white");

        SfSegmentItem dropboxSegment = new() { IconFont = "\uDB80\uDDE3", Text = AppResources.DropboxSync };
        dropboxSegment.SetDynamicResource(SfSegmentItem.FontColorProperty,
            "blueDark-white");
        dropboxSegment.SetDynamicResource(SfSegmentItem.FontIconFontColorProperty,
            "blueDark-white");

        ObservableCollection<SfSegmentItem> buttons = new()
        {
            offSegment,
            dropboxSegment
        };

        //This is intentional. This method will be used for non-initial instantiation
        ObservableCollection<SfSegmentItem> segmentItemCollection = buttons;

        // ReSharper disable once ConditionIsAlwaysTrueOrFalse
        if (Device.RuntimePlatform == "iOS")
        {
            //iCloud
            SfSegmentItem icloudSegment = new()
            {
                IconFont = "\uDB80\uDC38", FontIconFontColor = Color.FromHex("#99ace0"),
                Text = AppResources.iCloudSync
            };

            // The iCloud icon keeps its fixed colour; only its text follows the theme.
            if (Application.Current.UserAppTheme == OSAppTheme.Dark)
            {
                icloudSegment.FontColor = Color.White;
            }
            else
            {
                icloudSegment.FontColor = (Color)Application.Current.Resources["grayDark"];
            }

            segmentItemCollection.Add(icloudSegment);
        }

        // Only OSAppTheme.Dark picks white. Light and Unspecified both use the "grayDark" and
        // "blueDark" colours from the application resources.
        if (Application.Current.UserAppTheme == OSAppTheme.Dark)
        {
            offSegment.FontColor = Color.White;
            offSegment.FontIconFontColor = Color.White;
            dropboxSegment.FontColor = Color.White;
            dropboxSegment.FontIconFontColor = Color.White;
        }
        else
        {
            offSegment.FontColor = (Color)Application.Current.Resources["grayDark"];
            offSegment.FontIconFontColor = (Color)Application.Current.Resources["grayDark"];
            dropboxSegment.FontColor = (Color)Application.Current.Resources["blueDark"];
            dropboxSegment.FontIconFontColor = (Color)Application.Current.Resources["blueDark"];
        }

        return segmentItemCollection;
    }

    /// <summary>
    /// Does nothing while an authorization is in progress, so the login objects stay hidden until
    /// BackupActionAsync clears Authenticating.
    /// </summary>
    public void DisplayContent()
    {
        if (Authenticating) return;
        HideLoginObjects = false;
        OnPropertyChanged(nameof(HideLoginObjects));
    }

    /// <summary>
    /// Central dispatcher for every backup action. For each one it sets BackupFileLocation, and for
    /// some the strategy, before calling the save, restore or sync step. The finally block clears
    /// Authenticating and shows the login objects again, even after an early return or an
    /// exception.
    /// </summary>
    private async Task BackupActionAsync(BackupActionEnum action)
    {
        try
        {
            // Only EditLocalPin, LocalRestore and LocalSave run offline. For example,
            // iCloudRestore while offline shows the network error, returns, and the finally block
            // still resets the flags.
            if (!AppData.IsConnected && action != BackupActionEnum.EditLocalPin
                                        && action != BackupActionEnum.LocalRestore
                                        && action != BackupActionEnum.LocalSave)
            {
                ShowNetworkConnectionErrorMessageDoNothing();
                return;
            }

            switch (action)
            {
                case BackupActionEnum.DropboxSave:
                    // The location must be set before the save, because
                    // ManualSaveBackupFileAndDatabase builds its BackupService from FileService.
                    Db.CurrentBackupStrategy = BackupStrategyEnum.DropboxBackup;
                    BackupFileLocation = BackupFileLocationEnum.Dropbox;
                    await ManualSaveBackupFileAndDatabase();
                    break;
                case BackupActionEnum.DropboxRestore:
                    BackupFileLocation = BackupFileLocationEnum.Dropbox;
                    Db.CurrentBackupStrategy = BackupStrategyEnum.DropboxBackup;
                    await RestoreData();
                    break;
                // Initial Dropbox sync. The strategy is stored, a page rebuild is queued, and
                // SyncData runs with true as its second argument. On failure SyncType goes back to
                // NoSync: the stored DropboxSync reads as 1, so setting 0 stores NoBackup.
                case BackupActionEnum.DropboxSync:
                    AppData.IsInitialSync = true;
                    Db.CurrentBackupStrategy = BackupStrategyEnum.DropboxSync;
                    BackupFileLocation = BackupFileLocationEnum.Dropbox;

                    //This attempts to update fields with the new currentBackupStrategy to avoid hanging. 
                    Device.BeginInvokeOnMainThread(() => { Application.Current.MainPage = new AppShell(); });

                    bool hasUnsynchedData = await SystemServices.HasNonServerUnsynchedData();
                    //Initial sync server has the most up-to-date data
                    bool syncResult = await SyncFileService.Instance.SyncData(hasUnsynchedData, true);
                    if (!syncResult)
                    {
                        await UserDialogs.Instance.AlertAsync(Standard.Resx.AppResources.DropBoxSyncSetupFailedBody,
                            Standard.Resx.AppResources.SyncSetupFailedTitle);
                        SyncType = (int)SyncTypeEnum.NoSync;
                    }

                    // Cleared after both success and failure, so later syncs do not run as the
                    // initial one.
                    AppData.IsInitialSync = false;

                    break;
                case BackupActionEnum.LocalSave:
                    BackupFileLocation = BackupFileLocationEnum.Local;
                    await ManualSaveBackupFileAndDatabase();
                    break;
                case BackupActionEnum.LocalRestore:
                    BackupFileLocation = BackupFileLocationEnum.Local;
                    await RestoreData();
                    break;
                case BackupActionEnum.ICloudSave:
                    BackupFileLocation = BackupFileLocationEnum.ICloud;
                    await ManualSaveBackupFileAndDatabase();
                    break;
                case BackupActionEnum.ICloudRestore:
                    BackupFileLocation = BackupFileLocationEnum.ICloud;
                    await RestoreData();
                    break;
                // Same steps as the Dropbox sync, but with the iCloud strategy, the iCloud file
                // service and iCloud failure text.
                case BackupActionEnum.iCloudSync:
                    AppData.IsInitialSync = true;
                    Db.CurrentBackupStrategy = BackupStrategyEnum.iCloudSync;
                    BackupFileLocation = BackupFileLocationEnum.ICloud;
                    //This attempts to update fields with the new currentBackupStrategy to avoid hanging. 
                    Device.BeginInvokeOnMainThread(() => { Application.Current.MainPage = new AppShell(); });

                    bool iCloudHasUnsynchedData = await SystemServices.HasNonServerUnsynchedData();
                    //Initial sync server has the most up-to-date data
                    bool iCloudSyncResult = await SyncFileService.Instance.SyncData(iCloudHasUnsynchedData, true);
                    if (!iCloudSyncResult)
                    {
                        await UserDialogs.Instance.AlertAsync(Standard.Resx.AppResources.iCloudSyncSetupFailedBody,
                            Standard.Resx.AppResources.SyncSetupFailedTitle);
                        SyncType = (int)SyncTypeEnum.NoSync;
                    }

                    AppData.IsInitialSync = false;

                    break;
                // Skipped unless a sync strategy is active. SyncData is called without the second
                // argument, and a failure only shows a message, so the strategy stays as it is.
                case BackupActionEnum.SyncNow:
                    if (Db.CurrentBackupStrategy is not (BackupStrategyEnum.iCloudSync or BackupStrategyEnum.DropboxSync))
                        break;
                    bool syncNowHasUnsynchedData = await SystemServices.HasNonServerUnsynchedData();
                    bool syncNowResult = await SyncFileService.Instance.SyncData(syncNowHasUnsynchedData);
                    if (!syncNowResult)
                    {
                        ShowMessage(
                            AppResources.UnableToContinueTitle,
                            AppResources.TryAgainLater);
                    }

                    break;
                // Only selects the Dropbox location. EditLocalPin and AutoBackup do nothing here
                // apart from the reset in the finally block.
                case BackupActionEnum.EditDropBoxPin:
                    BackupFileLocation = BackupFileLocationEnum.Dropbox;
                    break;
                case BackupActionEnum.EditLocalPin:
                    break;
                case BackupActionEnum.AutoBackup:
                    break;
            }
        }
        finally
        {
            // HideLoginObjects is reset here as well, because ManualSaveBackupFileAndDatabase
            // returns early after a failed save with the login objects still hidden.
            Authenticating = false;
            HideLoginObjects = false;
            OnPropertyChanged(nameof(HideLoginObjects));
        }
    }

    #region Backup and Restore

    /// <summary>
    /// Flow: network check, then getting or entering the pin, then the overwrite prompt if an
    /// encrypted backup already exists, then the save. The result is reported with an alert.
    /// </summary>
    public async Task ManualSaveBackupFileAndDatabase()
    {
        if (!AppData.IsConnected)
        {
            // The alert is queued on the main thread and not awaited; the method returns at once.
            Device.BeginInvokeOnMainThread(() =>
            {
                UserDialogs.Instance.Alert(
                    Standard.Resx.AppResources.NetworkErrorBody,
                    Standard.Resx.AppResources.NetworkErrorTitle);
            });
            return;
        }

        // The pin is obtained before the overwrite prompt, so declining the overwrite throws the
        // pin away.
        string pin = await new BackupService(FileService)?.GetOrEnterPin();

        // Checks the encrypted database backup path of whichever file service BackupFileLocation
        // currently selects.
        bool fileExsits = await FileService?.FileExistsAsync(FileService?.DatabaseEncBackupPath);
        if (fileExsits == true)
        {
            bool response = await ConfirmAsync(
                AppResources.OverwriteBackupWarningBody,
                AppResources.OverwriteBackupWarningTitle,
                AppResources.Yes, AppResources.No);
            if (!response)
            {
                HideLoginObjects = false;
                OnPropertyChanged(nameof(HideLoginObjects));
                return;
            }
        }
        
        HideLoginObjects = true;
        OnPropertyChanged(nameof(HideLoginObjects));

        // A new BackupService is built here, so it uses the current FileService even if that
        // changed after the pin was obtained.
        bool success = await new BackupService(FileService)
            .SaveBackupFileAndDatabase(pin);

        if (!success)
        {
            await UserDialogs.Instance.AlertAsync(AppResources.ErrorContactUsBody, AppResources.BackupErrorTitle);
            return;
        }
        else
        {
            // After a successful save, the queued AppShell replacement rebuilds the main page.
            await UserDialogs.Instance.AlertAsync(AppResources.BackupSuccessBody, AppResources.BackupSuccessTitle);

            //This refreshed the app location fields
            Device.BeginInvokeOnMainThread(() => { Application.Current.MainPage = new AppShell(); });
        }

        HideLoginObjects = false;
        OnPropertyChanged(nameof(HideLoginObjects));
    }

    /// <summary>
    /// Restores the backup file and then the database. Nothing happens unless the user confirms the
    /// overwrite, and the pin check decides which steps run.
    /// </summary>
    public async Task RestoreData()
    {
        await Task.Delay(1000);
        if (!AppData.IsConnected)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                UserDialogs.Instance.Alert(
                    Standard.Resx.AppResources.NetworkErrorBody,
                    Standard.Resx.AppResources.NetworkErrorTitle);
            });
            return;
        }

        bool response = await ConfirmAsync(AppResources.OverwriteRestoreWarningBody,
            AppResources.OverwriteRestoreWarningTitle,
            AppResources.Continue,
            AppResources.Cancel);
        if (!response) return;

        string pin = await new BackupService(FileService)?.GetOrEnterPin();
        BackupService backupService = new(FileService);
        // Called with false; only Valid and NoBackupFile lead to a restore.
        BackupService.PinValidationEnum pinValidation = await backupService.ValidateOrCreateNewPin(pin, false);

        switch (pinValidation)
        {
            case BackupService.PinValidationEnum.Valid:
            case BackupService.PinValidationEnum.NoBackupFile:
                // With Valid, the backup file is restored before the database. With NoBackupFile,
                // only RestoreDatabase runs.
                if (pinValidation != BackupService.PinValidationEnum.NoBackupFile)
                {
                    bool restoreResult = await backupService.RestoreBackupFile(pin);
                    if (!restoreResult)
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.UnableToContinueBody,
                            AppResources.UnableToContinueTitle);
                        return;
                    }
                }

                bool dbResult = await backupService.RestoreDatabase();

                if (!dbResult)
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.UnableToContinueBody,
                        AppResources.UnableToContinueTitle);
                    return;
                }

                // Resolved before MainPage is replaced. The swap is only queued, so the delays let
                // it run before the loading overlay is shown and the data is reloaded.
                CardsViewModel cardsViewModel = CoreDependencyService.GetViewModel<CardsViewModel>();
    
                Device.BeginInvokeOnMainThread(() => { Application.Current.MainPage = new AppShell(); });
                await Task.Delay(200);
                cardsViewModel.LoadingMessageOverlay = AppResources.LoadingCards;
                cardsViewModel.IsLoadingOverlay = true;
                await Task.Delay(500);
                // After the restore the data is reloaded: Db is initialised, filtered by the
                // persisted card filter, and its card types are refreshed, and only then is the
                // overlay cleared.
                await Db.Init();
                await Db.FilterAvailableCards((AvailableCardsFilterEnum)AppData.AppHistory.CurrentAvailableCardsFilter);
                await Db.RefreshCardTypesAllAsync();
                cardsViewModel.IsLoadingOverlay = false;

                return;
        }

        // Reached for every pin validation result other than Valid and NoBackupFile.
        await UserDialogs.Instance.AlertAsync(AppResources.UnableToContinueBody, AppResources.UnableToContinueTitle);
    }

    #endregion


    /// <summary>
    /// No view messages are handled by this view model.
    /// </summary>
    public override void OnViewMessageReceived(string key, object obj)
    {
    }

}
