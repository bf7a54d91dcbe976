// Stand-in for FFImageLoading.Forms (+ FFImageLoading.Work, FFImageLoading.Transformations; not served here):
// CachedImage is a plain Xamarin.Forms Image with the caching/downsampling settings kept as bindable
// properties; the transformations only carry their parameters.
using System.Collections.Generic;
using Xamarin.Forms;
using FFImageLoading.Work;

namespace FFImageLoading.Work
{
    public interface ITransformation { }
}

namespace FFImageLoading.Transformations
{
    public class RoundedTransformation : ITransformation
    {
        public RoundedTransformation(double radius) => Radius = radius;
        public double Radius { get; }
    }

    public class RotateTransformation : ITransformation
    {
        public RotateTransformation(double degrees) => Degrees = degrees;
        public double Degrees { get; }
    }
}

namespace FFImageLoading.Forms
{
    /// <summary>
    /// Nothing is cached, downsampled, retried or transformed here, and ErrorPlaceholder is never
    /// shown, since this stub draws like a plain Image; FFImageLoading applies these settings when
    /// it loads.
    /// </summary>
    public class CachedImage : Image
    {
        public static readonly BindableProperty TransformationsProperty = BindableProperty.Create(nameof(Transformations), typeof(List<ITransformation>), typeof(CachedImage), null);
        public static readonly BindableProperty DownsampleHeightProperty = BindableProperty.Create(nameof(DownsampleHeight), typeof(double), typeof(CachedImage), 0d);
        public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);
        public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage), null);
        public static readonly BindableProperty RetryCountProperty = BindableProperty.Create(nameof(RetryCount), typeof(int), typeof(CachedImage), 3);
        public static readonly BindableProperty RetryDelayProperty = BindableProperty.Create(nameof(RetryDelay), typeof(int), typeof(CachedImage), 250);

        public List<ITransformation> Transformations { get => (List<ITransformation>)GetValue(TransformationsProperty); set => SetValue(TransformationsProperty, value); }
        public double DownsampleHeight { get => (double)GetValue(DownsampleHeightProperty); set => SetValue(DownsampleHeightProperty, value); }
        public bool DownsampleToViewSize { get => (bool)GetValue(DownsampleToViewSizeProperty); set => SetValue(DownsampleToViewSizeProperty, value); }
        public ImageSource ErrorPlaceholder { get => (ImageSource)GetValue(ErrorPlaceholderProperty); set => SetValue(ErrorPlaceholderProperty, value); }
        public int RetryCount { get => (int)GetValue(RetryCountProperty); set => SetValue(RetryCountProperty, value); }
        public int RetryDelay { get => (int)GetValue(RetryDelayProperty); set => SetValue(RetryDelayProperty, value); }
    }
}
