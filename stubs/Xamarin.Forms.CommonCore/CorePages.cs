// Stand-in for Xamarin.Forms.CommonCore (not served here; compiled into the app): the page bases.
// A page's VM is the one view model of its type from CoreDependencyService and is its BindingContext.
using System;
using System.Globalization;

namespace Xamarin.Forms.CommonCore
{
    public class CorePage<T> : ContentPage where T : CoreViewModel, new()
    {
        public T VM { get; }
        public bool NeedOverrideSoftBackButton { get; set; }

        public CorePage()
        {
            VM = CoreDependencyService.GetViewModel<T>();
            BindingContext = VM;
        }

        /// <summary>Stops every running animation on the page and its children.</summary>
        public void RemoveAnimations() => CancelAll(this);

        static void CancelAll(Element e)
        {
            if (e is VisualElement v) v.CancelAnimations();
            foreach (var child in ((IElementController)e).LogicalChildren) CancelAll(child);
        }
    }

    /// <summary>A page whose content sits under a loading overlay shown while VM.IsLoadingOverlay.</summary>
    public class CoreAbsoluteLayoutPage<T> : CorePage<T> where T : CoreViewModel, new()
    {
        public CoreAbsoluteLayoutPage()
        {
            ControlTemplate = new ControlTemplate(() =>
            {
                var content = new ContentPresenter();
                var dim = new BoxView();
                dim.SetBinding(BoxView.ColorProperty, new Binding(nameof(CoreViewModel.LoadingOverlayColor), source: VM));
                dim.SetBinding(OpacityProperty, new Binding(nameof(CoreViewModel.LoadingOverlayOpacity), source: VM));
                var spinner = new ActivityIndicator();
                spinner.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(CoreViewModel.IsLoadingOverlay), source: VM));
                spinner.SetBinding(ActivityIndicator.ColorProperty, new Binding(nameof(CoreViewModel.LoadingOverlayIsDarkSpinner), source: VM, converter: new SpinnerColor()));
                var label = new Label { TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center };
                label.SetBinding(Label.TextProperty, new Binding(nameof(CoreViewModel.LoadingMessageOverlay), source: VM));
                var overlay = new Grid { Children = { dim, new StackLayout { VerticalOptions = LayoutOptions.Center, Children = { spinner, label } } } };
                overlay.SetBinding(IsVisibleProperty, new Binding(nameof(CoreViewModel.IsLoadingOverlay), source: VM));
                var root = new AbsoluteLayout { Children = { content, overlay } };
                foreach (var c in root.Children)
                {
                    AbsoluteLayout.SetLayoutBounds(c, new Rectangle(0, 0, 1, 1));
                    AbsoluteLayout.SetLayoutFlags(c, AbsoluteLayoutFlags.All);
                }
                return root;
            });
        }

        class SpinnerColor : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is true ? Color.Black : Color.White;
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }
    }

    /// <summary>A page laid out under the status bar (no iOS safe-area inset).</summary>
    public class CorePageNoSafeArea<T> : CorePage<T> where T : CoreViewModel, new()
    {
    }
}
