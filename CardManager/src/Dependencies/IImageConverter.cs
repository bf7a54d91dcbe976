/*
 * Image byte helpers: turn an ImageSource into bytes asynchronously, then synchronously fix
 * orientation from a stream, resize, shrink while keeping aspect, or rotate by degrees, each
 * returning a byte array.
 */
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CardManager.Dependencies
{
    public interface IImageConverter
    {
        Task<byte[]> GetBytesFromImageSource(ImageSource image);
        byte[] ChangeOrientation(Stream rotatedImageStream);
        byte[] ResizeImage(byte[] imageData, float width, float height);
        byte[] ReduceImageSizeMaintainAspec(byte[] imageData, float width, float height);
        byte[] RotateImage(byte[] imageData, float degree);
    }
}
