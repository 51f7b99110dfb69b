// The rules the app's jobs rest on, through the app's own services against the servers' stand-in
// (stubs/Backend, started by stubs/with-backend.sh; accounts from stubs/Backend/data.json).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Talvitec.Services;
using Xunit;

// Preferences and App.Database are one store for the whole process, as on a phone.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talvitec.Tests
{
    public class BackendRulesTests
    {

        readonly LoginAPIServices login = new LoginAPIServices();
        readonly RechargeAPIServices recharge = new RechargeAPIServices();

        [Fact]
        public async Task Login_BySmartcard_KeepsTheAccount()
        {
            var r = await login.LoginAync("1000000001", "01");
            Assert.True(r.PostStatus);
            Assert.Equal(("9000000001", "CR-1001", "0"), (r.CUST_RMN, r.CUST_CRID, r.CUST_STATUS));
            // The record is cached for the pages that read it back.
            Assert.Equal("9000000001", (await App.Database.GetLoginDetails()).CUST_RMN);
        }

        [Fact]
        public async Task Login_ByRmnOwningTwoCards_ListsThem()
        {
            var r = await login.LoginAync("9000000002", "02");
            Assert.True(r.PostStatus);
            Assert.Equal(new[] { "1000000002", "1000000003" }, r.smartcardList);
        }

        [Fact]
        public async Task Login_ByCrId_FindsItsCard()
        {
            var r = await login.LoginAync("CR-1003", "03");
            Assert.Equal("1000000003", r.CUST_SMARTCARD);
            Assert.Equal("HD", r.CUST_TYPE);
        }

        [Fact]
        public async Task Login_UnknownNumber_IsRefused()
        {
            var r = await login.LoginAync("9999999999", "02");
            Assert.False(r.PostStatus);
            Assert.NotEmpty(r.PostMessage);
        }

        [Fact]
        public async Task Login_ExpiredAccount_IsInactive()
        {
            var r = await login.LoginAync("1000000004", "01");
            Assert.Equal("1", r.CUST_STATUS);
            Assert.True(DateTime.Parse(r.CUST_EXP) < DateTime.Today);
        }

        [Fact]
        public async Task Otp_OnlyTheCodeSentIsAccepted()
        {
            var sent = await login.ForgotPasswordAync("1000000001", "1");
            // The "SMS" is a line of the stand-in's log.
            var sms = File.ReadLines(Environment.GetEnvironmentVariable("TALVITEC_BACKEND_LOG")).Last(l => l.Contains(sent.Trans_id) && l.Contains("is your OTP"));
            string otp = Regex.Match(sms, @"(\d{6}) is your OTP").Groups[1].Value;
            Assert.Equal("1", (await login.ForgotPasswordOTPVerifyAync("1000000001", sent.Trans_id, otp == "000000" ? "111111" : "000000")).Status_code);
            Assert.Equal("0", (await login.ForgotPasswordOTPVerifyAync("1000000001", sent.Trans_id, otp)).Status_code);
        }

        [Fact]
        public async Task Cart_PricesTheCycleAddsGstAndTakesTheWallet()
        {
            // Movies Mega Bouquet (id 204) is 59.00 a month: 3 months, 18 % GST, 100.00 in the wallet.
            var r = await recharge.GetCartCalculations("[{\"PackageId\":204,\"Addon_name\":\"Movies Mega Bouquet\",\"Addon_poid\":\"A204\",\"Addon_amount\":177,\"Addon_Cycle\":\"3\",\"Addon_type\":\"Bouquet\"}]", "100", "true");
            var c = r.cartCalculations.Single();
            Assert.Equal(("177.00", "31.86", "208.86", "108.86"), (c.TotalPrice, c.GSTPrice, c.AmountPayable, c.GrandTotal));
        }

        [Fact]
        public async Task WalletPurchase_ChargesTheBalance()
        {
            double before = await Phone.Balance("1000000006");
            // Keeps the base pack (107) and adds Sports Bouquet HD (203, 69.00 + GST) for a month.
            var r = await recharge.PurchasePacksWallet("[{\"Addon_id\":107,\"Addon_cycle\":1,\"Type\":\"E\"},{\"Addon_id\":203,\"Addon_cycle\":1,\"Type\":\"E\"}]", "[]", "1000000006");
            Assert.Equal("Added successfully", r.AddOnOutputDtoList.Single().Result);
            Assert.Equal(before - 81.42, await Phone.Balance("1000000006"), 2);
        }

        /// <summary>Starts a recharge as the Payments page does and follows the gateway to the app's return URL.</summary>
        async Task<Model.RechargeResponseDto> Pay(string smartCard, string amount)
        {
            await login.LoginAync(smartCard, "01");
            var init = await recharge.GetPaymentGatewayUrl("", "HYBRIDPAYUMOBILE", amount, "0", false);
            var page = await new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }).GetAsync(init.Transid_url);
            Assert.Contains("GetHybridPaymentResponse", page.Headers.Location.ToString());
            return await recharge.GetResponseFromUrlAsync(page.Headers.Location.ToString());
        }

        [Fact]
        public async Task Gateway_UnpaidByDefault_LeavesTheBalance()
        {
            double before = await Phone.Balance("1000000003");
            Assert.Equal("1", (await Pay("1000000003", "200")).Payment_status);
            Assert.Equal(before, await Phone.Balance("1000000003"), 2);
        }

        [Fact]
        public async Task Gateway_PaidOnRequest_CreditsTheBalance()
        {
            double before = await Phone.Balance("1000000002");
            await new HttpClient().PostAsync(Environment.GetEnvironmentVariable("TALVITEC_BACKEND") + "/__control/pay-next", null);
            Assert.Equal("0", (await Pay("1000000002", "200")).Payment_status);
            Assert.Equal(before + 200, await Phone.Balance("1000000002"), 2);
        }
    }
}
