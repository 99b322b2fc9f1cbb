// Stand-in for the phone and its screen (no Android here): starts the app's launcher activity as
// Android would, prints the screen as text and takes typed taps and system events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android;
using Android.App;
using Plugin.BluetoothLE;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

// The app's own data folder, as Android gives each app one; the settings file lands there.
var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".evravel-phone");
Directory.CreateDirectory(dataFolder);
Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);

if (args.Length > 0)
    Load(args[0]);
// Android picks the launcher from the app's manifest; here it is the one type in the app's
// assembly marked MainLauncher, and Single throws when there are none or several.
var launcher = typeof(EvraVel.Droid.MainActivity).Assembly.GetTypes()
    .Single(t => t.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(a => a.MainLauncher));
var activity = SimulatedPhone.Launch(launcher).Result;
var asleep = false;
Show(500);

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    var rest = words.Length > 1 ? words[1] : "";
    var wait = 500;
    try
    {
        switch (words[0])
        {
            case "quit":
                return;
            case "tap":
                OnMain(() => Tap(rest));
                break;
            case "size":
                var size = rest.Split(' ').Select(double.Parse).ToArray();
                SimulatedPhone.Screen = (size[0], size[1]);
                OnMain(() => Application.Current.MainPage.Layout(new Rectangle(0, 0, size[0], size[1])));
                break;
            case "bluetooth":
                OnMain(() => SimulatedPhone.SwitchBluetooth(OnOff(rest)));
                break;
            case "location":
                OnMain(() => SimulatedPhone.SwitchLocation(OnOff(rest)));
                break;
            case "allow":
            case "deny":
                SimulatedPhone.SetPermissions(words[0] == "allow", new EvraVel.Droid.BluetoothPermission().RequiredPermissions.Select(p => p.androidPermission));
                break;
            case "sleep":
                if (!asleep)
                    SimulatedPhone.Sleep(activity).Wait();
                asleep = true;
                break;
            case "resume":
                if (asleep)
                    SimulatedPhone.Resume(activity).Wait();
                asleep = false;
                break;
            case "load":
                Load(rest);
                break;
            case "wait":
                wait = (int)(double.Parse(rest) * 1000);
                break;
            default:
                throw new ArgumentException("Unknown command: " + words[0] + " (tap TEXT, size W H, bluetooth on|off, location on|off, allow, deny, sleep, resume, load FILE, wait SECONDS, quit)");
        }
    }
    catch (Exception e)
    {
        Console.WriteLine("! " + (e.InnerException ?? e).Message);
        continue;
    }
    Show(wait);
}

static bool OnOff(string word) => word == "on" ? true : word == "off" ? false : throw new ArgumentException("Say on or off");

static void OnMain(Action action) => MainThread.InvokeOnMainThreadAsync(action).Wait();

// Sensors file: one a line: ID NAME MANUFACTURER-HEX SERVICE/CHARACTERISTIC=HEX|- ... [out-of-range]
static void Load(string file)
{
    CrossBleAdapter.Current.Sensors = File.ReadAllLines(file)
        .Select(l => l.Trim())
        .Where(l => l != "" && !l.StartsWith('#'))
        .Select(l =>
        {
            var fields = l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var characteristics = fields.Skip(3).Where(f => f.Contains('=')).Select(f => f.Split('=')).ToDictionary(
                f => (Guid.Parse(f[0].Split('/')[0]), Guid.Parse(f[0].Split('/')[1])),
                f => f[1] == "-" ? null : Convert.FromHexString(f[1]));
            return new SimulatedSensor(Guid.Parse(fields[0]), fields[1], Convert.FromHexString(fields[2]), characteristics, fields.Contains("out-of-range"));
        }).ToList();
}

// Taps the visible button, option or list item that shows the text.
static void Tap(string text)
{
    foreach (var element in Visible(Application.Current.MainPage))
    {
        if (element is Button button && Same(button.Text, text))
        {
            ((IButtonController)button).SendClicked();
            return;
        }
        if (element is RadioButton radio && Same(radio.Content?.ToString(), text))
        {
            radio.IsChecked = true;
            return;
        }
        if (element is ListView list)
        {
            var item = list.ItemsSource.Cast<object>().FirstOrDefault(i => Same(ItemText(list, i), text));
            if (item != null)
            {
                list.SelectedItem = item;
                return;
            }
        }
    }
    throw new ArgumentException("Nothing to tap shows: " + text);
}

static bool Same(string shown, string text) => string.Equals(shown?.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase);

static string ItemText(ListView list, object item)
{
    var cell = (TextCell)list.ItemTemplate.CreateContent();
    cell.BindingContext = item;
    return cell.Text;
}

// The visible elements in order, not descending into the views that draw their own content.
static IEnumerable<Element> Visible(Element element)
{
    if (element is VisualElement visual && !visual.IsVisible)
        yield break;
    yield return element;
    if (element is RadioButton || element is ListView || element is Button)
        yield break;
    foreach (var child in ((IElementController)element).LogicalChildren)
        foreach (var shown in Visible(child))
            yield return shown;
}

// Waits for the app to settle, then prints the screen.
static void Show(int milliseconds)
{
    // A fixed pause rather than a wait for any event, so work the app finishes later only shows in
    // the next print.
    Thread.Sleep(milliseconds);
    OnMain(() =>
    {
        var window = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.Window;
        var statusBar = window.Flags.HasFlag(Android.Views.WindowManagerFlags.Fullscreen) ? "hidden" : "shown, " + window.StatusBarColor;
        var navigationHidden = ((int)window.DecorView.SystemUiVisibility & (int)Android.Views.SystemUiFlags.HideNavigation) != 0;
        var page = Application.Current.MainPage;
        Console.WriteLine($"==== status bar {statusBar} | navigation bar {(navigationHidden ? "hidden" : "shown")} | screen {SimulatedPhone.Screen.Width}x{SimulatedPhone.Screen.Height} | page {page.BackgroundColor.ToHex()}");
        foreach (var element in Visible(page))
        {
            switch (element)
            {
                case Label label when !string.IsNullOrEmpty(label.Text):
                    var text = label.FontFamily == "DraroroFont" ? "[glyph " + string.Join(" ", label.Text.Select(c => ((int)c).ToString("x4"))) + "]" : label.Text;
                    Console.WriteLine($"  {text.Replace("\n", "\n  ")}   ({label.TextColor.ToHex()})");
                    break;
                case Image image when image.Source is FontImageSource glyph:
                    Console.WriteLine($"  [glyph {(int)glyph.Glyph[0]:x4}]   ({glyph.Color.ToHex()})");
                    break;
                case Button button:
                    Console.WriteLine($"  [ {button.Text} ]{(button.IsEnabled ? "" : " (disabled)")}");
                    break;
                case RadioButton radio:
                    Console.WriteLine($"  ({(radio.IsChecked ? "x" : " ")}) {radio.Content}");
                    break;
                case ListView list:
                    foreach (var item in list.ItemsSource.Cast<object>())
                        Console.WriteLine($"  {(item == list.SelectedItem ? ">" : " ")} {ItemText(list, item)}");
                    break;
            }
        }
        // No activity is shown; each started intent is printed once and then cleared.
        foreach (var intent in SimulatedPhone.StartedActivities)
            Console.WriteLine("  -> opened " + intent);
        SimulatedPhone.StartedActivities.Clear();
    });
}
