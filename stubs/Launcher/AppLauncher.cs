// Stand-in for the phone's home screen (launcher): it does the launcher's part and no more. It installs the head
// (TalvitecDroid) on a freshly started phone stand-in, as its own "process" (a new AssemblyLoadContext, so every
// start begins with fresh statics, like a new app process), opens it (MainLauncher activity, or the activity that
// takes a --link) and passes the user's commands from standard input until quit.
//   Launcher [--data <dir>] [--notification <id>] [--link <url>]
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace Talvitec.Launcher
{
    public static class AppLauncher
    {
        /// <summary>A started app on its phone: send commands, read the screen, stop.</summary>
        public sealed class Device : IDisposable
        {
            readonly object phone;
            internal Device(object phone) { this.phone = phone; }
            object Call(string method, params object[] args) => phone.GetType().GetMethod(method).Invoke(phone, args);
            object Get(string property) => phone.GetType().GetProperty(property).GetValue(phone);

            /// <summary>Runs one command (tap, type, enter, pick, toggle, accept, cancel, back, menu, offline, online,
            /// notify, screen, quit) once the app has settled, and returns the screen after it has settled again.</summary>
            public string Send(string command) => (string)Call("Send", command);
            /// <summary>The screen once the app has settled.</summary>
            public string Screen => (string)Get("Screen");
            /// <summary>True once the app has closed.</summary>
            public bool Closed => (bool)Get("Closed");
            public void Dispose() => Call("Stop");
        }

        /// <summary>A new "process" for the app: its own copies of every assembly next to the launcher.</summary>
        sealed class AppProcess : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                // The runtime's own assemblies are shared, as in any process.
                var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                var shared = File.Exists(Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(), name.Name + ".dll"));
                return File.Exists(path) && !shared ? LoadFromAssemblyPath(path) : null;
            }
        }

        /// <summary>Starts the app as the command line says; the screen is written to <paramref name="output"/>.</summary>
        public static Device Start(string[] args, TextWriter output)
        {
            string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".talvitec");
            string notification = null, link = null, head = "TalvitecDroid";
            for (var i = 0; i + 1 < args.Length; i += 2)
                switch (args[i])
                {
                    case "--data": data = args[i + 1]; break;
                    case "--notification": notification = args[i + 1]; break;
                    case "--link": link = args[i + 1]; break;
                    case "--head": head = args[i + 1]; break;
                    default: throw new ArgumentException("usage: Launcher [--data <dir>] [--notification <id>] [--link <url>]");
                }
            // The app's data folder (preferences, properties, SQLite cache): LocalApplicationData, which .NET on Linux
            // takes from XDG_DATA_HOME.
            data = Path.GetFullPath(data);
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            var process = new AppProcess();
            var headAssembly = process.LoadFromAssemblyName(new AssemblyName(head));
            var phone = process.LoadFromAssemblyName(new AssemblyName("Mono.Android")).GetType("Android.StandIn.Phone");
            return new Device(phone.GetMethod("Boot").Invoke(null, new object[] { headAssembly, notification, link, output }));
        }

        public static int Main(string[] args)
        {
            using (var device = Start(args, Console.Out))
            {
                string line;
                while (!device.Closed && (line = Console.ReadLine()) != null)
                    if (line.Trim().Length > 0)
                        device.Send(line);
                if (!device.Closed)
                    device.Send("quit");
            }
            return 0;
        }
    }
}
