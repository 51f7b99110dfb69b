// Stand-in for Mono.Android (the Android API): only the members the head's files call. Activities run on
// the phone stand-in (Android.StandIn.Phone), which starts them, keeps their stack and draws what they show.
// The default SharedPreferences are the Xamarin.Essentials stand-in's Preferences store (one file in the data folder).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.StandIn;
using Newtonsoft.Json.Linq;

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>On a phone this renumbers library resource ids; here the ids are already final.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void PutString(string key, string value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
        public int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public bool ContainsKey(string key) => values.ContainsKey(key);
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public string Scheme => text.Contains(":") ? text.Substring(0, text.IndexOf(':')) : null;
        public string Host => System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? u.Host : null;
        public override string ToString() => text;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public byte A, R, G, B;
        public Color(int r, int g, int b, int a = 255) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable
    {
        /// <summary>Where the drawable draws itself: nothing lays the toolbar out here, so it stays empty.</summary>
        public Rect Bounds { get; } = new Rect();
        public virtual void Draw(Canvas canvas) { }
    }

    /// <summary>An image from the app's drawables, by file name.</summary>
    public class BitmapDrawable : Drawable
    {
        public string File { get; }
        public BitmapDrawable(string file) { File = file; }
        public override void Draw(Canvas canvas) => canvas.Keep(File);
    }
}

namespace Android.Graphics
{
    public class Rect
    {
        public int Left, Top, Right;
        public int Width() => Right - Left;
    }

    public class Paint
    {
        public enum Align { Left, Center, Right }
        public Color Color { get; set; }
        public float TextSize { get; set; }
        public Align TextAlign { get; set; }
    }

    /// <summary>Keeps what is drawn on it, in order, as the words the screen shows (e.g. "ic_cart.png circle #FFDF3277 "1" #FFFFFFFF").</summary>
    public class Canvas
    {
        readonly List<string> drawn = new List<string>();
        internal void Keep(string what) => drawn.Add(what);
        public void DrawCircle(float cx, float cy, float radius, Paint paint) => Keep("circle " + paint.Color);
        public void DrawText(string text, float x, float y, Paint paint) => Keep($"\"{text}\" {paint.Color}");
        public override string ToString() => string.Join(" ", drawn);
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800 }

    [Flags]
    public enum PackageInfoFlags { None = 0 }

    public class PackageInfo
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
    }

    /// <summary>
    /// Unlike Android, which throws NameNotFoundException for a package that is not installed, this
    /// stub ignores packageName and flags and always gives the head's own package info.
    /// </summary>
    public class PackageManager
    {
        /// <summary>The head's package: name and version from its AndroidManifest.xml.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            new PackageInfo { PackageName = packageName, VersionName = Phone.Current.Manifest.VersionName };
    }
}

namespace Android.Content
{
    using Android.App;
    using Android.Content.PM;

    public class ContentResolver { }

    public class Context
    {
        public virtual Context ApplicationContext => Application.Context;
        public virtual string PackageName => Phone.Current.Manifest.Package;
        public virtual PackageManager PackageManager { get; } = new PackageManager();
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();
        public virtual void StartActivity(Intent intent) => Phone.Current.StartActivity(intent, this as Activity);
    }

    public class ContextWrapper : Context
    {
        /// <summary>
        /// This stub always gives the application context, while on Android it is the context the
        /// wrapper was built around.
        /// </summary>
        public Context BaseContext => Application.Context;
    }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x4000000, SingleTop = 0x20000000 }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent() { }
        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(string action, Android.Net.Uri uri = null) { Action = action; Data = uri; }

        /// <summary>The activity class an explicit intent names (a ComponentName on a phone).</summary>
        public Type Component { get; set; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public ActivityFlags Flags { get; set; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, int value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;
        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        public bool HasExtra(string name) => extras.ContainsKey(name);
    }

    public interface ISharedPreferences
    {
        int GetInt(string key, int defValue);
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        void Apply();
        bool Commit();
    }

    /// <summary>The default preferences: the same store as Xamarin.Essentials.Preferences.</summary>
    class DefaultSharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly List<Action<JObject>> changes = new List<Action<JObject>>();

        /// <summary>
        /// A stored value of another type gives defValue here, while Android's SharedPreferences
        /// throws ClassCastException instead.
        /// </summary>
        T Read<T>(string key, T defValue)
        {
            var token = Xamarin.Essentials.Preferences.Load()[key];
            try { return token == null || token.Type == JTokenType.Null ? defValue : token.ToObject<T>(); }
            catch (Exception) { return defValue; }
        }

        public int GetInt(string key, int defValue) => Read(key, defValue);
        public string GetString(string key, string defValue) => Read(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public bool Contains(string key) => Xamarin.Essentials.Preferences.Load()[key] != null;
        public ISharedPreferencesEditor Edit() => new DefaultSharedPreferences();

        ISharedPreferencesEditor Change(Action<JObject> change) { changes.Add(change); return this; }
        public ISharedPreferencesEditor PutInt(string key, int value) => Change(s => s[key] = value);
        public ISharedPreferencesEditor PutString(string key, string value) => Change(s => s[key] = value);
        public ISharedPreferencesEditor PutBoolean(string key, bool value) => Change(s => s[key] = value);
        public ISharedPreferencesEditor Remove(string key) => Change(s => s.Remove(key));
        public void Apply() => Xamarin.Essentials.Preferences.Edit(s => changes.ForEach(c => c(s)));
        public bool Commit() { Apply(); return true; }
    }
}

namespace Android.Preferences
{
    using Android.Content;

    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => new DefaultSharedPreferences();
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The device's id: made once per data folder, like ANDROID_ID per install.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                if (name != AndroidId) return null;
                var id = Xamarin.Essentials.Preferences.Load()["android_id"]?.ToString();
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString("N").Substring(0, 16);
                    Xamarin.Essentials.Preferences.Edit(s => s["android_id"] = id);
                }
                return id;
            }
        }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Views;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPathPrefix { get; set; }
        public bool AutoVerify { get; set; }
    }

    public class Application : ContextWrapper
    {
        /// <summary>The application's context (the phone's one Application object).</summary>
        public static Context Context => Phone.Current.AndroidApplication;
    }

    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; }
        public Application Application => (Application)global::Android.App.Application.Context;
        public bool IsFinishing { get; internal set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public void Finish() => Phone.Current.Finish(this);
        public void FinishAffinity() => Phone.Current.FinishAll();

        /// <summary>Views by id; the only view this stand-in draws natively is the Forms toolbar.</summary>
        public virtual View FindViewById(int id) => null;

        // The phone drives the lifecycle through these.
        internal void Create(Bundle b) => OnCreate(b);
        internal void Start() => OnStart();
        internal void Resume() => OnResume();
        internal void Pause() => OnPause();
        internal void Stop() => OnStop();
        internal void Destroy() => OnDestroy();
        internal void NewIntent(Intent i) => OnNewIntent(i);
    }

    /// <summary>The spinning "please wait" dialog.</summary>
    public class ProgressDialog
    {
        public string Message { get; private set; }
        public bool IsShowing { get; private set; }
        public ProgressDialog(Context context) { }
        public void SetMessage(string message) { Message = message; Phone.Current.Redraw(); }
        /// <summary>
        /// The stub ignores this, while on Android a cancelable dialog is dismissed by the Back
        /// key.
        /// </summary>
        public void SetCancelable(bool flag) { }
        public void Show() { IsShowing = true; Phone.Current.Dialogs.Add(this); Phone.Current.Redraw(); }
        public void Dismiss() { IsShowing = false; Phone.Current.Dialogs.Remove(this); Phone.Current.Redraw(); }
        /// <summary>
        /// The stub ignores title and indeterminate, while Android shows the title and uses
        /// indeterminate for the progress style.
        /// </summary>
        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate, bool cancelable)
        {
            var d = new ProgressDialog(context);
            d.SetMessage(message);
            d.Show();
            return d;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Widget
{
    using Android.Content;

    public enum ToastLength { Short, Long }

    public class Toast
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        /// <summary>
        /// The stub ignores duration, while Android shows the toast for a short or long time.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Phone.Current.Toast(text);
    }
}

namespace Android.Views
{
    using Android.Graphics.Drawables;

    public class View { }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
    }

    public interface IMenuItem
    {
        string TitleFormatted { get; }
        Drawable Icon { get; }
        IMenuItem SetIcon(Drawable icon);
    }
}

namespace Android.Support.V7.Widget
{
    using Android.Views;

    /// <summary>The Forms toolbar (layout Toolbar, id toolbar): its menu is the visible page's toolbar items.</summary>
    public class Toolbar : View
    {
        public IMenu Menu { get; internal set; }
    }
}
