// Stand-in for Syncfusion.SfListView.XForms (not served here): SfListView (a CollectionView with
// the tap command, auto-fit and spacing settings the app sets), its DataSource and LayoutManager;
// only the members the app uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode { None, Height, DynamicHeight }
    public enum ScrollToPosition { MakeVisible, Start }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData) { ItemData = itemData; }
        public object ItemData { get; }
    }

    /// <summary>
    /// The auto-fit, scroll bar, selection colour, padding, spacing and focus border settings are
    /// only kept; the Forms CollectionView beneath applies none of them, unlike Syncfusion's
    /// SfListView.
    /// </summary>
    public class SfListView : CollectionView
    {
        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(SfListView));
        public static readonly BindableProperty AutoFitModeProperty = BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None);
        public static readonly BindableProperty IsScrollBarVisibleProperty = BindableProperty.Create(nameof(IsScrollBarVisible), typeof(bool), typeof(SfListView), true);
        public static readonly BindableProperty SelectionBackgroundColorProperty = BindableProperty.Create(nameof(SelectionBackgroundColor), typeof(Color), typeof(SfListView), Color.Default);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(SfListView), default(Thickness));
        public static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(nameof(ItemSpacing), typeof(Thickness), typeof(SfListView), default(Thickness));
        public static readonly BindableProperty FocusBorderThicknessProperty = BindableProperty.Create(nameof(FocusBorderThickness), typeof(Thickness), typeof(SfListView), default(Thickness));

        public SfListView()
        {
            DataSource = new Syncfusion.DataSource.DataSource { Source = ItemsSource };
            LayoutManager = new LayoutBase(this);
        }

        /// <summary>
        /// No touch raises this here, only RaiseItemTapped; Syncfusion's list raises it when an
        /// item is tapped.
        /// </summary>
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public ICommand TapCommand { get => (ICommand)GetValue(TapCommandProperty); set => SetValue(TapCommandProperty, value); }
        public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }
        public bool IsScrollBarVisible { get => (bool)GetValue(IsScrollBarVisibleProperty); set => SetValue(IsScrollBarVisibleProperty, value); }
        public Color SelectionBackgroundColor { get => (Color)GetValue(SelectionBackgroundColorProperty); set => SetValue(SelectionBackgroundColorProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public Thickness ItemSpacing { get => (Thickness)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
        public Thickness FocusBorderThickness { get => (Thickness)GetValue(FocusBorderThicknessProperty); set => SetValue(FocusBorderThicknessProperty, value); }

        public Syncfusion.DataSource.DataSource DataSource { get; }
        public LayoutBase LayoutManager { get; }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == ItemsSourceProperty.PropertyName) DataSource.Source = ItemsSource;
        }

        // A tap on an item, as a user's finger would give it (raised by a test or a run): ItemTapped, then TapCommand with the same args.
        public void RaiseItemTapped(object itemData)
        {
            var args = new ItemTappedEventArgs(itemData);
            ItemTapped?.Invoke(this, args);
            if (TapCommand?.CanExecute(args) == true) TapCommand.Execute(args);
        }
    }

    public class LayoutBase
    {
        readonly SfListView listView;
        internal LayoutBase(SfListView listView) { this.listView = listView; }

        // Index into DataSource.DisplayItems; handed to the Forms scroll request of the list.
        public void ScrollToRowIndex(int rowIndex, ScrollToPosition position, bool disableAnimation)
        {
            var items = listView.DataSource.DisplayItems;
            if (rowIndex < 0 || rowIndex >= items.Count) return;
            var to = position == ScrollToPosition.Start ? Xamarin.Forms.ScrollToPosition.Start : Xamarin.Forms.ScrollToPosition.MakeVisible;
            listView.ScrollTo(items[rowIndex], null, to, !disableAnimation);
        }
    }
}

namespace Syncfusion.DataSource
{
    // The list's items as shown: Source, less what the filter rejects; a changed Filter applies from its RefreshFilter on.
    public class DataSource
    {
        Predicate<object> applied;
        public IEnumerable Source { get; set; }
        public Predicate<object> Filter { get; set; }
        public void RefreshFilter() => applied = Filter;
        /// <summary>
        /// The filter narrows only this list: the CollectionView still shows every item of
        /// ItemsSource, whereas in Syncfusion's list a refreshed filter hides rejected items from
        /// view.
        /// </summary>
        public IList<object> DisplayItems => (Source?.Cast<object>() ?? Enumerable.Empty<object>()).Where(o => applied == null || applied(o)).ToList();
    }
}
