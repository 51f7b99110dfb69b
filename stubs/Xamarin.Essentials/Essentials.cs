// Stand-in for Xamarin.Essentials (the served package's netstandard build throws "not implemented"):
// only the members the app calls. Preferences live in one file in the device's data folder
// (LocalApplicationData), the same store the phone stand-in's default SharedPreferences use.
// Dialer and e-mail calls are handed to the device stand-in's screen through DeviceState.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    /// <summary>What the device stand-in controls and shows: connectivity, and what the phone would open.</summary>
    public static class DeviceState
    {
        public static bool Offline { get; set; }

        /// <summary>Raised with a line such as "dialer: 1800..." when the app opens another phone app.</summary>
        public static event Action<string> Opened;

        internal static void Open(string what) => Opened?.Invoke(what);
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => DeviceState.Offline ? NetworkAccess.None : NetworkAccess.Internet;
    }

    public static class Preferences
    {
        static readonly object gate = new object();

        /// <summary>The store's file: one JSON object of key → value in the device's data folder.</summary>
        public static string StorePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "shared_prefs.json");

        public static JObject Load()
        {
            lock (gate)
                return File.Exists(StorePath) ? JObject.Parse(File.ReadAllText(StorePath)) : new JObject();
        }

        public static void Edit(Action<JObject> change)
        {
            lock (gate)
            {
                var store = Load();
                change(store);
                File.WriteAllText(StorePath, store.ToString(Formatting.Indented));
            }
        }

        static T Read<T>(string key, T defaultValue)
        {
            var token = Load()[key];
            if (token == null || token.Type == JTokenType.Null)
                return defaultValue;
            try { return token.ToObject<T>(); }
            catch (Exception) { return defaultValue; }
        }

        public static string Get(string key, string defaultValue) => Read(key, defaultValue);
        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);
        public static int Get(string key, int defaultValue) => Read(key, defaultValue);

        public static void Set(string key, string value) => Edit(s => s[key] = value);
        public static void Set(string key, bool value) => Edit(s => s[key] = value);
        public static void Set(string key, int value) => Edit(s => s[key] = value);

        public static void Remove(string key) => Edit(s => s.Remove(key));
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            DeviceState.Open("dialer: " + number);
        }
    }

    public class EmailMessage
    {
        public List<string> To { get; set; } = new List<string>();
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            DeviceState.Open("mail to: " + string.Join(", ", message.To));
            return Task.CompletedTask;
        }
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
    }

    public static class Permissions { }
}
