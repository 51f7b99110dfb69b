// Stand-in for Xamarin.Forms.Platform.Android (Forms' Android platform): FormsAppCompatActivity, Forms.Init/Context,
// ColorExtensions, and the headless platform services Forms.Init installs (UI thread, ticker, timers, OpenUri,
// system resources, Application.Properties and the app's file store). What a renderer would draw, the phone stand-in
// writes as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>The activity Forms was started in.</summary>
        public static Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Phone.Current.InitForms();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    using global::Android.Views;
    using AColor = global::Android.Graphics.Color;

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) =>
            new AColor((int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255), (int)(self.A * 255));
    }

    public class FormsAppCompatActivity : Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        Xamarin.Forms.Application application;
        bool started, paused;

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.Current = application;
            application.NavigationProxy.Inner = new ModalNavigation();
            // As the activity does, a new main page gets a new platform: the old page's modal pages go with it.
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(application.MainPage))
                    while (application.NavigationProxy.ModalStack.Count > 0) application.NavigationProxy.PopModalAsync(false);
            };
            Phone.Current.Redraw();
            CheckForAppLink(Intent);
        }

        /// <summary>An ACTION_VIEW intent with data is an app link: handed to the Forms application.</summary>
        void CheckForAppLink(Intent intent)
        {
            if (intent?.Action == Intent.ActionView && Uri.TryCreate(intent.DataString, UriKind.Absolute, out var link))
                application?.SendOnAppLinkRequestReceived(link);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started) { started = true; application?.SendStart(); }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (paused) { paused = false; application?.SendResume(); }
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            application?.SendSleep();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            CheckForAppLink(intent);
        }

        /// <summary>Back goes to the top modal page (or the main page) first; unhandled, the activity finishes.</summary>
        public override void OnBackPressed()
        {
            var main = application?.MainPage;
            if (main != null)
            {
                var modals = main.Navigation.ModalStack;
                var top = modals.LastOrDefault() ?? main;
                if (top.SendBackButtonPressed())
                    return;
                if (modals.Count > 0)
                {
                    main.Navigation.PopModalAsync();
                    return;
                }
            }
            base.OnBackPressed();
        }

        /// <summary>
        /// Only the toolbar id, and only with ToolbarResource set, finds a view. Every other id
        /// gives null, unlike Activity.FindViewById, which searches the content view.
        /// </summary>
        public override View FindViewById(int id) =>
            ToolbarResource != 0 && Phone.Current.ResourceName(GetType(), "Id", id) == "toolbar" ? Phone.Current.Toolbar : null;
    }
}

namespace Android.StandIn
{
    /// <summary>Device.PlatformServices for the phone: its UI thread, timers, ticker and "open" actions.</summary>
    class PlatformServices : IPlatformServices
    {
        readonly Phone phone;
        public PlatformServices(Phone phone) { this.phone = phone; }

        public bool IsInvokeRequired => !phone.Ui.IsCurrent;
        public string RuntimePlatform => Xamarin.Forms.Device.Android;
        /// <summary>
        /// Always Light here, where Android follows the configuration's night mode.
        /// </summary>
        public Xamarin.Forms.OSAppTheme RequestedTheme => Xamarin.Forms.OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => phone.Ui.Post(_ => action(), null);
        public Ticker CreateTicker() => new PhoneTicker(phone);
        public Assembly[] GetAssemblies() =>
            System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Phone).Assembly).Assemblies.ToArray();

        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        public double GetNamedSize(Xamarin.Forms.NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case Xamarin.Forms.NamedSize.Micro: return 10;
                case Xamarin.Forms.NamedSize.Small: return 14;
                case Xamarin.Forms.NamedSize.Medium: return 17;
                case Xamarin.Forms.NamedSize.Large: return 22;
                case Xamarin.Forms.NamedSize.Title: return 24;
                case Xamarin.Forms.NamedSize.Caption: return 12;
                default: return 16;
            }
        }

        /// <summary>
        /// Every name gives Color.Default here, where Android resolves named platform colors.
        /// </summary>
        public Xamarin.Forms.Color GetNamedColor(string name) => Xamarin.Forms.Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new UserStore();
        /// <summary>
        /// Only writes a note on the screen, where Android starts an activity to view the URI.
        /// </summary>
        public void OpenUriAction(Uri uri) => phone.Note("~ opened: " + uri);
        public void QuitApplication() => phone.FinishAll();

        /// <summary>
        /// Every view measures 100 by 20 here, whatever its content or constraints. On Android the
        /// native view is measured.
        /// </summary>
        public Xamarin.Forms.SizeRequest GetNativeSize(Xamarin.Forms.VisualElement view, double widthConstraint, double heightConstraint) =>
            new Xamarin.Forms.SizeRequest(new Xamarin.Forms.Size(100, 20));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => phone.Ui.Post(__ =>
            {
                if (!callback()) timer.Dispose();
                else timer.Change(interval, Timeout.InfiniteTimeSpan);
            }, null), null, interval, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>Drives Forms animations on the UI thread; each tick moves them a whole second on, so they end at once.</summary>
    class PhoneTicker : Ticker
    {
        readonly Phone phone;
        Timer timer;
        public PhoneTicker(Phone phone) { this.phone = phone; }
        protected override void EnableTimer() =>
            timer = new Timer(_ => phone.Ui.Post(__ => SendSignals(1000), null), null, 16, 16);
        protected override void DisableTimer() => timer?.Dispose();
    }

    /// <summary>
    /// Fixed sizes, where Android reads the display: 1080 by 1920 pixels at a factor of 3 gives 360
    /// by 640 scaled units.
    /// </summary>
    class PhoneDeviceInfo : DeviceInfo
    {
        public override Xamarin.Forms.Size PixelScreenSize => new Xamarin.Forms.Size(1080, 1920);
        public override Xamarin.Forms.Size ScaledScreenSize => new Xamarin.Forms.Size(360, 640);
        public override double ScalingFactor => 3;
    }

    public class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, so the Device.Styles keys find nothing here, unlike Android, where
        /// the provider fills them.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new Xamarin.Forms.ResourceDictionary();
    }

    /// <summary>The activity's modal stack: as on Android, an animated pop leaves the stack at once but ends after the
    /// animation, so the popped page keeps its navigation until then (a page may pop the pages beneath it too).
    /// A push outside a NavigationPage lands on a list nothing shows, as before.</summary>
    class ModalNavigation : Xamarin.Forms.INavigation
    {
        readonly List<Xamarin.Forms.Page> modals = new List<Xamarin.Forms.Page>();
        readonly NavigationProxy pushed = new NavigationProxy();
        public IReadOnlyList<Xamarin.Forms.Page> ModalStack => modals;
        public Task PushModalAsync(Xamarin.Forms.Page page) => PushModalAsync(page, true);
        public Task PushModalAsync(Xamarin.Forms.Page page, bool animated) { modals.Add(page); return Task.CompletedTask; }
        public Task<Xamarin.Forms.Page> PopModalAsync() => PopModalAsync(true);
        public async Task<Xamarin.Forms.Page> PopModalAsync(bool animated)
        {
            var page = modals.LastOrDefault();
            modals.Remove(page);
            if (animated) await Task.Yield();
            return page;
        }
        public IReadOnlyList<Xamarin.Forms.Page> NavigationStack => pushed.NavigationStack;
        public void InsertPageBefore(Xamarin.Forms.Page page, Xamarin.Forms.Page before) => pushed.InsertPageBefore(page, before);
        public Task<Xamarin.Forms.Page> PopAsync() => pushed.PopAsync();
        public Task<Xamarin.Forms.Page> PopAsync(bool animated) => pushed.PopAsync(animated);
        public Task PopToRootAsync() => pushed.PopToRootAsync();
        public Task PopToRootAsync(bool animated) => pushed.PopToRootAsync(animated);
        public Task PushAsync(Xamarin.Forms.Page page) => pushed.PushAsync(page);
        public Task PushAsync(Xamarin.Forms.Page page, bool animated) => pushed.PushAsync(page, animated);
        public void RemovePage(Xamarin.Forms.Page page) => pushed.RemovePage(page);
    }

    /// <summary>The app's own file store (UriImageSource keeps its image cache there): a folder in the data folder.</summary>
    class UserStore : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(Path.GetDirectoryName(Xamarin.Essentials.Preferences.StorePath), "files", path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    /// <summary>Application.Properties, written to the data folder: each value as JSON with its type, as they may hold any DTO.</summary>
    public class PropertiesStore : IDeserializer
    {
        static string StorePath => Path.Combine(Path.GetDirectoryName(Xamarin.Essentials.Preferences.StorePath), "properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = new Dictionary<string, object>();
            try
            {
                if (File.Exists(StorePath))
                    foreach (var p in JsonConvert.DeserializeObject<Dictionary<string, KeyValuePair<string, string>>>(File.ReadAllText(StorePath)))
                        properties[p.Key] = p.Value.Key == null ? null : JsonConvert.DeserializeObject(p.Value.Value, Type.GetType(p.Value.Key, true));
            }
            catch (Exception e) { Console.Error.WriteLine("properties not read: " + e.Message); }
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            try
            {
                var stored = properties.ToDictionary(p => p.Key, p => new KeyValuePair<string, string>(p.Value?.GetType().AssemblyQualifiedName, JsonConvert.SerializeObject(p.Value)));
                File.WriteAllText(StorePath, JsonConvert.SerializeObject(stored, Formatting.Indented));
            }
            catch (Exception e) { Console.Error.WriteLine("properties not written: " + e.Message); }
            return Task.CompletedTask;
        }
    }
}
