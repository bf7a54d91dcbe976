/*
 * Shows a full-screen camera barcode scanner with a red guide line, a torch toggle in the toolbar
 * and a manual-entry button. A decoded barcode is written into the view model's active card, and
 * the app then returns to the add/edit card page. OnAppearing starts scanning, analysis, the
 * autofocus timer and the scan-result subscription, and OnDisappearing undoes them. The scan
 * handler runs on the main thread. It stops analysis and the torch, records the raw text, the
 * format and any control characters, and converts UPC-E to UPC-A. It logs a warning for formats
 * missing from AppData.BarCodeEnums.
 */
using System;
using System.Linq;
using CardManager;
using CardManager.Config;
using CardManager.Database;
using CardManager.Extensions;
using CardManager.Standard.Resx;
using CardManager.ViewModels;
using CardManager.Views.Cards;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xamarin.Forms.PancakeView;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace CardManager
{
    public class ScanningPage : CoreAbsoluteLayoutPage<AddEditCardViewModel>
    {
        /// <summary>
        /// The scanner view is shared by the timer callback, the torch command, both lifecycle
        /// methods and the scan handler.
        /// </summary>
        ZXingScannerView zxing;

        /// <summary>
        /// The timer is restarted in OnAppearing and stopped in OnDisappearing.
        /// </summary>
        private DeviceTimer _deviceTimer;
        /// <summary>
        /// These file names serve both as icon sources and as the values UpdateTorchIcon compares
        /// against.
        /// </summary>
        private static string lightEnabledIconImageSource = "light_enabled.png";
        private static string lightDisabledIconImageSource = "light_disabled.png";
        private readonly ToolbarItem torchToolbarItem;

        public ScanningPage()
        {
            // An indexer lookup throws if the key is missing. Unlike SetDynamicResource, the
            // colour is read once and does not follow later resource changes.
            BackgroundColor = (Color)Application.Current.Resources["backGroundColorPrimaryDark"];

            // PossibleFormats limits decoding to these twelve formats. UPC_E must stay in the list
            // for the UPC-E conversion in Zxing_OnScanResult to ever run.
            var options = new MobileBarcodeScanningOptions()
            {
                AutoRotate = false,
                UseFrontCameraIfAvailable = false,
                TryHarder = false,
                UseNativeScanning = true,
                TryInverted = false,
                PossibleFormats = new System.Collections.Generic.List<ZXing.BarcodeFormat>
                {
                    ZXing.BarcodeFormat.UPC_A,
                    ZXing.BarcodeFormat.UPC_E,
                    ZXing.BarcodeFormat.CODE_39,
                    ZXing.BarcodeFormat.CODE_128,
                    ZXing.BarcodeFormat.QR_CODE,
                    ZXing.BarcodeFormat.AZTEC,
                    ZXing.BarcodeFormat.PDF_417,
                    ZXing.BarcodeFormat.CODABAR,
                    ZXing.BarcodeFormat.EAN_13,
                    ZXing.BarcodeFormat.EAN_8,
                    ZXing.BarcodeFormat.ITF,
                    ZXing.BarcodeFormat.MSI
                },
            };

            zxing = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Options = options,
            };
            
            // The TimeSpan is three seconds (days, hours, minutes, seconds, milliseconds). The
            // callback asks for autofocus only while IsScanning is true, so it does nothing once
            // the camera is stopped.
            _deviceTimer = new DeviceTimer(() =>
            {
                if (zxing.IsScanning)
                {
                    zxing.AutoFocus();
                }

            }, new TimeSpan(0, 0, 0, 3, 0), true, true);

            // Manual entry goes to the same AddEditCardPage as a scan, but leaves ActiveCard
            // untouched.
            var manualEntryButton = new Xamarin.Forms.Button
            {
                Style = (Style)Application.Current.Resources["buttonGray"],
                Text = AppResources.ManualEntry,
                Margin = new Thickness(30),
                Command = new Command(async () => {
                    await AppExtensions.PopToOrCreateAsync<AddEditCardPage>(useAnimation: false);
                }),
            };

            // A one-unit-high red line, vertically centred in its grid cell over the preview.
            var redbox = new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Red
            };
            
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) }
                }
            };

            grid.AddChild(zxing, 0, 0, 3);
            grid.AddChild(redbox, 1, 0);

            // The command flips IsTorchOn on the scanner and then refreshes the icon from the new
            // state. The icon starts as the disabled image.
            torchToolbarItem = new HideableToolbarItem
            {
                IconImageSource = lightDisabledIconImageSource,
                Order = ToolbarItemOrder.Primary,
                Command = new CoreCommand(obj =>
                {
                    zxing.IsTorchOn = !zxing.IsTorchOn;
                    UpdateTorchIcon(zxing.IsTorchOn);
                }),
                PageParent=this, ToolBarItemIsVisible = true
            };
            
            Content = new StackLayout { Children = { grid, manualEntryButton } };
        }

        /// <summary>
        /// Icon changes are posted to the main thread because this method is called from the scan
        /// handler as well as from lifecycle code. When isTorchOn is true and the icon's string
        /// form differs from the enabled file name, the enabled icon is set. Every other case sets
        /// the disabled icon.
        /// </summary>
        private void UpdateTorchIcon(bool isTorchOn)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (torchToolbarItem == null) return;

                if (isTorchOn && torchToolbarItem.IconImageSource.ToString() != lightEnabledIconImageSource)
                    torchToolbarItem.IconImageSource = new FileImageSource { File = lightEnabledIconImageSource };
                else
                    torchToolbarItem.IconImageSource = new FileImageSource { File = lightDisabledIconImageSource };
            });
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The camera starts before analysis is enabled. The icon is then synced to the
            // scanner's actual torch state.
            zxing.IsScanning = true;
            zxing.IsAnalyzing = true;
            _deviceTimer.Restart();
            UpdateTorchIcon(zxing.IsTorchOn);
            // The handler is added on each appearance and removed on each disappearance, so
            // returning to the page never attaches it twice.
            zxing.OnScanResult += Zxing_OnScanResult;

            SystemServices.LogNavigation(null);
        }

        protected override void OnDisappearing()
        {
            zxing.IsAnalyzing = false;
            // Analysis stops on every platform, but the camera is switched off only on iOS.
            if (Device.RuntimePlatform == Device.iOS)
            {
                zxing.IsScanning = false;
            }
            _deviceTimer.Stop();
            // The torch is forced off so it does not stay lit after the page is left.
            zxing.IsTorchOn = false;
            zxing.OnScanResult -= Zxing_OnScanResult;
            base.OnDisappearing();
        }

        void Zxing_OnScanResult(Result result)
        {
            // All work is posted to the main thread because it touches views, the view model and
            // navigation.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Analysis stops first, so no further results are decoded while the page navigates
                // away.
                zxing.IsAnalyzing = false;
                zxing.IsTorchOn = false;
                UpdateTorchIcon(false);
                // BarcodeFormatScanned keeps the decoded format even when BarcodeFormat below is
                // changed, for example UPC_E being stored as UPC_A.
                VM.ActiveCard.BarcodeFormatScanned = (int)result.BarcodeFormat;

                var controlCharacters = result.Text.GetControlCharacters();
                // The flag is true only when the returned string is not null, empty or whitespace.
                // A string made only of whitespace, such as a tab, leaves it false.
                var containsControlCharacters = !string.IsNullOrWhiteSpace(controlCharacters);
                VM.ActiveCard.ControlCharacters = controlCharacters;
                VM.ActiveCard.ContainsControlCharacters = containsControlCharacters;

                // CardNumberScanned keeps the raw decoded text, while ActiveCardCardNumber
                // receives the value after CleanBarcode.
                VM.ActiveCard.CardNumberScanned = result.Text;
                if (result.BarcodeFormat == BarcodeFormat.UPC_E)
                {
                    // from: https://www.barcodefaq.com/2d/upc-e/
                    VM.ActiveCardCardNumber = result.Text.CleanBarcode(result.BarcodeFormat).ConvertUPCEtoUPCA();
                    // After conversion the card is stored as UPC-A, and the tracking check below
                    // is skipped for this branch.
                    VM.ActiveCard.BarcodeFormat = (int)BarcodeFormat.UPC_A;
                }
                else
                {
                    VM.ActiveCardCardNumber = result.Text.CleanBarcode(result.BarcodeFormat);
                    VM.ActiveCard.BarcodeFormat = (int)result.BarcodeFormat;

                    //track barcode types
                    if (!AppData.BarCodeEnums.Any(arg => arg.Item1 == (int)result.BarcodeFormat))
                    {
                        // The warning is logged only when no tuple in AppData.BarCodeEnums has
                        // this format's integer value as Item1. The returned task is not awaited.
                        DbManager.Instance.LogWarning($"Barcode format: {result.BarcodeFormat} was scanned").Forget();
                    }
                }

                //vibration feedback
                Xamarin.Essentials.Vibration.Vibrate(TimeSpan.FromSeconds(.5));
                // Navigation happens last, after every ActiveCard field has been set, so the card
                // page sees the complete scan.
                await AppExtensions.PopToOrCreateAsync<AddEditCardPage>(useAnimation: false);

            });
        }

        void BtnTorch_Clicked(object sender, EventArgs e) =>
            zxing.IsTorchOn = !zxing.IsTorchOn;
    }
}
