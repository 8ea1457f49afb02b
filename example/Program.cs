// The host: does Android's part (creates MainApplication and MainActivity and runs their lifecycle), then reads
// one user action or phone event a line from standard input and prints the screen as text after each.
using System.Collections.Concurrent;
using System.Reflection;
using Android.Nfc;
using Android.Runtime;
using MauiStubs;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using SkiaSharp.Views.Maui.Controls;
using VirtualCard;
using VirtualCard.Pages.ContentViews;
using VirtualCard.Services;
using ZXing.Net.Maui.Controls;

// The loop is installed first, as the main thread's synchronization context. That way every await
// and post the app makes lands in this queue and runs only while RunFor or RunUntil drains it.
var loop = MainLoop.Install();
Phone.PreferencesFile = Environment.GetEnvironmentVariable("VIRTUALCARD_PREFERENCES") ?? "virtualcard-preferences.json";
// This is how long each command lets the app's queue run before printing, 800 ms by default; a
// non-integer value stops the run here.
var settle = TimeSpan.FromMilliseconds(int.Parse(Environment.GetEnvironmentVariable("VIRTUALCARD_SETTLE_MS") ?? "800"));
// Clocks are kept by name, so a later clock line for the same name changes that clock instead of
// adding another.
var clocks = new Dictionary<string, Clock>();

// One address serves all three server fields, so whichever server the login page switches to,
// requests reach this one.
NetworkService.NET_ONE_ENDPOINT = NetworkService.NET_SIX_ENDPOINT = NetworkService.BASE_ENDPOINT =
    Environment.GetEnvironmentVariable("VIRTUALCARD_SERVER") ?? "http://127.0.0.1:5080";
// The phone's state before the app starts: lines as in the input, separated by ';'.
foreach (var line in (Environment.GetEnvironmentVariable("VIRTUALCARD_PHONE") ?? "").Split(';'))
    HandleLine(line);
// The app is created after the phone lines ran, so it starts with that network, permission and
// preference state. An unset variable yields one empty line, which Handle skips. Then Android's
// order follows: application, activity created without saved state, then resumed.
var application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
application.OnCreate();
var activity = new MainActivity();
activity.PerformCreate(null);
activity.PerformResume();

// A background thread reads the input, so the main thread never blocks on the console and keeps
// running the app's timers and continuations.
var lines = new BlockingCollection<string>();
var running = true;
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null && running)
        lines.Add(line);
    lines.CompleteAdding();
}) { IsBackground = true }.Start();

// The main thread: runs the app's queue, and each line in turn.
loop.RunFor(settle);
Print();
while (running)
{
    string line = null;
    // The app's queue runs in 50 ms slices until a line arrives or the input has ended. At end of
    // input TryTake fails and IsCompleted holds, so line stays null and the loop breaks.
    if (!loop.RunUntil(() => lines.TryTake(out line) || lines.IsCompleted, TimeSpan.FromMilliseconds(50)))
        continue;
    if (line == null)
        break;
    HandleLine(line);
    if (Phone.Closed)
    {
        // Once a command leaves the phone closed, the activity is paused and nothing more is read
        // or printed.
        activity.PerformPause();
        Console.WriteLine("(app closed)");
        break;
    }
    Print();
}

// A line of input: its error is printed, and the run goes on.
void HandleLine(string line)
{
    try
    {
        // At most three words are split off, so the last keeps its spaces: "type NameEntry two
        // words" sets the text "two words".
        Handle(line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries));
    }
    catch (Exception ex)
    {
        // Errors thrown by the command, or by app work during its settle time, land here and cut
        // that settle short.
        Console.WriteLine($"! {ex.Message}");
    }
}

void Handle(string[] words)
{
    if (words.Length == 0 || words[0].StartsWith('#'))
        return;
    Console.WriteLine("> " + string.Join(' ', words));
    string Arg(int i) => words.Length > i ? words[i] : "";
    switch (words[0])
    {
        case "type": ((Entry)Find(Arg(1))).Text = Arg(2); break;
        case "return": ((Entry)Find(Arg(1))).SendCompleted(); break;
        case "tap":
            // A tap lands on the element, or on the nearest one around it that takes taps.
            var target = (Element)Find(Arg(1));
            // A label inside a tappable tile climbs to the tile. If the climb stops at something
            // that is not a View, such as the page, the cast below throws.
            while (target is View { GestureRecognizers.Count: 0 } and not (Button or CheckBox) && target.Parent != null)
                target = target.Parent;
            if (target is Button button) button.SendClicked();
            else if (target is CheckBox box) box.IsChecked = !box.IsChecked;
            else ((View)target).SendTapped();
            break;
        case "press": ((Button)Find(Arg(1))).SendPressed(); break;
        case "release": ((Button)Find(Arg(1))).SendReleased(); break;
        case "back":
            if (!Application.Current.MainPage.SendBackButtonPressed()) Application.Current.Quit();
            break;
        case "wait": loop.RunFor(TimeSpan.FromMilliseconds(int.Parse(Arg(1)))); return;
        case "offline": Phone.NetworkAccess = NetworkAccess.None; break;
        case "online": Phone.NetworkAccess = NetworkAccess.Internet; break;
        case "finger": Phone.Finger = Enum.Parse<Finger>(Arg(1), true); break;
        case "bluetooth": if (Arg(1) == "on") Radio.On(); else Radio.Off(); break;
        case "clock":
            // The first line for a name puts a clock in range with signal 0 and the app's service
            // and characteristic ids. Each line then sets its signal in dBm or makes its writes
            // throw.
            if (!clocks.TryGetValue(Arg(1), out var clock))
                clocks[Arg(1)] = clock = Radio.PutClock(Arg(1), 0, BluetoothService.ServiceUuid, BluetoothService.CharacteristicUuid);
            if (Arg(2) == "fail") clock.FailWrites = true; else clock.Rssi = int.Parse(Arg(2));
            break;
        case "deny": Phone.DeniedPermissions.Add(Arg(1)); break;
        case "allow": Phone.DeniedPermissions.Remove(Arg(1)); break;
        case "answer": Phone.AnswerAlert(Arg(1) == "yes"); break;
        case "pref": Preferences.Set(Arg(1), Arg(2)); break;
        case "nfc": NfcAdapter.Default.HoldTag(); break;
        default: Console.WriteLine("? type NAME TEXT | return NAME | tap NAME | press NAME | release NAME | back | wait MS | offline | online | finger none|match|nomatch | bluetooth on|off | clock NAME RSSI|fail | deny PERMISSION | allow PERMISSION | answer yes|no | pref KEY VALUE | nfc"); return;
    }
    loop.RunFor(settle);
}

Page CurrentPage() => ((NavigationPage)Application.Current.MainPage).CurrentPage;

// NAME, or NAME.N for the Nth child of a named layout.
object Find(string name)
{
    var parts = name.Split('.');
    var element = CurrentPage().FindByName(parts[0]) ?? throw new ArgumentException($"No element {parts[0]} on {CurrentPage().GetType().Name}");
    // "Rows.2" gives the third child of Rows; parts after the second are ignored, and a non-layout
    // element or a bad index throws.
    return parts.Length > 1 ? ((Layout)element).Children[int.Parse(parts[1])] : element;
}

void Print()
{
    var page = CurrentPage();
    var background = (page.Background as LinearGradientBrush)?.GradientStops[0].Color.ToHex();
    Console.WriteLine($"== {page.GetType().Name}{(background == null ? "" : $" (background {background})")}");
    // The page's x:Name fields (its own and BasePage's), by element.
    var names = page.GetType().BaseType.GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
        .Concat(page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
        .Where(f => f.GetValue(page) is Element).DistinctBy(f => f.GetValue(page)).ToDictionary(f => f.GetValue(page), f => f.Name);
    // The base type's fields come first in the names dictionary, so DistinctBy keeps BasePage's
    // name for an element that both name. Null and non-element fields are dropped.
    Show(((ContentPage)page).Content, names, "  ");
    foreach (var url in Phone.OpenedUrls)
        Console.WriteLine($"  browser: {url}");
    // Each URL prints once, after the step that opened it, while an alert keeps printing until it
    // is answered.
    Phone.OpenedUrls.Clear();
    if (Phone.Alert is { } alert)
        Console.WriteLine($"  alert: {alert.Title} | {alert.Message} | {alert.Accept ?? ""} {alert.Cancel}".TrimEnd());
    Console.Out.Flush();
}

// Prints the visible texts under the element; a named overlay (popup, loading, message) heads its own lines.
void Show(Element element, Dictionary<object, string> names, string indent)
{
    if (element is not VisualElement view || !view.IsVisible || view.Opacity <= 0 || Math.Abs(view.TranslationY) > 1000)
        return;
    var name = names.GetValueOrDefault(element);
    // A password entry prints "abc" as [***] plus its placeholder, and an unnamed Image prints
    // nothing.
    var text = element switch
    {
        Label label => label.Text ?? label.FormattedText?.ToString(),
        Entry entry => $"[{(entry.IsPassword && entry.Text.Length > 0 ? new string('*', entry.Text.Length) : entry.Text)}] ({entry.Placeholder})",
        CheckBox box => box.IsChecked ? "[x]" : "[ ]",
        ImageButton image => $"({image.Source})",
        Image image when name != null => $"<{image.Source}>",
        Button button => $"({button.Text})",
        BarcodeGeneratorView code => $"QR {code.Value}",
        CircularProgressBar bar => $"{bar.Progress:P0} {bar.Color.ToHex()}",
        _ => null,
    };
    // Text made only of private-use characters, as icon fonts use, prints as (icon).
    if (text != null && text.Length > 0 && text.All(c => c >= '\ue000' && c <= '\uf8ff'))
        text = "(icon)";
    if (text != null)
        Console.WriteLine($"{indent}{element.GetType().Name}{(name == null ? "" : " " + name)}: {text.Replace("\n", " / ")}");
    if (element is ContentView overlay && name != null)
    {
        // The lines are buffered so the [name] header appears only when something inside is
        // visible. The return below keeps the content from printing twice.
        var output = Console.Out;
        var lines = new StringWriter();
        Console.SetOut(lines);
        Show(overlay.Content, names, indent + "  ");
        Console.SetOut(output);
        if (lines.ToString().Length > 0)
            Console.Write($"{indent}[{name}]\n{lines}");
        return;
    }
    // Only layouts, ContentViews and Borders are descended into; the children of any other element
    // are not printed.
    var children = element switch
    {
        Layout layout => layout.Children.OfType<Element>(),
        ContentView content => [content.Content],
        Border border => [border.Content],
        _ => [],
    };
    foreach (var child in children)
        Show(child, names, indent);
}
