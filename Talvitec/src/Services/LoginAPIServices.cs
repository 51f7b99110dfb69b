using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talvitec.Common;
using Talvitec.Model;
using Xamarin.Essentials;

namespace Talvitec.Services
{
    /// <summary>
    /// Login API Services: login, passwords, OTP, mobile number and push token.
    /// </summary>
    /// <seealso cref="Talvitec.Services.BaseServices" />
    public class LoginAPIServices : BaseServices
    {
        /// <summary>
        /// 773 Document - Define private Firebase_log variable
        /// </summary>
        Log_Firebase log = new Log_Firebase();

        /// <summary>
        /// Gets the login details by smartcard, RMN or CR-ID (loginType "01", "02", "03"). An RMN or
        /// CR-ID that owns several smartcards returns them in smartcardList, with no account chosen.
        /// </summary>
        public async Task<LoginDetailsOutputDto> LoginAync(string number, string loginType)
        {
            LoginDetailsOutputDto details = new LoginDetailsOutputDto();
            var ja = await PostEncrypted(Constants.LoginDetails, details, number, number, loginType);
            if (ja == null)
                return details;

            var rows = JsonConvert.DeserializeObject<List<LoginDetailsOutputDto>>(ja["data"].ToString());
            // With several rows the method returns before saving or touching Preferences. Each
            // list entry is SMARTCARD, or CUST_SMARTCARD when SMARTCARD is empty.
            if (rows.Count > 1)
            {
                details.smartcardList = rows.Select(r => string.IsNullOrEmpty(r.SMARTCARD) ? r.CUST_SMARTCARD : r.SMARTCARD).ToList();
                details.PostStatus = true;
                return details;
            }

            // An empty data array keeps the blank details, which still count as success and are
            // saved. Each preference below then holds "", except the two store URLs, which fall
            // back to the built-in ones.
            details = rows.FirstOrDefault() ?? details;
            details.PostStatus = true;
            await App.Database.SaveLoginDetailsAsync(details);

            Preferences.Set("smartcard", details.CUST_SMARTCARD ?? "");
            Preferences.Set("RMN", details.CUST_RMN ?? "");
            Preferences.Set("CName", details.CUST_FNAME ?? "");
            Preferences.Set("plan", details.CUST_PLAN ?? "");
            Preferences.Set("PlanExpires", details.CUST_EXP ?? "");
            Preferences.Set("Customer_Type", details.CUST_TYPE ?? "");
            Preferences.Set("CustomerBalance", details.CUST_BAL ?? "");
            Preferences.Set("LanguageName", details.Language_Name ?? "");
            Preferences.Set("LastUpdateDate", details.Wallet_LastUpdate ?? "");
            Preferences.Set("playstoreurl", string.IsNullOrEmpty(details.PlayStoreURL) ? Constants.PlayStoreURL : details.PlayStoreURL);
            Preferences.Set("appstoreurl", string.IsNullOrEmpty(details.AppStoreURL) ? Constants.AppStoreURL : details.AppStoreURL);
            return details;
        }

        /// <summary>
        /// Gets the user's password; it is kept in Preferences "password" for the password checks.
        /// </summary>
        public async Task<UserPasswordDto> GetUserPasswordAsync(string smartCard)
        {
            UserPasswordDto details = new UserPasswordDto();
            var ja = await PostEncrypted(Constants.GetUserPassword, details, smartCard, smartCard);
            if (ja != null)
            {
                // ja["data"][0] is read outside PostEncrypted's catch, so an empty data array
                // throws to the caller.
                details.UserPassword = (string)ja["data"][0]["UserPassword"];
                details.PostStatus = true;
                Preferences.Set("password", details.UserPassword ?? "");
            }
            // This runs even when the request failed, so the stored record then has PostStatus
            // false.
            await App.Database.SaveUserPasswordDetailsAsync(details);
            return details;
        }

        /// <summary>
        /// Changes the password; status holds the server's result value.
        /// </summary>
        public async Task<ChangePasswordDto> GetChangePasswordAsync(string smartCard, string oldPassword, string newPassword)
        {
            ChangePasswordDto details = new ChangePasswordDto();
            var ja = await PostEncrypted(Constants.GetChangePassword, details, smartCard, smartCard, oldPassword, newPassword);
            if (ja != null)
            {
                details.status = (string)ja["data"][0]["status"];
                details.PostStatus = true;
            }
            await App.Database.SaveNewPasswordDetailsAsync(details);
            return details;
        }

        /// <summary>
        /// Changes the registered mobile number.
        /// </summary>
        public async Task<ChangeNumberDto> ChangeRMN(string smartCard, string password, string newMobileNumber)
        {
            ChangeNumberDto details = new ChangeNumberDto();
            var ja = await PostEncrypted(Constants.ChangeRmn, details, smartCard, smartCard, password, newMobileNumber);
            if (ja != null)
            {
                details.status = (string)ja["data"][0]["status"];
                details.PostStatus = true;
            }
            await App.Database.SaveNewNumberDetailsAsync(details);
            return details;
        }

        /// <summary>
        /// Sends an OTP to the registered mobile number; Trans_id identifies it for the check.
        /// </summary>
        public async Task<ForgotPasswordOutputDto> ForgotPasswordAync(string smartCard, string otpMode)
        {
            ForgotPasswordOutputDto details = new ForgotPasswordOutputDto();
            var ja = await PostEncrypted(Constants.GetMobileOtp, details, smartCard, smartCard, otpMode);
            if (ja != null)
            {
                // ToObject replaces details, so every field comes from the first data entry alone.
                details = ja["data"][0].ToObject<ForgotPasswordOutputDto>();
                details.PostStatus = true;
            }
            else
            {
                // Callers show Status only.
                details.Status = details.PostMessage;
            }
            await App.Database.SaveForgotPasswordDetailsAsync(details);
            return details;
        }

        /// <summary>
        /// Checks an OTP; Status_code "0" means it matched.
        /// </summary>
        public async Task<ForgotPasswordOutputDto> ForgotPasswordOTPVerifyAync(string smartCard, string transId, string otp)
        {
            ForgotPasswordOutputDto details = new ForgotPasswordOutputDto();
            var ja = await PostEncrypted(Constants.GetOTPVerify, details, smartCard, smartCard, transId, otp);
            if (ja != null)
            {
                details = ja["data"][0].ToObject<ForgotPasswordOutputDto>();
                // Success depends on Status_code alone. On a mismatch PostMessage carries the
                // server's Status, and this result is never saved to the database.
                details.PostStatus = details.Status_code == "0";
                details.PostMessage = details.PostStatus ? string.Empty : details.Status;
            }
            return details;
        }

        /// <summary>
        /// Registers the device's push token for the subscriber.
        /// </summary>
        public async Task<PushTokenKeyDto> PushTokenKeyAPI(string smartCard, string rmn, string pushTokenKey, string deviceType)
        {
            PushTokenKeyDto details = new PushTokenKeyDto();
            // The device id comes from Preferences "DeviceId" and is sent as "" when none was
            // stored.
            var ja = await PostEncrypted(Constants.InsertPushTokenKey, details, smartCard, smartCard, rmn, pushTokenKey, deviceType, Preferences.Get("DeviceId", ""));
            if (ja != null)
            {
                // TokenOutput keeps the data value as raw JSON text.
                details.TokenOutput = ja["data"].ToString();
                details.PostStatus = true;
            }
            return details;
        }

        /// <summary>
        /// Posts the fields joined by "|" with the time, encrypted as "splainText" with its "count".
        /// Returns the reply object on "Success"; otherwise fills PostMessage and returns null.
        /// </summary>
        private async Task<JToken> PostEncrypted(string method, BaseOutputDto details, string smartCard, params string[] fields)
        {
            string responseData = "";
            // The fields are joined by "|" and the local time is appended to the minute on a
            // 24-hour clock, always 16 characters. For fields "1234567890" and "01" the text is
            // "1234567890|01|" plus the time, 30 characters in all.
            string input = string.Join("|", fields) + "|" + DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            // count is the ASCII byte count of the plain text. ASCII gives every character one
            // byte, turning non-ASCII ones into '?', so count equals the text length: 30 in the
            // example above.
            var keyvalue = new[]
            {
                new KeyValuePair<string, string>("splainText", Encrypt(input, ApiKey)),
                new KeyValuePair<string, string>("count", Encoding.ASCII.GetByteCount(input).ToString()),
            };
            var BaseAddress = new Uri(Url);
            var Starttime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                HttpClient client = new HttpClient() { BaseAddress = BaseAddress };
                // smartCard only feeds the log entry. The request carries the fields alone, which
                // is why each caller passes the smartcard twice.
                var response = await client.PostAsync(method, new FormUrlEncodedContent(keyvalue));
                responseData = await response.Content.ReadAsStringAsync();

                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = smartCard,
                    inputString = input,
                    request_Url = BaseAddress + method,
                    Response = response.StatusCode.ToString(),
                    ResponseData = responseData
                });

                // The body is wrapped in brackets so a single reply object becomes ja[0]. An empty
                // body gives an empty array, and ja[0] then throws into the catch below.
                JArray ja = JArray.Parse("[" + responseData + "]");
                // Only an HTTP success whose Response is exactly Constants.Success counts as
                // success. A 2xx reply with any other Response goes down the failure path.
                if (response.IsSuccessStatusCode && ja[0]["Response"]?.ToString() == Constants.Success)
                    return ja[0];

                // A reply without "data" gives an empty list, and PostMessage keeps its value.
                // With several errors the last Status wins, and a null or empty Status sets the
                // message to "".
                List<ErrorDto> errdetails = JsonConvert.DeserializeObject<List<ErrorDto>>(ja[0]["data"]?.ToString() ?? "[]");
                foreach (ErrorDto err in errdetails)
                {
                    details.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                }
            }
            catch (Exception ex)
            {
                await log.AddExceptionLog(ex);
                details.PostMessage = ex.Message;
            }
            // Every failure path reaches this line, so a null return always comes with PostStatus
            // false.
            details.PostStatus = false;
            return null;
        }
    }
}
