// Stand-in for Xamarin.Forms.CommonCore (not served here; compiled into the app): extension methods,
// the animation helpers, and the sub-namespaces the app imports without using.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Xamarin.Forms.CommonCore
{
    public static class CoreExtensions
    {
        public static void AddChild(this Grid grid, View view, int row, int column = 0, int rowspan = 1, int columnspan = 1)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            Grid.SetRowSpan(view, rowspan);
            Grid.SetColumnSpan(view, columnspan);
            grid.Children.Add(view);
        }

        public static ObservableCollection<T> ToObservable<T>(this IEnumerable<T> items) => new ObservableCollection<T>(items);
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items) => new ObservableCollection<T>(items);

        /// <summary>The enum member named by the text (case ignored), else default(T).</summary>
        public static T ToEnum<T>(this string value) where T : struct =>
            Enum.TryParse(value, true, out T result) ? result : default;

        // Fluent forms for views built in code: each returns the view it was called on. A binding is
        // two-way unless the caller asks otherwise (the app passes OneWay for display-only ones).
        public static T SetBinding<T>(this T self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.TwoWay, IValueConverter converter = null, string stringFormat = null) where T : BindableObject
        {
            BindableObjectExtensions.SetBinding(self, targetProperty, path, mode, converter, stringFormat);
            return self;
        }

        public static T DynamicResource<T>(this T self, BindableProperty property, string key) where T : Element
        {
            self.SetDynamicResource(property, key);
            return self;
        }

        public static T Invoke<T>(this T self, Action<T> action)
        {
            action(self);
            return self;
        }

        public static void PopNonAwaited(this INavigation navigation, bool animated = true) => navigation.PopAsync(animated);
    }

    public abstract class AnimationBase : BindableObject
    {
        public static readonly BindableProperty TargetProperty = BindableProperty.Create(nameof(Target), typeof(VisualElement), typeof(AnimationBase), null);
        public static readonly BindableProperty DurationProperty = BindableProperty.Create(nameof(Duration), typeof(string), typeof(AnimationBase), "1000");

        public VisualElement Target { get => (VisualElement)GetValue(TargetProperty); set => SetValue(TargetProperty, value); }
        /// <summary>Milliseconds, as text.</summary>
        public string Duration { get => (string)GetValue(DurationProperty); set => SetValue(DurationProperty, value); }

        public Task Begin() => Target == null ? Task.CompletedTask : Animate(Target, Convert.ToUInt32(Duration));
        protected abstract Task Animate(VisualElement target, uint length);
    }

    public class CoreRotateToAnimation : AnimationBase
    {
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(CoreRotateToAnimation), 0d);
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }

        protected override Task Animate(VisualElement target, uint length) => target.RotateTo(Rotation, length);
    }
}

namespace Xamarin.Forms.CommonCore.Helpers { internal static class NamespaceOnly { } }
namespace Xamarin.Forms.CommonCore.ViewModels { internal static class NamespaceOnly { } }
namespace Xamarin.Forms.CommonCore.Pages { internal static class NamespaceOnly { } }
namespace Xamarin.Forms.CommonCore.Styles { internal static class NamespaceOnly { } }
