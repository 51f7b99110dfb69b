// Packs, cart and wallet purchase, each job driven from the start on the data file's subscribers
// (1000000007 MY FTA, 1000000008 buys packs, 1000000009 a small wallet, 1000000012 pays for part of its cart).
using System;
using System.Linq;
using System.Threading.Tasks;
using Talvitec.Launcher;
using Talvitec.Services;
using Xunit;

namespace Talvitec.Tests
{
    /// <summary>
    /// Each test drives the app from login, through the phone's screens, to checks on both the
    /// local cart file and the backend. xUnit creates a new instance for every test, so the data
    /// folder held here belongs to one test only.
    /// </summary>
    public class PackJobsTests
    {
        /// <summary>
        /// This is the phone's data folder, set by Open and read by Cart. Cart must therefore be
        /// called only after Open has run in the same test.
        /// </summary>
        string data;

        /// <summary>A phone with the subscriber logged in, started again with args when given.</summary>
        AppLauncher.Device Open(string smc, string pwd, params string[] args)
        {
            // A fresh folder gives each test its own login and SQLite cart, so cart rows from one
            // test never reach another.
            data = Phone.NewData();
            var phone = Phone.Start(data);
            // Shows fails the test at once if login does not land on home, so later steps never
            // run from the login screen.
            phone.LogIn(smc, pwd).Shows("home");
            if (args.Length == 0) return phone;
            // To apply the arguments, the logged-in phone is closed and started again on the same
            // folder. The second start begins from whatever the first one stored there.
            phone.Dispose();
            return Phone.Start(data, args);
        }

        /// <summary>The cart the app keeps on the phone (its SQLite file in the data folder).</summary>
        System.Collections.Generic.List<Model.ShoppingCart> Cart()
        {
            // The `using` closes the connection when Cart returns, so each call reads the file as
            // the app has left it at that moment.
            using var db = new SQLite.SQLiteConnection(System.IO.Path.Combine(data, "TalvitecSQLite.db3"));
            return db.Table<Model.ShoppingCart>().ToList();
        }

        /// <summary>
        /// This reads the subscriber's packs straight from the backend through the app's own API
        /// service. Tests call it after the phone is disposed, to show that a purchase reached the
        /// server and not just the screen.
        /// </summary>
        static async Task<string[]> Packs(string smc) =>
            (await new PackagesAPIServices().GetSubscriptionDetails(smc)).subscriptionlist.Select(s => s.Addon_Name).ToArray();

        /// <summary>
        /// The defaults are the pack-buying subscriber from the data file, so tests that need no
        /// particular wallet call this with no arguments.
        /// </summary>
        AppLauncher.Device Packages(string smc = "1000000008", string pwd = "Arun@1234")
        {
            var phone = Open(smc, pwd);
            phone.Send("menu");
            phone.Send("tap \"View packages\"").Shows("ViewPackage");
            return phone;
        }

        [Fact]
        public void ViewPackages_AddingAndRemovingEachKind_ChangesTheCartAndBadge()
        {
            using var phone = Packages();
            phone.Send("tap TalvitecBouquetsPlusButton");
            // The first argument picks the row and the second the control inside it. Adding a pack
            // opens a period picker, and the badge changes only once a period is tapped.
            phone.Tap("\"Kids Fun Bouquet\"", "addButton");
            // The badge is what BadgeDrawable drew: the icon, its bubble and the count, in their colours.
            Assert.Contains("(ic_cart.png circle #FFDF3277 \"1\" #FFFFFFFF)", phone.Send("tap \"3 months\""));
            // Removing the only pack through its tick leaves a count of zero, and the badge is
            // then drawn without its bubble.
            Assert.DoesNotContain("circle", phone.Tap("\"Kids Fun Bouquet\"", "tickFrame"));
            phone.Send("tap BroadcasterBouquetPlusButton");
            phone.Tap("\"Suryodaya Networks\"", "SelectedIcon");
            phone.Tap("\"Suryodaya Tamil Pack\"", "addButton");
            phone.Send("tap \"1 month\"");
            // Offline, another network does not show the packs cached for this one.
            phone.Send("offline");
            Assert.Contains("~ toast: No internet connection", phone.Tap("\"Bluebird Media\"", "SelectedIcon"));
            phone.Send("online");
            phone.Send("tap BroadcasterAlacartePlusButton");
            phone.Tap("\"Sports\"", "ic_plus");
            phone.Tap("\"Cricket One\"", "addButton");
            // The count is 2, not 3, because Kids Fun Bouquet was removed earlier. Only the
            // Suryodaya Tamil Pack and Cricket One remain.
            Assert.Contains("(ic_cart.png circle #FFDF3277 \"2\" #FFFFFFFF)", phone.Send("tap \"1 month\""));
            var cart = Cart();
            // Rows come back in the order they were added. IsAlacarte is set only for the row
            // added from the a-la-carte list.
            Assert.Equal(new[] { ("Suryodaya Tamil Pack", "301", false), ("Cricket One", "408", true) }, cart.Select(c => (c.PackageName, c.PackageId, c.IsAlacarte)));
            phone.Send("tap BroadcasterAlacarteSearchButton");
            string none = phone.Send("type SearchBar zzz");
            // The screen text is cut at the a-la-carte list, so a "row 0" in any list above it
            // cannot satisfy the check. If that list were missing, IndexOf would return -1 and
            // Substring would throw.
            Assert.DoesNotContain("row 0", none.Substring(none.IndexOf("BroadCasteAlacartelist")));
            Assert.Contains("~ toast: Not available", none);
        }

        [Fact]
        public void CuratedPacks_SearchAfterHdTap_SearchesTheHdPacks()
        {
            using var phone = Packages();
            Assert.Contains("\"English Basic SD\"", phone.Screen);
            Assert.Contains("Button \"Show more\"", phone.Screen);
            // The search must run after the HD tap: English Premium HD is found while English
            // Basic SD, visible before the tap, is not.
            phone.Send("tap HDClick");
            phone.Send("tap TalvitecCuratePackSearchButton");
            string found = phone.Send("type SearchBar English");
            Assert.Contains("\"English Premium HD\"", found);
            Assert.DoesNotContain("\"English Basic SD\"", found);
        }

        [Fact]
        public void PackDetail_ShowsChannelsByGenre_AndTwoPacksCompare()
        {
            using var phone = Packages();
            phone.Tap("\"English Basic SD\"");
            phone.Screen.Shows("PackageDetailAnimationPage");
            Assert.Contains("\"Football Plus\"", phone.Send("tap Sports"));
            phone.Send("back");
            // Marking two packs for compare opens ComparePage on the second mark, with the first
            // pack on the left.
            phone.Tap("\"English Basic SD\"", "Add to compare");
            string compare = phone.Tap("\"MY FTA\"", "Add to compare");
            compare.Shows("ComparePage");
            Assert.Contains("PackageNameLeft \"English Basic SD\"", compare);
            Assert.Contains("PackageNameRight \"MY FTA\"", compare);
            Assert.Contains("Image (http://api.dthprovider.example/logos/world_news.png)", phone.Tap("\"NEWS\"", "ic_plus.png"));
            // Choosing a period for the left pack puts that pack in the cart as the base pack.
            phone.Tap("PackageNameLeft", "bt_add.png").Shows("RechargePopup");
            Assert.Contains("~ toast: Added to cart", phone.Tap("\"3 Months\""));
            // Exactly one row is expected, flagged as the base pack, with the period chosen in the
            // popup.
            Assert.Equal(new[] { ("English Basic SD", "108", "3 Months", true) }, Cart().Select(c => (c.PackageName, c.PackageId, c.Month, c.IsBasepack)));
        }

        [Fact]
        public void LanguageChoice_SetsTheLanguageOfTheCuratedList()
        {
            using var phone = Packages();
            // At returns the element's number as text. The tap goes to the element numbered one
            // below the one showing lang_english.png.
            phone.Send("tap " + (int.Parse(phone.Screen.At("lang_english.png")) - 1));
            string list = phone.Send("tap Telugu");
            list.Shows("ViewPackage");
            Assert.Contains("\"Telugu Value SD\"", list);
        }

        [Fact]
        public void MyFta_SubmittedAndUpdatedChannels_AreKeptByTheServer()
        {
            using var phone = Open("1000000007", "Nila@1234");
            string first = phone.Tap("bt_changeMyFTApack.png");
            first.Shows("MyFTAPackageDetailAnimationPage");
            // The count is against the 12 free channels listed: 3 fixed ones and 1 chosen.
            Assert.Contains("SelectedChannelsCount \"4/12 Channels selected\"", first);
            Assert.Contains("Image (http://api.dthprovider.example/logos/aaj_samachar.png)", first);
            // The toggle ticks Aaj Samachar, which starts unticked. Submitting then sends the new
            // choice to the server.
            phone.Send("toggle " + phone.Screen.At("\"Aaj Samachar\"", "CheckBox"));
            Assert.Contains("~ toast: Your FTA channels are submitted", phone.Tap("bt_updatepack.png"));
            phone.Send("tap BackBtn");
            string again = phone.Tap("bt_changeMyFTApack.png");
            // The page is opened again from the home button, so a ticked box here means the choice
            // came back from the server. Searching from the channel's name checks its own box, not
            // an earlier one.
            Assert.Contains("CheckBox checked", again.Substring(again.IndexOf("\"Aaj Samachar\"")));
            phone.Send("toggle " + again.At("\"Aaj Samachar\"", "CheckBox"));
            phone.Tap("bt_updatepack.png");
            phone.Send("tap BackBtn");
            string last = phone.Tap("bt_changeMyFTApack.png");
            Assert.Contains("CheckBox unchecked", last.Substring(last.IndexOf("\"Aaj Samachar\"")));
            // This taps the element numbered one above the count label. Selecting everything turns
            // the count into 12/12 and the label into Deselect all.
            string all = phone.Send("tap " + (int.Parse(last.At("SelectedChannelsCount")) + 1));
            Assert.Contains("SelectedChannelsCount \"12/12 Channels selected\"", all);
            Assert.Contains("SelectAllText \"Deselect all\"", all);
        }

        [Fact]
        public void BasePlan_FromTheNotification_ShowsChannelsAndRepeatsThePlan()
        {
            // The restart arguments open the app from notification 5, which lands on BasePlan
            // instead of home.
            using var phone = Open("1000000008", "Arun@1234", "--notification", "5");
            phone.Screen.Shows("BasePlan");
            phone.Tap("\"English Basic SD\"").Shows("PackageDetailAnimationPage");
            phone.Send("back");
            // Repeating the plan goes through the period popup to Payments; back then returns to
            // BasePlan for the change-plan path.
            phone.Send("tap RepeatEnable").Shows("RechargePopup");
            phone.Send("tap \"3 Months\"").Shows("Payments");
            phone.Send("back");
            phone.Send("tap ChangePlanEnable").Shows("TalviTecCuartePacks");
            string packs = phone.Send("tap Telugu");
            packs.Shows("ViewPackage");
            Assert.Contains("\"Telugu Value SD\"", packs);
        }

        [Fact]
        public void RecommendedPacks_ViewAll_DetailAndRechargeWithAPack()
        {
            using var phone = Open("1000000008", "Arun@1234");
            phone.Send("tap ViewAll_Button").Shows("TalvitecCuratePackage");
            phone.Tap("\"Telugu Value SD\"").Shows("PackageDetailAnimationPage");
            phone.Send("back");
            phone.Tap("\"Telugu Value SD\"", "bt_add.png").Shows("RechargePopup");
            string summary = phone.Send("tap \"3 Months\"");
            summary.Shows("SummaryPage");
            Assert.Contains("\"Telugu Value SD\"", summary);
            Assert.Contains("\"Telugu Value SD\"", phone.Send("tap proceed"));
            // The cart prices the pack under the Poid of the period picked.
            Assert.Contains("\"PackageId\":103,\"Addon_name\":\"Telugu Value SD\",\"Addon_poid\":\"P103-3\"", System.IO.File.ReadAllText(Environment.GetEnvironmentVariable("TALVITEC_BACKEND_LOG")));
        }

        [Fact]
        public void RecommendedList_AfterViewPackages_MyFtaRechargeDoesNotBreakTheCuratedList()
        {
            using var phone = Packages();
            phone.Send("menu");
            phone.Send("tap Home");
            phone.Send("tap ViewAll_Button");
            phone.Tap("\"MY FTA\"", "bt_add.png").Shows("MyFTAPackageDetailAnimationPage");
            // After MY FTA recharge from the curated list opened via home, the app must return to
            // that list without showing an exception.
            string back = phone.Tap("bt_recharge.png");
            back.Shows("TalvitecCuratePackage");
            Assert.DoesNotContain("exception", back);
        }

        [Fact]
        public async Task AddonsLink_BouquetBoughtInItsCart_ReachesTheServer()
        {
            // The balance is read before the phone opens, so the final check covers both the
            // outside purchase and the in-app one.
            double before = await Phone.Balance("1000000012");
            // The addons link starts the app on PackagePage, not home.
            using (var phone = Open("1000000012", "Devi@1234", "--link", "https://www.dthportal.example/addons"))
            {
                phone.Screen.Shows("PackagePage");
                phone.Send("tap \"Curated packs\"");
                string curated = phone.Send("tap Tamil");
                curated.Shows("ViewPackage");
                Assert.Contains("\"Tamil Value SD\"", curated);
                phone.Send("back");
                phone.Send("tap \"Talvitec bouquets\"");
                phone.Tap("\"Kids Fun Bouquet\"", "addButton");
                phone.Send("tap \"3 months\"");
                phone.Tap("\"Sports Bouquet\"", "addButton");
                phone.Send("tap \"1 month\"");
                string cart = phone.Send("tap Checkout");
                cart.Shows("ShoppingCart");
                // The cart labels GST at 18%, which explains the prices below: 87 × 1.18 = 102.66,
                // and 49 × 1.18 = 57.82.
                Assert.Contains("GstLabel \"GST (18%) :\"", cart);
                // Meanwhile the wallet is spent elsewhere (the two Suryodaya packs, 102.66 of the 260). The 157.34 left
                // pays for Kids Fun Bouquet (102.66) but not then for Sports Bouquet (57.82).
                Assert.All((await new RechargeAPIServices().PurAddOnDto("[{\"Addon_name\":\"Suryodaya Tamil Pack\",\"Addon_poid\":\"N301\",\"Addon_Cycle\":\"1\",\"Addon_amount\":\"45\"},{\"Addon_name\":\"Suryodaya Telugu Pack\",\"Addon_poid\":\"N302\",\"Addon_Cycle\":\"1\",\"Addon_amount\":\"42\"}]", "1000000012")).AddOnOutputDtoList,
                    a => Assert.Equal("Added successfully", a.Result));
                // One payment buys rows in turn, so the result page shows a success and a refusal
                // together.
                string result = phone.Send("tap paynowButton");
                result.Shows("AddonResultPage");
                Assert.Contains("\"Added successfully\"", result);
                Assert.Contains("\"Insufficient balance\"", result);
                string left = phone.Send("back");
                // The bought row leaves the cart and only the refused one stays.
                Assert.DoesNotContain("Kids Fun Bouquet", left);
                Assert.Contains("cardCount \"1 package\"", left);
                // 54.68 covers Sports Bouquet before tax (49) but not with it (57.82): the gap is asked for, not paid.
                Assert.Contains("InsufficientBalance \"3.14\"", left);
                // With a shortfall, the cart offers no pay button.
                Assert.DoesNotContain("paynowButton", left);
                Assert.Equal(new[] { "Sports Bouquet" }, Cart().Select(c => c.PackageName));
            }
            Assert.Contains("Kids Fun Bouquet", await Packs("1000000012"));
            // Two deductions of 102.66 each (the outside purchase and Kids Fun Bouquet) give
            // before − 205.32. The check is to 2 decimal places.
            Assert.Equal(before - 102.66 - 102.66, await Phone.Balance("1000000012"), 2);
        }

        [Fact]
        public void AddonsPages_CyclePicks_AddBroadcasterAndAlacarteRows()
        {
            using var phone = Open("1000000008", "Arun@1234", "--link", "https://www.dthportal.example/addons");
            phone.Send("tap \"Broadcaster bouquets\"");
            phone.Send("tap \"Bluebird Media\"").Shows("BroadCasterBouquetsAdd");
            phone.Tap("\"Bluebird Value Pack\"", "bt_add_unselected");
            // Only a period pick puts a row in the cart; the count reads "1 item" right after it.
            Assert.Contains("\"1 item in the cart\"", phone.Send("tap \"3 months\""));
            phone.Send("back");
            phone.Send("back");
            phone.Send("tap A-la-carte");
            phone.Send("tap Sports").Shows("SpecificLanguageChannelAdd");
            phone.Tap("\"Football Plus\"", "bt_add_unselected");
            Assert.Contains("\"2 items in the cart\"", phone.Send("tap \"1 month\""));
            var cart = Cart();
            // Bluebird Value Pack comes from a broadcaster page and is not a-la-carte, while
            // Football Plus is. Each row keeps the period text as picked.
            Assert.Equal(new[] { ("Bluebird Value Pack", "303", "3 months", false), ("Football Plus", "410", "1 month", true) },
                cart.Select(c => (c.PackageName, c.PackageId, c.Month, c.IsAlacarte)));
        }

        /// <summary>From ViewPackage: Sports Bouquet for a month, the toolbar cart, the summary, the cart.</summary>
        AppLauncher.Device CartWithSportsBouquet(string smc, string pwd)
        {
            var phone = Packages(smc, pwd);
            phone.Send("tap TalvitecBouquetsPlusButton");
            phone.Tap("\"Sports Bouquet\"", "addButton");
            phone.Send("tap \"1 month\"");
            // The toolbar cart opens the summary first, and proceed then leads to the cart page,
            // the starting point for the cart tests.
            phone.Send("tap cart").Shows("SummaryPage");
            phone.Send("tap proceed").Shows("Cart");
            return phone;
        }

        [Fact]
        public async Task Cart_EditMonthsAndWallet_BuysThePacksFromTheWallet()
        {
            double before = await Phone.Balance("1000000008");
            using (var phone = CartWithSportsBouquet("1000000008", "Arun@1234"))
            {
                // Editing the months reprices the row: 6 × 49 = 294 before tax, and 294 × 1.18 =
                // 346.92.
                phone.Tap("\"Sports Bouquet\"", "edit.png");
                string cart = phone.Send("tap \"6 months\"");
                Assert.Contains("\"6 months\"", cart);
                Assert.Contains("\"346.92\"", cart);
                // The pay button appears only once the wallet checkbox is ticked.
                Assert.Contains("paynowButton", phone.Send("toggle WalletChecbox"));
                phone.Send("tap paynowButton").Shows("PasswordPopupPage");
                phone.Send("type passwordEntry Arun@1234");
                string result = phone.Send("tap ConfirmButton");
                result.Shows("RechargeResult");
                Assert.Contains("\"Sports Bouquet\"", result);
            }
            Assert.Contains("Sports Bouquet", await Packs("1000000008"));
            // The wallet must drop by exactly the 6-month total shown in the cart, to 2 decimal
            // places.
            Assert.Equal(before - 346.92, await Phone.Balance("1000000008"), 2);
        }

        [Fact]
        public void Cart_DeletingTheRow_EmptiesTheCartAndItsTotals()
        {
            using var phone = CartWithSportsBouquet("1000000008", "Arun@1234");
            // The tap goes to the StackLayout inside the first row, which deletes that row. Both
            // the page count and the SQLite table must then be empty.
            string cart = phone.Send("tap " + phone.Screen.At("row 0", "StackLayout"));
            Assert.Contains("cardCount \"0 package\"", cart);
            Assert.Empty(Cart());
        }

        [Fact]
        public async Task Cart_WrongPasswordOrTooSmallWallet_EndInTheirMessages()
        {
            using var phone = CartWithSportsBouquet("1000000009", "Lata@1234");
            phone.Send("toggle WalletChecbox");
            phone.Send("tap paynowButton");
            phone.Send("type passwordEntry Wrong@1234");
            // After a wrong password the phone stays on the password popup, so the same entry is
            // typed into again.
            Assert.Contains("~ toast: Incorrect password", phone.Send("tap ConfirmButton"));
            // Meanwhile the wallet is spent elsewhere (Movies Mega Bouquet, 69.62 of the 100).
            Assert.Equal("Added successfully", (await new RechargeAPIServices().PurAddOnDto("[{\"Addon_name\":\"Movies Mega Bouquet\",\"Addon_poid\":\"A204\",\"Addon_Cycle\":\"1\",\"Addon_amount\":\"59\"}]", "1000000009")).AddOnOutputDtoList.Single().Result);
            phone.Send("type passwordEntry Lata@1234");
            string refused = phone.Send("tap ConfirmButton");
            Assert.Contains("~ toast: Insufficient balance in your wallet", refused);
            // A refused payment must not add the pack on the server.
            Assert.DoesNotContain("Sports Bouquet", await Packs("1000000009"));
        }
    }
}
