// The user's input at the start: each line acts on the page shown through the members a renderer
// uses (no view model is called) and prints what it did. See README, "Start".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CardManager.Headless
{
    public static class UserInput
    {
        public static async Task HandleAsync(Application app, string line)
        {
            line = line.Trim();
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var arg = space < 0 ? "" : line.Substring(space + 1).Trim();
            var page = HeadlessPlatform.CurrentPage(app);
            switch (verb)
            {
                case "answer": Dialogs.Enqueue(arg); break;
                case "show": Console.WriteLine(HeadlessPlatform.Describe(page)); break;
                case "tap": Console.WriteLine(Tap(page, arg)); break;
                case "type": Console.WriteLine(Type(page, arg)); break;
                case "item": Console.WriteLine(Item(page, arg)); break;
                case "pick": Console.WriteLine(Pick(page, arg)); break;
                case "flyout": Console.WriteLine(Flyout(app, arg)); break;
                case "tab": Console.WriteLine(Tab(app, arg)); break;
                case "back": Console.WriteLine(await BackAsync(app)); break;
                case "refresh": Console.WriteLine(Refresh(page)); break;
                case "scan": Console.WriteLine(Scan(page, arg)); break;
                case "": break;
                default: Console.WriteLine($"unknown line: {line} (answer, show, tap, type, item, pick, flyout, tab, back, refresh, scan)"); break;
            }
        }

        static string Tap(Page page, string text)
        {
            // An icon-only item without x:Name goes by its place, as show prints it (toolbar#2).
            foreach (var item in page.ToolbarItems.ToList())
                if (item.IsEnabled && (item.Text == text || item.StyleId == text || ToolbarHandle(page, item) == text))
                {
                    ((IMenuItemController)item).Activate();
                    return $"tapped toolbar item: {text}";
                }
            // The page's own controls, then those of the shown lists' items.
            var shown = Shown(page).ToList();
            var items = ItemViews(page).ToList();
            var all = shown.Concat(items).ToList();
            return TapIn(page, shown, all, text) ?? TapIn(page, items, all, text) ?? $"nothing to tap: {text}";
        }

        internal static string ToolbarHandle(Page page, ToolbarItem item) => item.StyleId ?? $"toolbar#{page.ToolbarItems.IndexOf(item) + 1}";

        /// <summary>An ImageButton's handle: its x:Name or AutomationId, else ImageButton#n, the n-th such unnamed one among the page's and then its lists' items' elements.</summary>
        internal static string Handle(ImageButton b, List<Element> among) =>
            b.StyleId ?? b.AutomationId ?? $"{nameof(ImageButton)}#{among.OfType<ImageButton>().Where(Unnamed).ToList().IndexOf(b) + 1}";

        /// <summary>The caption beside a check box: the first label beside it.</summary>
        internal static string Caption(CheckBox box) => ((box.Parent as Layout)?.Children.OfType<Label>().FirstOrDefault()?.Text ?? "").Trim();

        internal static bool Unnamed(ImageButton b) => b.StyleId == null && b.AutomationId == null;

        static string TapIn(Page page, List<Element> shown, List<Element> all, string text)
        {
            // `ImageButton` names the first unnamed one.
            var handle = text == nameof(ImageButton) ? nameof(ImageButton) + "#1" : text;
            foreach (var element in shown)
                switch (element)
                {
                    case Button b when b.IsEnabled && (b.Text == text || b.StyleId == text):
                        ((IButtonController)b).SendClicked();
                        return $"tapped button: {text}";
                    case ImageButton ib when ib.IsEnabled && Handle(ib, all) == handle:
                        ((IButtonController)ib).SendClicked();
                        return $"tapped image button: {text}";
                    case RadioButton rb when rb.IsEnabled && ((rb.Content as string)?.Trim() == text || rb.StyleId == text):
                        ((IElementController)rb).SetValueFromRenderer(RadioButton.IsCheckedProperty, true);
                        return $"checked: {text}";
                    case CheckBox cb when cb.IsEnabled && (cb.StyleId == text || Caption(cb) == text):
                        ((IElementController)cb).SetValueFromRenderer(CheckBox.IsCheckedProperty, !cb.IsChecked);
                        return $"{(cb.IsChecked ? "checked" : "unchecked")}: {text}";
                    case MenuItem m when m.IsEnabled && (m.Text == text || m.StyleId == text):
                        ((IMenuItemController)m).Activate();
                        return $"tapped menu item: {text}";
                }
            // A label's text matches trimmed (a line can't end in a space).
            foreach (var label in shown.OfType<Label>())
            {
                var span = label.FormattedText?.Spans.FirstOrDefault(s => s.Text?.Trim() == text && TapOf(s) != null);
                if (span != null)
                {
                    TapOf(span).SendTapped(label);
                    return $"tapped text: {text}";
                }
                if (label.Text?.Trim() != text && label.FormattedText?.ToString().Trim() != text && label.FormattedText?.Spans.Any(s => s.Text?.Trim() == text) != true) continue;
                if (TapUp(page, label)) return $"tapped text: {text}";
                // A caption over a row that carries the tap (the row shows only a value).
                if ((label.Parent as Layout)?.Children.SkipWhile(c => c != label).Skip(1).OfType<View>().FirstOrDefault(c => TapOf(c) != null) is View row)
                {
                    TapOf(row).SendTapped(row);
                    return $"tapped text: {text}";
                }
            }
            // Any view by x:Name or AutomationId (an image that shows no text).
            foreach (var view in shown.OfType<View>().Where(v => v.StyleId == text || v.AutomationId == text))
                if (TapUp(page, view)) return $"tapped: {text}";
            return null;
        }

        // A tap on the view: the nearest of it and its ancestors that carries a tap gesture takes it.
        static bool TapUp(Page page, Element view)
        {
            for (var e = view; e != null && e != page; e = e.Parent)
                if (e is View v && TapOf(v) is TapGestureRecognizer tap)
                {
                    tap.SendTapped(v);
                    return true;
                }
            return false;
        }

        static TapGestureRecognizer TapOf(IGestureRecognizers e) => e.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

        static string Type(Page page, string arg)
        {
            var eq = arg.IndexOf('=');
            if (eq < 0) return "type <field> = <text>";
            var field = arg.Substring(0, eq).Trim();
            var text = arg.Substring(eq + 1).Trim();
            InputView Find(IEnumerable<Element> elements)
            {
                var inputs = elements.OfType<InputView>().Where(i => i is Entry || i is Editor || i is SearchBar).ToList();
                return field.StartsWith("#") && int.TryParse(field.Substring(1), out var n)
                    ? inputs.ElementAtOrDefault(n - 1)
                    : inputs.FirstOrDefault(i => Placeholder(i) == field || i.StyleId == field || Hint(i) == field);
            }
            // The page's own inputs first, then (numbered after them) those of the shown lists' items.
            var input = Find(Shown(page)) ?? Find(Shown(page).Concat(ItemViews(page)));
            // A date or time picker (by x:Name or hint) takes its value as its renderer sets it.
            var picker = input == null ? Shown(page).FirstOrDefault(e => (e is DatePicker || e is TimePicker) && (e.StyleId == field || Hint(e) == field)) : null;
            // So does a numeric up-down (by x:Name or hint, among the lists' items too) its number.
            var number = input == null && picker == null ? Shown(page).Concat(ItemViews(page)).OfType<Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown>().FirstOrDefault(n => n.StyleId == field || Hint(n) == field) : null;
            if (picker is DatePicker dp && DateTime.TryParse(text, out var date)) ((IElementController)dp).SetValueFromRenderer(DatePicker.DateProperty, date);
            else if (picker is TimePicker tp && TimeSpan.TryParse(text, out var time)) ((IElementController)tp).SetValueFromRenderer(TimePicker.TimeProperty, time);
            else if (number != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)) ((IElementController)number).SetValueFromRenderer(Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown.ValueProperty, value);
            else if (input == null) return $"nothing to type in: {field}";
            if (picker != null || number != null) return $"set {field}: {text}";
            var property = input is Entry ? Entry.TextProperty : input is Editor ? Editor.TextProperty : SearchBar.TextProperty;
            ((IElementController)input).SetValueFromRenderer(property, text);
            if (input is Entry entry) ((IEntryController)entry).SendCompleted();
            return $"typed in {field}: {text}";
        }

        // The views a renderer makes for the shown lists' items: each item's template, bound to the
        // item (of a carousel, only the item at its position), and those of them that are visible.
        internal static IEnumerable<Element> ItemViews(Page page)
        {
            foreach (var list in Shown(page).OfType<ItemsView>().ToList())
                foreach (var item in list is CarouselView c ? Items(list).Skip(c.Position).Take(1) : Items(list))
                {
                    if (!(ItemView(list, item) is View view)) continue;
                    foreach (var d in HeadlessPlatform.Descendants(view).Prepend(view))
                        if (Visible(d, list)) yield return d;
                }
        }

        // An item's view as a renderer makes it: the list's template (a cell's view), bound to the item.
        static View ItemView(View list, object item)
        {
            var itemTemplate = (list as ItemsView)?.ItemTemplate ?? (list as ListView)?.ItemTemplate;
            var template = itemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : itemTemplate;
            var content = template?.CreateContent() as Element;
            var view = content as View ?? (content as ViewCell)?.View;
            if (view == null) return null;
            content.Parent = list;
            content.BindingContext = item;
            return view;
        }

        /// <summary>The list and item whose view holds the element (made by ItemViews).</summary>
        internal static (Element list, object item) ItemOf(Element e)
        {
            for (; e?.RealParent != null; e = e.RealParent)
                if (e.RealParent is ItemsView || e.RealParent is ListView) return (e.RealParent, e.BindingContext);
            return (null, null);
        }

        /// <summary>The text a list item shows: that of the labels, buttons and inputs its template shows, else the item's own text.</summary>
        internal static string ShownText(View list, object item)
        {
            var view = ItemView(list, item);
            var texts = view == null ? new List<string>() : HeadlessPlatform.Descendants(view).Prepend(view).Where(d => Visible(d, list))
                .Select(d => (d as Label)?.Text ?? (d as Label)?.FormattedText?.ToString() ?? (d as Button)?.Text ?? (d as InputView)?.Text)
                .Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
            return texts.Count > 0 ? string.Join(" | ", texts) : ItemText(item);
        }

        static string Placeholder(InputView i) => (i as Entry)?.Placeholder ?? (i as Editor)?.Placeholder ?? (i as SearchBar)?.Placeholder;

        /// <summary>The hint of the input layout around an input.</summary>
        internal static string Hint(Element e)
        {
            for (; e != null; e = e.Parent)
                if (e.GetType().GetProperty("Hint")?.GetValue(e) is string hint) return hint;
            return null;
        }

        static string Item(Page page, string text)
        {
            foreach (var list in Shown(page).Where(e => e is ListView || e is ItemsView).Cast<View>())
            {
                var items = Items(list);
                var index = items.FindIndex(i => ItemText(i).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 || ShownText(list, i).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
                if (index < 0) continue;
                switch (list)
                {
                    case Syncfusion.ListView.XForms.SfListView sf: sf.RaiseItemTapped(items[index]); break;
                    case ListView lv: lv.NotifyRowTapped(index, cell: null); break;
                    case SelectableItemsView cv: cv.SelectedItem = items[index]; break;
                    default: continue;
                }
                return $"tapped item: {ShownText(list, items[index])}";
            }
            return $"nothing to tap: {text}";
        }

        // The items a list shows (of an SfListView, those its data source's filter keeps).
        internal static List<object> Items(View list) =>
            ((list as Syncfusion.ListView.XForms.SfListView)?.DataSource.DisplayItems ?? (list as ListView)?.ItemsSource ?? (list as ItemsView)?.ItemsSource)?.Cast<object>().ToList() ?? new List<object>();

        /// <summary>An item's merchant, title, name, description or text, else the item itself as text.</summary>
        internal static string ItemText(object item)
        {
            foreach (var name in new[] { "Merchant", "Title", "Name", "Description", "Text" })
                if ((item?.GetType().GetProperty(name) ?? item?.GetType().GetProperties().FirstOrDefault(p => p.Name.EndsWith(name)))?.GetValue(item) is string s && s != "")
                    return s;
            return item?.ToString() ?? "";
        }

        static string Pick(Page page, string arg)
        {
            var eq = arg.IndexOf('=');
            var name = eq < 0 ? arg : arg.Substring(0, eq).Trim();
            if (eq < 0 || !int.TryParse(arg.Substring(eq + 1).Trim(), out var index)) return "pick <x:Name> = <n>";
            // A control without x:Name goes by its type's name, as show prints it.
            // A rating's n is its stars.
            var control = Shown(page).FirstOrDefault(e => (e.StyleId ?? e.GetType().Name) == name && (SelectedIndexProperty(e) != null || e is Syncfusion.SfRating.XForms.SfRating));
            if (control == null) return $"nothing to pick: {name}";
            ((IElementController)control).SetValueFromRenderer(SelectedIndexProperty(control) ?? Syncfusion.SfRating.XForms.SfRating.ValueProperty, control is Syncfusion.SfRating.XForms.SfRating ? (object)(double)index : index);
            return $"picked {name}: {index}";
        }

        internal static BindableProperty SelectedIndexProperty(Element e) =>
            e.GetType().GetField("SelectedIndexProperty", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;

        static string Flyout(Application app, string title)
        {
            if (!(app.MainPage is Shell shell)) return "no flyout";
            var controller = (IShellController)shell;
            var item = controller.GenerateFlyoutGrouping().SelectMany(g => g)
                .FirstOrDefault(e => (e as BaseShellItem)?.Title == title || (e as MenuItem)?.Text == title);
            if (item == null) return $"nothing in the flyout: {title}";
            controller.OnFlyoutItemSelected(item);
            return $"chose flyout item: {title}";
        }

        static string Tab(Application app, string title)
        {
            if (!(app.MainPage is Shell shell) || !(shell.CurrentItem is IShellItemController item)) return "no tabs";
            var section = item.GetItems().FirstOrDefault(s => s.Title == title);
            if (section != null)
                item.ProposeSection(section, true);
            else if (((IShellSectionController)shell.CurrentItem.CurrentItem).GetItems().FirstOrDefault(c => c.Title == title) is ShellContent content)
                shell.CurrentItem.CurrentItem.CurrentItem = content;
            else
                return $"no tab: {title}";
            return $"chose tab: {title}";
        }

        // What the camera decodes, handed to the shown scanner view as its camera would (`scan EAN_13 4006381333931`).
        static string Scan(Page page, string arg)
        {
            var space = arg.IndexOf(' ');
            if (space < 0 || !Enum.TryParse<ZXing.BarcodeFormat>(arg.Substring(0, space), out var format)) return "scan <format> <text>";
            var scanner = Shown(page).OfType<ZXing.Net.Mobile.Forms.ZXingScannerView>().FirstOrDefault();
            if (scanner == null) return "no scanner shown";
            var text = arg.Substring(space + 1).Trim();
            return scanner.RaiseScanResult(new ZXing.Result(text, null, null, format)) ? $"scanned {format}: {text}" : $"not read: {format} {text}";
        }

        // A pull on the first shown refresh view, as its renderer sends it (none while it is disabled).
        static string Refresh(Page page)
        {
            var view = Shown(page).OfType<RefreshView>().FirstOrDefault(v => v.IsEnabled);
            if (view == null) return "nothing to refresh";
            ((IElementController)view).SetValueFromRenderer(RefreshView.IsRefreshingProperty, true);
            return "pulled to refresh";
        }

        static async Task<string> BackAsync(Application app)
        {
            var modal = app.MainPage.Navigation.ModalStack.LastOrDefault();
            if ((modal ?? app.MainPage).SendBackButtonPressed()) return "back";
            if (modal != null)
                await app.MainPage.Navigation.PopModalAsync();
            else if (HeadlessPlatform.CurrentPage(app).Navigation.NavigationStack.Count > 1)
                await HeadlessPlatform.CurrentPage(app).Navigation.PopAsync();
            else
                return "nothing to go back to";
            return "back";
        }

        /// <summary>The page's elements that are shown, then its shell title view's, then those of the open popups over it: visible, with every ancestor visible.</summary>
        internal static IEnumerable<Element> Shown(Page page)
        {
            var titleView = page == null ? null : Shell.GetTitleView(page);
            var titleViews = titleView == null ? Enumerable.Empty<Element>() : HeadlessPlatform.Descendants(titleView).Prepend(titleView);
            var popups = Syncfusion.XForms.PopupLayout.SfPopupLayout.Opened.ToList().SelectMany(p => HeadlessPlatform.Descendants(p.PopupView).Prepend(p.PopupView));
            foreach (var e in HeadlessPlatform.Descendants(page).Concat(titleViews).Concat(popups))
                if (Visible(e, page)) yield return e;
        }

        // Up the real parents: a templated view's content sits in its (maybe hidden) presenter, though its Parent names the view.
        static bool Visible(Element e, Element root)
        {
            for (var p = e; p != null && p != root; p = p.RealParent)
                if (p is VisualElement v && !v.IsVisible) return false;
            return true;
        }
    }
}
