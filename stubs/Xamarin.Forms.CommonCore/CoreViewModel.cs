// Stand-in for Xamarin.Forms.CommonCore (not served here; compiled into the app): the library half of
// CoreViewModel. The app adds its own members in its partial CoreViewModel.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace Xamarin.Forms.CommonCore
{
    public partial class CoreViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>Raised with the new value whenever ShowMiniSpinner changes.</summary>
        public event Action<bool> OnMiniSpinnerIsVisible;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>Hook for messages sent from a view; nothing here sends any.</summary>
        public virtual void OnViewMessageReceived(string key, object obj) { }

        bool SetCoreValue<TValue>(ref TValue field, TValue value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<TValue>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(name);
            return true;
        }

        bool isLoadingOverlay;
        public bool IsLoadingOverlay { get => isLoadingOverlay; set => SetCoreValue(ref isLoadingOverlay, value); }
        string loadingMessageOverlay;
        public string LoadingMessageOverlay { get => loadingMessageOverlay; set => SetCoreValue(ref loadingMessageOverlay, value); }
        Color loadingOverlayColor = Color.Black;
        public Color LoadingOverlayColor { get => loadingOverlayColor; set => SetCoreValue(ref loadingOverlayColor, value); }
        double loadingOverlayOpacity = 0.6;
        public double LoadingOverlayOpacity { get => loadingOverlayOpacity; set => SetCoreValue(ref loadingOverlayOpacity, value); }
        bool loadingOverlayIsDarkSpinner;
        public bool LoadingOverlayIsDarkSpinner { get => loadingOverlayIsDarkSpinner; set => SetCoreValue(ref loadingOverlayIsDarkSpinner, value); }
        bool shouldOverrideLoadingColor;
        public bool ShouldOverrideLoadingColor { get => shouldOverrideLoadingColor; set => SetCoreValue(ref shouldOverrideLoadingColor, value); }

        bool showMiniSpinner;
        public bool ShowMiniSpinner
        {
            get => showMiniSpinner;
            set { if (SetCoreValue(ref showMiniSpinner, value)) OnMiniSpinnerIsVisible?.Invoke(value); }
        }
        string miniSpinnerText;
        public string MiniSpinnerText { get => miniSpinnerText; set => SetCoreValue(ref miniSpinnerText, value); }

        /// <summary>An alert through Acr.UserDialogs (so the dialog answer queue answers it).</summary>
        public void ShowMessage(string title, string message) => UserDialogs.Instance.Alert(message, title);

        public Task<bool> ConfirmAsync(string message, string title, string okText, string cancelText) =>
            UserDialogs.Instance.ConfirmAsync(message, title, okText, cancelText);
    }
}
