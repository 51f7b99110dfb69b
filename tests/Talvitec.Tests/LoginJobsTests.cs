// The login and account jobs, each from the launcher on the phone and servers' stand-ins.
// The servers' state is shared by the whole run: a test that changes a password or a number puts it back.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Talvitec.Launcher;
using Talvitec.Services;
using Xunit;

namespace Talvitec.Tests
{
    public class LoginJobsTests
    {
        /// <summary>The last OTP the stand-in "sent" for the smartcard (a line of its log).</summary>
        static string Otp(string smartCard) => Regex.Match(File.ReadLines(Environment.GetEnvironmentVariable("TALVITEC_BACKEND_LOG"))
            .Last(l => l.Contains("is your OTP for smart card " + smartCard)), @"(\d{6}) is your OTP").Groups[1].Value;

        static string Login(AppLauncher.Device phone, string smartCard)
        {
            // The field is switched to smartcard first, since the login page starts on the mobile
            // number field.
            phone.Send("tap SmartCard_Label");
            phone.Send("type SmartCardNumberEntry " + smartCard);
            return phone.Send("tap Login_Btn");
        }

        static string SetPasswords(AppLauncher.Device phone, string create, string confirm, string button)
        {
            phone.Send("type CreatepasswordEntry " + create);
            phone.Send("type ConfirmpasswordEntry " + confirm);
            return phone.Send("tap " + button);
        }

        /// <summary>Puts the servers' account back as data.json has it.</summary>
        static void Restore(Func<LoginAPIServices, Task> undo) => undo(new LoginAPIServices()).Wait();

        [Fact]
        public void LogIn_ByRmnOwningTwoCards_TheChosenCardGoesOn()
        {
            using (var phone = Phone.Start(Phone.NewData()))
            {
                phone.Send("type phoneNumberEntry 9000000002");
                string chooser = phone.Send("tap Login_Btn");
                chooser.Shows("MultipleSmartCardPopup");
                Assert.Contains("\"1000000002\"", chooser);
                phone.Send("tap \"1000000003\"");
                phone.Send("tap 10");
                phone.Send("tap PasswordCheckbox");
                phone.Send("type passwordEntry Ravi@1234");
                string home = phone.Send("tap ConfirmButtonPassword");
                home.Shows("home");
                Assert.Contains("Accountnum \"1000000003\"", home);
            }
        }

        [Fact]
        public void LogIn_ByCrIdWithOtp_OpensThePageTheLinkAsked()
        {
            using (var phone = Phone.Start(Phone.NewData(), "--link", "https://www.dthportal.example/offers"))
            {
                phone.Send("tap Crid_Label");
                phone.Send("type CRIDNumberEntry CR-1001");
                phone.Send("tap Login_Btn").Shows("VerificationSecurityCode");
                Assert.Contains("~ toast: OTP sent", phone.Send("tap OTPCheckbox"));
                string otp = Otp("1000000001");
                // Uses a code that is sure to differ from the real OTP: 111111 when the OTP is
                // 000000, otherwise 000000.
                phone.Send("type passwordEntry " + (otp == "000000" ? "111111" : "000000"));
                string wrong = phone.Send("tap ConfirmButtonOTP");
                wrong.Shows("VerificationSecurityCode");
                Assert.Contains("~ toast: Invalid OTP", wrong);
                phone.Send("type passwordEntry " + otp);
                phone.Send("tap ConfirmButtonOTP").Shows("OffersAndDiscounts");
            }
        }

        [Fact]
        public void LogIn_EmptyUnknownOrWrong_ShowsWhyAndStays()
        {
            using (var phone = Phone.Start(Phone.NewData()))
            {
                // Tapping login with nothing typed is refused before any server lookup.
                string empty = phone.Send("tap Login_Btn");
                empty.Shows("LoginPageNew");
                Assert.Contains("~ toast: Please enter your mobile number, smartcard number or CR ID", empty);
                phone.Send("type phoneNumberEntry 9999999999");
                string unknown = phone.Send("tap Login_Btn");
                unknown.Shows("LoginPageNew");
                Assert.Contains("~ toast: Mobile number is not registered", unknown);
                Login(phone, "1000000001");
                phone.Send("tap PasswordCheckbox");
                phone.Send("type passwordEntry Asha@12345");
                string wrong = phone.Send("tap ConfirmButtonPassword");
                wrong.Shows("VerificationSecurityCode");
                Assert.Contains("~ toast: Incorrect password", wrong);
            }
        }

        [Fact]
        public void DefaultPassword_IsChangedAfterVerification_AndTheNewOneWorks()
        {
            try
            {
                using (var phone = Phone.Start(Phone.NewData()))
                {
                    // On the default password only the OTP is offered, and it is sent at once.
                    string verify = Login(phone, "1000000005");
                    // With the default password there is no password option. Only the OTP, already
                    // sent, can verify.
                    Assert.DoesNotContain("PasswordCheckbox", verify);
                    phone.Send("type passwordEntry " + Otp("1000000005"));
                    phone.Send("tap ConfirmButtonOTP").Shows("ChangePassword");
                    SetPasswords(phone, "Mine@2024", "Mine@2024", "ChangePwd_Btn").Shows("SuccessChangePasswordPopup");
                    phone.Send("tap OkBtn").Shows("home");
                }
                // A fresh data folder holds no session, so this login has to use the new password.
                using (var phone = Phone.Start(Phone.NewData()))
                    phone.LogIn("1000000005", "Mine@2024").Shows("home");
            }
            finally { Restore(s => s.GetChangePasswordAsync("1000000005", "Mine@2024", "talvitec@123")); }
        }

        [Fact]
        public void ForgotPassword_FromTheLogin_ResetsIt_ForTheNextLogin()
        {
            try
            {
                using (var phone = Phone.Start(Phone.NewData()))
                {
                    Login(phone, "1000000002");
                    phone.Send("tap PasswordCheckbox");
                    phone.Send("tap reset").Shows("ForgotPassword");
                    phone.Send("tap SendOTPField");
                    phone.Send("type otpEntry " + Otp("1000000002"));
                    string reset = phone.Send("tap Btn_Verify");
                    reset.Shows("ResetPassword");
                    Assert.Contains("PhoneNumber \"9000000002\"", reset);
                    Assert.Contains("~ toast: Password changed successfully", SetPasswords(phone, "Fresh@1234", "Fresh@1234", "Btn_Confirm"));
                }
                using (var phone = Phone.Start(Phone.NewData()))
                    phone.LogIn("1000000002", "Fresh@1234").Shows("home");
            }
            finally { Restore(s => s.GetChangePasswordAsync("1000000002", "Fresh@1234", "Ravi@1234")); }
        }

        [Fact]
        public void ChangePassword_FromProfile_TheOldOneNoLongerWorks()
        {
            // Both starts share this folder, so the second one begins logged in.
            string data = Phone.NewData();
            try
            {
                using (var phone = Phone.Start(data))
                    phone.LogIn("1000000006", "Test@1234");
                // A new start asks for the password before the profile.
                using (var phone = Phone.Start(data))
                {
                    phone.Send("tap \"profile\"").Shows("PasswordPopupPage");
                    phone.Send("type passwordEntry Test@1234");
                    phone.Send("tap LoginButton").Shows("Profile");
                    phone.Send("tap ChangePWBtn");
                    // Both refused attempts leave the change page open, so the next SetPasswords
                    // types over the same fields.
                    Assert.Contains("Use at least 8 characters", SetPasswords(phone, "weakpass1", "weakpass1", "ChangePwd_Btn"));
                    Assert.Contains("~ toast: Passwords do not match", SetPasswords(phone, "Other@1234", "Other@1235", "ChangePwd_Btn"));
                    SetPasswords(phone, "Other@1234", "Other@1234", "ChangePwd_Btn").Shows("SuccessChangePasswordPopup");
                    phone.Send("tap OkBtn").Shows("home");
                }
                // A fresh folder forces a real login, which shows the old password is now refused.
                using (var phone = Phone.Start(Phone.NewData()))
                    Assert.Contains("~ toast: Incorrect password", phone.LogIn("1000000006", "Test@1234"));
            }
            finally { Restore(s => s.GetChangePasswordAsync("1000000006", "Other@1234", "Test@1234")); }
        }

        [Fact]
        public async Task ChangeNumber_FromProfile_TheServerHoldsIt_AndTheUserIsLoggedOut()
        {
            try
            {
                using (var phone = Phone.Start(Phone.NewData()))
                {
                    phone.LogIn("1000000006", "Test@1234");
                    phone.Send("tap \"profile\"");
                    phone.Send("tap ChangeNumBtn").Shows("ForgotPassword");
                    phone.Send("tap SendOTPField");
                    phone.Send("type otpEntry " + Otp("1000000006"));
                    phone.Send("tap Btn_Verify").Shows("ChangeNumberPage");
                    // Nine digits is refused as no mobile number. The ten-digit number below is
                    // accepted.
                    phone.Send("type phoneNumberEntry 911111111");
                    Assert.Contains("~ toast: Enter mobile number", phone.Send("tap ChangeNum_Btn"));
                    phone.Send("type phoneNumberEntry 9111111116");
                    phone.Send("tap ChangeNum_Btn").Shows("SuccessChangeNumberPopup");
                    phone.Send("tap OkBtn").Shows("LoginPageNew");
                }
                // Reads the number back from the server, not the phone, since the phone is logged
                // out after the change.
                var server = await new LoginAPIServices().LoginAync("1000000006", "01");
                Assert.Equal("9111111116", server.CUST_RMN);
            }
            finally { Restore(s => s.ChangeRMN("1000000006", "Test@1234", "9000000006")); }
        }

        [Fact]
        public void LogOut_FromTheDrawerAndFromProfile_ClearsTheSession()
        {
            string data = Phone.NewData();
            using (var phone = Phone.Start(data))
            {
                phone.LogIn("1000000001", "Asha@1234");
                phone.Send("menu");
                phone.Send("tap \"Logout\"").Shows("LoginPageNew");
                phone.LogIn("1000000001", "Asha@1234");
                // In the same run the profile opens without the password popup, unlike after a new
                // start.
                phone.Send("tap \"profile\"").Shows("Profile");
                phone.Send("tap LogoutBtn").Shows("LoginPageNew");
            }
            // Logout must remove the session keys from the prefs and empty the stored login rows.
            // Otherwise the next start would go past the login page.
            string prefs = File.ReadAllText(Path.Combine(data, "shared_prefs.json"));
            Assert.DoesNotContain("\"smartcard\"", prefs);
            Assert.DoesNotContain("\"LoginVerified\"", prefs);
            using (var db = new SQLite.SQLiteConnection(Path.Combine(data, "TalvitecSQLite.db3")))
                Assert.Equal(0, db.Table<Model.LoginDetailsOutputDto>().Count());
            using (var phone = Phone.Start(data))
                phone.Screen.Shows("LoginPageNew");
        }
    }
}
