// The phone's screen and touch, as text: prints the page on top (and the open popup) and finds what a line such as
// `tap TEXT` or `type FIELD TEXT` means. Part of the phone host stand-in; it draws nothing and lays nothing out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace PhoneHost
{
    /// <summary>Something the finger can tap: a button, a tappable view or a list row.</summary>
    public sealed class Target
    {
        public string Text;
        public Action Activate;
    }

    /// <summary>Something the keyboard can fill: an entry, editor, search bar or picker.</summary>
    public sealed class Field
    {
        public string Name;
        public Action<string> Set;
    }

    /// <summary>One look at the screen: its text, and what can be tapped and typed into (only the top popup is touchable).</summary>
    public sealed class Screen
    {
        private readonly StringBuilder _text = new StringBuilder();
        private bool _touchable;
        private string _lastLabel = "";

        public List<Target> Targets { get; } = new List<Target>();
        public List<Field> Fields { get; } = new List<Field>();
        public string Text => _text.ToString();

        /// <summary>Captures the app's screen; call it on the UI thread.</summary>
        public static Screen Capture(Application app)
        {
            var screen = new Screen();
            var page = TopPage(app?.MainPage);
            var popups = PopupNavigation.Instance.PopupStack;
            if (page == null)
            {
                screen._text.AppendLine("(no page)");
                return screen;
            }
            var alert = Phone.Current?.Alert;
            screen._touchable = popups.Count == 0 && alert == null;
            Draw(page);
            screen._text.AppendLine($"== {page.GetType().Name}{(string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title)} ==");
            foreach (var item in page.ToolbarItems)
                screen.AddTarget(item.Text, 1, () => ((IMenuItemController)item).Activate());
            screen.Visit(page, 1);
            for (int i = 0; i < popups.Count; i++)
            {
                screen._touchable = i == popups.Count - 1 && alert == null;
                Draw(popups[i]);
                screen._text.AppendLine($"-- popup: {(popups[i].Content ?? (Element)popups[i]).GetType().Name} --");
                screen.Visit(popups[i], 1);
            }
            if (alert != null)
            {
                screen._touchable = true;
                screen._text.AppendLine($"-- dialog: {alert.Title} --");
                screen.Line(1, alert.Message);
                if (alert.Accept != null)
                    screen.AddTarget(alert.Accept, 1, () => Phone.Current.CloseAlert(true));
                if (alert.Cancel != null)
                    screen.AddTarget(alert.Cancel, 1, () => Phone.Current.CloseAlert(false));
            }
            return screen;
        }

        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ScrollView, object> ScrolledTo = new System.Runtime.CompilerServices.ConditionalWeakTable<ScrollView, object>();
        private static readonly Rectangle PhoneScreen = new Rectangle(0, 0, 360, 640);

        /// <summary>Lays the page out on the phone's screen the first time it is shown; after that it lays itself out.</summary>
        private static void Draw(Xamarin.Forms.Page page)
        {
            // On a device the platform sizes each page to the real screen and lays it out itself;
            // this stub gives every page the fixed 360 by 640 rectangle instead.
            Realize(page);
            if (page.Bounds != PhoneScreen)
                page.Layout(PhoneScreen);
        }

        /// <summary>Every element on the screen gets its native control: only then does Xamarin.Forms measure and lay it out.</summary>
        private static void Realize(Element element)
        {
            // On a device IsPlatformEnabled turns true when a native renderer is attached to the
            // element; this stub sets it by hand, and no native control stands behind it.
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
                visual.IsPlatformEnabled = true;
            if (element is ListView list)
                foreach (var cell in (ITemplatedItemsList<Cell>)list.TemplatedItems)
                    Realize(cell);
            foreach (var child in Children(element))
                Realize(child);
        }

        private static Xamarin.Forms.Page TopPage(Xamarin.Forms.Page page)
        {
            while (true)
            {
                if (page == null)
                    return null;
                if (page.Navigation.ModalStack.Count > 0 && page.Navigation.ModalStack.Last() != page)
                    page = page.Navigation.ModalStack.Last();
                else if (page is NavigationPage navigation)
                    page = navigation.CurrentPage;
                else if (page is MultiPage<Xamarin.Forms.Page> multi)
                    page = multi.CurrentPage;
                else if (page is FlyoutPage flyout)
                    page = flyout.Detail;
                else
                    return page;
            }
        }

        private void Line(int indent, string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
                _text.Append(' ', indent * 2).AppendLine(text.Replace("\r", "").Replace("\n", " / ").Trim());
        }

        private void AddTarget(string text, int indent, Action activate, bool print = true)
        {
            text = (text ?? "").Replace("\n", " ").Trim();
            if (print)
                Line(indent, $"<{text}>");
            if (_touchable)
                Targets.Add(new Target { Text = text, Activate = activate });
        }

        private void AddField(string name, int indent, string shown, Action<string> set)
        {
            Line(indent, $"[{name}: {shown}]");
            if (_touchable)
                Fields.Add(new Field { Name = name, Set = set });
        }

        private void Visit(Element element, int indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var tap = (element as Xamarin.Forms.View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap != null && element is Xamarin.Forms.View tappable)
            {
                var text = string.Join(" ", Texts(element));
                AddTarget(text.Length > 0 ? text : ImageName(element), indent, () => tap.SendTapped(tappable));
                // Its fields are named by its first text (a field's name label inside a tappable row).
                _lastLabel = Texts(element).FirstOrDefault() ?? _lastLabel;
                VisitControlsOnly(element, indent + 1);
                return;
            }
            switch (element)
            {
                case Label label:
                    _lastLabel = LabelText(label);
                    Line(indent, _lastLabel);
                    return;
                case Button button:
                    AddTarget(button.IsEnabled ? button.Text : button.Text + " (disabled)", indent, () => { if (button.IsEnabled) button.SendClicked(); });
                    return;
                case ImageButton imageButton:
                    AddTarget(ImageName(imageButton), indent, () => { if (imageButton.IsEnabled) imageButton.SendClicked(); });
                    return;
                case SearchBar search:
                    AddField(Name(search.Placeholder, "search"), indent, search.Text, value => { search.Text = value; search.OnSearchButtonPressed(); });
                    return;
                case Entry entry:
                    AddField(Name(entry.Placeholder, _lastLabel), indent, entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('•', entry.Text.Length) : entry.Text,
                        value => { entry.Text = value; });
                    return;
                case Editor editor:
                    AddField(Name(editor.Placeholder, _lastLabel), indent, editor.Text, value => editor.Text = value);
                    return;
                case Picker picker:
                    AddField(Name(picker.Title, _lastLabel), indent, picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "",
                        value => picker.SelectedIndex = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => Matches(i, value, true)) ?? picker.Items.FirstOrDefault(i => Matches(i, value, false))));
                    return;
                case DatePicker datePicker:
                    AddField(Name(null, _lastLabel), indent, datePicker.Date.ToString("yyyy-MM-dd"), value => datePicker.Date = DateTime.Parse(value));
                    return;
                case Slider slider:
                    // Typing a value is the finger dragging the slider to it.
                    AddField(Name(null, _lastLabel), indent, slider.Value.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        value => slider.Value = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture));
                    return;
                case Switch toggle:
                    AddTarget($"{(toggle.IsToggled ? "(on)" : "(off)")} {_lastLabel}", indent, () => { if (toggle.IsEnabled) toggle.IsToggled = !toggle.IsToggled; });
                    return;
                case CheckBox check:
                    AddTarget($"{(check.IsChecked ? "[x]" : "[ ]")} {_lastLabel}", indent, () => { if (check.IsEnabled) check.IsChecked = !check.IsChecked; });
                    return;
                case CachedImage image:
                    // A picture that does nothing on a tap (a logo, the sync indicator): shown by its name.
                    Line(indent, $"({ImageName(image)})");
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        Line(indent, "(busy…)");
                    return;
                case ProgressBar bar:
                    Line(indent, $"(progress {bar.Progress:0.00})");
                    return;
                case WebView web:
                    Line(indent, web.Source is HtmlWebViewSource html ? $"(web page, {html.Html?.Length ?? 0} characters)" : $"(web page {(web.Source as UrlWebViewSource)?.Url})");
                    return;
                case ScrollView scroll:
                    // The screen prints all of it: the user has scrolled through to its end.
                    var horizontal = scroll.Orientation == ScrollOrientation.Horizontal;
                    var end = Math.Max(0, horizontal ? scroll.ContentSize.Width - scroll.Width : scroll.ContentSize.Height - scroll.Height);
                    if (scroll.Height > 0 && (!ScrolledTo.TryGetValue(scroll, out var seen) || (double)seen != end))
                    {
                        // Only the Forms side of the scroll view learns the new position; no
                        // native view moves, unlike a device, where the native scroll happens
                        // first and reports back.
                        ScrolledTo.AddOrUpdate(scroll, end);
                        ((IScrollViewController)scroll).SetScrolledPosition(horizontal ? end : 0, horizontal ? 0 : end);
                    }
                    break;
                case ListView list:
                    VisitList(list, indent);
                    return;
                case Grid grid:
                    foreach (var child in grid.Children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn).ToList())
                        Visit(child, indent);
                    return;
            }
            foreach (var child in Children(element))
                Visit(child, indent);
        }

        /// <summary>Inside a tappable view only the controls are listed; its texts already name it.</summary>
        private void VisitControlsOnly(Element element, int indent)
        {
            foreach (var child in Children(element))
            {
                if (child is VisualElement visual && !visual.IsVisible)
                    continue;
                if (child is Button || child is Entry || child is Switch || child is Editor || child is Picker || child is DatePicker || child is Slider || child is ProgressBar
                    || (child as Xamarin.Forms.View)?.GestureRecognizers.OfType<TapGestureRecognizer>().Any() == true)
                    Visit(child, indent);
                else
                    VisitControlsOnly(child, indent);
            }
        }

        private void VisitList(ListView list, int indent)
        {
            var rows = (ITemplatedItemsList<Cell>)list.TemplatedItems;
            if (list.Header is Element header)
                Visit(header, indent);
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < rows.Count; g++)
                {
                    var group = rows.GetGroup(g);
                    Line(indent, rows[g] is TextCell groupCell ? groupCell.Text : group.Name);
                    for (int i = 0; i < group.Count; i++)
                        VisitRow(list, group[i], g, i, indent);
                }
            }
            else
            {
                for (int i = 0; i < rows.Count; i++)
                    VisitRow(list, rows[i], -1, i, indent);
            }
            if (list.Footer is Element footer)
                Visit(footer, indent);
        }

        private void VisitRow(ListView list, Cell cell, int group, int index, int indent)
        {
            var text = cell is TextCell textCell ? $"{textCell.Text} {textCell.Detail}".Trim() : string.Join(" | ", Texts(cell));
            Action tap = () => { if (group >= 0) list.NotifyRowTapped(group, index, cell); else list.NotifyRowTapped(index, cell); };
            Line(indent, "- " + text);
            if (_touchable)
                Targets.Add(new Target { Text = text, Activate = tap });
            if (cell is ViewCell viewCell && viewCell.View != null)
                VisitControlsOnly(viewCell, indent + 1);
        }

        private static IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ContentPage page: return page.Content != null ? new Element[] { page.Content } : Array.Empty<Element>();
                case ViewCell cell: return cell.View != null ? new Element[] { cell.View } : Array.Empty<Element>();
                case ScrollView scroll: return scroll.Content != null ? new Element[] { scroll.Content } : Array.Empty<Element>();
                case ContentView content when content.ControlTemplate == null: return content.Content != null ? new Element[] { content.Content } : Array.Empty<Element>();
            }
            return element.LogicalChildren;
        }

        /// <summary>The visible texts inside an element, in screen order.</summary>
        private static IEnumerable<string> Texts(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            switch (element)
            {
                case Label label:
                    var text = LabelText(label);
                    if (!string.IsNullOrWhiteSpace(text))
                        yield return text.Trim();
                    yield break;
                case Button button:
                    if (!string.IsNullOrWhiteSpace(button.Text))
                        yield return button.Text.Trim();
                    yield break;
                case Switch toggle:
                    yield return toggle.IsToggled ? "(on)" : "(off)";
                    yield break;
            }
            var children = element is Grid grid ? grid.Children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn).Cast<Element>() : Children(element);
            foreach (var child in children)
                foreach (var text in Texts(child))
                    yield return text;
        }

        private static string LabelText(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        /// <summary>An image is named by its file: "resource://….Svg.ImageMenu.svg" shows as ImageMenu.</summary>
        private static string ImageName(Element element)
        {
            if (!string.IsNullOrEmpty(element.AutomationId))
                return element.AutomationId;
            var source = element is CachedImage cached ? cached.Source : element is ImageButton button ? button.Source : (element as Image)?.Source;
            var name = source?.ToString() ?? "";
            foreach (var image in (element as Layout)?.Children.OfType<CachedImage>() ?? Enumerable.Empty<CachedImage>())
                name = image.Source?.ToString() ?? name;
            if (name.Length == 0)
                return element.ClassId ?? element.GetType().Name + " " + ((element.Parent as Layout<Xamarin.Forms.View>)?.Children.IndexOf(element as Xamarin.Forms.View) + 1);
            name = name.EndsWith(".svg") || name.EndsWith(".png") ? name.Substring(0, name.Length - 4) : name;
            var svg = name.LastIndexOf(".Svg.", StringComparison.Ordinal);
            return svg >= 0 ? name.Substring(svg + 5) : name.Substring(name.LastIndexOfAny(new[] { '.', '/' }) + 1);
        }

        private static string Name(string preferred, string fallback) => !string.IsNullOrWhiteSpace(preferred) ? preferred.Trim() : fallback ?? "";

        public static bool Matches(string text, string wanted, bool exact) =>
            exact ? string.Equals(text?.Trim(), wanted?.Trim(), StringComparison.OrdinalIgnoreCase)
                  : (text ?? "").IndexOf(wanted ?? "", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>The target whose text is <paramref name="wanted"/>, else the first that contains it.</summary>
        public Target FindTarget(string wanted) =>
            Targets.FirstOrDefault(t => Matches(t.Text, wanted, true)) ?? Targets.FirstOrDefault(t => Matches(t.Text, wanted, false));

        public Field FindField(string wanted)
        {
            if (wanted.StartsWith("#") && int.TryParse(wanted.Substring(1), out var number) && number >= 1 && number <= Fields.Count)
                return Fields[number - 1];
            return Fields.FirstOrDefault(f => Matches(f.Name, wanted, true)) ?? Fields.FirstOrDefault(f => Matches(f.Name, wanted, false));
        }
    }
}
