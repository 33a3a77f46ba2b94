// The stand-in phone: does the host's part of the app as the Android head would. It creates the
// app's real App, shows its pages as text and takes the user's taps and typing as commands, one
// a line on standard input (see README). No app logic.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Switch = Xamarin.Forms.Switch;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    static class Program
    {
        static UiThread ui;
        static Screen last;
        static readonly List<object> alerts = new List<object>();

        static int Main(string[] args)
        {
            string data = Path.GetFullPath(args.Length > 0 ? args[0] : "phone-data");
            Directory.CreateDirectory(data);
            PropertiesStore.File = Path.Combine(data, "properties.json");
            Environment.CurrentDirectory = data;

            ui = new UiThread();
            ui.Crashed = e =>
            {
                Console.WriteLine($"CRASH {e}");
                Console.Out.Flush();
                Environment.Exit(1);
            };
            ui.AfterEach = EnablePages;
            Device.PlatformServices = new PlatformServices(ui);
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesStore>();

            ui.Run(() =>
            {
                // Alerts and action sheets are printed as text lines instead of shown as dialogs;
                // those still open wait in alerts until an answer command.
                MessagingCenter.Subscribe<Page, AlertArguments>(ui, Page.AlertSignalName, (page, alert) => Alert(alert.Title, alert.Message, new[] { alert.Accept, alert.Cancel }, alert));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(ui, Page.ActionSheetSignalName, (page, sheet) =>
                    Alert(sheet.Title, "", sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).ToArray(), sheet));
                var app = new Care_Logger.App();
                app.SendStart();
            });
            Settle(30000);

            bool echo = Console.IsInputRedirected;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (echo)
                    Console.WriteLine($"> {line}");
                if (line == "quit")
                    break;
                try
                {
                    Command(line);
                }
                catch (PhoneError e)
                {
                    Console.WriteLine($"ERROR {e.Message}");
                }
                Settle(30000);
                // Properties are written after every command; on a phone Xamarin.Forms saves them
                // when the app goes to sleep, which this host never sends.
                ui.Run(() => Application.Current.SavePropertiesAsync());
            }
            ui.Run(() => Application.Current.SavePropertiesAsync());
            return 0;
        }

        sealed class PhoneError : Exception
        {
            public PhoneError(string message) : base(message) { }
        }

        /// <summary>Lets the app run until the UI thread is idle and its async work has ended or waits on an alert.</summary>
        static void Settle(int timeout)
        {
            var clock = Stopwatch.StartNew();
            int quiet = 0;
            while (clock.ElapsedMilliseconds < timeout && quiet < 3)
            {
                Thread.Sleep(20);
                bool waiting;
                lock (alerts)
                    waiting = alerts.Count > 0;
                quiet = ui.Idle && (ui.Operations <= 0 || waiting) ? quiet + 1 : 0;
            }
        }

        /// <summary>What the platform does for each page built into the shown tree: its alerts may show,
        /// and a navigation page gets a renderer that does its part of each push and pop.</summary>
        static void EnablePages()
        {
            if (Application.Current == null)
                return;
            foreach (var page in Screen.AllPages())
            {
                if (!page.IsPlatformEnabled)
                    page.IsPlatformEnabled = true;
                if (page is NavigationPage navigation && rendered.Add(navigation))
                {
                    var controller = (INavigationPageController)navigation;
                    controller.PushRequested += Navigate;
                    controller.PopRequested += Navigate;
                    controller.PopToRootRequested += Navigate;
                }
            }
        }

        static readonly HashSet<NavigationPage> rendered = new HashSet<NavigationPage>();

        /// <summary>The renderer's part of a push or pop: as a phone's animated page change, it finishes
        /// on a later turn of the UI thread, and Xamarin.Forms queues navigation asked for meanwhile.</summary>
        static void Navigate(object sender, NavigationRequestedEventArgs args)
        {
            var done = new TaskCompletionSource<bool>();
            ui.Post(_ => done.SetResult(true), null);
            args.Task = done.Task;
        }

        static void Alert(string title, string message, string[] buttons, object args)
        {
            buttons = buttons.Where(b => b != null).ToArray();
            Console.WriteLine($"ALERT \"{title}\": \"{message}\" [{string.Join(", ", buttons)}]");
            // An alert with one button is answered at once with false, without waiting for a tap,
            // unlike a phone, where it stays open until dismissed.
            if (args is AlertArguments alert && buttons.Length == 1)
                ui.Post(_ => alert.SetResult(false), null);
            else
                lock (alerts)
                    alerts.Add(args);
        }

        static void Command(string line)
        {
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "show":
                    ui.Run(() =>
                    {
                        last = Screen.Build();
                        lock (alerts)
                            foreach (var a in alerts)
                                Console.WriteLine(a is AlertArguments al ? $"ALERT \"{al.Title}\": \"{al.Message}\" [{al.Accept}, {al.Cancel}] (open)" : $"ALERT \"{((ActionSheetArguments)a).Title}\" (open)");
                        foreach (var l in last.Lines)
                            Console.WriteLine(l);
                    });
                    break;
                case "tap":
                    Touch(rest, null, Tap);
                    break;
                case "type":
                    Touch(rest, "", (t, text) =>
                    {
                        switch (t.Element)
                        {
                            case Entry entry: entry.Text = text; break;
                            case Editor editor: editor.Text = text; break;
                            case SearchBar search: search.Text = text; break;
                            default: throw new PhoneError("not a text box");
                        }
                    });
                    break;
                case "enter":
                    Touch(rest, null, (t, _) =>
                    {
                        if (!(t.Element is Entry entry))
                            throw new PhoneError("not an Entry");
                        entry.SendCompleted();
                    });
                    break;
                case "pick":
                    Touch(rest, "", Pick);
                    break;
                case "back":
                    ui.Run(() =>
                    {
                        Care_Logger.Views.main.ip?.ActivityOccurred();
                        // When no page takes the back press, only a message is printed; on Android
                        // the activity would close.
                        if (!Application.Current.MainPage.SendBackButtonPressed())
                            Console.WriteLine("(nothing to go back to)");
                    });
                    break;
                case "answer":
                    object open;
                    lock (alerts)
                    {
                        open = alerts.LastOrDefault();
                        if (open != null)
                            alerts.Remove(open);
                    }
                    if (open == null)
                        throw new PhoneError("no alert is open");
                    ui.Run(() =>
                    {
                        if (open is AlertArguments alert)
                            alert.SetResult(rest == alert.Accept);
                        else
                            ((ActionSheetArguments)open).SetResult(rest);
                    });
                    break;
                case "camera":
                    Plugin.Media.CrossMedia.Current.CameraImage = Path.GetFullPath(rest);
                    break;
                case "wait":
                    Thread.Sleep(rest.Length > 0 ? int.Parse(rest) : 1000);
                    break;
                default:
                    throw new PhoneError($"unknown command {verb}");
            }
        }

        /// <summary>A user command on element X (the first word of rest); the remaining text is its argument.</summary>
        static void Touch(string rest, string argumentDefault, Action<Target, string> act)
        {
            string x = rest, argument = argumentDefault;
            if (argumentDefault != null)
            {
                int space = rest.IndexOf(' ');
                x = space < 0 ? rest : rest.Substring(0, space);
                argument = space < 0 ? "" : rest.Substring(space + 1);
            }
            PhoneError error = null;
            ui.Run(() =>
            {
                Care_Logger.Views.main.ip?.ActivityOccurred();
                Target target = Screen.Find(x, last);
                if (target == null)
                    error = new PhoneError($"no element \"{x}\" on the screen");
                else if (target.Element is VisualElement v && !Screen.Enabled(v) && target.Tabs == null)
                    error = new PhoneError($"\"{x}\" is disabled");
                else
                {
                    try
                    {
                        act(target, argument);
                    }
                    catch (PhoneError e)
                    {
                        error = e;
                    }
                }
            });
            if (error != null)
                throw error;
        }

        static void Tap(Target t, string _)
        {
            if (t.Tabs != null)
                t.Tabs.CurrentPage = (Page)t.Element;
            else if (t.List != null)
            {
                Cell cell = t.List.TemplatedItems[t.Row];
                View view = (cell as ViewCell)?.View;
                // A tap on a list row goes to the first view in the cell with a tap gesture, else
                // to the row itself, not to whatever lies under a finger.
                View tapped = view == null ? null : new[] { (Element)view }.Concat(Screen.Descendants(view)).OfType<View>()
                    .FirstOrDefault(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
                if (tapped != null)
                    tapped.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(tapped);
                else
                    t.List.NotifyRowTapped(t.Row, cell);
            }
            else
                switch (t.Element)
                {
                    // The press, release and click come in one go, not as separate touch events
                    // over time.
                    case Button button: button.SendPressed(); button.SendReleased(); button.SendClicked(); break;
                    case Switch toggle: toggle.IsToggled = !toggle.IsToggled; break;
                    case CheckBox check: check.IsChecked = !check.IsChecked; break;
                    case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                        view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
                        break;
                    default: throw new PhoneError("nothing to tap there");
                }
        }

        static void Pick(Target t, string choice)
        {
            switch (t.Element)
            {
                case Picker picker:
                    int index = picker.Items.IndexOf(choice);
                    if (index < 0)
                        index = picker.Items.ToList().FindIndex(i => string.Equals(i, choice, StringComparison.OrdinalIgnoreCase));
                    if (index < 0 && !int.TryParse(choice, out index))
                        throw new PhoneError($"no item \"{choice}\"");
                    if (index < 0 || index >= picker.Items.Count)
                        throw new PhoneError($"no item {index}");
                    picker.SelectedIndex = index;
                    break;
                case DatePicker date:
                    // Dates are typed as yyyy-MM-dd and times as hh:mm, set directly rather than
                    // chosen through a dialog.
                    date.Date = DateTime.ParseExact(choice, "yyyy-MM-dd", null);
                    break;
                case TimePicker time:
                    time.Time = TimeSpan.ParseExact(choice, "hh\\:mm", null);
                    break;
                default:
                    throw new PhoneError("not a picker");
            }
        }
    }
}
