// Starts the app as the launcher does (Splash → MainActivity → App) on the phone stand-in, in a data folder of its own.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Talvitec.Launcher;
using Xunit;

namespace Talvitec.Tests
{
    static class Phone
    {
        /// <summary>The tests' own calls of the app's services keep Preferences and App.Database in a folder of their own.</summary>
        [ModuleInitializer]
        internal static void TestsDataFolder() =>
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("talvitec-tests").FullName);

        /// <summary>A new, empty data folder: a phone the app was just installed on.</summary>
        public static string NewData() => Directory.CreateTempSubdirectory("talvitec-phone").FullName;

        public static AppLauncher.Device Start(string data, params string[] args) =>
            AppLauncher.Start(new[] { "--data", data }.Concat(args), TextWriter.Null);

        static string[] Concat(this string[] a, string[] b) => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(a, b));

        /// <summary>Logs in by smartcard number and password, as a user does on LoginPageNew.</summary>
        public static string LogIn(this AppLauncher.Device phone, string smartCard, string password)
        {
            phone.Send("tap SmartCard_Label");
            phone.Send("type SmartCardNumberEntry " + smartCard);
            phone.Send("tap Login_Btn");
            phone.Send("tap PasswordCheckbox");
            phone.Send("type passwordEntry " + password);
            return phone.Send("tap ConfirmButtonPassword");
        }

        /// <summary>A phone where the subscriber logged in once, started again (so the start's checks run).</summary>
        public static AppLauncher.Device LoggedIn(string smartCard, string password, params string[] args)
        {
            string data = NewData();
            using (var phone = Start(data))
                phone.LogIn(smartCard, password);
            return Start(data, args);
        }

        /// <summary>The number of the first line holding what, after the first line holding text.</summary>
        public static string At(this string screen, string text, string what = null)
        {
            var lines = screen.Split('\n');
            int i = Array.FindIndex(lines, l => l.Contains(text));
            if (what != null) i = Array.FindIndex(lines, i, l => l.Contains(what));
            return Regex.Match(lines[i], @"\[(\d+)\]").Groups[1].Value;
        }

        public static string Tap(this AppLauncher.Device phone, string text, string what = null) => phone.Send("tap " + phone.Screen.At(text, what));

        /// <summary>Taps the (unnamed) image button showing <paramref name="image"/>, e.g. "rechargenow.png".</summary>
        public static string TapImage(this AppLauncher.Device phone, string image) =>
            phone.Send("tap " + Regex.Match(phone.Screen, @"\[(\d+)\] ImageButton[^\n]*\(" + Regex.Escape(image) + @"\)").Groups[1].Value);

        /// <summary>The subscriber's wallet balance on the servers' stand-in, through the app's login service.</summary>
        public static async System.Threading.Tasks.Task<double> Balance(string smartCard) =>
            double.Parse((await new Services.LoginAPIServices().LoginAync(smartCard, "01")).CUST_BAL);

        /// <summary>The page title line of a screen, e.g. "== home (modal) ==".</summary>
        public static void Shows(this string screen, string page) => Assert.StartsWith("== " + page, screen);
    }
}
