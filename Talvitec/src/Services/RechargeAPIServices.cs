/*
 * Client calls for recharge plan lists, add-on lookup and subscription changes, cart totals and
 * payment-gateway start-up, each against a named endpoint under the base Url inherited from
 * BaseServices. Most methods share one pattern: build a pipe-delimited plain-text input, send it
 * encrypted with ApiKey together with its ASCII length as count, log the exchange through the
 * shared Firebase logger, then wrap the reply in brackets and branch on its Response field being
 * Success or Failure. Results come back as DTOs carrying PostStatus and PostMessage; only the
 * amount and month lookups also save their result to App.Database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Talvitec.Common;
using Talvitec.Model;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Talvitec.Services
{
    /// <summary>
    /// Recharge API Services
    /// </summary>
    /// <seealso cref="Talvitec.Services.BaseServices" />
    public class RechargeAPIServices : BaseServices
    {
        /// <summary>
        /// The resource manager
        /// </summary>
        private ResourceManager resourceManager = new ResourceManager(
                    "Talvitec.Resource.Resources",
                    typeof(App).GetTypeInfo().Assembly
                );

        /// <summary>
        /// 773 Document - Define private Firebase_Log variable
        /// </summary>
        Log_Firebase log = new Log_Firebase();

        /// <summary>
        /// Gets the by amount details.
        /// </summary>
        /// <returns></returns>
        public async Task<RechargeByAmountOutputDto> GetByAmountDetails()
        {
            // A GET with no body: nothing is encrypted, and the logged input is empty.
            RechargeByAmountOutputDto details = new RechargeByAmountOutputDto();

            var BaseAddress = new Uri(Url);
            var Starttime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            // Created outside the try, so only the request, logging and parsing below are covered
            // by the catch.
            HttpClient client = new HttpClient { BaseAddress = BaseAddress };
            try
            {
                var response = await client.GetAsync("Get_byAmount");

                string responseData = await response.Content.ReadAsStringAsync();

                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = "",
                    request_Url = BaseAddress?.ToString() + "Get_byAmount",
                    Response = response.StatusCode.ToString(),
                    ResponseData = responseData
                });

                // The reply is wrapped into a one-element array so ja[0] is the returned object;
                // an empty body gives [] and ja[0] throws into the catch.
                JArray ja = JArray.Parse(string.Join("", new[] { "[" + responseData + "]" }));
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // A missing Response key makes the lookup null and ToString throw, which
                        // the catch turns into a failed result.
                        if (!string.IsNullOrEmpty(ja[0]["Response"].ToString())
                            && ja[0]["Response"].ToString() == "Success")
                        {
                            // Round-tripping through the ByAmountDto list keeps only the members
                            // that DTO maps and stores them as a JSON string in amountBlob.
                            var recharge = JsonConvert.DeserializeObject<List<ByAmountDto>>(ja[0]["data"].ToString());
                            var transStr = JsonConvert.SerializeObject(recharge);
                            details.amountBlob = transStr;
                            details.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(ja[0]["Response"].ToString())
                                && ja[0]["Response"].ToString() == "Failure")
                        {
                            // Each error overwrites PostMessage in turn, so the last entry's
                            // Status is the one the caller sees.
                            List<ErrorDto> errdetails = JsonConvert.DeserializeObject<List<ErrorDto>>(ja[0]["data"].ToString());
                            foreach (ErrorDto err in errdetails)
                            {
                                details.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                            }

                            details.PostStatus = false;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // The exception's own message becomes PostMessage, so the caller sees the raw
                // exception text.
                string responseData = Ex.Message;

                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = "",
                    request_Url = BaseAddress?.ToString() + "Get_byAmount",
                    Response = "null",
                    ResponseData = Ex.Message.ToString()
                });

                details.PostMessage = responseData;
                details.PostStatus = false;
            }

            // Saved whether the call succeeded or not; a non-success HTTP status reaches here with
            // details as constructed.
            await App.Database.SaveAmountDetailsAsync(details);

            return details;
        }



        /// <summary>
        /// Gets the by month details.
        /// </summary>
        /// <returns></returns>
        public async Task<RechargeByMonthOutputDto> GetBYMonthDetails(string plan)
        {
            RechargeByMonthOutputDto details = new RechargeByMonthOutputDto();

            // The plan goes out as a plain form field, without the encryption and count used by
            // the other posting methods.
            var keyvalue = new[]
          {
                new KeyValuePair<string, string>("plan", plan),
            };

            var q = new FormUrlEncodedContent(keyvalue);
            var BaseAddress = new Uri(Url);

            var Starttime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                HttpClient client = new HttpClient { BaseAddress = BaseAddress };
                var response = await client.PostAsync("Get_byMonth", q);

                string responseData = await response.Content.ReadAsStringAsync();

                // string.Join over the pairs uses KeyValuePair's ToString, so plan 3 is logged as
                // [plan, 3].
                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = string.Join("", keyvalue),
                    request_Url = BaseAddress?.ToString() + "Get_byMonth",
                    Response = response.StatusCode.ToString(),
                    ResponseData = responseData
                });


                JArray ja = JArray.Parse(string.Join("", new[] { "[" + responseData + "]" }));
                {
                    if (response.IsSuccessStatusCode)
                    {
                        if (!string.IsNullOrEmpty(ja[0]["Response"].ToString()) && ja[0]["Response"].ToString() == "Success")
                        {
                            // Same round-trip as the amount list, kept as a JSON string in
                            // rechargeMonthString.
                            var recharge = JsonConvert.DeserializeObject<List<ByMonthDetails>>(ja[0]["data"].ToString());


                            details.rechargeMonthString = JsonConvert.SerializeObject(recharge);
                            details.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(ja[0]["Response"].ToString()) && ja[0]["Response"].ToString() == "Failure")
                        {
                            List<ErrorDto> errdetails = JsonConvert.DeserializeObject<List<ErrorDto>>(ja[0]["data"].ToString());
                            foreach (ErrorDto err in errdetails)
                            {
                                details.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                            }

                            details.PostStatus = false;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // As with the amount list, the exception text itself is returned as the message.
                string responseData = Ex.Message;

                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = string.Join("", keyvalue),
                    request_Url = BaseAddress?.ToString() + "Get_byMonth",
                    Response = "null",
                    ResponseData = Ex.Message.ToString()
                });

                details.PostMessage = responseData;
                details.PostStatus = false;
            }

            // Saved on every path, failures included, as in GetByAmountDetails.
            await App.Database.SaveMonthDetailsAsync(details);

            return details;
        }

        /// <summary>
        /// Pur Add On Dto
        /// </summary>
        /// <returns></returns>
        public async Task<PurAddonDto> PurAddOnDto(string input_addon, string smc)
        {
            // Unlike the two plan lookups, this result is not written to the local database.
            PurAddonDto details = new PurAddonDto();

            // Declared outside the try so the catch can search the raw reply for a message; it
            // stays empty when the request itself failed.
            string responseData = "";
            string input = "";

            // Add-on input, smartcard and a minute-precision timestamp joined by pipes; count is
            // the ASCII byte count, equal to the string's length.
            input = input_addon + "|" + smc + "|" + DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            var count = Encoding.ASCII.GetByteCount(input);
            var keyvalue = new[]
            {
                        new KeyValuePair<string, string>("splainText", Encrypt(input, ApiKey)),
                        new KeyValuePair<string, string>("count", count.ToString()),
                    };

            var q = new FormUrlEncodedContent(keyvalue);
            var BaseAddress = new Uri(Url);

            var Starttime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                HttpClient client = new HttpClient() { BaseAddress = BaseAddress };
                var response = await client.PostAsync("Get_pur_addon", q);

                responseData = await response.Content.ReadAsStringAsync();
                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = input,
                    request_Url = BaseAddress?.ToString() + "Get_pur_addon",
                    Response = response.StatusCode.ToString(),
                    ResponseData = responseData
                });

                // Same bracket wrapping as above; an empty body or missing Response key throws
                // into the catch, where the raw reply is searched for a message.
                JArray ja = JArray.Parse(string.Join("", new[] { "[" + responseData + "]" }));
                {
                    if (response.IsSuccessStatusCode)
                    {
                        if (!string.IsNullOrEmpty(ja[0]["Response"].ToString()) && ja[0]["Response"].ToString() == "Success")
                        {
                            // The add-on list is kept as objects in AddOnOutputDtoList, not
                            // re-serialised to a string.
                            var trans = JsonConvert.DeserializeObject<List<AddOnDto>>(ja[0]["data"].ToString());
                            details.AddOnOutputDtoList = trans;
                            details.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(ja[0]["Response"].ToString()) && ja[0]["Response"].ToString() == "Failure")
                        {
                            List<ErrorDto> errdetails = JsonConvert.DeserializeObject<List<ErrorDto>>(ja[0]["data"].ToString());
                            foreach (ErrorDto err in errdetails)
                            {
                                details.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                            }

                            details.PostStatus = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var responseData1 = responseData.ToString();
                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = input,
                    request_Url = BaseAddress?.ToString() + "Get_pur_addon",
                    Response = "null",
                    ResponseData = ex.Message.ToString()
                });

                // Bracket extraction: for a reply holding ["abc"], i + 2 skips the bracket and
                // opening quote and j - 1 drops the closing quote, giving abc. A reply without a
                // bracket, including an empty one, falls back to the message Error.
                if (responseData1.Contains("["))
                {
                    var i = responseData1.IndexOf("[");
                    var realtext = responseData1.Substring(i + 2);
                    var j = realtext.IndexOf("]");
                    var realtext2 = realtext.Substring(0, j - 1);
                    var value = ex.Message;
                    details.PostMessage = realtext2.ToString();
                    details.PostStatus = false;
                }
                else
                {
                    details.PostMessage = "Error";
                    details.PostStatus = false;
                }
            }
            return details;
        }

        /// <summary>
        /// This is used to Purchase & UnSubscription the Packs & Bouquets and Used to OpenWallet
        /// </summary>
        /// <param name="Bouquets"></param>
        /// <param name="channels"></param>
        /// <param name="smc"></param>
        /// <returns></returns>
        public async Task<PurAddonDto> PurchasePacksWallet(string Bouquets, string channels, string smc)
        {
            PurAddonDto details = new PurAddonDto();

            string responseData = "";
            string input = "";

            // Four pipe-separated positions: bouquets, channels, smartcard, timestamp; empty
            // bouquet or channel values still keep their separators, so the server always receives
            // four positions.
            input = Bouquets + "|" + channels + "|" + smc + "|" + DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            var count = Encoding.ASCII.GetByteCount(input);
            var keyvalue = new[]
            {
                        new KeyValuePair<string, string>("splainText", Encrypt(input, ApiKey)),
                        new KeyValuePair<string, string>("count", count.ToString()),
                    };

            var q = new FormUrlEncodedContent(keyvalue);
            var BaseAddress = new Uri(Url);

            var Starttime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                HttpClient client = new HttpClient() { BaseAddress = BaseAddress };
                // One endpoint serves both subscribing and unsubscribing; the method sends no
                // separate flag choosing between them, only the bouquet and channel values.
                var response = await client.PostAsync("Set_Subscribe_UnSubscribe_Addon", q);

                responseData = await response.Content.ReadAsStringAsync();
                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = input,
                    request_Url = BaseAddress?.ToString() + "Set_Subscribe_UnSubscribe_Addon",
                    Response = response.StatusCode.ToString(),
                    ResponseData = responseData
                });

                JArray ja = JArray.Parse(string.Join("", new[] { "[" + responseData + "]" }));
                {
                    if (response.IsSuccessStatusCode)
                    {
                        if (!string.IsNullOrEmpty(ja[0]["Response"].ToString()) && ja[0]["Response"].ToString() == "Success")
                        {
                            var trans = JsonConvert.DeserializeObject<List<AddOnDto>>(ja[0]["data"].ToString());
                            details.AddOnOutputDtoList = trans;
                            details.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(ja[0]["Response"].ToString()) && ja[0]["Response"].ToString() == "Failure")
                        {
                            List<ErrorDto> errdetails = JsonConvert.DeserializeObject<List<ErrorDto>>(ja[0]["data"].ToString());
                            foreach (ErrorDto err in errdetails)
                            {
                                details.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                            }

                            details.PostStatus = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Same bracket extraction and Error fallback as in PurAddOnDto.
                var responseData1 = responseData.ToString();
                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = input,
                    request_Url = BaseAddress?.ToString() + "Set_Subscribe_UnSubscribe_Addon",
                    Response = "null",
                    ResponseData = ex.Message.ToString()
                });

                if (responseData1.Contains("["))
                {
                    var i = responseData1.IndexOf("[");
                    var realtext = responseData1.Substring(i + 2);
                    var j = realtext.IndexOf("]");
                    var realtext2 = realtext.Substring(0, j - 1);
                    var value = ex.Message;
                    details.PostMessage = realtext2.ToString();
                    details.PostStatus = false;
                }
                else
                {
                    details.PostMessage = "Error";
                    details.PostStatus = false;
                }
            }
            // Not saved locally; the caller receives the result directly.
            return details;
        }

        /// <summary>
        /// Gets the response from URL asynchronous.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        public async Task<RechargeResponseDto> GetResponseFromUrlAsync(string url)
        {
            // Takes a full URL rather than a path under the base Url, and disposes its HttpClient
            // once the call ends.
            var result = new RechargeResponseDto();
            try
            {
                using (var client = new HttpClient())
                {
                    // GetStringAsync throws on a non-success status, so HTTP errors also end in
                    // the catch with Response Failed.
                    var str = await client.GetStringAsync(url);

                    // A blank body returns null rather than a result, so callers have to handle
                    // both null and a Failed response.
                    if (string.IsNullOrWhiteSpace(str))
                    {
                        return null;
                    }
                    else
                    {
                        // The header's data object becomes the result and the outer Response is
                        // copied into it; a body of the JSON literal null makes mobj null, the
                        // access throws, and the catch marks the first empty result as Failed.
                        RechargeResponseHeaderDto mobj = JsonConvert.DeserializeObject<RechargeResponseHeaderDto>(str.ToString());
                        result = mobj.data;
                        result.Response = mobj.Response;
                    }
                }
            }
            catch (Exception)
            {
                // If the exception happens after result was replaced by mobj.data, this sets
                // Response on that object. If mobj.data was null, result is replaced with a new
                // empty object.
                result = result ?? new RechargeResponseDto();
                result.Response = "Failed";
            }

            return result;
        }


        /// <summary>
        /// Gets the cart calculations.
        /// </summary>
        /// <returns></returns>
        public async Task<CartCalculationOutputDto> GetCartCalculations(string packages, string walletBalance, string IsWallet)
        {
            // The input carries no timestamp, unlike the other encrypted requests: packages,
            // wallet balance and the wallet flag joined by pipes.
            CartCalculationOutputDto details = new CartCalculationOutputDto();
            string input = "";

            input = packages + "|" + walletBalance + "|" + IsWallet;
            var count = Encoding.ASCII.GetByteCount(input);
            var keyvalue = new[]
            {
                        new KeyValuePair<string, string>("splainText", Encrypt(input, ApiKey)),
                        new KeyValuePair<string, string>("count", count.ToString()),
                    };

            var q = new FormUrlEncodedContent(keyvalue);
            var BaseAddress = new Uri(Url);

            var Starttime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                HttpClient client = new HttpClient() { BaseAddress = BaseAddress };
                // Result blocks the calling thread until the post completes; only the body read
                // after it is awaited.
                var response = client.PostAsync("Get_Cart_Calculation", q).Result;

                string responseData = await response.Content.ReadAsStringAsync();
                log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    inputString = input,
                    request_Url = BaseAddress?.ToString() + "GetCartCalculations",
                    Response = response.StatusCode.ToString(),
                    ResponseData = responseData
                });

                JArray ja = JArray.Parse(string.Join("", new[] { "[" + responseData + "]" }));
                {
                    if (response.IsSuccessStatusCode)
                    {
                        if (!string.IsNullOrEmpty(ja[0]["Response"].ToString()) && ja[0]["Response"].ToString() == "Success")
                        {
                            // The calculation rows are kept as objects in cartCalculations.
                            details.cartCalculations = JsonConvert.DeserializeObject<List<CartCalculationDto>>(ja[0]["data"].ToString());
                            details.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(ja[0]["Response"].ToString()) && ja[0]["Response"].ToString() == "Failure")
                        {
                            // Failure sets only the status; no error message is read from data, so
                            // PostMessage stays as constructed.
                            details.PostStatus = false;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // An exception is only logged; details is returned with its constructed defaults
                // and no status or message set here.
                var responseData = Ex.Message;
                log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    inputString = input,
                    request_Url = BaseAddress?.ToString() + "Get_user_password",
                    Response = "null",
                    ResponseData = Ex.Message.ToString()
                });
            }

            return details;
        }

        /// <summary>
        /// Gets the payment gateway URL.
        /// </summary>
        /// <returns></returns>
        public async Task<RechargeInitDto> GetPaymentGatewayUrl(string poiddtls, string paymentMode, string amount, string flexiAmount, bool isFlexiwallet, string UPI = "")
        {
            // Kept as the fallback result when the HTTP status is not a success, and replaced by
            // the server's entry on Success.
            RechargeInitDto details = new RechargeInitDto();
            string input = "";
            // Customer fields come from the stored login details, which must exist before this
            // call; a null result throws here, outside the try, to the caller.
            LoginDetailsOutputDto mobj = await App.Database.GetLoginDetails();

            // Thirteen pipe-separated positions in fixed order: smartcard, first name, RMN, an
            // empty fourth slot from the double pipe, amount, payment mode, UPI, CRID, timestamp,
            // poiddtls, flexiAmount, balance and the flexi-wallet flag as True or False; an empty
            // UPI still keeps its slot.
            input = mobj.CUST_SMARTCARD + "|" + mobj.CUST_FNAME + "|" + mobj.CUST_RMN + "||" + amount + "|" + paymentMode + "|" + UPI + "|"
                    + mobj.CUST_CRID + "|" + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + "|" + poiddtls
                    + "|" + flexiAmount + "|" + mobj.CUST_BAL + "|" + isFlexiwallet.ToString();

            var count = Encoding.ASCII.GetByteCount(input);
            var keyvalue = new[]
            {
                        new KeyValuePair<string, string>("splainText", Encrypt(input, ApiKey)),
                        new KeyValuePair<string, string>("count", count.ToString()),
                    };

            var q = new FormUrlEncodedContent(keyvalue);
            var BaseAddress = new Uri(Url);

            var Starttime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");

            try
            {
                HttpClient client = new HttpClient() { BaseAddress = BaseAddress };
                var response = await client.PostAsync("Get_Recharge_Init", q);

                string responseData = await response.Content.ReadAsStringAsync();
                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    inputString = string.Join("", input),
                    request_Url = BaseAddress?.ToString() + "Get_Recharge_Init",
                    Response = response.StatusCode.ToString(),
                    ResponseData = responseData
                });

                // Same bracket wrapping as the other calls; parse or lookup errors fall to the
                // catch, which reports a generic payment error.
                JArray ja = JArray.Parse(string.Join("", new[] { "[" + responseData + "]" }));
                {
                    if (response.IsSuccessStatusCode)
                    {
                        if (!string.IsNullOrEmpty(ja[0]["Response"].ToString()) && ja[0]["Response"].ToString() == "Success")
                        {
                            var data = JsonConvert.DeserializeObject<List<RechargeInitDto>>(ja[0]["data"].ToString());
                            // details is replaced by the first returned entry; an empty data list
                            // makes it null, the next line throws, and the catch rebuilds it.
                            details = data.ToList().FirstOrDefault();
                            details.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(ja[0]["Response"].ToString()) && ja[0]["Response"].ToString() == "Failure")
                        {
                            // Status is set before the messages are read, and the last error's
                            // Status is the message returned.
                            details.PostStatus = false;

                            List<ErrorDto> errdetails = JsonConvert.DeserializeObject<List<ErrorDto>>(ja[0]["data"].ToString());
                            foreach (ErrorDto err in errdetails)
                            {
                                details.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                var responseData = Ex.Message;
                // Covers the null left by an empty success list; every exception reports the fixed
                // text Payment error rather than the exception message, which goes only to the
                // log.
                details = details ?? new RechargeInitDto();
                details.PostStatus = false;
                details.PostMessage = "Payment error";
                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    inputString = input,
                    request_Url = BaseAddress?.ToString() + "Get_Recharge_Init",
                    Response = "null",
                    ResponseData = Ex.Message.ToString()
                });
            }

            return details;
        }


    }
}
