// Contact us, store locator, complaints, set-top box refresh, chat and offers, each from the launcher.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Talvitec.Launcher;
using Talvitec.Services;
using Xunit;

namespace Talvitec.Tests
{
    public class HelpJobsTests
    {

        /// <summary>A phone with Asha (1000000001, Tamil Value SD) logged in, on home.</summary>
        static AppLauncher.Device LoggedIn(string data)
        {
            var phone = Phone.Start(data);
            phone.LogIn("1000000001", "Asha@1234").Shows("home");
            return phone;
        }

        static string Open(AppLauncher.Device phone, string menuItem)
        {
            phone.Send("menu");
            return phone.Send("tap \"" + menuItem + "\"");
        }

        /// <summary>Looks again until the screen shows <paramref name="text"/> (a page that loads after it appeared).</summary>
        static string Until(AppLauncher.Device phone, string text)
        {
            // Polls at most 50 times, 100 ms apart, so it waits about 5 seconds before the assert
            // fails with the last screen.
            var screen = phone.Screen;
            for (var i = 0; i < 50 && !screen.Contains(text); i++) { System.Threading.Thread.Sleep(100); screen = phone.Screen; }
            Assert.Contains(text, screen);
            return screen;
        }

        static string BackendLog() => File.ReadAllText(Environment.GetEnvironmentVariable("TALVITEC_BACKEND_LOG"));

        [Fact]
        public void ContactUs_CallsAndMailsThePlansHelpline_AndOtherStates()
        {
            using (var phone = LoggedIn(Phone.NewData()))
            {
                Open(phone, "Contact us").Shows("HelpPage");
                // The helpline number arrives after HelpPage is shown, so checking at once could
                // see the page without it.
                Until(phone, "CustomercareNumber \"18002000001\"");
                Assert.Contains("opened: dialer: 18002000001", phone.Send("tap Call_Button"));
                Assert.Contains("opened: mailto:care.tn@dthprovider.example", phone.Send("tap Mail_Service_Button"));
                // Choosing another state replaces the number that Call_Button dials. The second
                // call checks the Delhi number, not the plan's.
                var states = phone.Send("tap ViewOtherStateEnble");
                states.Shows("ViewOtherStates");
                Assert.Contains("title=\"Tamil Nadu\"", states);
                string delhi = phone.Send("pick StateList 3");
                Assert.Contains("helplineNo \"18002000004\"", delhi);
                Assert.Contains("selected=\"Delhi\"", delhi);
                Assert.Contains("opened: dialer: 18002000004", phone.Send("tap Call_Button"));
            }
        }

        [Fact]
        public void StoreLocator_FindsAndCallsAStore_OrTellsThereIsNone()
        {
            using (var phone = LoggedIn(Phone.NewData()))
            {
                Open(phone, "Contact us");
                phone.Send("tap SunShineStoreEnable").Shows("SunshineStorePage");
                Assert.Contains("StoreName \"Anna Nagar Dish Point\"", phone.Send("type pincodeEntry 600040"));
                Assert.Contains("opened: dialer: 9000100002", phone.Send("tap Call_Button"));
                // An unknown pincode gives only a toast, and the page stays open.
                Assert.Contains("toast: No store found near pincode 999999", phone.Send("type pincodeEntry 999999"));
            }
        }

        [Fact]
        public void Complaint_EmptyFieldsAreMarked_ARaisedComplaintsStatusIsFound()
        {
            using (var phone = LoggedIn(Phone.NewData()))
            {
                Open(phone, "Complaint management").Shows("COMPLAINT_MANAGEMENT");
                Until(phone, "1=Some channels");
                // Submitting untouched gives one "required" mark for each of type, symptom and
                // summary, which is three.
                Assert.Equal(3, Regex.Matches(phone.TapImage("bt_submit.png"), "This field is required").Count);
                phone.Send("pick ErrorTypeList 0");
                phone.Send("pick ErrorSymptomList 0");
                phone.Send("type Summary No picture since morning");
                var done = phone.TapImage("bt_submit.png");
                done.Shows("RefreshAndComplaintSuccess");
                // The ID is "SR" plus 12 digits. It is taken from the success page so the status
                // check below looks up the complaint just raised.
                string sr = Regex.Match(done, @"Complaint ID: (SR\d{12})").Groups[1].Value;
                // The backend line joins the picked type and symptom with the summary, which shows
                // index 0 in both lists was sent.
                Assert.Contains($"complaint {sr} for 1000000001: No Signal / All channels / Blank screen", BackendLog());

                phone.TapImage("bt_ok.png").Shows("home");
                Open(phone, "Complaint management");
                Until(phone, "1=Some channels");
                phone.Send("tap StatusCheckLabel");
                phone.Send("type SRContactNo " + sr);
                var status = phone.TapImage("bt_submit.png");
                status.Shows("StatusCheckPopup");
                Assert.Contains("TAT \"48 hours\"", status);
                Assert.Contains("Status \"Open: No Signal - Blank screen\"", status);
            }
        }

        [Fact]
        public void StatusCheck_BadNumberIsRefused_NoTurnaroundTimeStillShowsTheStatus()
        {
            using (var phone = LoggedIn(Phone.NewData()))
            {
                Open(phone, "Complaint management");
                Until(phone, "1=Some channels");
                phone.Send("tap StatusCheckLabel");
                // "SR24" is too short for an SR number, so it is refused before any lookup.
                phone.Send("type SRContactNo SR24");
                Assert.Contains("SRNoRequired \"Invalid SR number\"", phone.TapImage("bt_submit.png"));
                // This complaint is in the backend data without a turnaround time. The TAT header
                // is dropped, but the status is still shown.
                phone.Send("type SRContactNo SR240102000002");
                var status = phone.TapImage("bt_submit.png");
                status.Shows("StatusCheckPopup");
                Assert.DoesNotContain("TATHeader", status);
                Assert.Contains("StatusHide \"Open: No Signal - E-16 on screen\"", status);
            }
        }

        [Fact]
        public void Refresh_ChosenTypeIsSentToTheSetTopBox()
        {
            using (var phone = LoggedIn(Phone.NewData()))
            {
                Open(phone, "Refresh set-top box").Shows("RefreshAndTroubleShoot");
                Until(phone, "1=E-32 Card not authorised");
                // Submitting with no refresh type picked is refused. Only the second submit
                // reaches the set-top box.
                Assert.Contains("ErrorListRequired \"This field is required\"", phone.TapImage("bt_submit.png"));
                phone.Send("pick ErrorList 1");
                var done = phone.TapImage("bt_submit.png");
                done.Shows("RefreshAndComplaintSuccess");
                Assert.Contains("The refresh is successful", done);
                Assert.Contains("refresh 'E-32 Card not authorised' sent to set top box 1000000001", BackendLog());
            }
        }

        [Fact]
        public void Chat_OpensTheStoredChatUrl_AndClosesOnItsClosingUrl()
        {
            using (var phone = LoggedIn(Phone.NewData()))
            {
                Open(phone, "Contact us");
                Until(phone, "CustomercareNumber \"18002000001\"");
                var chat = phone.Send("tap Chat_Button");
                chat.Shows("ChatWithUs");
                Assert.Contains("url=\"https://chat.dthprovider.example/tn\"", chat);
                // The chat page loads after it opens, so the closing link is waited for before it
                // is tapped.
                Until(phone, "link \"End chat\"");
                phone.Send("tap \"End chat\"").Shows("HelpPage");
            }
        }

        [Fact]
        public void Offers_ListDetailAndTerms_FromHomeLinkAndNotification()
        {
            string data = Phone.NewData();
            using (var phone = LoggedIn(data))
            {
                phone.Send("tap Offers_ButtonClick").Shows("OffersAndDiscounts");
                var detail = phone.Send("tap \"Recharge Cashback\"");
                detail.Shows("OffersAndDiscountDetail");
                Assert.Contains("\"Recharge 1000\"", detail);
                Assert.Contains("One cashback per recharge", phone.Send("tap TCEnable"));
            }
            // Both starts reuse the data folder logged in above. A notification 3 or an offers
            // link then goes straight to the list, with no login.
            foreach (var entry in new[] { new[] { "--notification", "3" }, new[] { "--link", "https://www.dthportal.example/offers" } })
                using (var phone = Phone.Start(data, entry))
                {
                    var offers = phone.Screen;
                    offers.Shows("OffersAndDiscounts");
                    Assert.Contains("\"Sports Season\"", offers);
                }
        }

        [Fact]
        public async Task StoreLookup_FailedRequest_ReturnsAFailureInsteadOfThrowing()
        {
            // DefaultProxy is shared by the whole process, so it is put back in finally even when
            // an assert fails.
            var proxy = HttpClient.DefaultProxy;
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
            try
            {
                var r = await new HelpAPIServices().GetSunShineStoreDetails("600001");
                Assert.False(r.PostStatus);
                Assert.NotEmpty(r.PostMessage);
            }
            finally { HttpClient.DefaultProxy = proxy; }
        }
    }
}
