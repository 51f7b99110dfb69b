// Home, drawer, profile, the update/inactive check, notifications, app links and the head's services,
// each driven from the launcher as a user would (accounts from stubs/Backend/data.json).
using System.IO;
using Talvitec.Launcher;
using Xunit;

namespace Talvitec.Tests
{
    public class HomeJobsTests
    {
        [Fact]
        public void Home_ShowsTheAccount_OpensPacksAndOffers_OfflineKeepsTheCache()
        {
            using var phone = Phone.LoggedIn("1000000001", "Asha@1234");
            string home = phone.Screen;
            home.Shows("home");
            Assert.Contains("Accountnum \"1000000001\"", home);
            Assert.Contains("Current_Balance \"350.00\"", home);
            Assert.Contains("curentpacks \"Tamil Value SD + 2 Add-on\"", home);
            Assert.Contains("Month_Price \"1 Month - ₹ 199\"", home);
            Assert.Contains("OffersAndDiscountsTitle \"Offers & discounts (2)\"", home);
            Assert.Contains("PackName \"Telugu Value SD\"", phone.Send("tap \"Telugu Value SD\""));
            phone.Send("back");
            phone.Send("tap ViewAll_Button").Shows("TalvitecCuratePackage");
            phone.Send("back");
            phone.Send("tap Offers_ButtonClick").Shows("OffersAndDiscounts");
            phone.Send("back");
            // While offline, the notification leaves home showing the cached balance and adds a
            // toast instead of reloading.
            phone.Send("offline");
            home = phone.Send("notify 1");
            home.Shows("home");
            Assert.Contains("Current_Balance \"350.00\"", home);
            Assert.Contains("~ toast: No internet connection", home);
        }

        [Fact]
        public void Drawer_OpensEachPage_OfflineStays_LogoutReachesLogin()
        {
            using var phone = Phone.LoggedIn("1000000001", "Asha@1234");
            // Each item is opened from a freshly opened drawer, and the page it lands on is
            // checked. The list ends on Home, so the offline part starts from home.
            foreach (var (item, page) in new[] { ("View packages", "ViewPackage"), ("Complaint management", "COMPLAINT_MANAGEMENT"),
                ("Refresh set-top box", "RefreshAndTroubleShoot"), ("Contact us", "HelpPage"), ("Home", "home") })
            {
                phone.Send("menu").Shows("MasterPage");
                phone.Send($"tap \"{item}\"").Shows(page);
            }
            // Offline, a drawer item that needs the server keeps the user on home with a toast.
            phone.Send("offline");
            phone.Send("menu");
            string screen = phone.Send("tap \"Contact us\"");
            screen.Shows("home");
            Assert.Contains("~ toast: No internet connection", screen);
            phone.Send("online");
            phone.Send("menu");
            phone.Send("tap \"Logout\"").Shows("LoginPageNew");
        }

        [Fact]
        public void Profile_BehindThePassword_ListsTransactions_OpensItsPages()
        {
            using var phone = Phone.LoggedIn("1000000001", "Asha@1234");
            phone.Send("tap profile").Shows("PasswordPopupPage");
            phone.Send("type passwordEntry Asha@1234");
            string profile = phone.Send("tap LoginButton");
            profile.Shows("Profile");
            Assert.Contains("\"CR-1001\"", profile);
            Assert.Contains("\"12 Lake View Road\"", profile);
            string history = phone.Send("tap TransactionFrame");
            history.Shows("TransactionDetails");
            Assert.Contains("\"T100000001\"", history);
            Assert.Contains("\"₹ 500.00\"", history);
            phone.Send("back");
            Assert.Contains("\"Tamil Value SD\"", phone.Send("tap \"Base plan\""));
            phone.Screen.Shows("BasePlan");
            phone.Send("back");
            phone.Send("tap \"Subscribed packs\"").Shows("SubscribedPacks");
            phone.Send("back");
            phone.Send("tap 11").Shows("ByAmountRechargePopUp");
        }

        [Fact]
        public void TransactionHistory_Offline_ComesFromTheCacheOnly()
        {
            using var phone = Phone.LoggedIn("1000000001", "Asha@1234");
            phone.Send("tap profile");
            phone.Send("type passwordEntry Asha@1234");
            phone.Send("tap LoginButton");
            phone.Send("offline");
            // Nothing is cached yet, so the first offline visit is refused and Profile stays open.
            string none = phone.Send("tap TransactionFrame");
            none.Shows("Profile");
            Assert.Contains("~ toast: No internet connection", none);
            phone.Send("online");
            // One online visit fills the cache, and the later offline visit is served from it.
            phone.Send("tap TransactionFrame");
            phone.Send("back");
            phone.Send("offline");
            Assert.Contains("\"Wallet recharge\"", phone.Send("tap TransactionFrame"));
        }

        [Fact]
        public void InactiveAccount_GetsThePopup_ItsButtonOpensPacks_DrawerListsOnlyLogout()
        {
            // Account 1000000004 is inactive. Its drawer keeps only Logout until packs are bought.
            using var phone = Phone.LoggedIn("1000000004", "Meena@1234");
            string popup = phone.Screen;
            popup.Shows("InActiveAndForceUpdatePopup (popup over MainPage)");
            Assert.Contains("Title \"Account inactive\"", popup);
            phone.Send("tap ImageName").Shows("TalviTecCuartePacks");
            phone.Send("tap \"Tamil\"").Shows("ViewPackage");
            string drawer = phone.Send("menu");
            Assert.Contains("Label \"Logout\"", drawer);
            Assert.DoesNotContain("Label \"Home\"", drawer);
        }

        [Fact]
        public void UpdateAskedFor_GetsThePopup_ItsButtonOpensTheStore()
        {
            // Account 1000000010 is flagged for an update, so the same popup opens the store
            // instead of packs.
            using var phone = Phone.LoggedIn("1000000010", "Kavi@1234");
            string popup = phone.Screen;
            popup.Shows("InActiveAndForceUpdatePopup (popup over MainPage)");
            Assert.Contains("Title \"Update available\"", popup);
            string store = phone.Send("tap ImageName");
            store.Shows("MainPage");
            Assert.Contains("~ opened: https://play.google.com/", store);
        }

        [Fact]
        public void Notifications_RouteAtStartAndWhileRunning()
        {
            // The first start only logs in, which stores the session in the data folder so later
            // starts skip the login page.
            string data = Phone.NewData();
            using (var phone = Phone.Start(data))
                phone.LogIn("1000000001", "Asha@1234");
            using (var phone = Phone.Start(data, "--notification", "3"))
            {
                phone.Screen.Shows("OffersAndDiscounts");
                phone.Send("notify 5").Shows("BasePlan");
                phone.Send("notify 6").Shows("SubscribedPacks");
                // Notification 4 has no page it can open, so home stays with a toast.
                string cap = phone.Send("notify 4");
                cap.Shows("home");
                Assert.Contains("~ toast: Unable to open", cap);
                Assert.Contains("~ opened: https://play.google.com/", phone.Send("notify 7"));
                phone.Send("notify 2").Shows("home");
            }
            // At start, a store notification is handled before any page, so the first screen
            // already shows it opened.
            using (var phone = Phone.Start(data, "--notification", "8"))
                Assert.Contains("~ opened: https://play.google.com/", phone.Screen);
        }

        [Fact]
        public void AppLinks_OpenTheirPages_LoggedInOrAfterTheLogin()
        {
            const string portal = "https://www.dthportal.example/";
            string data = Phone.NewData();
            // A link followed before login shows the login page first, then the linked page once
            // the login succeeds.
            using (var phone = Phone.Start(data, "--link", portal + "offers"))
            {
                phone.Screen.Shows("LoginPageNew");
                phone.LogIn("1000000001", "Asha@1234").Shows("OffersAndDiscounts");
            }
            // With an amount, "quickrecharge?250" goes to Payments; without one it goes to the
            // recharge view. "help" lands on home.
            foreach (var (link, page) in new[] { ("quickrecharge?250", "Payments"), ("quickrecharge", "RechargeView"),
                ("login", "home"), ("addons", "PackagePage"), ("offers", "OffersAndDiscounts"), ("help", "home") })
                using (var phone = Phone.Start(data, "--link", portal + link))
                    phone.Screen.Shows(page);
        }

        [Fact]
        public void HeadServices_LoaderToastBadgeAndExit()
        {
            string data = Phone.NewData();
            using (var phone = Phone.Start(data))
                phone.LogIn("1000000001", "Asha@1234");
            // The writer captures everything the launcher printed, including the loader shown and
            // hidden before the first screen. The screen itself no longer has it.
            var seen = new StringWriter();
            using (var phone = AppLauncher.Start(new[] { "--data", data }, seen))
            {
                string home = phone.Screen;
                Assert.DoesNotContain("~ loader", home);
                Assert.Contains("~ loader: Loading", seen.ToString());
                phone.Send("tap \"View packages\"");
                phone.Send("tap TalvitecBouquetsPlusButton");
                phone.Send("tap addButton");
                phone.Send("tap \"1 month\"");
                // After one pack is added, the cart badge reads 1.
                Assert.Contains("ToolbarItem \"cart\" (ic_cart.png circle #FFDF3277 \"1\" #FFFFFFFF)", phone.Send("tap BroadcasterBouquetPlusButton"));
                phone.Send("menu");
                phone.Send("tap \"Home\"");
                // Back on home asks before exiting, and cancel keeps the app on home.
                Assert.Contains("! alert \"Exit\" \"Do you want to exit the app?\"", phone.Send("back"));
                phone.Send("cancel").Shows("home");
                phone.Send("offline");
                Assert.Contains("~ toast: No internet connection", phone.Send("tap RechargeButtonEnable"));
            }
        }

        [Fact]
        public void CurrentPack_OpensCurrentSubscription()
        {
            using var phone = Phone.LoggedIn("1000000001", "Asha@1234");
            string page = phone.Send("tap curentpacks");
            page.Shows("CurrentSubscription");
            Assert.Contains("\"Tamil Value SD\"", page);
        }
    }
}
