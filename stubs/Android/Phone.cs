// Stand-in for the phone itself: runs the head's activities on one UI thread, answers Forms' alerts and action
// sheets, loads WebView pages over HTTP, draws what is visible as numbered text lines and takes the user's commands
// (DESIGN §2c). Used by stubs/Launcher (standard input/output) and by the tests (Send / Screen).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using AApplication = Android.App.Application;
using Activity = Android.App.Activity;
using Application = Xamarin.Forms.Application;

namespace Android.StandIn
{
    public sealed partial class Phone
    {
        public static Phone Current { get; private set; }

        readonly Assembly head;
        readonly TextWriter output;
        readonly List<Activity> activities = new List<Activity>();
        readonly HashSet<Activity> resumed = new HashSet<Activity>();
        readonly List<string> notes = new List<string>();
        readonly List<object> alerts = new List<object>();
        readonly List<IDisposable> listeners = new List<IDisposable>();
        internal readonly UiThread Ui;
        internal readonly List<ProgressDialog> Dialogs = new List<ProgressDialog>();
        internal readonly AApplication AndroidApplication = new AApplication();
        readonly Support.V7.Widget.Toolbar toolbar = new Support.V7.Widget.Toolbar();
        internal Support.V7.Widget.Toolbar Toolbar { get { UpdateToolbarMenu(); return toolbar; } }
        internal (string Package, string VersionName) Manifest;
        int launching, httpInFlight;
        bool formsReady;
        string printed = "";

        /// <summary>True once the app has closed (all activities finished).</summary>
        public bool Closed { get; private set; }

        Phone(Assembly head, TextWriter output)
        {
            this.head = head;
            this.output = output ?? TextWriter.Null;
            Ui = new UiThread(this);
            var manifest = head.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("AndroidManifest.xml"));
            var root = manifest == null ? null : XDocument.Load(head.GetManifestResourceStream(manifest)).Root;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            Manifest = ((string)root?.Attribute("package") ?? head.GetName().Name, (string)root?.Attribute(android + "versionName") ?? "1.0");
        }

        /// <summary>
        /// Turns the phone on with the head assembly installed and opens it: with a link, the activity whose intent filter
        /// takes the link (ACTION_VIEW); otherwise the MainLauncher activity, given <paramref name="notification"/> as the
        /// string extra "NotificationId" (as a tapped notification does). The screen goes to <paramref name="output"/>.
        /// </summary>
        public static Phone Boot(Assembly head, string notification, string link, TextWriter output)
        {
            var phone = Current = new Phone(head, output);
            phone.listeners.Add(DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(l =>
            {
                if (l.Name == "HttpHandlerDiagnosticListener")
                    phone.listeners.Add(l.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key.EndsWith("HttpRequestOut.Start")) Interlocked.Increment(ref phone.httpInFlight);
                        else if (e.Key.EndsWith("HttpRequestOut.Stop")) Interlocked.Decrement(ref phone.httpInFlight);
                    }), (name, a, b) => true));
            })));
            Xamarin.Essentials.DeviceState.Opened += phone.Opened;
            phone.Ui.Start();
            phone.Open(notification, link);
            return phone;
        }

        /// <summary>The activity the home screen icon starts ([Activity(MainLauncher = true)]).</summary>
        Type LauncherActivity => head.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        void Open(string notification, string link)
        {
            var intent = link != null
                ? new Intent(Intent.ActionView, Net.Uri.Parse(link))
                : new Intent(null, LauncherActivity) { Action = Intent.ActionMain };
            if (notification != null)
                intent.PutExtra("NotificationId", notification);
            StartActivity(intent, null);
        }

        void Opened(string what) => Note("~ opened: " + what);

        #region activities

        internal void StartActivity(Intent intent, Activity caller)
        {
            Interlocked.Increment(ref launching);
            Ui.Post(_ =>
            {
                try { Launch(intent); }
                finally { Interlocked.Decrement(ref launching); }
            }, null);
        }

        void Launch(Intent intent)
        {
            var type = intent.Component ?? head.GetTypes().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f =>
                f.Actions.Contains(intent.Action) &&
                (f.DataScheme == null || f.DataScheme == intent.Data?.Scheme) &&
                (f.DataHost == null || string.Equals(f.DataHost, intent.Data?.Host, StringComparison.OrdinalIgnoreCase))));
            if (type == null)
            {
                Note("~ opened: browser: " + intent.DataString);
                CheckClosed();
                return;
            }
            var mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? Content.PM.LaunchMode.Multiple;
            var existing = activities.LastOrDefault(a => a.GetType() == type);
            if (existing != null && (mode == Content.PM.LaunchMode.SingleTask || mode == Content.PM.LaunchMode.SingleInstance ||
                                     mode == Content.PM.LaunchMode.SingleTop && activities.Last() == existing))
            {
                foreach (var above in activities.SkipWhile(a => a != existing).Skip(1).Reverse().ToList())
                    Finish(above);
                existing.NewIntent(intent);
                Resume(existing);
                return;
            }
            var previous = activities.LastOrDefault();
            if (previous != null && resumed.Remove(previous)) previous.Pause();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activities.Add(activity);
            activity.Create(null);
            Resume(activity);
            if (previous != null && !previous.IsFinishing)
            {
                previous.Stop();
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    Finish(previous);
            }
        }

        /// <summary>Brings an activity to the front: started and resumed, unless it is finishing or is already.</summary>
        void Resume(Activity activity)
        {
            if (activity.IsFinishing || !resumed.Add(activity)) return;
            activity.Start();
            activity.Resume();
        }

        internal void Finish(Activity activity)
        {
            if (activity.IsFinishing) return;
            activity.IsFinishing = true;
            var wasTop = activities.LastOrDefault() == activity;
            if (!activities.Remove(activity)) return;
            if (resumed.Remove(activity)) activity.Pause();
            activity.Stop();
            activity.Destroy();
            if (wasTop && launching == 0 && activities.Count > 0) Resume(activities.Last());
            CheckClosed();
        }

        internal void FinishAll()
        {
            foreach (var a in Enumerable.Reverse(activities).ToList())
                Finish(a);
        }

        void CheckClosed()
        {
            if (activities.Count > 0 || launching > 0 || Closed) return;
            Closed = true;
            printed += "\n~ application closed";
            lock (output) { output.WriteLine("~ application closed"); output.Flush(); }
        }

        /// <summary>The name of a resource id in the head's Resource class (what aapt generated), e.g. "toolbar".</summary>
        internal string ResourceName(Type activity, string kind, int id) =>
            activity.Assembly.GetTypes().FirstOrDefault(t => t.FullName?.EndsWith(".Resource+" + kind) == true)?
                .GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetValue(null) == id)?.Name;

        #endregion

        #region forms

        /// <summary>What Forms.Init installs: platform services, system resources, Properties storage, alert answers.</summary>
        internal void InitForms()
        {
            if (formsReady) return;
            formsReady = true;
            Device.PlatformServices = new PlatformServices(this);
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Alert(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Alert(args));
            PopupNavigation.Instance.StackChanged += (s, e) => Redraw();
        }

        void Alert(object args)
        {
            lock (alerts) alerts.Add(args);
            Redraw();
        }

        #endregion

        #region screen output

        internal void Toast(string text) => Note("~ toast: " + text);

        internal void Note(string line)
        {
            lock (notes) notes.Add(line);
            Redraw();
        }

        /// <summary>Something changed: draw again once the UI thread is idle.</summary>
        internal void Redraw() => Ui.Dirty = true;

        /// <summary>Draws the screen (on the UI thread) and prints it when it changed.</summary>
        internal string Render()
        {
            string text;
            try { text = Draw(); }
            catch (Exception e) when (!(e is OutOfMemoryException)) { text = printed; Ui.Dirty = true; }
            if (text != printed)
            {
                printed = text;
                lock (output) { output.WriteLine(text); output.Flush(); }
            }
            return text;
        }

        internal void Crash(Exception e)
        {
            Console.Error.WriteLine("unhandled exception on the UI thread: " + e);
            Note("!! exception: " + e.GetType().Name + ": " + e.Message);
        }

        #endregion

        #region commands

        /// <summary>The current screen, once the app has settled.</summary>
        public string Screen => WaitSettled();

        /// <summary>Waits until the app has settled, runs one command as the user would, waits again and returns the screen.</summary>
        public string Send(string command)
        {
            WaitSettled();
            if (Closed) return printed;
            lock (output) { output.WriteLine("> " + command); output.Flush(); }
            Ui.Invoke(() =>
            {
                try { Execute(command.Trim()); }
                catch (Exception e) { Crash(e); }
            });
            return WaitSettled();
        }

        /// <summary>
        /// Settled: the UI queue is empty, no HTTP request is in flight and nothing ran for a moment (longer while the
        /// loader shows, as the app may be waiting on a timer). Then the screen is drawn afresh.
        /// </summary>
        string WaitSettled(int timeoutMs = 60000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs && !Closed)
            {
                var quiet = Dialogs.Count > 0 ? 1200 : 150;
                if (httpInFlight <= 0 && launching <= 0 && Ui.IdleFor >= quiet)
                {
                    var text = Ui.Invoke(Render, false);
                    if (httpInFlight <= 0 && launching <= 0 && Ui.IdleFor >= quiet) return text;
                }
                Thread.Sleep(10);
            }
            return Closed ? printed : Ui.Invoke(Render, false);
        }

        /// <summary>Turns the phone off: the UI thread stops and Forms' statics are let go, so a new Boot starts afresh.</summary>
        public void Stop()
        {
            if (Current != this) return;
            try { Ui.Invoke(() => { PopupNavigation.Instance.PopAllAsync(); MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName); MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName); }); }
            catch (Exception) { }
            Ui.Stop();
            Application.Current = null;
            Xamarin.Essentials.DeviceState.Opened -= Opened;
            Xamarin.Essentials.DeviceState.Offline = false;
            listeners.ForEach(l => l.Dispose());
            Current = null;
        }

        #endregion
    }

    /// <summary>The phone's UI thread: one queue, with its SynchronizationContext so awaits come back to it.</summary>
    sealed class UiThread : SynchronizationContext
    {
        readonly Phone phone;
        readonly BlockingCollection<(SendOrPostCallback, object, bool)> queue = new BlockingCollection<(SendOrPostCallback, object, bool)>();
        readonly Thread thread;
        readonly Stopwatch sinceWork = Stopwatch.StartNew();
        volatile bool busy, stopped;
        public volatile bool Dirty = true;

        public UiThread(Phone phone)
        {
            this.phone = phone;
            thread = new Thread(Loop) { IsBackground = true, Name = "phone UI thread" };
        }

        public bool IsCurrent => Thread.CurrentThread == thread;
        public long IdleFor => busy || queue.Count > 0 || Dirty ? 0 : sinceWork.ElapsedMilliseconds;
        public void Start() => thread.Start();

        /// <summary>The phone itself set something going (a page appeared, a page loads): counts as work.</summary>
        public void Touch()
        {
            Dirty = true;
            sinceWork.Restart();
        }
        public void Stop() { stopped = true; queue.Add((_ => { }, null, false)); }
        public override void Post(SendOrPostCallback d, object state) { if (!stopped) queue.Add((d, state, true)); }
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });
        public override SynchronizationContext CreateCopy() => this;

        public void Invoke(Action action) => Invoke(() => { action(); return 0; });

        /// <summary>Runs on the UI thread and waits; a look (<paramref name="work"/> false) does not count as app work.</summary>
        public T Invoke<T>(Func<T> func, bool work = true)
        {
            if (IsCurrent) return func();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add((_ =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, null, work));
                while (!done.Wait(100))
                    if (stopped) throw new InvalidOperationException("the phone is off");
            }
            if (error != null) throw error;
            return result;
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            var sinceDraw = Stopwatch.StartNew();
            while (!stopped)
            {
                if (queue.TryTake(out var item, 20))
                {
                    busy = true;
                    try { item.Item1(item.Item2); }
                    catch (Exception e) { phone.Crash(e); }
                    busy = false;
                    if (item.Item3)
                    {
                        Dirty = true;
                        sinceWork.Restart();
                    }
                }
                else if (Dirty || sinceDraw.ElapsedMilliseconds > 300)
                {
                    // Changes made off the UI thread show within a few tenths of a second.
                    Dirty = false;
                    busy = true;
                    phone.Render();
                    busy = false;
                    sinceDraw.Restart();
                }
            }
        }
    }

    sealed class Observer<T> : IObserver<T>
    {
        readonly Action<T> next;
        public Observer(Action<T> next) { this.next = next; }
        public void OnNext(T value) => next(value);
        public void OnError(Exception error) { }
        public void OnCompleted() { }
    }
}
