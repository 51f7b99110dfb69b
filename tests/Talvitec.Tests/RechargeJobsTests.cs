// Recharge and payment, from the launcher against the servers' stand-in (the gateway answers unpaid
// unless a test asks the stand-in to make the next payment succeed).
using System;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Talvitec.Tests
{
    public class RechargeJobsTests
    {
        const string Link = "https://www.dthportal.example/quickrecharge";

        /// <summary>
        /// Takes the first quoted value after the name. If the name is absent it gives an empty
        /// string, and double.Parse then throws.
        /// </summary>
        static string Value(string screen, string name) => Regex.Match(screen, name + " \"([^\"]*)\"").Groups[1].Value;

        [Fact]
        public void RechargeByAmount_FromHome_OpensPaymentsWithTheAmount()
        {
            using var phone = Phone.Start(Phone.NewData());
            phone.LogIn("1000000001", "Asha@1234");
            string popup = phone.TapImage("rechargenow.png");
            popup.Shows("ByAmountRechargePopUp");
            Assert.Contains("\"500\"", popup);
            phone.Send("tap \"200\"");
            Assert.Contains("Price \"Pay 200\"", phone.Send("tap RechargeButton"));
        }

        [Fact]
        public void QuickRechargeLink_ListsMonthsAndAmounts_AndPaysTheMonthChosen()
        {
            using var phone = Phone.LoggedIn("1000000001", "Asha@1234", "--link", Link);
            string view = phone.Screen;
            view.Shows("RechargeView");
            Assert.Contains("\"3 Months\"", view);
            Assert.Contains("\"1000\"", view);
            string pay = phone.Send("tap \"3 Months\"");
            pay.Shows("Payments");
            Assert.Contains("Price \"Pay 597.00\"", pay);
            Assert.Contains("transactionImage (ic_card2.png)", pay); // the card comes chosen
        }

        [Fact]
        public async System.Threading.Tasks.Task Pay_Unpaid_ShowsTheFailure_PaidOnRequest_GrowsTheBalance()
        {
            using var phone = Phone.Start(Phone.NewData());
            // LogIn returns the home screen, where the balance is read before any payment.
            double before = double.Parse(Value(phone.LogIn("1000000002", "Ravi@1234"), "Current_Balance"));
            phone.Send("tap RechargeButtonEnable"); // the current pack's month, by card
            string failed = phone.Send("tap ProceedBtn");
            failed.Shows("TransactionDetail");
            Assert.Contains("Transaction Failed", failed);
            // A failed payment leaves the balance unchanged.
            Assert.Equal(before, double.Parse(Value(phone.Send("tap BackBtn"), "Current_Balance")));

            // Must be posted before the next ProceedBtn. Without it this payment would also fail,
            // because the gateway answers unpaid by default.
            await new HttpClient().PostAsync(Environment.GetEnvironmentVariable("TALVITEC_BACKEND") + "/__control/pay-next", null);
            phone.TapImage("rechargenow.png");
            phone.Send("tap \"200\"");
            phone.Send("tap RechargeButton");
            phone.Send("tap UPIText");
            phone.Send("tap UPIPayUFrame");
            string paid = phone.Send("tap ProceedBtn");
            Assert.Contains("Transaction Success", paid);
            Assert.Contains("RechargeAmount \"₹ 200.00*\"", paid);
            string home = phone.Send("tap BackBtn");
            home.Shows("home");
            // Only the successful 200 is added. Two decimal places.
            Assert.Equal(before + 200, double.Parse(Value(home, "Current_Balance")), 2);
            // The recharge is in the account's history on the server.
            Assert.Contains(File.ReadLines(Environment.GetEnvironmentVariable("TALVITEC_BACKEND_LOG")), l => l.Contains("wallet 1000000002: +200.00 Recharge"));
        }

        [Fact]
        public void QuickRecharge_ActiveSubscriber_TakesItsPacksToSummary()
        {
            using var phone = Phone.Start(Phone.NewData());
            phone.LogIn("1000000001", "Asha@1234");
            string summary = phone.TapImage("bt_renew.png");
            summary.Shows("SummaryPage");
            Assert.Contains("\"Tamil Value SD\"", summary);
            Assert.Contains("\"Sports Bouquet\"", summary);
        }

        [Fact]
        public void QuickRecharge_ExpiredRenewableSubscriber_TakesItsOldPacksToSummary()
        {
            using var phone = Phone.Start(Phone.NewData());
            phone.LogIn("1000000011", "Uma@1234").Shows("home");
            string summary = phone.TapImage("bt_renew.png");
            summary.Shows("SummaryPage");
            Assert.Contains("\"Tamil Value SD\"", summary);
            Assert.Contains("\"Kids Fun Bouquet\"", summary); // expired, from Get_Subscription_details_inactive
        }

        [Fact]
        public void CartRecharge_PaysTheGrandTotalWithThePacks()
        {
            using var phone = Phone.Start(Phone.NewData());
            phone.LogIn("1000000001", "Asha@1234");
            phone.TapImage("bt_renew.png");
            string cart = phone.Send("tap proceed");
            cart.Shows("Cart");
            // The grand total is the label on the line after "Grand total". It is kept as shown,
            // for the RechargeAmount check.
            string total = Regex.Match(cart, "\"Grand total\"\\s*\\n\\[\\d+\\] Label \"([\\d.]+)\"").Groups[1].Value;
            // The total is parsed and printed back in the current culture, which drops trailing
            // zeros: "115.60" becomes "Pay 115.6".
            Assert.Contains("Price \"Pay " + double.Parse(total) + "\"", phone.Send("tap rechargeButton"));
            phone.Send("tap transaction");
            Assert.Contains("RechargeAmount \"₹ " + total + "\"", phone.Send("tap ProceedBtn"));
            // The packs went to the gateway with the payment.
            Assert.Contains(File.ReadLines(Environment.GetEnvironmentVariable("TALVITEC_BACKEND_LOG")),
                l => l.Contains("Get_Recharge_Init") && l.Contains("1000000001|") && l.Contains("\"Addon_name\":\"Sports Bouquet\""));
        }

        [Fact]
        public void QuickRechargeLinkWithAmount_OpensPayments()
        {
            // An amount in the link skips the month list and opens payments with it.
            using var phone = Phone.LoggedIn("1000000001", "Asha@1234", "--link", Link + "?250");
            phone.Screen.Shows("Payments");
            Assert.Contains("Price \"Pay 250\"", phone.Screen);
        }

        [Fact]
        public void Proceed_NeedsACompleteChoice_AndAValidAmount()
        {
            // Amount 0 in the link, so a complete choice still gets the invalid-amount message.
            using var phone = Phone.LoggedIn("1000000001", "Asha@1234", "--link", Link + "?0");
            // Nothing chosen, or UPI without its provider: no request, a message.
            Assert.Contains("~ toast: Select a payment option", phone.Send("tap ProceedBtn"));
            phone.Send("tap UPIText");
            Assert.Contains("~ toast: Select a payment option", phone.Send("tap ProceedBtn"));
            // A complete choice with an invalid amount: the server's message, and the page stays.
            phone.Send("tap UPIPaytmFrame");
            string refused = phone.Send("tap ProceedBtn");
            refused.Shows("Payments");
            Assert.Contains("~ toast: Invalid amount", refused);
        }
    }
}
