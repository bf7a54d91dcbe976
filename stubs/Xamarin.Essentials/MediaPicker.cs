// Stand-in for Xamarin.Essentials MediaPicker: no camera or gallery here, so it returns only the
// photo file a test gave it (CapturePhotoFile, PickPhotoFile), else a run's CARDMANAGER_PHOTO=<image
// file> (read at each call); otherwise null, as on cancel.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class MediaPicker
    {
        public static string CapturePhotoFile { get; set; }
        public static string PickPhotoFile { get; set; }

        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Answer(CapturePhotoFile);

        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Answer(PickPhotoFile);

        static Task<FileResult> Answer(string file)
        {
            var path = file ?? Environment.GetEnvironmentVariable("CARDMANAGER_PHOTO");
            return Task.FromResult(string.IsNullOrEmpty(path) ? null : new FileResult(path));
        }
    }
}
