/*
 * Sets up a XAML-defined view and gives its root stack a dark, partly see-through background.
 */
using System;
using Xamarin.Forms;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.ListView.XForms;
using PCLStorage;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace CardManager.Views.Purchases.Controls
{
    public partial class ReminderNotificationRequest : ContentView
    {
        public Action callBack;

        public ReminderNotificationRequest()
        {
            InitializeComponent();

            // This must follow InitializeComponent, which creates mainStack; an alpha of 200 out
            // of 255 leaves it partly transparent.
            mainStack.BackgroundColor = Color.FromRgba(25, 25, 25, 200);

        }
    }
}
