/*
 * A reusable timeline entry view that exposes an icon, a header and a subheader as bindable string
 * properties, each defaulting to an empty string, for its XAML layout to display. Each property's
 * wrapper reads through GetValue and writes through SetValue on the shared bindable store.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CardManager.Views.Purchases.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimelineItem : ContentView
    {
        /// <summary>
        /// Backs TimelineIcon; one-way by default, so a bound source pushes values into the view
        /// but not back.
        /// </summary>
        public static readonly BindableProperty TimelineIconProperty = BindableProperty.Create(
       "TimelineIcon",
       typeof(string),
       typeof(TimelineItem),
       string.Empty,
       BindingMode.OneWay);
        public string TimelineIcon
        {
            get => (string)GetValue(TimelineIconProperty);
            set
            {
                // The static string.Equals compares ordinally and accepts nulls, so assigning null
                // when the value is already null returns early.
                if (string.Equals(TimelineIcon, value))
                    return;

                SetValue(TimelineIconProperty, value);
                OnPropertyChanged(nameof(TimelineIcon));
            }
        }
        public static readonly BindableProperty TimelineHeaderProperty = BindableProperty.Create(
       "TimelineHeader",
       typeof(string),
       typeof(TimelineItem),
       string.Empty,
       BindingMode.OneWay);
        public string TimelineHeader
        {
            get => (string)GetValue(TimelineHeaderProperty);
            set
            {
                if (string.Equals(TimelineHeader, value))
                    return;

                SetValue(TimelineHeaderProperty, value);
                OnPropertyChanged(nameof(TimelineHeader));
            }
        }
        /// <summary>
        /// Same pattern as the header, kept separate so the subheader can bind to its own source.
        /// </summary>
        public static readonly BindableProperty TimelineSubHeaderProperty = BindableProperty.Create(
       "TimelineSubHeader",
       typeof(string),
       typeof(TimelineItem),
       string.Empty,
       BindingMode.OneWay);
        public string TimelineSubHeader
        {
            get => (string)GetValue(TimelineSubHeaderProperty);
            set
            {
                if (string.Equals(TimelineSubHeader, value))
                    return;

                SetValue(TimelineSubHeaderProperty, value);
                OnPropertyChanged(nameof(TimelineSubHeader));
            }
        }
        public TimelineItem()
        {
            // Loads the compiled XAML layout.
            InitializeComponent();
        }
    }
}
