// The start: a new phone shows the login page; a logged-in subscriber's phone opens on home; the remote
// configuration read at the start turns on the services' request log.
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Talvitec.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewPhone_ShowsLogin_LoggedInPhone_OpensOnHome()
        {
            string data = Phone.NewData();
            using (var phone = Phone.Start(data))
            {
                phone.Screen.Shows("LoginPageNew");
                phone.LogIn("1000000001", "Asha@1234").Shows("home");
            }
            using (var phone = Phone.Start(data))
            {
                string home = phone.Screen;
                home.Shows("home");
                Assert.Contains("Accountnum \"1000000001\"", home);
            }
        }

        [Fact]
        public void Start_ReadsTheRemoteConfig_AndTheLoginIsLogged()
        {
            // The log store the app posts to (Log_Firebase), read through the servers' stand-in.
            static int Logins() => Regex.Matches(new HttpClient().GetStringAsync("https://app-log.dthprovider.example/Talvitec_Log.json").Result, "Get_login_details").Count;
            int before = Logins();
            using (var phone = Phone.Start(Phone.NewData()))
                phone.LogIn("1000000001", "Asha@1234").Shows("home");
            Assert.True(Logins() > before);
        }
    }
}
