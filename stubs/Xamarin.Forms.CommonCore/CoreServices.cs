// Stand-in for Xamarin.Forms.CommonCore (not served here; compiled into the app): the view-model
// registry, the screen size setting, CoreCommand and CoreButton.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace Xamarin.Forms.CommonCore
{
    public static class CoreDependencyService
    {
        static readonly Dictionary<Type, CoreViewModel> viewModels = new Dictionary<Type, CoreViewModel>();

        /// <summary>The one view model of type T; created on first use unless createIfNotFound is false (then null).</summary>
        public static T GetViewModel<T>(bool createIfNotFound = true) where T : CoreViewModel, new()
        {
            lock (viewModels)
            {
                if (viewModels.TryGetValue(typeof(T), out var vm)) return (T)vm;
                if (!createIfNotFound) return null;
                var created = new T();
                viewModels[typeof(T)] = created;
                return created;
            }
        }
    }

    public static class CoreSettings
    {
        public static Size ScreenSize { get; set; }
    }

    public class CoreCommand : ICommand
    {
        readonly Action<object> execute;
        readonly Func<bool> canExecute;

        /// <summary>When notifier is given, CanExecuteChanged is raised on each of its property changes.</summary>
        public CoreCommand(Action<object> execute, Func<bool> canExecute = null, INotifyPropertyChanged notifier = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
            if (notifier != null) notifier.PropertyChanged += (s, e) => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => canExecute?.Invoke() ?? true;
        public void Execute(object parameter) => execute?.Invoke(parameter);
    }

    /// <summary>A Button with the gradient and corner settings the app's styles set (no renderer draws them here).</summary>
    public class CoreButton : Button
    {
        public static readonly BindableProperty CoreCornerRadiusProperty = BindableProperty.Create(nameof(CoreCornerRadius), typeof(float), typeof(CoreButton), 0f);
        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(nameof(StartColor), typeof(Color), typeof(CoreButton), Color.Default);
        public static readonly BindableProperty EndColorProperty = BindableProperty.Create(nameof(EndColor), typeof(Color), typeof(CoreButton), Color.Default);
        public static readonly BindableProperty DisabledTextColorProperty = BindableProperty.Create(nameof(DisabledTextColor), typeof(Color), typeof(CoreButton), Color.Default);

        public float CoreCornerRadius { get => (float)GetValue(CoreCornerRadiusProperty); set => SetValue(CoreCornerRadiusProperty, value); }
        public Color StartColor { get => (Color)GetValue(StartColorProperty); set => SetValue(StartColorProperty, value); }
        public Color EndColor { get => (Color)GetValue(EndColorProperty); set => SetValue(EndColorProperty, value); }
        public Color DisabledTextColor { get => (Color)GetValue(DisabledTextColorProperty); set => SetValue(DisabledTextColorProperty, value); }
    }
}

namespace Xamarin.Forms.CommonCore
{
    /// <summary>A platform's loading overlay, fetched through DependencyService (a platform may register none).</summary>
    public interface IOverlayDependency
    {
        void HideOverlay();
    }
}
