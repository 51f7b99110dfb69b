/*
 * Calls three endpoints under one web-service base address: a POST of a smartcard value for
 * recommended packs, a POST of a plan name for its price list, and a GET for offers and cashback.
 * Each method wraps the response body in brackets, parses it as a JArray, and then branches on
 * HTTP success and on the object's "Response" field ("Success" or "Failure"), filling PostStatus
 * and PostMessage on its output DTO. The two POST methods record every call through the shared
 * Log_Firebase instance, on success and on exception. The offers call is not logged. The
 * recommended-pack and offers results are written to App.Database before returning, even when they
 * hold a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talvitec.Model;
using Xamarin.Essentials;

namespace Talvitec.Services
{
    public class HomeAPIService : BaseServices
    {
        /// <summary>
        /// Used only by GetOffersAndDiscountsAsync, to look up the property name that holds the
        /// offer list.
        /// </summary>
        System.Resources.ResourceManager resourceManager;

        public HomeAPIService()
        {
            // Resources are looked up in this assembly under "Talvitec.Resource.Resources"; only
            // the "Offer" key is used.
            resourceManager = new System.Resources.ResourceManager("Talvitec.Resource.Resources", System.Reflection.Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// One logger instance is shared by both POST methods. Each call builds its own LogDto, so
        /// no log state carries over between calls.
        /// </summary>
        Common.Log_Firebase log = new Common.Log_Firebase();
        /// <summary>
        /// Returns a Recommendedpack whose recommendedList is a JSON string, not a parsed list. If
        /// the status is not a success, or "Response" is neither "Success" nor "Failure", the
        /// output is returned with only what its constructor set.
        /// </summary>
        public async Task<Recommendedpack> GetRecommendedPacksAsync(string smc)
        {
            var output = new Recommendedpack();
            string sampleSMC = "";
            sampleSMC = smc;
            var keyvalue = new[]
            {
                    new KeyValuePair<string, string>("smc", sampleSMC),
                };

            FormUrlEncodedContent content = new FormUrlEncodedContent(keyvalue);

            Uri uri = new Uri("https://api.example/hybridapi/prodapi.asmx/");
            // Uses a 12-hour clock with an AM/PM designator and milliseconds. The same format is
            // used for EndDateTime so the two log fields can be compared.
            string Starttime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                HttpClient client = new HttpClient { BaseAddress = uri };
                
                // The POST is awaited, like the read on the next line.
                HttpResponseMessage response = await client.PostAsync("Get_Recommended_Pack", content);
                string responseData = await response.Content.ReadAsStringAsync();
                // Logging happens before parsing, so the raw body and status code are recorded
                // even if the body turns out not to be valid JSON. inputString joins the pairs'
                // default text, giving "[smc, value]" for one pair.
                await log.AddLog(new LogDto()
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = string.Join("", keyvalue),
                    request_Url = client.BaseAddress.ToString() + "Get_Recommended_Pack",
                    Response = response.StatusCode.ToString(),
                    ResponseData = responseData
                });
                
                // Wrapping the body in brackets makes a single JSON object into element 0 of an
                // array. An empty body parses as "[]", so the later jsonResponse[0] throws and the
                // catch block handles it.
                JArray jsonResponse = JArray.Parse(string.Join("", new[] { "[" + responseData + "]" }));

                if (response.IsSuccessStatusCode)
                {                    
                    // The match is exact and case-sensitive. A missing "Response" property yields
                    // null, and calling ToString on it throws into the catch.
                    if (!String.IsNullOrEmpty(jsonResponse[0]["Response"].ToString()) && jsonResponse[0]["Response"].ToString() == "Success")
                    {
                        // The "data" token is deserialized into RecommendedPackDetails and
                        // serialized again. The stored string therefore keeps only the properties
                        // that class maps, in compact form.
                        string RecommendedPackList = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<RecommendedPackDetails>>(jsonResponse[0]["data"].ToString()));
                        output.recommendedList = RecommendedPackList;
                        output.PostStatus = true;
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(jsonResponse[0]["Response"].ToString()) && jsonResponse[0]["Response"].ToString() == "Failure")
                        {
                            List<ErrorDto> err = JsonConvert.DeserializeObject<List<ErrorDto>>(jsonResponse[0]["data"].ToString());
                            // Each pass overwrites PostMessage, so only the last entry's Status
                            // survives. For example, statuses "A" then "B" leave "B". An empty
                            // list leaves PostMessage untouched while PostStatus still becomes
                            // false.
                            foreach (var element in err)
                            {
                                output.PostMessage = (String.IsNullOrEmpty(element.Status)) ? String.Empty : element.Status;
                            }
                            output.PostStatus = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the request, the read, the parse or deserialization lands
                // here. Its message becomes the caller-visible PostMessage.
                string responseData = ex.Message;
                await log.AddLog(new LogDto()
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = string.Join("", keyvalue),
                    request_Url = uri?.ToString() + "Get_Recommended_Pack",
                    Response = "null",
                    ResponseData = ex.Message.ToString()
                });
                output.PostMessage = responseData;
                output.PostStatus = false;
            }

            // The save sits outside the try, so it runs for success, failure and caught exceptions
            // alike. An exception thrown by the save itself reaches the caller.
            App.Database.SaveRecommendedPacksDetails(output);

            return output;
        }

        /// <summary>
        /// Follows the same request, log and branch sequence as GetRecommendedPacksAsync, but sends
        /// "PlanName" and targets the LDR endpoint. It keeps the deserialized RecommendedPricelist
        /// objects on the output rather than a JSON string, and nothing is saved to the database.
        /// </summary>
        public async Task<RecommendedPackPriceListDto> GetRecommendedPacksLDRListAsync(string planName)
        {
            var output = new RecommendedPackPriceListDto();
            string planNameSmc = "";
            planNameSmc = planName;
            var keyvalue = new[]
            {
                    new KeyValuePair<string, string>("PlanName", planNameSmc),
                };

            FormUrlEncodedContent content = new FormUrlEncodedContent(keyvalue);

            Uri uri = new Uri("https://api.example/hybridapi/prodapi.asmx/");
            string Starttime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                HttpClient client = new HttpClient { BaseAddress = uri };
                
                HttpResponseMessage response = await client.PostAsync("Get_Recommended_Pack_LDR", content);
                string responseData = await response.Content.ReadAsStringAsync();
                await log.AddLog(new LogDto()
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = string.Join("", keyvalue),
                    request_Url = client.BaseAddress.ToString() + "Get_Recommended_Pack_LDR",
                    Response = response.StatusCode.ToString(),
                    ResponseData = responseData
                });

                JArray jsonResponse = JArray.Parse(string.Join("", new[] { "[" + responseData + "]" }));

                if (response.IsSuccessStatusCode)
                {
                    if (!String.IsNullOrEmpty(jsonResponse[0]["Response"].ToString()) && jsonResponse[0]["Response"].ToString() == "Success")
                    {
                        // The "data" token must deserialize into a list. A single object or an
                        // incompatible shape throws and is reported through the catch block.
                        List<RecommendedPricelist> recommendedPackPriceList = JsonConvert.DeserializeObject<List<RecommendedPricelist>>(jsonResponse[0]["data"].ToString());
                        string RecommendedPackPriceList = JsonConvert.SerializeObject(recommendedPackPriceList);
                        output.RecommendedPackPriceList = recommendedPackPriceList;
                        output.PostStatus = true;
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(jsonResponse[0]["Response"].ToString()) && jsonResponse[0]["Response"].ToString() == "Failure")
                        {
                            List<ErrorDto> err = JsonConvert.DeserializeObject<List<ErrorDto>>(jsonResponse[0]["data"].ToString());
                            foreach (var element in err)
                            {
                                output.PostMessage = (String.IsNullOrEmpty(element.Status)) ? String.Empty : element.Status;
                            }
                            output.PostStatus = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string responseData = ex.Message;
                await log.AddLog(new LogDto()
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = string.Join("", keyvalue),
                    request_Url = uri?.ToString() + "Get_Recommended_Pack_LDR",
                    Response = "null",
                    ResponseData = ex.Message.ToString()
                });
                output.PostMessage = responseData;
                output.PostStatus = false;
            }

            return output;
        }

        /// <summary>
        /// Sends a GET with no parameters. On success the offer list is read from the property
        /// named by the "Offer" resource, while a failure still reads "data".
        /// </summary>
        public async Task<OffersAndDiscountsDto> GetOffersAndDiscountsAsync()
        {
            var output = new OffersAndDiscountsDto();

            Uri uri = new Uri("https://api.example/hybridapi/prodapi.asmx/");
            string Starttime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                HttpClient client = new HttpClient { BaseAddress = uri };
                
                HttpResponseMessage response = await client.GetAsync("Get_Offer_Cashback");
                string responseData = await response.Content.ReadAsStringAsync();
                
                // The same bracket wrapping applies here, so a body that is not one JSON object or
                // array fails in JArray.Parse and is handled by the catch.
                JArray jsonResponse = JArray.Parse(string.Join("", new[] { "[" + responseData + "]" }));

                if (response.IsSuccessStatusCode)
                {
                    if (!String.IsNullOrEmpty(jsonResponse[0]["Response"].ToString()) && jsonResponse[0]["Response"].ToString() == "Success")
                    {
                        // The property name comes from the resource file, so renaming the server
                        // field only needs a resource change. As in the first method, the list is
                        // re-serialized into a string for offerListJsonString.
                        string OfferListDto = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<OffersListDto>>(jsonResponse[0][resourceManager.GetString("Offer")].ToString()));
                        output.offerListJsonString = OfferListDto;
                        output.PostStatus = true;
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(jsonResponse[0]["Response"].ToString()) && jsonResponse[0]["Response"].ToString() == "Failure")
                        {
                            List<ErrorDto> err = JsonConvert.DeserializeObject<List<ErrorDto>>(jsonResponse[0]["data"].ToString());
                            foreach (var element in err)
                            {
                                output.PostMessage = (String.IsNullOrEmpty(element.Status)) ? String.Empty : element.Status;
                            }
                            output.PostStatus = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the two POST methods, this path writes no log entry. The failure is
                // visible only through PostMessage and PostStatus.
                string responseData = ex.Message;

                output.PostMessage = responseData;
                output.PostStatus = false;
            }

            // The output is persisted whatever the outcome, including a caught exception, so a
            // stored failure result can replace earlier offer data if the save overwrites it.
            App.Database.SaveOffersandDiscountsDetails(output);

            return output;
        }
    }
}
