/*
 * Supplies photos as byte arrays, from the camera through Plugin.Media or from the gallery through
 * Xamarin.Essentials MediaPicker, via one lazily created shared instance. TakePhotoAsync and
 * PickPhotoAsync delegate to the private Plugin.Media-based paths. These check device support,
 * then ask SystemServices for camera and, on Android only, storage permission before opening the
 * camera or picker. Each path returns null when a support or permission check fails or an
 * exception is caught, so callers must treat null as no photo. ImageStreamFromFileResult turns a
 * MediaPicker FileResult into a readable stream.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CardManager.Extensions;
using CardManager.Standard.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CardManager.Services
{
	public  class MediaServices
	{
        static readonly Lazy<MediaServices> lazy = new Lazy<MediaServices>(() => new MediaServices());

        public static MediaServices Instance => lazy.Value;
        public async Task<byte[]> TakePhotoAsync()
        {
            return await TakePhotoXamMediaAsync();
        }

        public async Task<byte[]> PickPhotoAsync()
        {
            return await PickPhotoXamMediaAsync();
        }


        private async Task<byte[]> TakePhotoXamMediaAsync()
        {
            try
            {
                // Initialize must finish before the availability and support flags below are read.
                await Plugin.Media.CrossMedia.Current.Initialize(); 
                if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable || !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
                {
                    // AppResources.Camera fills the placeholder in both the body and the title
                    // format strings.
                    UserDialogs.Instance.Alert(string.Format(AppResources.UnableToAccessBody, AppResources.Camera),
                                               string.Format(AppResources.UnableToAccessTitle, AppResources.Camera));
                    return null;
                }

                // A denied permission ends with null and no alert here, unlike the support check
                // above.
                if (!await SystemServices.IsCameraPermissionGranted())
                {
                    return null;
                }

                if (Device.RuntimePlatform == Device.Android)
                {
                    if (!await SystemServices.IsStorageWritePermissionGranted())
                    {
                        return null;
                    }
                }
                // Medium size asks the plugin to scale the photo down. The fixed name "temp.jpg"
                // gives every capture the same file name.
                var photo = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions { PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium, Name = "temp.jpg" });
                // When the user cancels, photo is null and the null-conditional calls make the
                // result null.
                return photo?.GetStream()?.ToByteArray(); ;
            }
            catch (Exception ex)
            {
                // The alert is posted to the main thread from the catch block.
                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.Alert(string.Format(AppResources.UnableToAccessBody, AppResources.Camera),
                                               string.Format(AppResources.UnableToAccessTitle, AppResources.Camera));
                });
                Console.WriteLine("CapturePhotoAsync THREW: " + ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Essentials-based capture checks only storage write permission, on every platform, and
        /// shows fixed English text on failure instead of resource strings.
        /// </summary>
        private async Task<byte[]> TakePhotoEssentialsAsync()
        {
            try
            {
                if (!await SystemServices.IsStorageWritePermissionGranted())
                {
                    return null;
                }
                var photo = await MediaPicker.CapturePhotoAsync();
                return (await ImageStreamFromFileResult(photo)).ToByteArray();
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.Alert("The camera is unable to take a photo.", "Camera unavailable");
                });
                Console.WriteLine("CapturePhotoAsync THREW: " + ex.Message);
                return null;
            }
        }

        private async Task<byte[]> PickPhotoXamMediaAsync()
        {
            try
            {
                // Support is checked through Plugin.Media, but the pick itself uses MediaPicker.
                // The alert reuses the camera wording.
                if (!Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
                {
                    UserDialogs.Instance.Alert(string.Format(AppResources.UnableToAccessBody, AppResources.Camera),
                                               string.Format(AppResources.UnableToAccessTitle, AppResources.Camera));
                    return null; 
                }

                if (Device.RuntimePlatform == Device.Android)
                {
                    if (!await SystemServices.IsStorageReadPermissionGranted())
                    {
                        return null;
                    }
                }
                var photo = await MediaPicker.PickPhotoAsync(new MediaPickerOptions
                {
                    Title = AppResources.PickPhoto
                });
              
                return (await ImageStreamFromFileResult(photo)).ToByteArray();
            }
            catch (Exception ex)
            {
                // Failures are only logged through DebugIt; no alert is shown, unlike the camera
                // path.
                ex.Message.DebugIt();
                return null;
            }
        }

        /// <summary>
        /// Same steps as PickPhotoXamMediaAsync, minus the Plugin.Media support check, and with a
        /// fixed English picker title.
        /// </summary>
        public async Task<byte[]> PickPhotoEssentialsAsync()
        {
            try
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    if (!await SystemServices.IsStorageReadPermissionGranted())
                    {
                        return null;
                    }
                }
                var photo = await MediaPicker.PickPhotoAsync(new MediaPickerOptions
                {
                    Title = "Please pick a photo"
                });

                return (await ImageStreamFromFileResult(photo)).ToByteArray();
            }
            catch (Exception ex)
            {
                ex.Message.DebugIt();
                return null;
            }
        }
           


        /// <summary>
        /// Yields null when no file was chosen; callers pass that null straight to ToByteArray.
        /// </summary>
        async Task<Stream> ImageStreamFromFileResult(FileResult photo)
        {
            if (photo != null)
            {
                return await photo.OpenReadAsync();
            }
            return null;
        }

        /// <summary>
        /// Writes the stream from its current position to a file under AppDataDirectory and returns
        /// the full path. The using block closes the file when the method returns.
        /// </summary>
        async Task<string> SavePhotoStreamToAppDirectory(Stream photo, string fileName)
        {
            var newFile = Path.Combine(FileSystem.AppDataDirectory, fileName);
         
            using (var fileStream = File.OpenWrite(newFile))
            {
                await photo.CopyToAsync(fileStream);
                return newFile;
            }
        }

      
    }
}
