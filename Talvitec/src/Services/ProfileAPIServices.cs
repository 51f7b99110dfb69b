/*
 * Fetches the transaction history for the smartcard number kept in preferences. It posts an
 * encrypted, timestamped request to the Get_TransactionHistory_Hybird endpoint under the inherited
 * base Url. The reply is read as one JSON object whose Response field is Success or Failure and
 * whose data field holds either transaction rows or error entries. Each sent request is logged
 * through the Firebase logger, once on reply and again if an exception follows. The resulting
 * TransactionHistoryDto is then saved to App.Database and returned.
 */
using System;

using System.Collections.Generic;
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
    /// Profile API Services
    /// </summary>
    /// <seealso cref="Talvitec.Services.BaseServices" />
    public class ProfileAPIServices : BaseServices
    {
        /// <summary>
        /// The resource manager
        /// </summary>
        private ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", typeof(App).GetTypeInfo().Assembly);

        /// <summary>
        /// 773 Document - Define private Firebase_log variable
        /// </summary>
        Log_Firebase log = new Log_Firebase();


        /// <summary>
        /// Gets the transaction history details.
        /// </summary>
        /// <returns></returns>
        public async Task<TransactionHistoryDto> GetTransactionHistoryDetails()
        {
            // An empty or missing smartcard value skips the request entirely and yields a failed
            // result with the message Invalid Smartcard.
            string str = Preferences.Get("smartcard", "");
            TransactionHistoryDto details = new TransactionHistoryDto();

            string responseData = "";
            string input = "";
            // Declared outside the try so the catch block can inspect whatever was parsed before
            // the exception; it stays empty if parsing never succeeded.
            JArray ja = new JArray();
            Log_Firebase log = new Log_Firebase();

            if (!string.IsNullOrEmpty(str))
            {
                // The plain text is the card number, a pipe and a minute-precision timestamp; a
                // 10-character card number gives 10 + 1 + 16 = 27 characters.
                input = str + "|" + DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                // ASCII maps each char to one byte, so count equals the input's length (27 in the
                // example above) and is sent as a separate form field next to the encrypted text.
                var count = Encoding.ASCII.GetByteCount(input);
                var keyvalue = new[]
                {
                                new KeyValuePair<string, string>("splainText", Encrypt(input, ApiKey)),
                            new KeyValuePair<string, string>("count", count.ToString()),
                            };

                var q = new FormUrlEncodedContent(keyvalue);
                var BaseAddress = new Uri(Url);

                // Start and end stamps use a 12-hour clock with AM/PM and milliseconds, the same
                // format every log entry in these services uses.
                var Starttime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                try
                {
                    HttpClient client = new HttpClient() { BaseAddress = BaseAddress };
                    var response = await client.PostAsync("Get_TransactionHistory_Hybird", q);

                    responseData = await response.Content.ReadAsStringAsync();

                    // Logged before parsing so the raw reply is kept even when the parse or the
                    // field lookups below throw.
                    await log.AddLog(new LogDto
                    {
                        StartDateTime = Starttime,
                        EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                        smartcard_Number = Preferences.Get("smartcard", ""),
                        inputString = input,
                        request_Url = BaseAddress?.ToString() + "Get_TransactionHistory_Hybird",
                        Response = response.StatusCode.ToString(),
                        ResponseData = responseData
                    });

                    // Wrapping the reply in brackets turns a single JSON object into a one-element
                    // array so ja[0] is that object; an empty reply becomes [] and ja[0] throws
                    // into the catch.
                    ja = JArray.Parse(string.Join("", new[] { "[" + responseData + "]" }));
                    {
                        // A non-success HTTP status skips both branches, so details comes back
                        // with only what its constructor set.
                        if (response.IsSuccessStatusCode)
                        {
                            // A missing Response key makes the indexer return null and ToString
                            // throw, which lands in the catch.
                            if (!string.IsNullOrEmpty(ja[0]["Response"].ToString()) && ja[0]["Response"].ToString() == "Success")
                            {
                                // Deserialising into the DTO list and serialising again keeps only
                                // the members the DTO maps, stored as a JSON string for the local
                                // database.
                                var trans = JsonConvert.DeserializeObject<List<TransactionDetailsOutputDto>>(ja[0]["data"].ToString());
                                var transStr = JsonConvert.SerializeObject(trans);
                                details.TransactionJsonString = transStr;
                                details.PostStatus = true;
                            }
                            else if (!string.IsNullOrEmpty(ja[0]["Response"].ToString()) && ja[0]["Response"].ToString() == "Failure")
                            {
                                List<ErrorDto> errdetails = JsonConvert.DeserializeObject<List<ErrorDto>>(ja[0]["data"].ToString());
                                // Each entry overwrites PostMessage, so the last error's Status is
                                // the one returned; an empty data list leaves the message unset.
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
                        request_Url = BaseAddress?.ToString() + "Get_TransactionHistory_Hybird",
                        Response = "null",
                        ResponseData = ex.Message
                    });

                    // When the raw reply contains a bracket, the message is cut out of it: for
                    // text ending ["abc"], i + 2 skips the bracket and opening quote, j finds the
                    // closing bracket and j - 1 drops the quote before it, leaving abc.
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
                        if (ja.Count > 0 && !string.IsNullOrEmpty(ja[0]["Response"].ToString()) && ja[0]["Response"].ToString() == "Failure")
                    {
                        // Reached only when the reply had no bracket yet was parsed into ja with
                        // Response Failure; the last error entry again supplies the message.
                        List<ErrorDto> errdetails = JsonConvert.DeserializeObject<List<ErrorDto>>(ja[0]["data"].ToString());
                        foreach (ErrorDto err in errdetails)
                        {
                            details.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                        }

                        details.PostStatus = false;
                    }
                }
            }
            else
            {
                details.PostStatus = false;
                details.PostMessage = "Invalid Smartcard";
            }

            // Saved on every path, including failures and the invalid-card case, so failed results
            // are stored too.
            await App.Database.SaveTransactionDetailsAsync(details);

            return details;
        }
    }
}
