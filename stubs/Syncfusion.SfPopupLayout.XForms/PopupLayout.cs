// Stand-in for Syncfusion.SfPopupLayout.XForms (not served here): SfPopupLayout and its PopupView;
// only the members the app uses. Opening builds the popup's content from ContentTemplate; the open
// popups are listed, as a phone shows them over the page.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public class PopupView : ContentView
    {
        public static readonly BindableProperty HeaderTitleProperty = BindableProperty.Create(nameof(HeaderTitle), typeof(string), typeof(PopupView));
        public static readonly BindableProperty ShowFooterProperty = BindableProperty.Create(nameof(ShowFooter), typeof(bool), typeof(PopupView), true);
        public static readonly BindableProperty ShowCloseButtonProperty = BindableProperty.Create(nameof(ShowCloseButton), typeof(bool), typeof(PopupView), true);
        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(PopupView));

        public string HeaderTitle { get => (string)GetValue(HeaderTitleProperty); set => SetValue(HeaderTitleProperty, value); }
        public bool ShowFooter { get => (bool)GetValue(ShowFooterProperty); set => SetValue(ShowFooterProperty, value); }
        public bool ShowCloseButton { get => (bool)GetValue(ShowCloseButtonProperty); set => SetValue(ShowCloseButtonProperty, value); }
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }
    }

    public class SfPopupLayout : ContentView
    {
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopupLayout), false,
            propertyChanged: (b, o, n) => { if ((bool)n) ((SfPopupLayout)b).Open(); else Opened.Remove((SfPopupLayout)b); });

        public static readonly List<SfPopupLayout> Opened = new List<SfPopupLayout>();

        public SfPopupLayout()
        {
            PopupView = new PopupView { Parent = this };
        }

        public PopupView PopupView { get; }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

        /// <summary>
        /// isFullScreen is ignored; Show only sets IsOpen, so calling it on an already open popup
        /// changes nothing.
        /// </summary>
        public void Show(bool isFullScreen = false) => IsOpen = true;

        void Open()
        {
            // The template is built anew at each opening, replacing the earlier content; without a
            // template the old content stays.
            if (PopupView.ContentTemplate?.CreateContent() is View content) PopupView.Content = content;
            Opened.Add(this);
        }
    }
}
