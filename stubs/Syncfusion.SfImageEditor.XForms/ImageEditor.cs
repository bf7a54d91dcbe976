// Stand-in for Syncfusion.SfImageEditor.XForms (not served here): SfImageEditor loads its Source and
// rotates, crops and saves the picture for real (SixLabors.ImageSharp); only the members the app uses.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using Xamarin.Forms;
using Picture = SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32>;
using Rectangle = Xamarin.Forms.Rectangle;
using Size = Xamarin.Forms.Size;

namespace Syncfusion.SfImageEditor.XForms
{
    public class ImageLoadedEventArgs : EventArgs { }

    public class ImageSavingEventArgs : EventArgs
    {
        public ImageSavingEventArgs(Stream stream) { Stream = stream; }
        public bool Cancel { get; set; }
        public Stream Stream { get; }
    }

    public class ToolbarSettings : BindableObject
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(ToolbarSettings), true);
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
    }

    /// <summary>
    /// Nothing draws this view, so neither the picture nor a toolbar appears on screen, and
    /// ToolbarSettings.IsVisible is only kept; Syncfusion's editor shows both.
    /// </summary>
    public class SfImageEditor : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor),
            propertyChanged: (b, o, n) => ((SfImageEditor)b).Load((ImageSource)n));

        Task<Picture> loading;
        Picture picture;
        bool cropping;
        Rectangle cropRect;

        public event EventHandler<ImageLoadedEventArgs> ImageLoaded;
        public event EventHandler<ImageSavingEventArgs> ImageSaving;

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public ToolbarSettings ToolbarSettings { get; } = new ToolbarSettings();

        // The picture fitted (aspect kept) and centred in the view; its pixel size while the view has no size.
        public Rectangle ActualImageRenderedBounds
        {
            get
            {
                var p = Picture;
                if (p == null) return Rectangle.Zero;
                if (Width <= 0 || Height <= 0) return new Rectangle(0, 0, p.Width, p.Height);
                double s = Math.Min(Width / p.Width, Height / p.Height), w = p.Width * s, h = p.Height * s;
                return new Rectangle((Width - w) / 2, (Height - h) / 2, w, h);
            }
        }

        Picture Picture
        {
            get
            {
                if (picture == null && loading != null) picture = loading.GetAwaiter().GetResult();
                return picture;
            }
        }

        void Load(ImageSource source)
        {
            picture?.Dispose();
            picture = null;
            cropping = false;
            loading = source == null ? null : Task.Run(async () =>
            {
                using (var s = await OpenAsync(source).ConfigureAwait(false))
                    try { return s == null ? null : SixLabors.ImageSharp.Image.Load<Rgba32>(s); }
                    catch (ImageFormatException) { return null; }
            });
            loading?.ContinueWith(t => { if (t.Status == TaskStatus.RanToCompletion && t.Result != null) Device.BeginInvokeOnMainThread(() => ImageLoaded?.Invoke(this, new ImageLoadedEventArgs())); });
        }

        static async Task<Stream> OpenAsync(ImageSource source)
        {
            switch (source)
            {
                case StreamImageSource ss: return ss.Stream == null ? null : await ss.Stream(CancellationToken.None).ConfigureAwait(false);
                case FileImageSource fs: return File.Exists(fs.File) ? File.OpenRead(fs.File) : null;
                default: return null;
            }
        }

        public void Rotate() => Picture?.Mutate(x => x.Rotate(RotateMode.Rotate90));

        public void ToggleCropping() => ToggleCropping(new Rectangle(0, 0, 100, 100));

        // Switches crop mode; the rectangle is in percent of the picture (x, y, width, height).
        public void ToggleCropping(Rectangle rect)
        {
            // No crop frame is drawn here for a user to drag, as there is in Syncfusion's editor;
            // Crop uses the rectangle exactly as given.
            cropping = !cropping;
            cropRect = rect;
        }

        public void Crop()
        {
            var p = Picture;
            if (!cropping || p == null) return;
            cropping = false;
            int x = Clamp(cropRect.X * p.Width / 100, 0, p.Width - 1), y = Clamp(cropRect.Y * p.Height / 100, 0, p.Height - 1);
            int w = Clamp(cropRect.Width * p.Width / 100, 1, p.Width - x), h = Clamp(cropRect.Height * p.Height / 100, 1, p.Height - y);
            p.Mutate(c => c.Crop(new SixLabors.ImageSharp.Rectangle(x, y, w, h)));
        }

        // Encodes the picture (resized to size when it has one) as ".png" or JPEG and hands the stream to ImageSaving.
        public void Save(string format, Size size)
        {
            var p = Picture;
            if (p == null) return;
            var stream = new MemoryStream();
            using (var copy = p.Clone())
            {
                if (size.Width >= 1 && size.Height >= 1)
                    copy.Mutate(c => c.Resize((int)Math.Round(size.Width), (int)Math.Round(size.Height)));
                if (string.Equals(format, ".png", StringComparison.OrdinalIgnoreCase)) copy.Save(stream, new PngEncoder());
                else copy.Save(stream, new JpegEncoder());
            }
            stream.Position = 0;
            // Cancel is not read after this call and nothing is written anywhere else;
            // Syncfusion's editor also stores the picture itself unless a handler sets Cancel.
            ImageSaving?.Invoke(this, new ImageSavingEventArgs(stream));
        }

        static int Clamp(double v, int min, int max) => (int)Math.Max(min, Math.Min(max, Math.Round(v)));
    }
}
