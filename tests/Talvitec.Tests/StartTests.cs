// The start: a new phone shows the login page; a logged-in subscriber's phone opens on home.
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
    }
}
