// Stand-in for Syncfusion.Core.XForms (not served here): SfTextInputLayout, SfEffectsView and the
// OnPlatformOrientationDoubleValue markup extension; only the members the app uses.
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ContainerType { Filled }

    // The input view (Entry, picker, ...) is the layout's content, so it joins the tree and inherits the binding context.
    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty InputViewProperty = BindableProperty.Create(nameof(InputView), typeof(View), typeof(SfTextInputLayout),
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).Content = (View)n);
        /// <summary>
        /// Hint, helper text, error text and HasError are kept but never drawn here, whereas
        /// Syncfusion's layout shows them around the input view.
        /// </summary>
        public static readonly BindableProperty HintProperty = BindableProperty.Create(nameof(Hint), typeof(string), typeof(SfTextInputLayout));
        public static readonly BindableProperty HelperTextProperty = BindableProperty.Create(nameof(HelperText), typeof(string), typeof(SfTextInputLayout));
        public static readonly BindableProperty ErrorTextProperty = BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(SfTextInputLayout));
        public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(nameof(HasError), typeof(bool), typeof(SfTextInputLayout), false);
        public static readonly BindableProperty CharMaxLengthProperty = BindableProperty.Create(nameof(CharMaxLength), typeof(int), typeof(SfTextInputLayout), int.MaxValue);
        public static readonly BindableProperty ContainerTypeProperty = BindableProperty.Create(nameof(ContainerType), typeof(ContainerType), typeof(SfTextInputLayout), ContainerType.Filled);
        public static readonly BindableProperty ContainerBackgroundColorProperty = BindableProperty.Create(nameof(ContainerBackgroundColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);

        public View InputView { get => (View)GetValue(InputViewProperty); set => SetValue(InputViewProperty, value); }
        public string Hint { get => (string)GetValue(HintProperty); set => SetValue(HintProperty, value); }
        public string HelperText { get => (string)GetValue(HelperTextProperty); set => SetValue(HelperTextProperty, value); }
        public string ErrorText { get => (string)GetValue(ErrorTextProperty); set => SetValue(ErrorTextProperty, value); }
        public bool HasError { get => (bool)GetValue(HasErrorProperty); set => SetValue(HasErrorProperty, value); }
        public int CharMaxLength { get => (int)GetValue(CharMaxLengthProperty); set => SetValue(CharMaxLengthProperty, value); }
        public ContainerType ContainerType { get => (ContainerType)GetValue(ContainerTypeProperty); set => SetValue(ContainerTypeProperty, value); }
        public Color ContainerBackgroundColor { get => (Color)GetValue(ContainerBackgroundColorProperty); set => SetValue(ContainerBackgroundColorProperty, value); }
    }
}

namespace Syncfusion.XForms.EffectsView
{
    public enum SfEffects { None, Scale }

    public class SfEffectsView : ContentView
    {
        /// <summary>
        /// Kept only: a touch gives no scale effect here, unlike Syncfusion's SfEffectsView.
        /// </summary>
        public static readonly BindableProperty TouchDownEffectsProperty = BindableProperty.Create(nameof(TouchDownEffects), typeof(SfEffects), typeof(SfEffectsView), SfEffects.None);
        public SfEffects TouchDownEffects { get => (SfEffects)GetValue(TouchDownEffectsProperty); set => SetValue(TouchDownEffectsProperty, value); }
    }
}

namespace Syncfusion.XForms.Core
{
    // Picks the value for the running platform and orientation (landscape when the main page is wider than tall); Default otherwise.
    public class OnPlatformOrientationDoubleValue : IMarkupExtension<double>
    {
        public double Default { get; set; }
        public double AndroidPhonePortrait { get; set; } = double.NaN;
        public double AndroidPhoneLandscape { get; set; } = double.NaN;
        public double iOSPhonePortrait { get; set; } = double.NaN;
        public double iOSPhoneLandscape { get; set; } = double.NaN;

        public double ProvideValue(IServiceProvider serviceProvider)
        {
            if (Device.Idiom != TargetIdiom.Phone) return Default;
            var page = Application.Current?.MainPage;
            bool landscape = page != null && page.Width > page.Height && page.Height > 0;
            double v = Device.RuntimePlatform == Device.Android ? (landscape ? AndroidPhoneLandscape : AndroidPhonePortrait)
                     : Device.RuntimePlatform == Device.iOS ? (landscape ? iOSPhoneLandscape : iOSPhonePortrait) : double.NaN;
            return double.IsNaN(v) ? Default : v;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
