// The stand-in phone's screen: prints what the current page shows as text lines and numbers
// the elements a user can act on. No app logic.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Switch = Xamarin.Forms.Switch;

namespace PhoneHost
{
    /// <summary>An element the user can act on, as the last screen numbered it.</summary>
    sealed class Target
    {
        public Element Element;
        public string Name;
        public string Text;
        public ListView List;
        public int Row;
        public TabbedPage Tabs;
    }

    sealed class Screen
    {
        readonly List<string> lines = new List<string>();
        readonly List<Target> targets = new List<Target>();
        Dictionary<Element, string> names = new Dictionary<Element, string>();

        public IReadOnlyList<string> Lines => lines;
        public IReadOnlyList<Target> Targets => targets;

        /// <summary>The page the user sees under any popups: the top of the detail's navigation.</summary>
        public static Page CurrentPage(out TabbedPage tabs)
        {
            tabs = null;
            Page page = Application.Current.MainPage;
            if (page?.Navigation.ModalStack.Count > 0)
                page = page.Navigation.ModalStack[page.Navigation.ModalStack.Count - 1];
            while (true)
            {
                if (page is FlyoutPage flyout)
                    page = flyout.Detail;
                else if (page is NavigationPage navigation)
                    page = navigation.CurrentPage;
                else if (page is TabbedPage tabbed)
                {
                    tabs = tabbed;
                    page = tabbed.CurrentPage;
                }
                else
                    return page;
            }
        }

        /// <summary>Every page that is built into the shown tree, for the platform's IsPlatformEnabled.</summary>
        public static IEnumerable<Page> AllPages()
        {
            var pages = new List<Page>();
            void Add(Page page)
            {
                if (page == null || pages.Contains(page))
                    return;
                pages.Add(page);
                if (page is FlyoutPage flyout)
                {
                    Add(flyout.Flyout);
                    Add(flyout.Detail);
                }
                if (page is NavigationPage navigation)
                    foreach (var p in navigation.Navigation.NavigationStack)
                        Add(p);
                if (page is MultiPage<Page> multi)
                    foreach (var p in multi.Children)
                        Add(p);
            }
            Page main = Application.Current?.MainPage;
            Add(main);
            if (main != null)
                foreach (var p in main.Navigation.ModalStack)
                    Add(p);
            foreach (var p in PopupNavigation.PopupStack)
                Add(p);
            return pages;
        }

        public static Screen Build()
        {
            var screen = new Screen();
            foreach (var popup in PopupNavigation.PopupStack.Reverse())
            {
                screen.lines.Add($"-- popup {popup.GetType().Name} --");
                screen.Walk(popup, 1);
            }
            Page page = CurrentPage(out TabbedPage tabs);
            if (page == null)
                return screen;
            string title = string.IsNullOrEmpty(tabs?.Title) ? page.Title : tabs.Title;
            screen.lines.Add($"== {(string.IsNullOrEmpty(title) ? page.GetType().Name : title)} ==");
            if (tabs != null)
            {
                screen.Names(tabs);
                foreach (var child in tabs.Children)
                    screen.Add(0, new Target { Element = child, Tabs = tabs, Text = child.Title }, $"tab \"{child.Title}\"{(child == tabs.CurrentPage ? " *" : "")}");
            }
            screen.Walk(page, 0);
            if (Application.Current.MainPage is FlyoutPage flyout)
                foreach (var list in Descendants(flyout.Flyout).OfType<ListView>())
                    for (int i = 0; i < list.TemplatedItems.Count; i++)
                    {
                        string text = string.Join(" | ", CellTexts(list.TemplatedItems[i]));
                        screen.Add(0, new Target { Element = list, List = list, Row = i, Text = text }, $"menu \"{text}\"");
                    }
            return screen;
        }

        void Add(int depth, Target target, string line)
        {
            targets.Add(target);
            bool enabled = target.Element is VisualElement v ? Enabled(v) : true;
            lines.Add($"{new string(' ', depth * 2)}[{targets.Count}] {line}{(enabled ? "" : " (disabled)")}");
        }

        void Line(int depth, string line) => lines.Add(new string(' ', depth * 2) + line);

        /// <summary>Maps the page's named fields (x:Name, or fields of pages built in code) to their elements.</summary>
        void Names(Element page)
        {
            for (Type t = page.GetType(); t != null && t.Assembly != typeof(Page).Assembly; t = t.BaseType)
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(page) is Element e && !names.ContainsKey(e))
                        names[e] = field.Name;
        }

        string NameOf(Element e) => names.TryGetValue(e, out string name) ? name : null;

        public static bool Enabled(VisualElement e)
        {
            for (Element p = e; p != null; p = p.Parent)
                if (p is VisualElement v && !v.IsEnabled)
                    return false;
            return true;
        }

        static IEnumerable<Element> Children(Element e)
        {
            switch (e)
            {
                case ContentPage page:
                    return page.Content == null ? new Element[0] : new Element[] { page.Content };
                case ScrollView scroll:
                    return scroll.Content == null ? new Element[0] : new Element[] { scroll.Content };
                case ContentView view:
                    return view.Content == null ? new Element[0] : new Element[] { view.Content };
                case Grid grid:
                    // Children come out by row, then column, then the order they were added,
                    // unlike Grid.Children, which keeps only the order they were added; a child at
                    // row 0 added last is still listed before one at row 1.
                    return grid.Children.Select((c, i) => (c, i)).OrderBy(x => Grid.GetRow(x.c)).ThenBy(x => Grid.GetColumn(x.c)).ThenBy(x => x.i).Select(x => (Element)x.c);
                case Layout<View> layout:
                    return layout.Children;
                default:
                    return new Element[0];
            }
        }

        public static IEnumerable<Element> Descendants(Element e)
        {
            foreach (var child in Children(e))
            {
                yield return child;
                foreach (var d in Descendants(child))
                    yield return d;
            }
        }

        static bool Tappable(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        void Walk(Element e, int depth)
        {
            if (e is Page)
                Names(e);
            if (e is VisualElement ve && !ve.IsVisible)
                return;
            string name = NameOf(e);
            string named = name == null ? "" : " " + name;
            switch (e)
            {
                case Label label:
                    string text = Text(label);
                    if (Tappable(e))
                        Add(depth, new Target { Element = e, Name = name, Text = text }, $"Label{named} \"{text}\"");
                    else if (!string.IsNullOrEmpty(text))
                        Line(depth, $"Label \"{text}\"");
                    return;
                case Button button:
                    Add(depth, new Target { Element = e, Name = name, Text = button.Text }, $"Button \"{button.Text}\"");
                    return;
                case Entry entry:
                    string shown = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                    Add(depth, new Target { Element = e, Name = name }, $"Entry{named} = \"{shown}\"");
                    return;
                case Editor editor:
                    Add(depth, new Target { Element = e, Name = name }, $"Editor{named} = \"{editor.Text}\"");
                    return;
                case SearchBar search:
                    Add(depth, new Target { Element = e, Name = name }, $"SearchBar{named} = \"{search.Text}\"");
                    return;
                case Switch toggle:
                    Add(depth, new Target { Element = e, Name = name }, $"Switch{named} = {(toggle.IsToggled ? "on" : "off")}");
                    return;
                case CheckBox check:
                    Add(depth, new Target { Element = e, Name = name }, $"CheckBox{named} = {(check.IsChecked ? "on" : "off")}");
                    return;
                case Picker picker:
                    string chosen = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                    Add(depth, new Target { Element = e, Name = name }, $"Picker{named} = \"{chosen}\" ({picker.Items.Count} items)");
                    return;
                case DatePicker date:
                    Add(depth, new Target { Element = e, Name = name }, $"DatePicker{named} = {date.Date:yyyy-MM-dd}");
                    return;
                case TimePicker time:
                    Add(depth, new Target { Element = e, Name = name }, $"TimePicker{named} = {time.Time:hh\\:mm}");
                    return;
                case Image image:
                    string source = image.Source is FileImageSource file ? file.File : image.Source == null ? "" : "(picture)";
                    if (Tappable(e))
                        Add(depth, new Target { Element = e, Name = name }, $"Image{named} \"{source}\"");
                    else if (image.Source != null)
                        Line(depth, $"Image{named} \"{source}\"");
                    return;
                case ListView list:
                    Line(depth, $"List{named} ({list.TemplatedItems.Count} rows)");
                    for (int i = 0; i < list.TemplatedItems.Count; i++)
                    {
                        Cell cell = list.TemplatedItems[i];
                        string row = string.Join(" | ", CellTexts(cell));
                        Add(depth + 1, new Target { Element = list, List = list, Row = i, Name = name, Text = row }, $"row \"{row}\"");
                        if (cell is ViewCell viewCell && viewCell.View != null)
                            foreach (var d in new[] { viewCell.View }.Concat(Descendants(viewCell.View)))
                                if (d is Entry || d is Editor || d is Switch || d is CheckBox || d is Button || d is Picker || d is DatePicker || d is TimePicker)
                                    Walk(d, depth + 2);
                    }
                    return;
            }
            if (Tappable(e))
            {
                string where = e is BindableObject b && e.Parent is Grid ? $" ({Grid.GetColumn(b)},{Grid.GetRow(b)})" : "";
                string colour = e is BoxView box ? $" {box.BackgroundColor.ToHex()}" : "";
                Add(depth, new Target { Element = e, Name = name }, $"{e.GetType().Name}{named}{where}{colour}");
            }
            foreach (var child in Children(e))
                Walk(child, depth);
        }

        static string Text(Label label) => label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        static IEnumerable<string> CellTexts(Cell cell)
        {
            switch (cell)
            {
                case TextCell text:
                    return new[] { text.Text, text.Detail }.Where(t => !string.IsNullOrEmpty(t));
                case ViewCell view when view.View != null:
                    return new[] { (Element)view.View }.Concat(Descendants(view.View)).Where(d => !(d is VisualElement v) || v.IsVisible).Select(d =>
                        d is Label l ? Text(l) :
                        d is Switch s ? (s.IsToggled ? "on" : "off") :
                        d is CheckBox c ? (c.IsChecked ? "on" : "off") :
                        d is Entry en ? en.Text :
                        d is Editor ed ? ed.Text : null).Where(t => !string.IsNullOrEmpty(t));
                default:
                    return new string[0];
            }
        }

        /// <summary>X is the number from the last show, or an element's x:Name, or its text.</summary>
        public static Target Find(string x, Screen last)
        {
            Screen now = Build();
            if (int.TryParse(x, out int n) && last != null && n >= 1 && n <= last.targets.Count)
            {
                // Only while the element is still on the screen the user sees.
                Target t = last.targets[n - 1];
                return now.targets.Any(o => o.Element == t.Element && o.Row == t.Row && o.Tabs == t.Tabs) ? t : null;
            }
            return now.targets.FirstOrDefault(t => t.Name == x)
                ?? now.targets.FirstOrDefault(t => t.Text == x)
                ?? now.targets.FirstOrDefault(t => string.Equals(t.Text, x, StringComparison.OrdinalIgnoreCase));
        }
    }
}
