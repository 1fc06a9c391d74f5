// Stand-in for the Android device and MAUI's platform layer: what the device's screen shows.
// Prints the top page and the popups and alerts over it, one visible element a line, and finds
// the element that a command names (by field or x:Name, or by its text).
using System.Reflection;
using System.Text;
using CommunityToolkit.Maui.Views;

namespace RentaRia.Host;

/// <summary>One layer of the screen: the page, a popup or an alert.</summary>
sealed record Layer(string Kind, Element Root, Page? Page);

/// <summary>A visible element that a command can target.</summary>
sealed record Target(Element Element, string Text, string? Name, Layer Layer);

static class Screens
{
    /// <summary>The layers, top first: alerts, popups, then the page.</summary>
    public static List<Layer> Layers(Window window, List<AlertView> alerts)
    {
        var layers = new List<Layer>();
        foreach (var alert in Enumerable.Reverse(alerts))
            layers.Add(new Layer("alert", alert, null));
        foreach (var popup in Popup.OpenPopups.Reverse())
            layers.Add(new Layer("popup", popup, null));
        if (TopPage(window) is Page page)
            layers.Add(new Layer("page", page, page));
        return layers;
    }

    public static Page? TopPage(Window window)
    {
        Page? page = window.Navigation.ModalStack.LastOrDefault() ?? window.Page;
        while (true)
        {
            switch (page)
            {
                case NavigationPage n: page = n.CurrentPage; break;
                case FlyoutPage f: page = f.Detail; break;
                case TabbedPage t: page = t.CurrentPage; break;
                default: return page;
            }
        }
    }

    static bool ShowsToolbar(Page page) =>
        page.Parent is NavigationPage && NavigationPage.GetHasNavigationBar(page);

    public static string Print(Window window, List<AlertView> alerts)
    {
        var layers = Layers(window, alerts);
        var names = Names(layers);
        var text = new StringBuilder();
        foreach (var layer in Enumerable.Reverse(layers))
        {
            if (layer.Page is Page page)
            {
                text.Append("== ").Append(page.GetType().Name);
                if (!string.IsNullOrEmpty(page.Title))
                    text.Append(' ').Append(Quote(page.Title));
                text.AppendLine(" ==");
                if (ShowsToolbar(page) && page.ToolbarItems.Count > 0)
                    text.AppendLine("toolbar: " + string.Join(", ", page.ToolbarItems.Select(t => Describe(t, names))));
                PrintChildren(page, 0, names, text);
            }
            else
            {
                text.Append("-- ").Append(layer.Kind);
                if (layer.Root is not AlertView)
                    text.Append(' ').Append(layer.Root.GetType().Name);
                if (names.TryGetValue(layer.Root, out var name))
                    text.Append(" #").Append(name);
                text.AppendLine(" --");
                PrintChildren(layer.Root, 1, names, text);
            }
        }
        return text.ToString();
    }

    static void PrintChildren(Element parent, int depth, Dictionary<Element, string> names, StringBuilder text)
    {
        foreach (var child in Children(parent))
        {
            if (!Shows(child))
                continue;
            bool plain = IsPlainContainer(child, names);
            if (!plain)
                text.Append(new string(' ', depth * 2)).AppendLine(Describe(child, names));
            PrintChildren(child, plain ? depth : depth + 1, names, text);
        }
    }

    public static IEnumerable<Element> Children(Element element) =>
        ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>();

    /// <summary>The element and everything under it, in the visual or the logical tree.</summary>
    public static IEnumerable<Element> Tree(Element root, bool logical)
    {
        yield return root;
        var children = logical ? ((IElementController)root).LogicalChildren : Children(root);
        foreach (var child in children.ToList())
            foreach (var e in Tree(child, logical))
                yield return e;
    }

    /// <summary>Shown on a device: visible, and for an activity indicator, running.</summary>
    static bool Shows(Element e) =>
        e is not VisualElement v || (v.IsVisible && (v is not ActivityIndicator a || a.IsRunning)
            && !(v is Microsoft.Maui.Controls.Shapes.Shape && v.Parent is Border));

    static bool IsFramework(Type t)
    {
        var assembly = t.Assembly.GetName().Name ?? "";
        return assembly.StartsWith("Microsoft.Maui") || assembly == "CommunityToolkit.Maui" || assembly.StartsWith("System");
    }

    static readonly Dictionary<Type, FieldInfo[]> elementFields = new();

    /// <summary>The fields of the app's own type (and its own base types) that can hold an element.</summary>
    static FieldInfo[] ElementFields(Type type)
    {
        lock (elementFields)
        {
            if (!elementFields.TryGetValue(type, out var fields))
            {
                var list = new List<FieldInfo>();
                for (var t = type; t != null && !IsFramework(t); t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => typeof(Element).IsAssignableFrom(f.FieldType)));
                elementFields[type] = fields = list.ToArray();
            }
            return fields;
        }
    }

    /// <summary>Layouts and frames without a name or a tap of their own only group what they hold.</summary>
    static bool IsPlainContainer(Element e, Dictionary<Element, string> names) =>
        (e is Layout or ScrollView or Border or ContentView or BoxView || e.GetType() == typeof(Frame))
        && IsFramework(e.GetType()) && !names.ContainsKey(e) && !IsTappable(e);

    public static bool IsTappable(Element e) =>
        e is Button or ImageButton or CheckBox or RadioButton or InputView or ToolbarItem
        || (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());

    public static string Describe(Element e, Dictionary<Element, string> names)
    {
        var line = new StringBuilder(e.GetType().Name);
        switch (e)
        {
            case Entry entry:
                if (!string.IsNullOrEmpty(entry.Text))
                    line.Append(' ').Append(Quote(entry.IsPassword ? new string('*', entry.Text.Length) : entry.Text));
                else if (!string.IsNullOrEmpty(entry.Placeholder))
                    line.Append(" (").Append(entry.Placeholder).Append(')');
                break;
            case InputView input:
                if (!string.IsNullOrEmpty(input.Text))
                    line.Append(' ').Append(Quote(input.Text));
                else if (!string.IsNullOrEmpty(input.Placeholder))
                    line.Append(" (").Append(input.Placeholder).Append(')');
                break;
            case Image image:
                line.Append(' ').Append(Source(image.Source));
                break;
            case ImageButton imageButton:
                line.Append(' ').Append(Source(imageButton.Source));
                break;
            case ProgressBar progress:
                line.Append(' ').Append((progress.Progress * 100).ToString("0")).Append('%');
                break;
            default:
                if (TextOf(e) is string t && t.Length > 0)
                    line.Append(' ').Append(Quote(t));
                break;
        }
        if (names.TryGetValue(e, out var name))
            line.Append(" #").Append(name);
        if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            line.Append(" (tap)");
        if (e is VisualElement { IsFocused: true })
            line.Append(" [focus]");
        if (e is VisualElement { IsEnabled: false } || e is MenuItem { IsEnabled: false })
            line.Append(" [off]");
        return line.ToString();
    }

    /// <summary>The text that the element shows, as the screen line and `tap text` see it.</summary>
    public static string? TextOf(Element e) => e switch
    {
        Label { FormattedText: not null } l => string.Concat(l.FormattedText.Spans.Select(s => s.Text)),
        Label l => l.Text,
        Button b => b.Text,
        Image im => Source(im.Source),
        ToolbarItem t => t.Text,
        Entry { IsPassword: true } en => string.IsNullOrEmpty(en.Text) ? en.Placeholder : new string('*', en.Text.Length),
        InputView i => string.IsNullOrEmpty(i.Text) ? i.Placeholder : i.Text,
        DatePicker d => d.Date?.ToString(string.IsNullOrEmpty(d.Format) || d.Format == "d" ? "dd.MM.yyyy" : d.Format),
        TimePicker t => t.Time?.ToString(),
        Picker p => p.SelectedItem?.ToString() ?? p.Title,
        CheckBox c => c.IsChecked ? "[x]" : "[ ]",
        Switch s => s.IsToggled ? "on" : "off",
        RadioButton r => (r.IsChecked ? "(o) " : "( ) ") + r.Content,
        _ => null,
    };

    static string Source(ImageSource? source) => source switch
    {
        FileImageSource f => f.File,
        UriImageSource u => u.Uri?.ToString() ?? "",
        null => "",
        _ => source.GetType().Name,
    };

    static string Quote(string text) => "\"" + text.Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n") + "\"";

    /// <summary>
    /// Element → the name of the field that holds it (x:Name fields included), in the page, the
    /// popups and the app's own views; an auto-property's backing field gives the property name.
    /// </summary>
    public static Dictionary<Element, string> Names(List<Layer> layers)
    {
        var names = new Dictionary<Element, string>(ReferenceEqualityComparer.Instance);
        var owners = new List<Element>();
        foreach (var layer in Enumerable.Reverse(layers))
        {
            owners.AddRange(Tree(layer.Root, logical: false));
        }
        foreach (var owner in owners)
            foreach (var field in ElementFields(owner.GetType()))
                if (field.GetValue(owner) is Element value && value != owner)
                    names.TryAdd(value, CleanName(field.Name));
        return names;
    }

    static string CleanName(string field) =>
        field.StartsWith('<') && field.IndexOf('>') is int end and > 0 ? field[1..end] : field;

    /// <summary>Visible elements of each layer, top layer first, in screen order; toolbar items first on a page.</summary>
    public static List<Target> Targets(List<Layer> layers)
    {
        var names = Names(layers);
        var targets = new List<Target>();
        foreach (var layer in layers)
        {
            if (layer.Page is Page page && ShowsToolbar(page))
                foreach (var item in page.ToolbarItems)
                    targets.Add(new Target(item, item.Text ?? "", names.GetValueOrDefault(item), layer));
            Collect(layer.Root, layer, names, targets);
        }
        return targets;
    }

    static void Collect(Element parent, Layer layer, Dictionary<Element, string> names, List<Target> targets)
    {
        foreach (var child in Children(parent))
        {
            if (!Shows(child))
                continue;
            targets.Add(new Target(child, Normalize(TextOf(child)), names.GetValueOrDefault(child), layer));
            Collect(child, layer, names, targets);
        }
    }

    public static string Normalize(string? text) => string.Join(' ', (text ?? "").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));

    /// <summary>
    /// What a finger on the element taps: the element, or the nearest tappable element around it,
    /// or a tappable button without text laid under it in the same grid cells (a tile).
    /// </summary>
    public static Element? Tapped(Element element, Element root)
    {
        if (IsTappable(element))
            return element;
        Element child = element;
        for (var parent = element.Parent; parent != null && child != root; child = parent, parent = parent.Parent)
        {
            if (IsTappable(parent))
                return parent;
            if (parent is Grid or AbsoluteLayout)
                foreach (var under in Children(parent).OfType<View>())
                    if (under != child && under.IsVisible && under is Button { Text: null or "" } or ImageButton
                        && (parent is not Grid || Overlap(under, (BindableObject)child)))
                        return under;
        }
        return null;
    }

    static bool Overlap(BindableObject a, BindableObject b)
    {
        static bool Span(int a, int aSpan, int b, int bSpan) => a < b + bSpan && b < a + aSpan;
        return Span(Grid.GetRow(a), Grid.GetRowSpan(a), Grid.GetRow(b), Grid.GetRowSpan(b))
            && Span(Grid.GetColumn(a), Grid.GetColumnSpan(a), Grid.GetColumn(b), Grid.GetColumnSpan(b));
    }

    /// <summary>Why a finger can't use the element: hidden or disabled, itself or a parent; null when it can.</summary>
    public static string? Blocked(Element element)
    {
        for (var e = element; e != null; e = e.Parent)
        {
            if (e is VisualElement { IsVisible: false })
                return "hidden";
            if (e is VisualElement { IsEnabled: false } || e is MenuItem { IsEnabled: false })
                return "disabled";
            if (e is Page)
                break;
        }
        return null;
    }
}
