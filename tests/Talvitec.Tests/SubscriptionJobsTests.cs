// Subscribed packs, unsubscribe and the current subscription, run from the launcher on the phone
// stand-in against the servers' stand-in (accounts from stubs/Backend/data.json).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Talvitec.Launcher;
using Talvitec.Services;
using Xunit;

namespace Talvitec.Tests
{
    public class SubscriptionJobsTests
    {

        /// <summary>
        /// Each caller passes its own data folder, so every page opens on its own fresh login.
        /// </summary>
        static AppLauncher.Device SubscribedPacks(string data, string smartCard, string password)
        {
            var phone = Phone.Start(data);
            phone.LogIn(smartCard, password);
            phone.Send("tap profile");
            phone.Send("tap \"Subscribed packs\"").Shows("SubscribedPacks");
            return phone;
        }

        /// <summary>
        /// Reads the add-ons the server holds for the card through its login call, independent of
        /// the phone.
        /// </summary>
        static async Task<string> AddOnsOnServer(string smartCard) => (await new LoginAPIServices().LoginAync(smartCard, "01")).CUST_ACCOUNT_ADDON;

        [Fact]
        public void SubscribedPacks_ShowsTheThreeGroups_OneOpenAtATime()
        {
            using (var phone = SubscribedPacks(Phone.NewData(), "1000000001", "Asha@1234"))
            {
                string s = phone.Screen;
                Assert.Contains("TalvitecBouquetsCount \"1 Packages\"", s);
                Assert.Contains("BroadcasterBouquetsCount \"1 Packages\"", s);
                Assert.Contains("BroadcasterAlacarteCount \"1 Channels\"", s);
                Assert.Contains("Sports Bouquet", s);
                // The group opened at load closes on the first tap of its header.
                Assert.DoesNotContain("Sports Bouquet", phone.Tap("StackLayout  (tappable)"));
                s = phone.Send("tap AlacartePlusButton");
                Assert.Contains("Tamil News 24", s);
                Assert.Contains("Valid till", s);
                s = phone.Send("tap BroadcasterBouquetsPlusButton");
                Assert.Contains("Suryodaya Tamil Pack", s);
                Assert.Contains("\"Expired\"", s);
                // Opening the broadcaster group closes the a-la-carte one.
                Assert.DoesNotContain("Tamil News 24", s);
            }
        }

        [Fact]
        public void SubscribedPacks_OpensFromTheAddonsLinkAndTheMyPlanNotification()
        {
            string data = Phone.NewData();
            using (var phone = Phone.Start(data))
                phone.LogIn("1000000001", "Asha@1234").Shows("home");
            using (var phone = Phone.Start(data, "--link", "https://www.dthportal.example/addons"))
            {
                phone.Screen.Shows("PackagePage");
                Assert.Contains("Sports Bouquet", phone.Tap("Subscribed packs"));
                phone.Screen.Shows("SubscribedPacks");
            }
            using (var phone = Phone.Start(data, "--notification", "6"))
            {
                phone.Screen.Shows("SubscribedPacks");
                Assert.Contains("Sports Bouquet", phone.Screen);
            }
        }

        [Fact]
        public async Task Unsubscribe_BouquetAndChannel_WithThePassword_GoneFromPageAndServer()
        {
            using (var phone = SubscribedPacks(Phone.NewData(), "1000000003", "Ravi@1234"))
            {
                // An empty group shows its no-data line.
                Assert.Contains("BouquetsNOData \"No subscription available\"", phone.Send("tap BroadcasterBouquetsPlusButton"));
                phone.Send("tap TalvitecBouquetsPlusButton");
                phone.Tap("ic_unsubscribe.png").Shows("BouquetsPopup");
                phone.Tap("bt_ok1.png").Shows("PasswordPopupPage");
                phone.Send("type passwordEntry Wrong@1234");
                Assert.Contains("~ toast: Incorrect password", phone.Send("tap SubmitButton"));
                phone.Send("type passwordEntry Ravi@1234");
                string s = phone.Send("tap SubmitButton");
                s.Shows("SubscribedPacks");
                // The unsubscribed bouquet is gone from the page after the correct password.
                Assert.DoesNotContain("Sports Bouquet HD", s);
                // Back leaves the list from before the unsubscribe too.
                phone.Send("back").Shows("Profile");
            }
            // And from the server's add-ons, checked after the phone is closed.
            Assert.DoesNotContain("Sports Bouquet HD", await AddOnsOnServer("1000000003"));
            using (var phone = SubscribedPacks(Phone.NewData(), "1000000002", "Ravi@1234"))
            {
                Assert.Contains("Hyderabad Hits", phone.Screen);
                phone.Tap("ic_unsubscribe.png").Shows("AlacartePopup");
                phone.Tap("bt_Remove.png");
                phone.Send("type passwordEntry Ravi@1234");
                string s = phone.Send("tap SubmitButton");
                s.Shows("SubscribedPacks");
                Assert.DoesNotContain("Hyderabad Hits", s);
            }
            Assert.DoesNotContain("Hyderabad Hits", await AddOnsOnServer("1000000002"));
        }

        [Fact]
        public void Repeat_PutsTheChosenExpiredPackInTheCart()
        {
            using (var phone = SubscribedPacks(Phone.NewData(), "1000000001", "Asha@1234"))
            {
                phone.Send("tap BroadcasterBouquetsPlusButton");
                // Choosing the expired pack swaps its add image for the selected one.
                Assert.Contains("bt_selected.png", phone.Tap("bt_add_unselected"));
                string cart = phone.Send("tap SubmitBtn");
                cart.Shows("ShoppingCart");
                Assert.Contains("Suryodaya Tamil Pack", cart);
                // The badge counts the one pack put in the cart.
                Assert.Contains("Cartbadgevalue \"1\"", phone.Send("back"));
            }
        }

        [Fact]
        public void Repeat_WithNothingChosen_AndTheEmptyCart_OpenNoCart()
        {
            using (var phone = SubscribedPacks(Phone.NewData(), "1000000001", "Asha@1234"))
            {
                Assert.Contains("~ toast: Nothing selected", phone.Send("tap SubmitBtn"));
                string s = phone.Send("tap Cart");
                s.Shows("SubscribedPacks");
                // Any toast is accepted for the empty cart; the page stays.
                Assert.Contains("~ toast:", s);
            }
        }

        static AppLauncher.Device CurrentSubscription(string data)
        {
            var phone = Phone.Start(data);
            phone.LogIn("1000000001", "Asha@1234");
            phone.Send("tap curentpacks").Shows("CurrentSubscription");
            return phone;
        }

        [Fact]
        public void CurrentSubscription_ShowsThePacks_ItsChannels_AndRenewsForMonthsToTheSummary()
        {
            using (var phone = CurrentSubscription(Phone.NewData()))
            {
                string s = phone.Screen;
                // The date is 20 days from today. The "/" in the format is the current culture's
                // date separator.
                foreach (var pack in new[] { "Tamil Value SD", "Sports Bouquet", "Tamil News 24", DateTime.Today.AddDays(20).ToString("d/M/yyyy") })
                    Assert.Contains(pack, s);
                Assert.Contains("\"1 Month\"", phone.Send("tap InactivePackPlusButton"));
                phone.Send("tap ActivePackPlusButton");
                string detail = phone.Tap("Frame _view");
                detail.Shows("PackageDetailAnimationPage");
                Assert.Contains("ChannelCount \"11 channels\"", detail);
                phone.Send("back");
                phone.Tap("bt_renew.png").Shows("RechargePopup");
                Assert.Contains("\"597.00\"", phone.Tap("3 Months"));
                // The second renew, after a month was chosen, opens the multi-cycle popup instead.
                phone.Tap("bt_renew.png").Shows("MutipleCyclePopup");
                phone.Tap("3 months");
                string summary = phone.Send("tap proceed");
                summary.Shows("SummaryPage");
                Assert.Contains("\"3 Months\"", summary);
                Assert.Contains("Sports Bouquet", summary);
            }
        }

        [Fact]
        public void CurrentSubscription_ChangeBasePack_OpensThePackagesWithItMarkedForRemoval()
        {
            using (var phone = CurrentSubscription(Phone.NewData()))
            {
                phone.Tap("bt_delete.png").Shows("BasePackChangePopup");
                string s = phone.Send("tap ChangePackBtn");
                s.Shows("ViewPackage");
                // The current base pack shows as marked for deletion in the package list.
                Assert.Contains("bt_deleted.png", s);
            }
        }
    }
}
