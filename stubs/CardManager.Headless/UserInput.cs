// The user's input at the start: each line acts on the page shown through the members a renderer
// uses (no view model is called) and prints what it did. See README, "Start".
using System;
using System.Collections.Generic;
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
                case "": break;
                default: Console.WriteLine($"unknown line: {line} (answer, show, tap, type, item, pick, flyout, tab, back, refresh)"); break;
            }
        }

        static string Tap(Page page, string text)
        {
            foreach (var item in page.ToolbarItems)
                if (item.IsEnabled && (item.Text == text || item.StyleId == text))
                {
                    ((IMenuItemController)item).Activate();
                    return $"tapped toolbar item: {text}";
                }
            // The page's own controls, then those of the shown lists' items.
            return TapIn(page, Shown(page).ToList(), text) ?? TapIn(page, ItemViews(page).ToList(), text) ?? $"nothing to tap: {text}";
        }

        static string TapIn(Page page, List<Element> shown, string text)
        {
            foreach (var element in shown)
                switch (element)
                {
                    case Button b when b.IsEnabled && (b.Text == text || b.StyleId == text):
                        ((IButtonController)b).SendClicked();
                        return $"tapped button: {text}";
                    case ImageButton ib when ib.IsEnabled && (ib.StyleId ?? ib.AutomationId ?? nameof(ImageButton)) == text:
                        ((IButtonController)ib).SendClicked();
                        return $"tapped image button: {text}";
                    case MenuItem m when m.IsEnabled && (m.Text == text || m.StyleId == text):
                        ((IMenuItemController)m).Activate();
                        return $"tapped menu item: {text}";
                }
            foreach (var label in shown.OfType<Label>())
            {
                var span = label.FormattedText?.Spans.FirstOrDefault(s => s.Text == text && TapOf(s) != null);
                if (span != null)
                {
                    TapOf(span).SendTapped(label);
                    return $"tapped text: {text}";
                }
                if (label.Text != text && label.FormattedText?.ToString() != text && label.FormattedText?.Spans.Any(s => s.Text == text) != true) continue;
                for (Element e = label; e != null && e != page; e = e.Parent)
                    if (e is View v && TapOf(v) is TapGestureRecognizer tap)
                    {
                        tap.SendTapped(v);
                        return $"tapped text: {text}";
                    }
                // A caption over a row that carries the tap (the row shows only a value).
                if ((label.Parent as Layout)?.Children.SkipWhile(c => c != label).Skip(1).OfType<View>().FirstOrDefault(c => TapOf(c) != null) is View row)
                {
                    TapOf(row).SendTapped(row);
                    return $"tapped text: {text}";
                }
            }
            return null;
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
            if (picker is DatePicker dp && DateTime.TryParse(text, out var date)) ((IElementController)dp).SetValueFromRenderer(DatePicker.DateProperty, date);
            else if (picker is TimePicker tp && TimeSpan.TryParse(text, out var time)) ((IElementController)tp).SetValueFromRenderer(TimePicker.TimeProperty, time);
            else if (input == null) return $"nothing to type in: {field}";
            if (picker != null) return $"set {field}: {text}";
            var property = input is Entry ? Entry.TextProperty : input is Editor ? Editor.TextProperty : SearchBar.TextProperty;
            ((IElementController)input).SetValueFromRenderer(property, text);
            if (input is Entry entry) ((IEntryController)entry).SendCompleted();
            return $"typed in {field}: {text}";
        }

        // The views a renderer makes for the shown lists' items: each item's template, bound to the
        // item (of a carousel, only the item at its position), and those of them that are visible.
        internal static IEnumerable<Element> ItemViews(Page page, bool carouselsOnly = false)
        {
            foreach (var list in Shown(page).OfType<ItemsView>().Where(l => !carouselsOnly || l is CarouselView).ToList())
                foreach (var item in list is CarouselView c ? Items(list).Skip(c.Position).Take(1) : Items(list))
                {
                    var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                    if (!(template?.CreateContent() is View view)) continue;
                    view.Parent = list;
                    view.BindingContext = item;
                    foreach (var d in HeadlessPlatform.Descendants(view).Prepend(view))
                        if (Visible(d, list)) yield return d;
                }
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
                var index = items.FindIndex(i => ItemText(i).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
                if (index < 0) continue;
                switch (list)
                {
                    case Syncfusion.ListView.XForms.SfListView sf: sf.RaiseItemTapped(items[index]); break;
                    case ListView lv: lv.NotifyRowTapped(index, cell: null); break;
                    case SelectableItemsView cv: cv.SelectedItem = items[index]; break;
                    default: continue;
                }
                return $"tapped item: {ItemText(items[index])}";
            }
            return $"nothing to tap: {text}";
        }

        internal static List<object> Items(View list) =>
            ((list as ListView)?.ItemsSource ?? (list as ItemsView)?.ItemsSource)?.Cast<object>().ToList() ?? new List<object>();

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

        /// <summary>The page's elements that are shown, then its shell title view's: visible, with every ancestor visible.</summary>
        internal static IEnumerable<Element> Shown(Page page)
        {
            var titleView = page == null ? null : Shell.GetTitleView(page);
            var titleViews = titleView == null ? Enumerable.Empty<Element>() : HeadlessPlatform.Descendants(titleView).Prepend(titleView);
            foreach (var e in HeadlessPlatform.Descendants(page).Concat(titleViews))
                if (Visible(e, page)) yield return e;
        }

        static bool Visible(Element e, Element root)
        {
            for (var p = e; p != null && p != root; p = p.Parent)
                if (p is VisualElement v && !v.IsVisible) return false;
            return true;
        }
    }
}
