// Stand-in for Xamarin.Essentials MediaPicker: no camera or gallery here, so it returns only the
// photo file a test or run gave it (CapturePhotoFile, PickPhotoFile); otherwise null, as on cancel.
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

        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) =>
            Task.FromResult(CapturePhotoFile == null ? null : new FileResult(CapturePhotoFile));

        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) =>
            Task.FromResult(PickPhotoFile == null ? null : new FileResult(PickPhotoFile));
    }
}
