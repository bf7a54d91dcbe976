// Stand-in for Xamarin.CommunityToolkit (not served here): the Expander view, the 2020/toolkit xmlns,
// and the namespaces the app imports without using anything from them.
using System;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

namespace Xamarin.CommunityToolkit { internal static class NamespaceOnly { } }
namespace Xamarin.CommunityToolkit.Extensions { internal static class NamespaceOnly { } }
namespace Xamarin.CommunityToolkit.Helpers { internal static class NamespaceOnly { } }
namespace Xamarin.CommunityToolkit.Effects { internal static class NamespaceOnly { } }

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>A header that is always shown and a Content shown while IsExpanded; tapping the header toggles it and raises Tapped.</summary>
    public class Expander : ContentView
    {
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander), null);
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay);

        public event EventHandler Tapped;

        public View Header { get => (View)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }

        public Expander()
        {
            ControlTemplate = new ControlTemplate(() =>
            {
                var header = new ContentView();
                header.SetBinding(ContentView.ContentProperty, new Binding(nameof(Header), source: RelativeBindingSource.TemplatedParent));
                // The header binds to the expander's context, as the content does.
                header.SetBinding(BindingContextProperty, new Binding(nameof(BindingContext), source: RelativeBindingSource.TemplatedParent));
                header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnHeaderTapped) });
                var body = new ContentPresenter();
                body.SetBinding(IsVisibleProperty, new Binding(nameof(IsExpanded), source: RelativeBindingSource.TemplatedParent));
                return new StackLayout { Spacing = 0, Children = { header, body } };
            });
        }

        void OnHeaderTapped()
        {
            IsExpanded = !IsExpanded;
            Tapped?.Invoke(this, EventArgs.Empty);
        }
    }
}
