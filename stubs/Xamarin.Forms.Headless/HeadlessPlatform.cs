// Stand-in for a Xamarin.Forms platform (the renderer and the device), which needs a phone: it
// runs the app's pages headless. It fills Device.PlatformServices, shows the pages, prints each
// alert and leaves it to its caller (a test, the start) to answer, and makes the touches that a
// person would make: typing, tapping, clicking and selecting a row.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Headless
{
    public static class HeadlessPlatform
    {
        static readonly BlockingCollection<AlertArguments> alerts = new BlockingCollection<AlertArguments>();

        // The theme that the phone reports.
        public static OSAppTheme Theme { get; set; } = OSAppTheme.Light;

        static bool started;

        public static void Init()
        {
            if (started)
                return;
            started = true;
            Device.PlatformServices = new Services();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertyStore>();
            MessagingCenter.Subscribe<Page, AlertArguments>(alerts, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"[alert] {alert.Title}: {alert.Message} [{string.Join(" / ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}]");
                alerts.Add(alert);
            });
        }

        public static void LoadApplication(Application app)
        {
            app.ModalPushing += (sender, e) => e.Modal.IsPlatformEnabled = true;
            app.ModalPushed += (sender, e) => e.Modal.SendAppearing();
            app.ModalPopped += (sender, e) => e.Modal.SendDisappearing();
            app.MainPage.IsPlatformEnabled = true;
            app.MainPage.SendAppearing();
        }

        // The page on top: the last modal one, else the main page's current page.
        public static Page CurrentPage
        {
            get
            {
                Page main = Application.Current.MainPage;
                return main.Navigation.ModalStack.LastOrDefault() ?? (main as NavigationPage)?.CurrentPage ?? main;
            }
        }

        // The oldest alert not yet answered, waiting for one up to the timeout; null if none came.
        public static AlertArguments NextAlert(int seconds = 30)
        {
            alerts.TryTake(out AlertArguments alert, TimeSpan.FromSeconds(seconds));
            return alert;
        }

        // Waits until the condition holds, up to the timeout.
        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        // A person's touch: a click on a button, a tick on a box, a row selected, or else the
        // taps that the view's recognizers wait for.
        public static void Touch(Element element)
        {
            switch (element)
            {
                case Button button: button.SendClicked(); break;
                case ImageButton imageButton: imageButton.SendClicked(); break;
                case CheckBox box: box.IsChecked = !box.IsChecked; break;
                case Cell cell: ((ListView)cell.Parent).SelectedItem = cell.BindingContext; break;
                case View view:
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    break;
            }
        }

        // The elements that show on the page, in order, hidden ones left out.
        public static List<Element> Elements(Element element)
        {
            var found = new List<Element>();
            if (element is VisualElement visual && !visual.IsVisible)
                return found;
            found.Add(element);
            if (element is ListView list)
            {
                var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                var groups = list.IsGroupingEnabled ? Enumerable.Range(0, items.Count).Select(items.GetGroup) : new[] { items };
                foreach (var group in groups)
                {
                    if (group.HeaderContent != null)
                        found.AddRange(Elements(group.HeaderContent));
                    for (int i = 0; i < group.Count; i++)
                        found.AddRange(Elements(group[i]));
                }
            }
            else
            {
                foreach (Element child in ((IElementController)element).LogicalChildren)
                    found.AddRange(Elements(child));
            }
            return found;
        }

        static bool Touchable(Element element) =>
            element is Entry || element is Button || element is ImageButton || element is CheckBox
            || (element is Cell cell && !(cell.BindingContext is System.Collections.IEnumerable))
            || (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any());

        static string Describe(Element element)
        {
            string name = string.IsNullOrEmpty(element.StyleId) ? "" : " " + element.StyleId;
            switch (element)
            {
                case Entry entry: return $"Entry{name} ({entry.Placeholder}): {entry.Text}";
                case Label label: return $"Label{name}: {label.Text}";
                case Button button: return $"Button{name}: {button.Text} {button.CommandParameter}";
                case ImageButton imageButton: return $"ImageButton{name}: {imageButton.Source}";
                case CheckBox box: return $"CheckBox{name}: {(box.IsChecked ? "ticked" : "not ticked")}";
                case Image image when image.Source != null: return $"Image{name}: {image.Source}";
                case Cell cell when Touchable(cell): return "Row (select)";
                default: return Touchable(element) ? element.GetType().Name + name : null;
            }
        }

        // Prints the page on top: its type and what shows on it, the touchable views numbered.
        public static List<Element> Show()
        {
            Page page = CurrentPage;
            Console.WriteLine("== " + page.GetType().Name);
            var touchable = new List<Element>();
            foreach (Element element in Elements(page))
            {
                string text = Describe(element);
                if (text == null)
                    continue;
                if (Touchable(element))
                {
                    touchable.Add(element);
                    Console.WriteLine($"  [{touchable.Count}] {text}");
                }
                else
                    Console.WriteLine("      " + text);
            }
            return touchable;
        }

        // The start's loop: a person's input, one line a step, until the input ends.
        //   type N TEXT   types TEXT into entry N       tap N   touches view N
        //   yes | no      answers the oldest alert       wait PAGE   waits until PAGE shows
        //   theme dark|light                            (an empty line shows the page again)
        // When the input ends, the person leaves the app: it goes to sleep and its properties are
        // saved, as on a phone.
        public static void Run(TextReader input)
        {
            List<Element> touchable = Show();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, 3);
                try
                {
                    switch (words[0])
                    {
                        case "type": ((Entry)touchable[int.Parse(words[1]) - 1]).Text = words.Length > 2 ? words[2] : ""; break;
                        case "tap": Touch(touchable[int.Parse(words[1]) - 1]); break;
                        case "yes":
                        case "no": (NextAlert() ?? throw new InvalidOperationException("no alert")).SetResult(words[0] == "yes"); break;
                        case "wait": if (!WaitFor(() => CurrentPage.GetType().Name == words[1])) throw new TimeoutException(words[1] + " did not show"); break;
                        case "theme": Theme = words[1] == "dark" ? OSAppTheme.Dark : OSAppTheme.Light; break;
                    }
                }
                catch (Exception x) when (!(x is OutOfMemoryException))
                {
                    Console.WriteLine("? " + x.Message);
                }
                Thread.Sleep(200);
                touchable = Show();
            }
            Application.Current.SendSleepAsync().Wait();
        }
    }

    class Services : IPlatformServices
    {
        public bool IsInvokeRequired => false;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => HeadlessPlatform.Theme;
        public void BeginInvokeOnMainThread(Action action) => action();
        public Ticker CreateTicker() => new HeadlessTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => GetHash(input);
        public Color GetNamedColor(string name) => Color.Default;
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(view.WidthRequest, view.HeightRequest));
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new ImageCache();
        public void OpenUriAction(Uri uri) => Console.WriteLine("[open] " + uri);
        public void QuitApplication() => Console.WriteLine("[quit]");
        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            Task.Run(async () => { do await Task.Delay(interval); while (callback()); });
    }

    // The folder where UriImageSource keeps the pictures that it fetched.
    class ImageCache : IIsolatedStorageFile
    {
        static readonly string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ImageCache");

        static string Full(string path) => Path.Combine(root, path);
        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
    }

    // The file where Application.Properties are kept between starts, in the phone's folder.
    class PropertyStore : IDeserializer
    {
        static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

        static string Path => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "PropertyStore.forms");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(Path))
                return Task.FromResult<IDictionary<string, object>>(null);
            using (Stream stream = File.OpenRead(Path))
                return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(stream));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            using (Stream stream = File.Create(Path))
                serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            return Task.CompletedTask;
        }
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class HeadlessTicker : Ticker
    {
        Timer timer;
        protected override void EnableTimer() => timer = new Timer(_ => SendSignals(), null, 0, 16);
        protected override void DisableTimer() => timer?.Dispose();
    }
}
