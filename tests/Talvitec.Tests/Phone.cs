// Starts the app as the launcher does (Splash → MainActivity → App) on the phone stand-in, in a data folder of its own.
using System.IO;
using Talvitec.Launcher;
using Xunit;

namespace Talvitec.Tests
{
    static class Phone
    {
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

        /// <summary>The page title line of a screen, e.g. "== home (modal) ==".</summary>
        public static void Shows(this string screen, string page) => Assert.StartsWith("== " + page, screen);
    }
}
