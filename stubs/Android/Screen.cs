// Stand-in for what the phone's screen shows (the part of Xamarin.Forms' Android renderers a user sees and touches):
// the top of the visible pages as numbered text lines, and the user's commands on them (DESIGN §2c).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Android.Graphics.Drawables;
using Android.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Application = Xamarin.Forms.Application;
using Page = Xamarin.Forms.Page;
using View = Xamarin.Forms.View;

namespace Android.StandIn
{
    public sealed partial class Phone
    {
        /// <summary>One numbered thing on the screen: what it is, and what a touch on it does.</summary>
        sealed class Target
        {
            public object Item;
            public string Name, Text;
            public Action Tap;
            public Target Parent;
        }

        sealed class WebState { public WebViewSource Source; public string Url, Title, Text; public List<(string Text, string Href)> Links = new List<(string, string)>(); }

        readonly List<Target> targets = new List<Target>();
        readonly HashSet<Page> appeared = new HashSet<Page>();
        readonly ConditionalWeakTable<WebView, WebState> webViews = new ConditionalWeakTable<WebView, WebState>();
        readonly ConditionalWeakTable<ToolbarItem, MenuItem> menuItems = new ConditionalWeakTable<ToolbarItem, MenuItem>();
        StringBuilder text;
        static readonly MethodInfo nameOf = typeof(NameScope).GetMethod("NameOf", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, FieldInfo[]> elementFields = new System.Collections.Concurrent.ConcurrentDictionary<Type, FieldInfo[]>();

        #region drawing

        string Draw()
        {
            text = new StringBuilder();
            targets.Clear();
            var app = Application.Current;
            var main = app?.MainPage;
            var popups = PopupNavigation.Instance.PopupStack;
            var visible = new List<Page>();
            if (main != null)
            {
                foreach (var page in AllPages(main).Concat(main.Navigation.ModalStack.SelectMany(AllPages)).Concat(popups))
                    page.IsPlatformEnabled = true;
                visible = Chain(main.Navigation.ModalStack.LastOrDefault() ?? main);
            }
            foreach (var gone in appeared.Except(visible).Reverse().ToList()) { appeared.Remove(gone); gone.SendDisappearing(); Ui.Touch(); }
            foreach (var shown in visible.Where(p => appeared.Add(p)).ToList()) { shown.SendAppearing(); Ui.Touch(); }
            // A page on the screen has the screen's size (pages that arrange themselves in OnSizeAllocated wait for it).
            foreach (var page in visible.Concat(popups).Where(p => p.Width <= 0)) page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));

            var top = visible.LastOrDefault(p => !(p is IPageContainer<Page> || p is FlyoutPage)) ?? visible.LastOrDefault();
            var popup = popups.LastOrDefault();
            if (popup != null)
                DrawPage(popup, $" (popup over {top?.GetType().Name ?? "nothing"})");
            else if (top != null)
            {
                var where = main.Navigation.ModalStack.Count > 0 ? " (modal)" : visible.OfType<FlyoutPage>().Any(f => f.IsPresented) ? " (drawer)" : "";
                foreach (var tabs in visible.OfType<TabbedPage>())
                    Line(0, "tabs:" + string.Concat(tabs.Children.Select(c =>
                        $" [{Add(new Target { Item = c, Text = c.Title, Tap = () => tabs.CurrentPage = c })}] \"{c.Title}\"{(c == tabs.CurrentPage ? "*" : "")}")));
                DrawPage(top, where);
            }
            else
                text.Insert(0, "== (blank) ==\n");
            if (Xamarin.Essentials.DeviceState.Offline) Line(0, "~ offline");
            if (Dialogs.Count > 0) Line(0, "~ loader: " + Dialogs.Last().Message);
            lock (notes) notes.ForEach(n => Line(0, n));
            lock (alerts)
                foreach (var a in alerts)
                {
                    if (a is AlertArguments al)
                        Line(0, $"! alert \"{al.Title}\" \"{al.Message}\"" + (al.Accept != null ? $"  [accept: {al.Accept}]" : "") + $"  [cancel: {al.Cancel}]");
                    else if (a is ActionSheetArguments s)
                        Line(0, $"! sheet \"{s.Title}\"  [accept: {string.Join(" | ", SheetButtons(s))}]  [cancel: {s.Cancel}]");
                }
            return text.ToString().TrimEnd();
        }

        /// <summary>The page and the pages it shows, outermost first (an open drawer after the detail it covers).</summary>
        static List<Page> Chain(Page p)
        {
            var chain = new List<Page> { p };
            if (p is FlyoutPage f)
            {
                if (f.Detail != null) chain.AddRange(Chain(f.Detail));
                if (f.IsPresented && f.Flyout != null) chain.AddRange(Chain(f.Flyout));
            }
            else if ((p as IPageContainer<Page>)?.CurrentPage is Page current)
                chain.AddRange(Chain(current));
            return chain;
        }

        static Page Inner(Page p) =>
            p is FlyoutPage f ? (f.IsPresented ? f.Flyout : f.Detail) : (p as IPageContainer<Page>)?.CurrentPage;

        static IEnumerable<Page> AllPages(Page p)
        {
            var inner = p is FlyoutPage f ? new[] { f.Flyout, f.Detail }
                : p is NavigationPage n ? n.Navigation.NavigationStack
                : p is MultiPage<Page> m ? (IEnumerable<Page>)m.Children : Enumerable.Empty<Page>();
            return new[] { p }.Concat(inner.Where(c => c != null).SelectMany(AllPages));
        }

        void DrawPage(Page page, string where)
        {
            text.Insert(0, $"== {page.GetType().Name}{where} ==\n");
            foreach (var item in page.ToolbarItems)
            {
                var icon = new Android.Graphics.Canvas();
                menuItems.GetValue(item, i => new MenuItem(i)).Icon.Draw(icon);
                Line(0, $"[{Add(new Target { Item = item, Name = NameOf(item), Text = item.Text, Tap = ((IMenuItemController)item).Activate })}] ToolbarItem{(NameOf(item) == null ? "" : " " + NameOf(item))} \"{item.Text}\" ({icon})");
            }
            Walk(page is ContentPage c ? c.Content : null, 0, null);
        }

        void Walk(Element e, int depth, Target parent)
        {
            if (e == null || e is VisualElement ve && !ve.IsVisible) return;
            var name = NameOf(e);
            var nm = name == null ? "" : " " + name;
            var view = e as View;
            var taps = view?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() ?? new List<TapGestureRecognizer>();
            Action tap = taps.Count > 0 ? () => taps.ForEach(t => t.SendTapped(view)) : (Action)null;
            string line = null, shown = null;
            switch (e)
            {
                case Label l:
                    shown = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
                    if (!string.IsNullOrEmpty(shown) || name != null || tap != null) line = $"Label{nm} \"{shown}\"";
                    break;
                // A tap raises only Clicked here. A touch on an Android button also raises Pressed
                // and Released.
                case Button b: shown = b.Text; tap = b.SendClicked; line = $"Button{nm} \"{b.Text}\""; break;
                case ImageButton ib: tap = ib.SendClicked; line = $"ImageButton{nm} ({Source(ib.Source)})"; break;
                case Entry en:
                    shown = en.Placeholder;
                    line = $"{e.GetType().Name}{nm}  placeholder=\"{en.Placeholder}\"  text=\"{(en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text)}\"";
                    break;
                case SearchBar sb: shown = sb.Placeholder; line = $"SearchBar{nm}  placeholder=\"{sb.Placeholder}\"  text=\"{sb.Text}\""; break;
                case Editor ed: shown = ed.Placeholder; line = $"Editor{nm}  placeholder=\"{ed.Placeholder}\"  text=\"{ed.Text}\""; break;
                case Picker pk:
                    shown = pk.Title;
                    line = $"Picker{nm}  title=\"{pk.Title}\"  selected=\"{(pk.SelectedIndex >= 0 && pk.SelectedIndex < pk.Items.Count ? pk.Items[pk.SelectedIndex] : "")}\"  items: {string.Join(" | ", pk.Items.Select((s, i) => i + "=" + s))}";
                    break;
                case CheckBox cb: tap = () => cb.IsChecked = !cb.IsChecked; line = $"CheckBox{nm} {(cb.IsChecked ? "checked" : "unchecked")}"; break;
                case Switch sw: tap = () => sw.IsToggled = !sw.IsToggled; line = $"Switch{nm} {(sw.IsToggled ? "on" : "off")}"; break;
                case Image im: if (name != null || tap != null || im.Source is UriImageSource) line = $"Image{nm} ({Source(im.Source)})"; break;
                case ActivityIndicator ai: if (ai.IsRunning) line = $"ActivityIndicator{nm} running"; break;
                case WebView wv: line = WebLine(wv, nm); break;
                default: if (tap != null) line = e.GetType().Name + nm; break;
            }
            var me = parent;
            if (line != null)
            {
                if (view != null && !view.IsEnabled) line += "  (disabled)";
                else if (tap != null && !(e is Button || e is ImageButton || e is CheckBox || e is Switch)) line += "  (tappable)";
                me = new Target { Item = e, Name = name, Text = shown, Tap = tap, Parent = parent };
                Line(depth, $"[{Add(me)}] {line}");
                depth++;
            }
            else if (tap != null)
                me = new Target { Item = e, Tap = tap, Parent = parent };
            if (e is ListView lv) { DrawList(lv, nm, depth, me); return; }
            if (e is WebView web) { DrawLinks(web, depth, me); return; }
            foreach (var child in ((IElementController)e).LogicalChildren)
                Walk(child, depth, me);
        }

        void DrawList(ListView lv, string name, int depth, Target parent)
        {
            var items = (ITemplatedItemsList<Cell>)lv.TemplatedItems;
            Line(depth, "ListView" + name);
            Walk(lv.HeaderElement, depth + 1, parent);
            var groups = lv.IsGroupingEnabled ? Enumerable.Range(0, items.Count).Select(g => (g, items.GetGroup(g))).ToList()
                : new List<(int, ITemplatedItemsList<Cell>)> { (-1, items) };
            foreach (var (g, list) in groups)
            {
                if (g >= 0) DrawCell(list.HeaderContent, depth + 1, parent);
                for (var i = 0; i < ((IReadOnlyCollection<Cell>)list).Count; i++)
                {
                    var cell = ((IReadOnlyList<Cell>)list)[i];
                    var index = i;
                    var row = new Target { Item = cell, Text = (cell as TextCell)?.Text, Parent = parent,
                        Tap = () => { if (g >= 0) lv.NotifyRowTapped(g, index, cell); else lv.NotifyRowTapped(index, cell); } };
                    Line(depth + 1, $"[{Add(row)}] row {i}");
                    DrawCell(cell, depth + 2, row);
                }
            }
            Walk(lv.FooterElement, depth + 1, parent);
        }

        void DrawCell(Cell cell, int depth, Target row)
        {
            // Only ViewCell and TextCell, with its subclasses such as ImageCell, show content
            // here. Other cells such as SwitchCell or EntryCell show only their row line, though
            // the Android list draws them.
            if (cell is ViewCell vc) Walk(vc.View, depth, row);
            else if (cell is TextCell tc) Line(depth, $"\"{tc.Text}\" \"{tc.Detail}\"");
        }

        static string Source(ImageSource s) =>
            s is FileImageSource f ? f.File : s is UriImageSource u ? u.Uri?.ToString() : s == null ? "" : "image";

        int Add(Target t)
        {
            targets.Add(t);
            return targets.Count;
        }

        void Line(int depth, string line) => text.Append(new string(' ', 2 * depth)).Append(line.TrimEnd()).Append('\n');

        /// <summary>The x:Name an element has in the XAML (or code-behind field) that made it.</summary>
        static string NameOf(Element e)
        {
            for (var a = e; a != null; a = a.Parent)
                if (NameScope.GetNameScope(a) is NameScope scope && nameOf.Invoke(scope, new object[] { e }) is string n)
                    return n;
            for (var a = e.Parent; a != null; a = a.Parent)
                foreach (var f in elementFields.GetOrAdd(a.GetType(), t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                             .Where(f => typeof(Element).IsAssignableFrom(f.FieldType)).ToArray()))
                    if (f.GetValue(a) == e)
                        return f.Name;
            return string.IsNullOrEmpty(e.AutomationId) ? null : e.AutomationId;
        }

        #endregion

        #region web view

        /// <summary>A visible WebView loads its URL source: Navigating and Navigated for the page and each redirect.</summary>
        string WebLine(WebView wv, string name)
        {
            var state = webViews.GetOrCreateValue(wv);
            if (state.Source != wv.Source)
            {
                state.Source = wv.Source;
                state.Url = null;
                state.Title = state.Text = "";
                state.Links.Clear();
                Ui.Touch();
                if (wv.Source is UrlWebViewSource u) Load(wv, state, u.Url);
                else if (wv.Source is HtmlWebViewSource h) state.Text = PlainText(h.Html);
            }
            return $"WebView{name}  url=\"{state.Url}\"  title=\"{state.Title}\"  text=\"{state.Text}\"";
        }

        /// <summary>
        /// Where the Android WebView renders the page and runs its scripts, this only fetches it:
        /// scripts and styles are dropped, and only the title, up to 300 characters of text and the
        /// links are kept.
        /// </summary>
        async void Load(WebView wv, WebState state, string url)
        {
            var source = state.Source;
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                for (var hop = 0; url != null && hop < 20 && wv.Source == source; hop++)
                {
                    var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
                    wv.SendNavigating(navigating);
                    if (navigating.Cancel) return;
                    state.Url = url;
                    string next = null;
                    var result = WebNavigationResult.Success;
                    try
                    {
                        using (var response = await client.GetAsync(url))
                        {
                            if ((int)response.StatusCode / 100 == 3 && response.Headers.Location != null)
                                next = new Uri(new Uri(url), response.Headers.Location).ToString();
                            else
                            {
                                var html = await response.Content.ReadAsStringAsync();
                                state.Title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value.Trim();
                                state.Text = PlainText(html);
                                state.Links = Regex.Matches(html, "<a[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase)
                                    .Select(m => (PlainText(m.Groups[2].Value), m.Groups[1].Value)).ToList();
                                if (!response.IsSuccessStatusCode) result = WebNavigationResult.Failure;
                            }
                        }
                    }
                    catch (Exception e) when (!(e is OutOfMemoryException))
                    {
                        state.Text = "(page not loaded: " + e.Message + ")";
                        result = WebNavigationResult.Failure;
                    }
                    wv.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, result));
                    url = next;
                    Redraw();
                }
        }

        /// <summary>The page's links, each a line a tap follows (the page then navigates to it).</summary>
        void DrawLinks(WebView wv, int depth, Target parent)
        {
            if (!webViews.TryGetValue(wv, out var state)) return;
            foreach (var (label, href) in state.Links.ToList())
                Line(depth, $"[{Add(new Target { Item = wv, Text = label, Parent = parent, Tap = () => Load(wv, state, new Uri(new Uri(state.Url), href).ToString()) })}] link \"{label}\"");
        }

        static string PlainText(string html)
        {
            var body = Regex.Replace(html ?? "", "<(script|style|title)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var plain = Regex.Replace(System.Net.WebUtility.HtmlDecode(Regex.Replace(body, "<[^>]+>", " ")), "\\s+", " ").Trim();
            return plain.Length > 300 ? plain.Substring(0, 300) + "…" : plain;
        }

        #endregion

        #region commands

        void Execute(string command)
        {
            lock (notes) notes.Clear();
            Redraw();
            var m = Regex.Match(command, "^(\\S+)\\s*(\"[^\"]*\"|\\S+)?\\s*(.*)$");
            var verb = m.Groups[1].Value.ToLowerInvariant();
            var spec = m.Groups[2].Value;
            var rest = m.Groups[3].Value;
            object alert;
            lock (alerts) alert = alerts.LastOrDefault();
            switch (verb)
            {
                case "screen": return;
                case "quit": FinishAll(); return;
                case "offline": Xamarin.Essentials.DeviceState.Offline = true; return;
                case "online": Xamarin.Essentials.DeviceState.Offline = false; return;
                case "notify":
                    if (int.TryParse(spec, out var id)) Open(id.ToString(), null);
                    else Note("! notify <id>");
                    return;
                case "accept":
                case "cancel":
                    var sentence = (spec + " " + rest).Trim().Trim('"');
                    if (alert == null) { Note("! no alert is open"); return; }
                    lock (alerts) alerts.Remove(alert);
                    if (alert is AlertArguments a) a.SetResult(verb == "accept");
                    else if (alert is ActionSheetArguments s)
                        s.SetResult(verb == "cancel" ? s.Cancel : SheetButtons(s).FirstOrDefault(b => sentence == "" || b == sentence));
                    return;
                case "back":
                    if (alert != null) goto case "cancel";
                    var activity = activities.LastOrDefault();
                    if (activity != null) activity.OnBackPressed();
                    return;
            }
            if (alert != null) { Note("! an alert is open: accept or cancel"); return; }
            if (verb == "menu")
            {
                var main = Application.Current?.MainPage;
                var flyout = main == null ? null : Enumerable.Repeat(main.Navigation.ModalStack.LastOrDefault() ?? main, 1)
                    .SelectMany(AllPages).OfType<FlyoutPage>().FirstOrDefault();
                if (flyout != null) flyout.IsPresented = true;
                else Note("! no menu here");
                return;
            }
            var target = Find(spec);
            if (target == null) { Note($"! no element {spec} on the screen"); return; }
            var element = target.Item as VisualElement;
            if (element != null && !element.IsEnabled) { Note($"! {spec} is disabled"); return; }
            var value = rest.Length > 1 && rest.StartsWith("\"") && rest.EndsWith("\"") ? rest.Substring(1, rest.Length - 2) : rest;
            switch (verb)
            {
                case "tap":
                    var t = target;
                    while (t != null && t.Tap == null) t = t.Parent;
                    if (t == null) Note($"! {spec} does nothing when tapped");
                    else t.Tap();
                    return;
                case "type":
                    // The whole text is set at once, so TextChanged fires once, where typing on a
                    // device fires it for each character.
                    if (target.Item is InputView input) input.Text = value;
                    else Note($"! {spec} takes no text");
                    return;
                case "enter":
                    if (target.Item is Entry entry) entry.SendCompleted();
                    else if (target.Item is SearchBar bar) bar.OnSearchButtonPressed();
                    else Note($"! {spec} is not a text field");
                    return;
                case "pick":
                    // Picking sets SelectedIndex directly, and no picker dialog opens as it would
                    // on Android.
                    if (target.Item is Picker picker && int.TryParse(value, out var index) && index >= 0 && index < picker.Items.Count) picker.SelectedIndex = index;
                    else Note($"! pick <picker> <index>");
                    return;
                case "toggle":
                    if (target.Item is CheckBox box) box.IsChecked = !box.IsChecked;
                    else if (target.Item is Switch sw) sw.IsToggled = !sw.IsToggled;
                    else Note($"! {spec} cannot be toggled");
                    return;
                default:
                    Note("! commands: tap, type, enter, pick, toggle, accept, cancel, back, menu, offline, online, notify, screen, quit");
                    return;
            }
        }

        Target Find(string spec)
        {
            if (int.TryParse(spec, out var n)) return n >= 1 && n <= targets.Count ? targets[n - 1] : null;
            var quoted = spec.StartsWith("\"");
            var s = spec.Trim('"');
            return (quoted ? null : targets.FirstOrDefault(t => t.Name == s))
                ?? targets.FirstOrDefault(t => string.Equals(t.Text?.Trim(), s, StringComparison.OrdinalIgnoreCase))
                ?? targets.FirstOrDefault(t => t.Text?.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        static IEnumerable<string> SheetButtons(ActionSheetArguments s) =>
            (s.Destruction == null ? Enumerable.Empty<string>() : new[] { s.Destruction }).Concat(s.Buttons ?? Enumerable.Empty<string>());

        #endregion

        #region toolbar

        /// <summary>A toolbar item as the Android toolbar's menu holds it (its icon may get a badge drawn on).</summary>
        sealed class MenuItem : IMenuItem
        {
            readonly ToolbarItem item;
            Drawable icon;
            public MenuItem(ToolbarItem item) { this.item = item; }
            public string TitleFormatted => item.Text;
            public Drawable Icon => icon ?? (icon = new BitmapDrawable(Source(item.IconImageSource)));
            public IMenuItem SetIcon(Drawable drawable) { icon = drawable; Current.Redraw(); return this; }
        }

        sealed class Menu : IMenu
        {
            readonly List<IMenuItem> items;
            public Menu(List<IMenuItem> items) { this.items = items; }
            public int Size() => items.Count;
            public IMenuItem GetItem(int index) => items[index];
        }

        /// <summary>The toolbar's menu: the toolbar items of the page on top.</summary>
        internal void UpdateToolbarMenu()
        {
            var main = Application.Current?.MainPage;
            Page top = main == null ? null : main.Navigation.ModalStack.LastOrDefault() ?? main;
            while (top != null && Inner(top) != null) top = Inner(top);
            toolbar.Menu = new Menu(top?.ToolbarItems.Select(i => (IMenuItem)menuItems.GetValue(i, x => new MenuItem(x))).ToList() ?? new List<IMenuItem>());
        }

        #endregion
    }
}
