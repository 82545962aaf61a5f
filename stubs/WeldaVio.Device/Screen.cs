// Stand-in for a phone's screen: prints the shown page of the Xamarin.Forms visual tree as text and
// numbers what can be tapped, typed, picked, toggled or swiped. List rows are built from their
// ItemTemplate, as a list view builds them.
using System.Collections;
using System.Text;
using Syncfusion.ListView.XForms;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfNumericUpDown.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;

namespace WeldaVio.Handset;

/// <summary>
/// One numbered thing on the screen and what the person can do with it.
/// </summary>
public class Target
{
    public string Text;
    public Action Tap;
    public Action<string> Type;
    public Action<string> Pick;
    public Action Toggle;
    public Action Swipe;
}

public class Screen
{
    readonly StringBuilder text = new();
    string caption;

    public List<Target> Targets { get; } = new();

    public override string ToString() => text.ToString();

    public static Page ShownPage(Page page) => page switch
    {
        NavigationPage navigation => ShownPage(navigation.CurrentPage),
        _ => page,
    };

    public static Screen Of(Page page)
    {
        var screen = new Screen();
        screen.Page(ShownPage(page));
        return screen;
    }

    void Line(string line)
    {
        if (!string.IsNullOrWhiteSpace(line))
            text.AppendLine(line);
    }

    void Numbered(Target target)
    {
        Targets.Add(target);
        Line($"[{Targets.Count}] {target.Text}");
    }

    void Page(Page page)
    {
        if (page is TabbedPage tabs)
        {
            Line(string.Join("  ", tabs.Children.Select((child, i) => $"<tab {i}: {child.Title}{(child == tabs.CurrentPage ? " *" : "")}>")));
            page = tabs.CurrentPage;
        }
        Line($"=== {(string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title)} ===");
        if (page is ContentPage content)
            View(content.Content);
        else if (page is NavigationPage navigation)
            Page(navigation.CurrentPage);
    }

    static string Show(object value) => value switch
    {
        null => "",
        FileImageSource file => file.File,
        UrlWebViewSource url => url.Url,
        _ => value.ToString(),
    };

    static string Display(object item, string path) =>
        item == null ? "" : path == null ? item.ToString() : Show(item.GetType().GetProperty(path)?.GetValue(item));

    static Action Tapper(View view) =>
        view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } tap ? () => tap.SendTapped(view) : null;

    /// <summary>
    /// The plain text a view shows, on one line, for rows and tappable layouts.
    /// </summary>
    static string Flat(View view) => view switch
    {
        null => "",
        { IsVisible: false } => "",
        Label label => label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text,
        Image image => $"<{Show(image.Source)}>",
        SfChart chart => $"<chart: {chart.Series.Sum(s => s.ItemsSource?.Cast<object>().Count() ?? 0)} points>",
        ContentView contentView => Flat(contentView.Content),
        ScrollView scroll => Flat(scroll.Content),
        Layout<View> layout => string.Join("  ", layout.Children.Select(Flat).Where(t => !string.IsNullOrWhiteSpace(t))),
        _ => "",
    };

    void View(View view)
    {
        if (view == null || !view.IsVisible)
            return;
        switch (view)
        {
            case Label label:
                Label(label);
                break;
            case Button button:
                Numbered(new Target { Text = $"({button.Text}){(button.IsEnabled ? "" : " disabled")}", Tap = button.SendClicked });
                break;
            case ImageButton imageButton:
                Numbered(new Target { Text = $"<{Show(imageButton.Source)}>", Tap = imageButton.SendClicked });
                break;
            case SearchBar search:
                // Typing only sets Text, so SearchButtonPressed and SearchCommand never run here,
                // whereas on a phone they run when the keyboard's search key is pressed.
                Numbered(new Target { Text = $"{search.Placeholder}: [{search.Text}]", Type = t => search.Text = t });
                break;
            case Entry entry:
                // Typing only sets Text, so Completed and ReturnCommand never run here, whereas a
                // phone's keyboard raises them when its return key is pressed.
                Numbered(new Target
                {
                    Text = $"{entry.Placeholder ?? caption}: [{(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}]",
                    Type = t => entry.Text = t,
                });
                break;
            case CheckBox check:
                Numbered(new Target { Text = $"{(check.IsChecked ? "[x]" : "[ ]")}", Toggle = () => check.IsChecked = !check.IsChecked });
                break;
            case SfSwitch sfSwitch:
                Numbered(new Target { Text = $"{caption}: {(sfSwitch.IsOn == true ? "on" : "off")}", Toggle = () => sfSwitch.IsOn = sfSwitch.IsOn != true });
                break;
            case SfComboBox combo:
                Picker(combo.SelectedItem, combo.DataSource, combo.DisplayMemberPath, i => combo.SelectedItem = i);
                break;
            case SfAutoComplete auto:
                Picker(auto.SelectedItem, auto.DataSource, auto.DisplayMemberPath, i => auto.SelectedItem = i);
                break;
            case SfNumericUpDown number:
                Numbered(new Target { Text = $"{caption}: [{number.Value}]", Type = t => number.Value = double.Parse(t, System.Globalization.CultureInfo.InvariantCulture) });
                break;
            case SfListView list:
                List(list);
                break;
            case SfChart or Image:
                Line(Flat(view));
                break;
            case WebView web:
                Line($"<web: {Show(web.Source)}>");
                break;
            case ContentView contentView:
                View(contentView.Content);
                break;
            case ScrollView scroll:
                View(scroll.Content);
                break;
            case Layout<View> layout when Tapper(layout) is { } tap:
                Numbered(new Target { Text = Flat(layout), Tap = tap });
                break;
            case Layout<View> layout:
                foreach (var child in layout.Children.ToList())
                    View(child);
                break;
        }
    }

    void Label(Label label)
    {
        var spans = label.FormattedText?.Spans;
        var whole = Flat(label);
        if (Tapper(label) is { } tap)
            Numbered(new Target { Text = whole, Tap = tap });
        else if (spans != null && spans.Any(s => s.GestureRecognizers.Count > 0))
        {
            foreach (var span in spans)
            {
                if (span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } spanTap)
                    Numbered(new Target { Text = span.Text, Tap = () => spanTap.SendTapped(label) });
                else
                    Line(span.Text);
            }
        }
        else
            Line(whole);
        caption = whole;
    }

    void Picker(object selected, IEnumerable items, string path, Action<object> select)
    {
        Numbered(new Target
        {
            Text = $"{caption}: {Display(selected, path)} ▼",
            Pick = value => select(items.Cast<object>().First(i => string.Equals(Display(i, path), value, StringComparison.OrdinalIgnoreCase))),
        });
    }

    void List(SfListView list)
    {
        if (list.HeaderTemplate?.CreateContent() is View header)
            Line(Flat(header));
        var items = list.DataSource.DisplayItems;
        for (var i = 0; i < items.Count; i++)
        {
            var item = items[i];
            // Every item in DisplayItems gets a row of its own, whereas SfListView creates rows
            // only for the items in view and reuses them while scrolling.
            var row = list.ItemTemplate?.CreateContent() as View ?? new Label { Text = item?.ToString() };
            row.BindingContext = item;
            var index = i;
            Numbered(new Target
            {
                Text = $"{(Equals(list.SelectedItem, item) ? "* " : "")}{Flat(row)}",
                Tap = () => list.Tap(item),
                Swipe = () => list.Swipe(index),
            });
            if (list.SwipedIndex == i && list.SwipeView != null)
                View(list.SwipeView);
        }
    }
}
