// Stand-in for Plugin.Media (+ .Abstractions) (not served here): written from the app's callers.
// The camera returns only the file a test gave it (CrossMedia.SetNextPhoto), once, else a run's
// CARDMANAGER_PHOTO=<image file> (read at each capture); with no file given a capture ends as
// cancelled (null).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Medium }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public string Name { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path) => Path = path;
        public string Path { get; }
        public Stream GetStream() => File.OpenRead(Path);
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static string nextPhoto;

        public static IMedia Current { get; } = new Camera();

        /// <summary>Test: the file the next capture returns (null: none).</summary>
        public static void SetNextPhoto(string path) => nextPhoto = path;

        class Camera : IMedia
        {
            public Task<bool> Initialize() => Task.FromResult(true);
            public bool IsCameraAvailable => true;
            public bool IsTakePhotoSupported => true;
            public bool IsPickPhotoSupported => true;

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                var path = Interlocked.Exchange(ref nextPhoto, null) ?? Environment.GetEnvironmentVariable("CARDMANAGER_PHOTO");
                return Task.FromResult(string.IsNullOrEmpty(path) ? null : new MediaFile(path));
            }
        }
    }
}
