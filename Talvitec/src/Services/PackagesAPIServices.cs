/*
 * Each public method sends one HTTP request to the packs backend and returns a DTO whose
 * PostStatus and PostMessage report the outcome. All of them share one flow: build the form
 * fields, send them with a fresh HttpClient, log the timing, input and raw body through the shared
 * Log_Firebase instance, wrap the body in brackets and parse it as a JArray, then branch on the
 * reply's status word. On success the payload is deserialized into typed lists and reserialized
 * into a JSON string field. On failure the server's error entries fill PostMessage. Any exception
 * is caught, logged and returned as PostMessage. Most methods then store the DTO through
 * App.Database.
 */
using Talvitec.Common;
using Talvitec.Model;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Newtonsoft.Json;

namespace Talvitec.Services
{
    /// <summary>
    /// Holds no per-request state. Each method creates its own output DTO, Uri and HttpClient, so
    /// calls on one instance do not share results. The only members kept across calls are the two
    /// fields below. Encrypt is reached through BaseServices and is used by the methods that send
    /// smart-card data as splainText and count.
    /// </summary>
    public class PackagesAPIServices : BaseServices
    {
        /// <summary>
        /// Localized fallback messages come from the Talvitec.Resource.Resources table in the
        /// executing assembly. These are PleaseTryAfterSometime, PacksNotAvailable, NoPacks and
        /// NotAvailable. They replace server text only in the specific branches that read them, not
        /// across the board.
        /// </summary>
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
        /// <summary>
        /// One logger instance is shared by every method of this service. Each request adds exactly
        /// one log entry, on either the success path or the catch path. Some methods await AddLog
        /// and others do not, so where it is not awaited the method goes on to parse the body while
        /// the entry is still being written.
        /// </summary>
        Log_Firebase log = new Log_Firebase();
        /// <summary>
        /// Fetches the language list with a GET and no form data. On a Success reply the languages
        /// are stored as a JSON string in languageBlob. On a Failure reply the server's error text
        /// is used, or the localized PleaseTryAfterSometime text when that text is empty. The
        /// result is saved through SavePacksDetailsAsync before it is returned.
        /// </summary>
        public async Task<LanguageListDto> GetLanguagesList()
        {
            var output = new LanguageListDto();



            // The relative endpoint names passed to GetAsync and PostAsync resolve against this
            // base. The trailing slash matters: without it, Uri resolution would replace the last
            // path segment instead of appending the endpoint name after it.
            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridapipp/prodapi.asmx/");
            // The start time is captured before the request, so the logged interval covers the
            // network call and the body read. The format is day, month and four-digit year, then a
            // 12-hour clock with milliseconds and an AM/PM designator. For example, half past two
            // in the afternoon logs as 02:30:00.000 PM.
            var Starttime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                // A new client is created for each call and disposed when the using block ends.
                // Any response content that is still needed must therefore be read inside this
                // block. That is why the body is read into a string right away.
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {


                    var response = await httpClient.GetAsync("getlanguage");
                    // The body is read whatever the status code, so even an error reply's text
                    // reaches the log and the parser below.
                    var responseData = await response.Content.ReadAsStringAsync();

                    var logDetails = new LogDto();
                    logDetails.StartDateTime = Starttime;
                    logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                    // The logged smart card number comes from the stored preference, and an empty
                    // string is used when none has been saved. It does not come from any argument
                    // of this method.
                    logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                    logDetails.inputString = "";
                    // For example, the base address plus getlanguage gives the full address that
                    // was requested. The null-conditional only guards the ToString call. The base
                    // is never null here because it was just constructed.
                    logDetails.request_Url = baseAddress?.ToString() + "getlanguage";
                    logDetails.Response = response.StatusCode.ToString();
                    logDetails.ResponseData = responseData;
                    // This awaited log write finishes before the reply is parsed. If the parse
                    // below throws, this success-path entry has already been written, and the
                    // catch block then adds a second entry with Response set to "null".
                    await log.AddLog(logDetails);


                    // Wrapping the body in brackets turns a single JSON object into a one-element
                    // array, so results[0] is that object. Empty or non-JSON bodies behave
                    // differently. An empty body parses to an empty array, and indexing it throws.
                    // Non-JSON text throws inside Parse. Both cases end in the catch block.
                    var results = Newtonsoft.Json.Linq.JArray.Parse("[" + responseData + "]");

                    HttpContent responseContent = response.Content;
                    // A non-success status code skips both branches. The DTO then keeps only the
                    // values its constructor gave it, and it is still saved and returned below.
                    if (response.IsSuccessStatusCode)
                    {
                        // A reply with no Response key makes the lookup return null, and calling
                        // ToString on it throws, which lands in the catch block. A Response value
                        // other than Success or Failure matches neither branch and leaves the DTO
                        // untouched.
                        if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                             && results[0]["Response"].ToString() == "Success")
                        {
                            // Deserializing into List<LanguagesDto> and serializing back keeps
                            // only the members that type declares, in its shape. Extra server
                            // fields are dropped from the stored blob. If data is JSON null, the
                            // list is null and the blob becomes the text null.
                            var data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<LanguagesDto>>(results[0]["data"].ToString()));
                            output.languageBlob = data;
                            output.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                                 && results[0]["Response"].ToString() == "Failure")
                        {
                            // Failure replies carry a list of error entries under data. If data is
                            // missing, the lookup is null, calling ToString throws, and control
                            // passes to the catch block.
                            var errlist = JsonConvert.DeserializeObject<List<ErrorDto>>(results[0]["data"].ToString());
                            foreach (var err in errlist)
                            {
                                // Each error overwrites PostMessage, so only the last entry
                                // survives. For errors with Status "A" then "B", the message is
                                // "B". An entry with an empty Status yields the localized fallback
                                // text instead. An empty error list leaves PostMessage unset.
                                output.PostMessage = string.IsNullOrEmpty(err.Status) ? resourceManager.GetString("PleaseTryAfterSometime") : err.Status;
                            }
                            output.PostStatus = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception, from the network, parsing or deserializing, is logged with
                // Response "null" and the exception text as the body. The raw exception message is
                // then returned to the caller as PostMessage.
                var responseData = ex.Message;
                var logDetails = new LogDto();
                logDetails.StartDateTime = Starttime;
                logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                logDetails.inputString = "";
                logDetails.request_Url = baseAddress?.ToString() + "getlanguage";
                logDetails.Response = "null";
                logDetails.ResponseData = ex.Message.ToString();
                await log.AddLog(logDetails);
                output.PostMessage = responseData;
                output.PostStatus = false;
            }


            // The save runs after both paths, so a failed or exception result is also stored,
            // overwriting whatever the database held for it.
            await App.Database.SavePacksDetailsAsync(output);
            return output;
        }


        /// <summary>
        /// Fetches the product list with a GET to getproduct and stores the reserialized products
        /// in ProductsJsonString. An empty error Status becomes an empty message here rather than a
        /// localized fallback. The DTO is saved through SaveProductDetailsAsync on every path.
        /// </summary>
        public async Task<ProductListDto> GetProductList()
        {
            var output = new ProductListDto();

            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridapipp/prodapi.asmx/");
            var Starttime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {
                    var response = await httpClient.GetAsync("getproduct");
                    var responseData = await response.Content.ReadAsStringAsync();

                    var logDetails = new LogDto();
                    logDetails.StartDateTime = Starttime;
                    logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                    logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                    logDetails.inputString = "";
                    logDetails.request_Url = baseAddress?.ToString() + "getproduct";
                    logDetails.Response = response.StatusCode.ToString();
                    logDetails.ResponseData = responseData;
                    // Here the log write is not awaited, so parsing starts while the entry is
                    // being written. The same holds for most logging calls in the methods below.
                    log.AddLog(logDetails);

                    var results = Newtonsoft.Json.Linq.JArray.Parse("[" + responseData + "]");

                    HttpContent responseContent = response.Content;
                    if (response.IsSuccessStatusCode)
                    {
                        if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                             && results[0]["Response"].ToString() == "Success")
                        {
                            // The round trip through List<ProductsDto> keeps only that type's
                            // members in the stored string.
                            var data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<ProductsDto>>(results[0]["data"].ToString()));
                            output.ProductsJsonString = data;
                            output.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                                 && results[0]["Response"].ToString() == "Failure")
                        {
                            var errlist = JsonConvert.DeserializeObject<List<ErrorDto>>(results[0]["data"].ToString());
                            foreach (var err in errlist)
                            {
                                // As in the other failure branches, the last error entry wins. An
                                // empty Status gives an empty message.
                                output.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                            }
                            output.PostStatus = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var responseData = ex.Message;
                var logDetails = new LogDto();
                logDetails.StartDateTime = Starttime;
                logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                logDetails.inputString = "";
                logDetails.request_Url = baseAddress?.ToString() + "getproduct";
                logDetails.Response = "null";
                logDetails.ResponseData = ex.Message.ToString();
                // The exception path logs without awaiting and returns the exception text as
                // PostMessage.
                log.AddLog(logDetails);

                output.PostMessage = responseData;
                output.PostStatus = false;
            }
            // The product DTO is saved after both the success and the exception paths, so a failed
            // fetch replaces the stored copy.
            await App.Database.SaveProductDetailsAsync(output);
            return output;
        }



        /// <summary>
        /// Posts languageId and productId to getPackdetail and returns the matching packages as
        /// reserialized TalvitecBouquetsDto JSON. The two ids are copied onto the output before the
        /// request, so the saved record carries them even when the call fails.
        /// </summary>
        public async Task<PackDetailsListDto> GetPackDetailsList(string languageId, string productId)
        {
            var output = new PackDetailsListDto();

            output.LanguageId = languageId;
            output.ProductId = productId;
            // These pairs become the url-encoded form body, in this order. The same array also
            // feeds the logged inputString.
            var keyvalue = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("languageId", languageId),
                new KeyValuePair<string, string>("productId", productId)
            };
            FormUrlEncodedContent formContent = new FormUrlEncodedContent(keyvalue);
            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridwebapicmspp/api/packs/");
            var Starttime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {
                    var response = await httpClient.PostAsync("getPackdetail", formContent);
                    var responseData = await response.Content.ReadAsStringAsync();

                    var logDetails = new LogDto();
                    logDetails.StartDateTime = Starttime;
                    logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                    logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                    // Joining the pairs uses each pair's ToString form. For example, ids 5 and 2
                    // are logged as [languageId, 5][productId, 2].
                    logDetails.inputString = string.Join("", keyvalue);
                    logDetails.request_Url = baseAddress?.ToString() + "getPackdetail";
                    logDetails.Response = response.StatusCode.ToString();
                    logDetails.ResponseData = responseData;
                    log.AddLog(logDetails);
                    var results = Newtonsoft.Json.Linq.JArray.Parse("[" + responseData + "]");

                    HttpContent responseContent = response.Content;
                    if (response.IsSuccessStatusCode)
                    {
                        // This endpoint's status word is read from the Responce key, not Response.
                        // A reply that only has Response makes the lookup null, and calling
                        // ToString on it throws into the catch block.
                        if (!string.IsNullOrEmpty(results[0]["Responce"].ToString())
                             && results[0]["Responce"].ToString() == "Success")
                        {
                            // The package list sits under packdetails, not data. It is
                            // reserialized through List<TalvitecBouquetsDto>, the same type
                            // ComparePage reads back out of the package slots.
                            var data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<TalvitecBouquetsDto>>(results[0]["packdetails"].ToString()));
                            output.PackageJsonString = data;
                            output.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(results[0]["Responce"].ToString())
                                 && results[0]["Responce"].ToString() == "Failure")
                        {
                            var errlist = JsonConvert.DeserializeObject<List<ErrorDto>>(results[0]["data"].ToString());
                            foreach (var err in errlist)
                            {
                                output.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                            }
                            output.PostStatus = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // On an exception, the caller gets the localized PacksNotAvailable text, not the
                // exception message. The exception text is kept only in the log entry.
                output.PostMessage = resourceManager.GetString("PacksNotAvailable");
                var logDetails = new LogDto();
                logDetails.StartDateTime = Starttime;
                logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                logDetails.inputString = string.Join("", keyvalue);
                logDetails.request_Url = baseAddress?.ToString() + "getPackdetail";
                logDetails.Response = "null";
                logDetails.ResponseData = ex.Message.ToString();
                log.AddLog(logDetails);
                output.PostStatus = false;
            }
            // This save is not awaited, so the DTO may be returned before the database write
            // completes. The search variant below writes through the same save method.
            App.Database.SavePackageDetailsAsync(output);
            return output;
        }


        /// <summary>
        /// Posts packageid and packagename to Getchanneldetail and stores the reserialized channel
        /// list in GenreJsonString. ComparePage deserializes that string and takes the Genres of
        /// its first element. The enumValue argument picks which database table, if any, receives
        /// the result.
        /// </summary>
        public async Task<PackChannelsListDto> GetPackChannelDetailsList(string packageId, string packageName, int enumValue)
        {
            var output = new PackChannelsListDto();

            var keyvalue = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("packageid", packageId),
                new KeyValuePair<string, string>("packagename", packageName)
            };
            FormUrlEncodedContent formContent = new FormUrlEncodedContent(keyvalue);
            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridwebapicmspp/api/packs/");
            var Starttime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {
                    // Only the POST result is used. The body is read as text and parsed the same
                    // way as in the other methods.
                    var response = await httpClient.PostAsync("Getchanneldetail", formContent);
                    var responseData = await response.Content.ReadAsStringAsync();

                    var logDetails = new LogDto();
                    logDetails.StartDateTime = Starttime;
                    logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                    logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                    logDetails.inputString = string.Join("", keyvalue);
                    logDetails.request_Url = baseAddress?.ToString() + "Getchanneldetail";
                    logDetails.Response = response.StatusCode.ToString();
                    logDetails.ResponseData = responseData;
                    log.AddLog(logDetails);
                    var results = Newtonsoft.Json.Linq.JArray.Parse("[" + responseData + "]");

                    HttpContent responseContent = response.Content;
                    if (response.IsSuccessStatusCode)
                    {
                        // This endpoint's success branch compares against its own spelling of the
                        // status word, Sucess. Any other value, including Success, matches neither
                        // branch and leaves PostStatus unset.
                        if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                             && results[0]["Response"].ToString() == "Sucess")
                        {
                            // The channel details come from the GetchennalDetail key. They are
                            // reserialized through List<PackChannelsListDto>, so each element
                            // keeps that type's shape, including its Genres.
                            var data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<PackChannelsListDto>>(results[0]["GetchennalDetail"].ToString()));
                            output.GenreJsonString = data;
                            output.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                                 && results[0]["Response"].ToString() == "Failure")
                        {
                            var errlist = JsonConvert.DeserializeObject<List<ErrorDto>>(results[0]["data"].ToString());
                            foreach (var err in errlist)
                            {
                                output.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                            }
                            output.PostStatus = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                var responseData = ex.Message;
                var logDetails = new LogDto();
                logDetails.StartDateTime = Starttime;
                logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                logDetails.inputString = string.Join("", keyvalue);
                logDetails.request_Url = baseAddress?.ToString() + "Getchanneldetail";
                logDetails.Response = "null";
                logDetails.ResponseData = ex.Message.ToString();
                log.AddLog(logDetails);
                output.PostMessage = responseData;
                output.PostStatus = false;
            }
            // The save target is chosen after both the success and the exception paths, so failed
            // results are stored too. Values 1 to 4 each pick one table. Any other value saves
            // nothing. ComparePage passes 0, so its lookups are returned without being stored.
            if (1.Equals(enumValue))
            {
                App.Database.SaveHomePackChannelDetailsAsync(output);
            }
            else if (2.Equals(enumValue))
            {
                App.Database.SaveCuartePackChannelDetailsAsync(output);
            }
            else if (3.Equals(enumValue))
            {
                // Only results for value 3 are marked with Broadcasterbouquets before saving. That
                // lets that table's records be told apart from the other kinds.
                output.Broadcasterbouquets = true;
                App.Database.SaveBroadcasterBouquestPackChannelDetailsAsync(output);
            }
            else if (4.Equals(enumValue))
            {
                App.Database.SaveBasePackChannelDetailsAsync(output);
            }
            return output;
        }


        /// <summary>
        /// Posts PackName to getAddondetail and stores the add-ons as AddonJsonString. PackageName
        /// and IsSubscribedPack = false are set up front, so the saved record is tagged as a
        /// non-subscribed lookup for this package.
        /// </summary>
        public async Task<AddOnDetailsListDto> GetAddOnDetailsList(string PackageName)
        {
            var output = new AddOnDetailsListDto();

            output.PackageName = PackageName;
            output.IsSubscribedPack = false;
            var keyvalue = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("PackName", PackageName),
            };
            FormUrlEncodedContent formContent = new FormUrlEncodedContent(keyvalue);
            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridwebapicmspp/api/packs/");
            var Starttime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {
                    var response = await httpClient.PostAsync("getAddondetail", formContent);
                    var responseData = await response.Content.ReadAsStringAsync();
                    var logDetails = new LogDto();
                    logDetails.StartDateTime = Starttime;
                    logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                    logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                    // For this endpoint only the package name is logged as input, not the joined
                    // pairs. The exception path below logs an empty input instead.
                    logDetails.inputString = PackageName;
                    logDetails.request_Url = baseAddress?.ToString() + "getAddondetail";
                    logDetails.Response = response.StatusCode.ToString();
                    logDetails.ResponseData = responseData;
                    log.AddLog(logDetails);
                    var results = Newtonsoft.Json.Linq.JArray.Parse("[" + responseData + "]");

                    HttpContent responseContent = response.Content;
                    if (response.IsSuccessStatusCode)
                    {
                        if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                             && results[0]["Response"].ToString() == "Success")
                        {
                            // The add-on list is under getAddondetail and is reserialized through
                            // List<AddOnDetail>.
                            var data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<AddOnDetail>>(results[0]["getAddondetail"].ToString()));
                            output.AddonJsonString = data;
                            output.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                                 && results[0]["Response"].ToString() == "Failure")
                        {
                            var errlist = JsonConvert.DeserializeObject<List<ErrorDto>>(results[0]["data"].ToString());
                            foreach (var err in errlist)
                            {
                                output.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                            }
                            output.PostStatus = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                var responseData = ex.Message;
                var logDetails = new LogDto();
                logDetails.StartDateTime = Starttime;
                logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                logDetails.inputString = "";
                logDetails.request_Url = baseAddress?.ToString() + "getAddondetail";
                logDetails.Response = "null";
                logDetails.ResponseData = ex.Message.ToString();
                log.AddLog(logDetails);
                output.PostMessage = responseData;
                output.PostStatus = false;
            }
            // The result is saved and then read back, and the read-back record is what the caller
            // receives. The object built above is replaced, so fields the database does not keep
            // are lost, and the returned record depends on what GetAddonDetails selects.
            await App.Database.SaveAddonDetailsAsync(output);
            output = await App.Database.GetAddonDetails();
            return output;
        }


        /// <summary>
        /// Fetches the network list with a GET to getNetworks, with no form data. It stores the
        /// list from the NetworkDetail key as NetworkJsonString. Failure and exception handling
        /// follow the same pattern as the product list.
        /// </summary>
        public async Task<NetworkDetailsListDto> GetNetworksDetailsList()
        {
            var output = new NetworkDetailsListDto();

            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridwebapicmspp/api/packs/");
            var Starttime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {
                    var response = await httpClient.GetAsync("getNetworks");
                    var responseData = await response.Content.ReadAsStringAsync();
                    var logDetails = new LogDto();
                    logDetails.StartDateTime = Starttime;
                    logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                    logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                    logDetails.inputString = "";
                    logDetails.request_Url = baseAddress?.ToString() + "getNetworks";
                    logDetails.Response = response.StatusCode.ToString();
                    logDetails.ResponseData = responseData;
                    log.AddLog(logDetails);

                    var results = Newtonsoft.Json.Linq.JArray.Parse("[" + responseData + "]");

                    HttpContent responseContent = response.Content;
                    if (response.IsSuccessStatusCode)
                    {
                        if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                             && results[0]["Response"].ToString() == "Success")
                        {
                            // The network list is reserialized through List<NetworkDetails> before
                            // it is stored.
                            var data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<NetworkDetails>>(results[0]["NetworkDetail"].ToString()));
                            output.NetworkJsonString = data;
                            output.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                                 && results[0]["Response"].ToString() == "Failure")
                        {
                            var errlist = JsonConvert.DeserializeObject<List<ErrorDto>>(results[0]["data"].ToString());
                            foreach (var err in errlist)
                            {
                                output.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                            }
                            output.PostStatus = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                var responseData = ex.Message;
                var logDetails = new LogDto();
                logDetails.StartDateTime = Starttime;
                logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                logDetails.inputString = "";
                logDetails.request_Url = baseAddress?.ToString() + "getNetworks";
                logDetails.Response = "null";
                logDetails.ResponseData = ex.Message.ToString();
                log.AddLog(logDetails);
                output.PostMessage = responseData;
                output.PostStatus = false;
            }
            // The save is not awaited and runs on every path, including after an exception.
            App.Database.SaveNetworksDetailsAsync(output);
            return output;
        }


        /// <summary>
        /// Posts networkid and PackageName to getPackageNetworkChannels. The network id is stamped
        /// on the output in its initializer, so even an empty or failed result saved to the
        /// database records which network it was for.
        /// </summary>
        public async Task<NetworkPackagesDto> GetPackageNetworkChannelsList(string networkId, string packageName)
        {
            var output = new NetworkPackagesDto { NetworkId = networkId };

            var keyvalue = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("networkid", networkId),
                new KeyValuePair<string, string>("PackageName", packageName)

            };
            FormUrlEncodedContent formContent = new FormUrlEncodedContent(keyvalue);
            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridwebapicmspp/api/packs/");
            var Starttime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {
                    var response = await httpClient.PostAsync("getPackageNetworkChannels", formContent);
                    var responseData = await response.Content.ReadAsStringAsync();
                    var logDetails = new LogDto();
                    logDetails.StartDateTime = Starttime;
                    logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                    logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                    logDetails.inputString = string.Join("", keyvalue);
                    logDetails.request_Url = baseAddress?.ToString() + "getPackageNetworkChannels";
                    logDetails.Response = response.StatusCode.ToString();
                    logDetails.ResponseData = responseData;
                    log.AddLog(logDetails);
                    var results = Newtonsoft.Json.Linq.JArray.Parse("[" + responseData + "]");

                    HttpContent responseContent = response.Content;
                    if (response.IsSuccessStatusCode)
                    {
                        // As with the channel detail call, this endpoint's success branch compares
                        // against its own spelling, Sucess. A reply with any other word, including
                        // Success, sets neither branch's fields.
                        if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                             && results[0]["Response"].ToString() == "Sucess")
                        {
                            // The packages are reserialized through List<Packages> from the key
                            // that shares the endpoint's name.
                            var data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<Packages>>(results[0]["getPackageNetworkChannels"].ToString()));
                            output.PackageJsonString = data;
                            output.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                                 && results[0]["Response"].ToString() == "Failure")
                        {
                            var errlist = JsonConvert.DeserializeObject<List<ErrorDto>>(results[0]["data"].ToString());
                            foreach (var err in errlist)
                            {
                                output.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                            }
                            output.PostStatus = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                var responseData = ex.Message;
                var logDetails = new LogDto();
                logDetails.StartDateTime = Starttime;
                logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                logDetails.inputString = string.Join("", keyvalue);
                logDetails.request_Url = baseAddress?.ToString() + "getPackageNetworkChannels";
                logDetails.Response = "null";
                logDetails.ResponseData = ex.Message.ToString();
                log.AddLog(logDetails);
                output.PostMessage = responseData;
                output.PostStatus = false;
            }
            // Failed and successful results are both stored, without waiting for the write to
            // finish.
            App.Database.SavePackageNetworksDetailsAsync(output);
            return output;
        }


        /// <summary>
        /// Posts PackName to getAlacartedetail and stores the genre-grouped channels from the genre
        /// key as GenreJsonString. Unlike the add-on lookup, it returns the object it built rather
        /// than reading it back from the database.
        /// </summary>
        public async Task<AlacarteDetailsListDto> GetAlacarteDetailsList(string packageName)
        {
            var output = new AlacarteDetailsListDto();

            var keyvalue = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("PackName", packageName)

            };
            FormUrlEncodedContent formContent = new FormUrlEncodedContent(keyvalue);
            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridwebapicmspp/api/packs/");
            var Starttime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {
                    var response = await httpClient.PostAsync("getAlacartedetail", formContent);
                    var responseData = await response.Content.ReadAsStringAsync();
                    var logDetails = new LogDto();
                    logDetails.StartDateTime = Starttime;
                    logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                    logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                    // The package name alone is logged as the input. The exception path logs an
                    // empty input instead.
                    logDetails.inputString = packageName;
                    logDetails.request_Url = baseAddress?.ToString() + "getAlacartedetail";
                    logDetails.Response = response.StatusCode.ToString();
                    logDetails.ResponseData = responseData;
                    log.AddLog(logDetails);
                    var results = Newtonsoft.Json.Linq.JArray.Parse("[" + responseData + "]");

                    HttpContent responseContent = response.Content;
                    if (response.IsSuccessStatusCode)
                    {
                        if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                             && results[0]["Response"].ToString() == "Success")
                        {
                            // The genre list is reserialized through List<GenreDetails>.
                            var data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<GenreDetails>>(results[0]["genre"].ToString()));
                            output.GenreJsonString = data;
                            output.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                                 && results[0]["Response"].ToString() == "Failure")
                        {
                            var errlist = JsonConvert.DeserializeObject<List<ErrorDto>>(results[0]["data"].ToString());
                            foreach (var err in errlist)
                            {
                                output.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                            }
                            output.PostStatus = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                var responseData = ex.Message;
                var logDetails = new LogDto();
                logDetails.StartDateTime = Starttime;
                logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                logDetails.inputString = "";
                logDetails.request_Url = baseAddress?.ToString() + "getAlacartedetail";
                logDetails.Response = "null";
                logDetails.ResponseData = ex.Message.ToString();
                log.AddLog(logDetails);
                output.PostMessage = responseData;
                output.PostStatus = false;
            }
            // This save is awaited, so the database holds the result before the caller resumes.
            await App.Database.SaveAlacarteDetailsAsync(output);
            return output;
        }


        /// <summary>
        /// Posts packageName to GetAllCustPackages and splits the reply into up to four JSON
        /// strings, one per pack kind. IsSubscribedPack = true marks the saved record as the
        /// customer's subscriptions. The non-search add-on lookup marks its record false instead.
        /// </summary>
        public async Task<AddOnDetailsListDto> GetUserSubscribedPacksDetails(string PackageName)
        {
            var output = new AddOnDetailsListDto();
            output.PackageName = PackageName;
            output.IsSubscribedPack = true;
            var keyvalue = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("packageName", PackageName),
            };
            FormUrlEncodedContent formContent = new FormUrlEncodedContent(keyvalue);
            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridwebapicmspp/api/packs/");
            var Starttime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {
                    var response = await httpClient.PostAsync("GetAllCustPackages", formContent);
                    var responseData = await response.Content.ReadAsStringAsync();
                    var logDetails = new LogDto();
                    logDetails.StartDateTime = Starttime;
                    logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                    logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                    logDetails.inputString = string.Join("", keyvalue);
                    logDetails.request_Url = baseAddress?.ToString() + "GetAllCustPackages";
                    logDetails.Response = response.StatusCode.ToString();
                    logDetails.ResponseData = responseData;
                    log.AddLog(logDetails);
                    var results = Newtonsoft.Json.Linq.JArray.Parse("[" + responseData + "]");

                    HttpContent responseContent = response.Content;
                    if (response.IsSuccessStatusCode)
                    {
                        if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                             && results[0]["Response"].ToString() == "Success")
                        {
                            // Each section is optional. A missing key leaves its string unset
                            // instead of throwing. PostStatus is set true on any Success reply,
                            // even one that has none of the four sections.
                            if (results[0]["pack_Broadcaster"] != null)
                            {
                                var data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<AddOnDetail>>(results[0]["pack_Broadcaster"].ToString()));
                                output.AddonJsonString = data;
                            }
                            output.PostStatus = true;

                            if (results[0]["pack_Talvitec"] != null)
                            {
                                // The pack_Talvitec section is reserialized through the same
                                // AddOnDetail type as the broadcaster section. Only the target
                                // field differs.
                                var dataSundriect = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<AddOnDetail>>(results[0]["pack_Talvitec"].ToString()));
                                output.TalvitecBouqJsonString = dataSundriect;
                            }

                            if (results[0]["pack_Alacarte"] != null)
                            {
                                // À la carte entries are single channels, so they go through
                                // List<ChannelDetail>, not the add-on type.
                                var dataAlacarte = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<ChannelDetail>>(results[0]["pack_Alacarte"].ToString()));
                                output.AlacarteJsonString = dataAlacarte;
                            }

                            if (results[0]["pack_Curated"] != null)
                            {
                                // The curated section uses TalvitecBouquetsDto, the package type
                                // used by the pack detail calls.
                                var dataCurated = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<TalvitecBouquetsDto>>(results[0]["pack_Curated"].ToString()));
                                output.CuratedJsonString = dataCurated;
                            }
                        }
                        else if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                                 && results[0]["Response"].ToString() == "Failure")
                        {
                            // A Failure reply is not parsed for error entries here. The caller
                            // always gets the localized NoPacks text.
                            output.PostStatus = false;
                            output.PostMessage = resourceManager.GetString("NoPacks");
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                var responseData = ex.Message;
                var logDetails = new LogDto();
                logDetails.StartDateTime = Starttime;
                logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                logDetails.inputString = string.Join("", keyvalue);
                logDetails.request_Url = baseAddress?.ToString() + "GetAllCustPackages";
                logDetails.Response = "null";
                logDetails.ResponseData = ex.Message.ToString();
                log.AddLog(logDetails);
                output.PostMessage = responseData;
                output.PostStatus = false;
            }
            // The subscribed-pack record is saved on every path, through its own save method.
            await App.Database.SaveAddonSubscibedDetailsAsync(output);
            return output;
        }


        /// <summary>
        /// Sends the smart card and Poid to Addon_Cancellation_local as plain form fields and
        /// reports the numeric status the server returns. Nothing is saved to the database. On
        /// Android, both the Failure reply and any exception close every open popup before the
        /// method returns.
        /// </summary>
        public async Task<UnsubscribeResponse> UnSubscribedPacksDetails(string smartCard, string Poid)
        {
            var output = new UnsubscribeResponse();
            string input = "";

            var startTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridapipp/prodapi.asmx/");
            HttpResponseMessage response;
            string responseData;
            try
            {
                // The logged input joins the two values with a pipe. For example, smart card SC1
                // and Poid P9 give "SC1|P9".
                input = smartCard + "|" + Poid;
                string inputStringCount = System.Text.Encoding.ASCII.GetByteCount(input).ToString();
                string encrypted = Encrypt(input, "ENCRYPTION_KEY_PLACEHOLDER");

                var keyvalue = new KeyValuePair<string, string>[]
               {
                new KeyValuePair<string, string>("smc", smartCard),
                new KeyValuePair<string, string>("Poid", Poid)
               };
                // The form carries smc and Poid exactly as passed in. The joined input above is
                // used only for the log entry.
                FormUrlEncodedContent formContent = new FormUrlEncodedContent(keyvalue);
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {
                     response = await httpClient.PostAsync("Addon_Cancellation_local", formContent);
                     // This call throws for any non-success status, sending control to the catch
                     // block. As a result, the IsSuccessStatusCode check below is true whenever it
                     // is reached.
                     response.EnsureSuccessStatusCode();

                     responseData = await response.Content.ReadAsStringAsync();
                }

                // Logging happens after the client is disposed and only once the body has been
                // read. A request that fails in transport or with a bad status is logged once, in
                // the catch block.
                await log.AddLog(new LogDto
                {
                    StartDateTime = startTime,
                    EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", ""),
                    inputString = input,
                    request_Url = baseAddress?.ToString() + "Addon_Cancellation_local",
                    Response = response.StatusCode.ToString(),
                    ResponseData = responseData
                });

                var results = JArray.Parse("[" + responseData + "]");

                if (response.IsSuccessStatusCode)
                {
                    if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                        && results[0]["Response"].ToString() == "Success")
                    {
                        var UnsubscribePack = new UnsubscribeResponse();
                        // The data value must be an integer string. For example, "1" gives status
                        // 1 and PostMessage "1". A non-numeric value throws a FormatException into
                        // the catch block.
                        UnsubscribePack.status = Convert.ToInt32(results[0]["data"].ToString());
                        output.PostStatus = true;
                        output.PostMessage = UnsubscribePack.status.ToString();
                    }
                    else if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                                 && results[0]["Response"].ToString() == "Failure")
                    {
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            // Popups are closed before the error list is read. If that read then
                            // throws, the catch block closes popups a second time.
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
                        }
                        var errlist = JsonConvert.DeserializeObject<List<ErrorDto>>(results[0]["data"].ToString());
                        foreach (var err in errlist)
                        {
                            output.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                        }
                        output.PostStatus = false;
                    }
                }
            }
            catch (Exception ex)
            {
                responseData = ex.Message;
                await log.AddLog(new LogDto
                {
                    StartDateTime = startTime,
                    EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", ""),
                    inputString = input,
                    request_Url = baseAddress?.ToString() + "Addon_Cancellation_local",
                    Response = "null",
                    ResponseData = ex.Message
                });

                // The exception text becomes PostMessage, and on Android every popup is dismissed
                // with animation first.
                if (Device.RuntimePlatform == Device.Android)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
                }
                output.PostMessage = responseData;
                output.PostStatus = false;
            }
            return output;
        }

        /// <summary>
        /// Asks Get_FTA_Alacarte for the customer's free-to-air list. It sends an encrypted form of
        /// the smart card plus the current local time, and stores the result as MyFtaListString.
        /// The input is built and encrypted before the try block, so an exception from Encrypt
        /// reaches the caller instead of the catch.
        /// </summary>
        public async Task<FTAOutputList> GetMyFtaDetails(string smartCard)
        {
            var output = new FTAOutputList();
            string input = "";

            // The time is formatted as year-month-day and a 24-hour hour:minute, after a pipe. The
            // same smart card therefore produces a different input in each minute.
            input = smartCard + "|" + DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            // The count is the ASCII byte length of the plain input. For example, a 27-character
            // input sends "27". Any non-ASCII character still counts as one byte, because the
            // encoder replaces it.
            string inputStringCount = System.Text.Encoding.ASCII.GetByteCount(input).ToString();
            string encrypted = Encrypt(input, "ENCRYPTION_KEY_PLACEHOLDER");

            var keyvalue = new KeyValuePair<string, string>[]
           {
                new KeyValuePair<string, string>("splainText", encrypted),
                new KeyValuePair<string, string>("count", inputStringCount)
           };
            // Only the encrypted text and the count are sent. The plain input appears only in the
            // log entries.
            FormUrlEncodedContent formContent = new FormUrlEncodedContent(keyvalue);
            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridapipp/prodapi.asmx/");
            var Starttime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {
                    var response = await httpClient.PostAsync("Get_FTA_Alacarte", formContent);
                    var responseData = await response.Content.ReadAsStringAsync();

                    var logDetails = new LogDto();
                    logDetails.StartDateTime = Starttime;
                    logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                    logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                    logDetails.inputString = input;
                    logDetails.request_Url = baseAddress?.ToString() + "Get_FTA_Alacarte";
                    logDetails.Response = response.StatusCode.ToString();
                    logDetails.ResponseData = responseData;
                    log.AddLog(logDetails);
                    var results = Newtonsoft.Json.Linq.JArray.Parse("[" + responseData + "]");

                    HttpContent responseContent = response.Content;
                    if (response.IsSuccessStatusCode)
                    {
                        if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                             && results[0]["Response"].ToString() == "Success")
                        {
                            // The FTA list is deserialized through List<MyFTAList> and
                            // reserialized in the same way as the other list payloads.
                            var data = JsonConvert.DeserializeObject<List<MyFTAList>>(results[0]["data"].ToString());
                            output.PostStatus = true;
                            output.MyFtaListString = JsonConvert.SerializeObject(data);
                        }
                        else if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                                 && results[0]["Response"].ToString() == "Failure")
                        {
                            var errlist = JsonConvert.DeserializeObject<List<ErrorDto>>(results[0]["data"].ToString());
                            foreach (var err in errlist)
                            {
                                output.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                            }
                            output.PostStatus = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                var responseData = ex.Message;
                var logDetails = new LogDto();
                logDetails.StartDateTime = Starttime;
                logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                logDetails.inputString = input;
                logDetails.request_Url = baseAddress?.ToString() + "Get_FTA_Alacarte";
                logDetails.Response = "null";
                logDetails.ResponseData = ex.Message.ToString();
                log.AddLog(logDetails);

                output.PostMessage = responseData;
                output.PostStatus = false;
            }
            // The FTA result is saved after both paths, awaited, so a failed fetch also replaces
            // the stored list.
            await App.Database.SaveMYFTADetailsAsync(output);
            return output;
        }

        // update FTA channel lineup 
        public async Task<FTAOutputDto> InsertFtaAlacarteDetails(FTAInputDto fTAInput)
        {
            // Sends the customer's FTA channel choices to insert_FTA_Alacarte and returns the
            // server's status text. Nothing is saved to the database.
            var output = new FTAOutputDto();
            string input = "";
            string ChDetails = "";
            // Each channel becomes four fields joined by "@", and channels are separated by "#".
            // For example, two channels give "a.png@11@News@1#b.png@12@Music@0". An empty channel
            // list sends an empty ChDetails.
            foreach (var val in fTAInput.fTAChannels)
            {
                // The separator is added only once ChDetails already has content. That puts "#"
                // between entries and never before the first one.
                ChDetails += !string.IsNullOrEmpty(ChDetails) ? "#" : "";
                ChDetails += val.Logo + "@" + val.ChannelPoid + "@" + val.ChannelName + "@" + val.ChannelStatus;
            }
            // The form carries the smart card, the packed channel string and the button type taken
            // from the input DTO.
            var keyvalue = new KeyValuePair<string, string>[]
           {
               new KeyValuePair<string, string>("smc", fTAInput.Smartcard),
               new KeyValuePair<string, string>("ChDetails", ChDetails),
               new KeyValuePair<string, string>("btntype", fTAInput.ButtonType)
           };
            FormUrlEncodedContent formContent = new FormUrlEncodedContent(keyvalue);
            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridapipp/prodapi.asmx/");
            var Starttime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {
                    var response = await httpClient.PostAsync("insert_FTA_Alacarte", formContent);
                    var responseData = await response.Content.ReadAsStringAsync();
                    var logDetails = new LogDto();
                    logDetails.StartDateTime = Starttime;
                    logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                    logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                    logDetails.inputString = string.Join("", keyvalue);
                    logDetails.request_Url = baseAddress?.ToString() + "insert_FTA_Alacarte";
                    logDetails.Response = response.StatusCode.ToString();
                    logDetails.ResponseData = responseData;
                    await log.AddLog(logDetails);
                    var results = Newtonsoft.Json.Linq.JArray.Parse("[" + responseData + "]");

                    HttpContent responseContent = response.Content;
                    if (response.IsSuccessStatusCode)
                    {
                        if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                             && results[0]["Response"].ToString() == "Success")
                        {
                            var FTAResponse = new FTAOutputDto();
                            // On success, the data value is returned as text in PostMessage,
                            // without any numeric conversion.
                            FTAResponse.status = results[0]["data"].ToString();
                            output.PostStatus = true;
                            output.PostMessage = FTAResponse.status;
                        }
                        else if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                                 && results[0]["Response"].ToString() == "Failure")
                        {
                            // Unlike most methods here, this endpoint's Failure data is read as a
                            // single ErrorDto object, not a list. A list-shaped payload would fail
                            // to deserialize and end in the catch block.
                            var errlist = JsonConvert.DeserializeObject<ErrorDto>(results[0]["data"].ToString());
                            output.PostStatus = false;
                            output.PostMessage = string.IsNullOrEmpty(errlist.Status) ? string.Empty : errlist.Status;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                var responseData = ex.Message;
                var logDetails = new LogDto();
                logDetails.StartDateTime = Starttime;
                logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                // In the exception log the input field takes the local input variable, which this
                // method leaves empty. The success-path log records the joined form pairs instead.
                logDetails.inputString = input;
                logDetails.request_Url = baseAddress?.ToString() + "insert_FTA_Alacarte";
                logDetails.Response = "null";
                logDetails.ResponseData = ex.Message.ToString();
                await log.AddLog(logDetails);
                output.PostMessage = responseData;
                output.PostStatus = false;
            }
            return output;
        }


        /// <summary>
        /// Fetches channel details for a package scoped to one smart card, through
        /// getChanneldetail_myfta. It stores the result as GenreJsonString in the same shape as
        /// GetPackChannelDetailsList.
        /// </summary>
        public async Task<PackChannelsListDto> GetFTAPackChannelDetailsList(string packageId, string packageName, string smartCard)
        {
            var output = new PackChannelsListDto();

            var keyvalue = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("packageid", packageId),
                new KeyValuePair<string, string>("packagename", packageName),
                new KeyValuePair<string, string>("Smc", smartCard)
            };
            FormUrlEncodedContent formContent = new FormUrlEncodedContent(keyvalue);
            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridwebapicmspp/api/packs/");
            var Starttime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {
                    var response = await httpClient.PostAsync("getChanneldetail_myfta", formContent);
                    var responseData = await response.Content.ReadAsStringAsync();

                    var logDetails = new LogDto();
                    logDetails.StartDateTime = Starttime;
                    logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                    logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                    logDetails.inputString = string.Join("", keyvalue);
                    logDetails.request_Url = baseAddress?.ToString() + "getChanneldetail_myfta";
                    logDetails.Response = response.StatusCode.ToString();
                    logDetails.ResponseData = responseData;
                    await log.AddLog(logDetails);
                    var results = Newtonsoft.Json.Linq.JArray.Parse("[" + responseData + "]");

                    HttpContent responseContent = response.Content;
                    if (response.IsSuccessStatusCode)
                    {
                        // Success is detected with the same Sucess spelling as the channel detail
                        // call. A Failure reply gets the fixed English message "No FTA channels."
                        // instead of the server's error data.
                        if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                             && results[0]["Response"].ToString() == "Sucess")
                        {
                            var data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<PackChannelsListDto>>(results[0]["GetchennalDetail"].ToString()));
                            output.GenreJsonString = data;
                            output.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                                 && results[0]["Response"].ToString() == "Failure")
                        {
                            output.PostStatus = false;
                            output.PostMessage = "No FTA channels.";
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                var responseData = ex.Message;
                var logDetails = new LogDto();
                logDetails.StartDateTime = Starttime;
                logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                logDetails.inputString = string.Join("", keyvalue);
                logDetails.request_Url = baseAddress?.ToString() + "getChanneldetail_myfta";
                logDetails.Response = "null";
                logDetails.ResponseData = ex.Message.ToString();
                await log.AddLog(logDetails);
                output.PostMessage = responseData;
                output.PostStatus = false;
            }
            // The FTA channel result is saved on every path, awaited.
            await App.Database.SaveMYFTAChannelDetailsAsync(output);
            return output;
        }

        /// <summary>
        /// The search variant of GetPackDetailsList. It adds a search key and the customer's
        /// current subscription, posts to getPackdetailsearch, and reads the list from
        /// packsearchdetails. The ids are stamped on the output first, as in the non-search call.
        /// </summary>
        public async Task<PackDetailsListDto> GetPackDetailsListWithSearch(string languageId, string productId, string searchKey = "")
        {
            var output = new PackDetailsListDto();

            output.LanguageId = languageId;
            output.ProductId = productId;
            // The form array is built before the try block, so an exception while building it
            // reaches the caller directly.
            var keyvalue = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("languageId", languageId),
                new KeyValuePair<string, string>("productId", productId),
                new KeyValuePair<string, string>("searchkey", searchKey),
                new KeyValuePair<string, string>("currentSubscription", string.Format(Xamarin.Essentials.Preferences.Get("plan", "")+"|"+Xamarin.Essentials.Preferences.Get("PlanExpires", "") + "|"+ Xamarin.Essentials.Preferences.Get("PlanExpires", "")))
            };
            FormUrlEncodedContent formContent = new FormUrlEncodedContent(keyvalue);
            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridwebapicmspp/api/packs/");
            var Starttime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {
                    var response = await httpClient.PostAsync("getPackdetailsearch", formContent);
                    var responseData = await response.Content.ReadAsStringAsync();

                    var logDetails = new LogDto();
                    logDetails.StartDateTime = Starttime;
                    logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                    logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                    logDetails.inputString = string.Join("", keyvalue);
                    logDetails.request_Url = baseAddress?.ToString() + "getPackdetailsearch";
                    logDetails.Response = response.StatusCode.ToString();
                    logDetails.ResponseData = responseData;
                    log.AddLog(logDetails);
                    var results = Newtonsoft.Json.Linq.JArray.Parse("[" + responseData + "]");

                    HttpContent responseContent = response.Content;
                    if (response.IsSuccessStatusCode)
                    {
                        // This variant reads the status from the Response key. The non-search pack
                        // call reads it from Responce.
                        if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                             && results[0]["Response"].ToString() == "Success")
                        {
                            var data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<TalvitecBouquetsDto>>(results[0]["packsearchdetails"].ToString()));
                            output.PackageJsonString = data;
                            output.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                                 && results[0]["Response"].ToString() == "Failure")
                        {
                            var errlist = JsonConvert.DeserializeObject<List<ErrorDto>>(results[0]["data"].ToString());
                            foreach (var err in errlist)
                            {
                                output.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                            }
                            output.PostStatus = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // As in the non-search call, an exception gives the caller a localized message,
                // here NotAvailable, and not the exception text.
                output.PostMessage = resourceManager.GetString("NotAvailable");
                var logDetails = new LogDto();
                logDetails.StartDateTime = Starttime;
                logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                logDetails.inputString = string.Join("", keyvalue);
                logDetails.request_Url = baseAddress?.ToString() + "getPackdetailsearch";
                logDetails.Response = "null";
                logDetails.ResponseData = ex.Message.ToString();
                log.AddLog(logDetails);
                output.PostStatus = false;
            }
            // Search results are written through the same save method as the full pack list. A
            // search therefore replaces the stored pack details with its filtered subset.
            App.Database.SavePackageDetailsAsync(output);
            return output;
        }

        /// <summary>
        /// The search variant of GetAddOnDetailsList. It posts PackName and searchkey to
        /// getAddondetailsearch and, like the non-search call, returns the record read back from
        /// the database after saving.
        /// </summary>
        public async Task<AddOnDetailsListDto> GetAddOnDetailsListWithSearch(string PackageName, string searchKey = "")
        {
            var output = new AddOnDetailsListDto();

            output.PackageName = PackageName;
            output.IsSubscribedPack = false;
            var keyvalue = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("PackName", PackageName),
                 new KeyValuePair<string, string>("searchkey", searchKey),
            };
            FormUrlEncodedContent formContent = new FormUrlEncodedContent(keyvalue);
            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridwebapicmspp/api/packs/");
            var Starttime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {
                    var response = await httpClient.PostAsync("getAddondetailsearch", formContent);
                    var responseData = await response.Content.ReadAsStringAsync();

                    var logDetails = new LogDto();
                    logDetails.StartDateTime = Starttime;
                    logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                    logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                    logDetails.inputString = PackageName;
                    logDetails.request_Url = baseAddress?.ToString() + "getAddondetailsearch";
                    logDetails.Response = response.StatusCode.ToString();
                    logDetails.ResponseData = responseData;
                    log.AddLog(logDetails);
                    var results = Newtonsoft.Json.Linq.JArray.Parse("[" + responseData + "]");

                    HttpContent responseContent = response.Content;
                    if (response.IsSuccessStatusCode)
                    {
                        if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                             && results[0]["Response"].ToString() == "Success")
                        {
                            var data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<AddOnDetail>>(results[0]["getAddondetail"].ToString()));
                            output.AddonJsonString = data;
                            output.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                                 && results[0]["Response"].ToString() == "Failure")
                        {
                            // A Failure reply that still contains the getAddondetail key gets the
                            // localized NotAvailable text. Only when that key is absent are the
                            // error entries under data read.
                            if (results[0]["getAddondetail"] != null)
                                output.PostMessage = resourceManager.GetString("NotAvailable");
                            else
                            {
                                var errlist = JsonConvert.DeserializeObject<List<ErrorDto>>(results[0]["data"].ToString());
                                foreach (var err in errlist)
                                {
                                    output.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                                }
                            }
                            output.PostStatus = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                var responseData = ex.Message;
                var logDetails = new LogDto();
                logDetails.StartDateTime = Starttime;
                logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                logDetails.inputString = "";
                logDetails.request_Url = baseAddress?.ToString() + "getAddondetailsearch";
                logDetails.Response = "null";
                logDetails.ResponseData = ex.Message.ToString();
                log.AddLog(logDetails);
                output.PostMessage = responseData;
                output.PostStatus = false;
            }
            // The search result is saved through the same add-on save as the full list and then
            // read back, so the caller gets the stored record and not the object built here.
            await App.Database.SaveAddonDetailsAsync(output);
            output = await App.Database.GetAddonDetails();
            return output;
        }


        /// <summary>
        /// The search variant of GetAlacarteDetailsList. It sends PackName and searchkey to
        /// getAlacartedetailsearch and stores the genres through the same awaited save.
        /// </summary>
        public async Task<AlacarteDetailsListDto> GetAlacarteDetailsListWithSearch(string packageName, string searchKey = "")
        {
            var output = new AlacarteDetailsListDto();

            var keyvalue = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("PackName", packageName),
                new KeyValuePair<string, string>("searchkey", searchKey)
            };
            FormUrlEncodedContent formContent = new FormUrlEncodedContent(keyvalue);
            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridwebapicmspp/api/packs/");
            var Starttime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {
                    var response = await httpClient.PostAsync("getAlacartedetailsearch", formContent);
                    var responseData = await response.Content.ReadAsStringAsync();

                    var logDetails = new LogDto();
                    logDetails.StartDateTime = Starttime;
                    logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                    logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                    logDetails.inputString = packageName;
                    logDetails.request_Url = baseAddress?.ToString() + "getAlacartedetailsearch";
                    logDetails.Response = response.StatusCode.ToString();
                    logDetails.ResponseData = responseData;
                    log.AddLog(logDetails);
                    var results = Newtonsoft.Json.Linq.JArray.Parse("[" + responseData + "]");

                    HttpContent responseContent = response.Content;
                    if (response.IsSuccessStatusCode)
                    {
                        if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                             && results[0]["Response"].ToString() == "Success")
                        {
                            // Matching genres arrive under the genre key, in the same shape as the
                            // full list.
                            var data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<GenreDetails>>(results[0]["genre"].ToString()));
                            output.GenreJsonString = data;
                            output.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                                 && results[0]["Response"].ToString() == "Failure")

                        {
                            var errlist = JsonConvert.DeserializeObject<List<ErrorDto>>(results[0]["data"].ToString());
                            foreach (var err in errlist)
                            {
                                output.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                            }
                            output.PostStatus = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                var responseData = ex.Message;
                var logDetails = new LogDto();
                logDetails.StartDateTime = Starttime;
                logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                logDetails.inputString = "";
                logDetails.request_Url = baseAddress?.ToString() + "getAlacartedetailsearch";
                logDetails.Response = "null";
                logDetails.ResponseData = ex.Message.ToString();
                log.AddLog(logDetails);
                output.PostMessage = responseData;
                output.PostStatus = false;
            }
            // A search result replaces the stored à la carte data, because the same save method is
            // used for both calls.
            await App.Database.SaveAlacarteDetailsAsync(output);
            return output;
        }


        /// <summary>
        /// The search variant of GetPackageNetworkChannelsList. It posts to
        /// getPackageNetworkSearchChannels but reads the result from the getPackageNetworkChannels
        /// key, and it uses the same Sucess check.
        /// </summary>
        public async Task<NetworkPackagesDto> GetPackageNetworkChannelsListWithSearch(string networkId, string packageName, string searchKey = "")
        {
            var output = new NetworkPackagesDto { NetworkId = networkId };

            var keyvalue = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("networkid", networkId),
                new KeyValuePair<string, string>("PackageName", packageName),
                new KeyValuePair<string, string>("searchkey", searchKey),
            };
            FormUrlEncodedContent formContent = new FormUrlEncodedContent(keyvalue);
            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridwebapicmspp/api/packs/");
            var Starttime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {
                    var response = await httpClient.PostAsync("getPackageNetworkSearchChannels", formContent);
                    var responseData = await response.Content.ReadAsStringAsync();
                    var logDetails = new LogDto();
                    logDetails.StartDateTime = Starttime;
                    logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                    logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                    logDetails.inputString = string.Join("", keyvalue);
                    logDetails.request_Url = baseAddress?.ToString() + "getPackageNetworkSearchChannels";
                    logDetails.Response = response.StatusCode.ToString();
                    logDetails.ResponseData = responseData;
                    log.AddLog(logDetails);
                    var results = Newtonsoft.Json.Linq.JArray.Parse("[" + responseData + "]");

                    HttpContent responseContent = response.Content;
                    if (response.IsSuccessStatusCode)
                    {
                        if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                             && results[0]["Response"].ToString() == "Sucess")
                        {
                            var data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<Packages>>(results[0]["getPackageNetworkChannels"].ToString()));
                            output.PackageJsonString = data;
                            output.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                                 && results[0]["Response"].ToString() == "Failure")
                        {
                            // As in the add-on search, a Failure reply that still has the result
                            // key gets the localized NotAvailable text instead of the server's
                            // error list.
                            if (results[0]["getPackageNetworkChannels"] != null)
                                output.PostMessage = resourceManager.GetString("NotAvailable");
                            else
                            {
                                var errlist = JsonConvert.DeserializeObject<List<ErrorDto>>(results[0]["data"].ToString());
                                foreach (var err in errlist)
                                {
                                    output.PostMessage = string.IsNullOrEmpty(err.Status) ? string.Empty : err.Status;
                                }
                            }
                            output.PostStatus = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                var responseData = ex.Message;
                var logDetails = new LogDto();
                logDetails.StartDateTime = Starttime;
                logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                logDetails.inputString = string.Join("", keyvalue);
                logDetails.request_Url = baseAddress?.ToString() + "getPackageNetworkSearchChannels";
                logDetails.Response = "null";
                logDetails.ResponseData = ex.Message.ToString();
                log.AddLog(logDetails);
                output.PostMessage = responseData;
                output.PostStatus = false;
            }
            // Search results overwrite the stored network packages through the same unawaited save
            // as the full list.
            App.Database.SavePackageNetworksDetailsAsync(output);
            return output;
        }


        /// <summary>
        /// Fetches subscription details for an inactive customer through
        /// Get_Subscription_details_inactive. It sends the encrypted smart card and its byte count.
        /// The result is returned without being saved, and a Failure reply sets PostStatus false
        /// with no message.
        /// </summary>
        public async Task<SubscriptionDetailsDto> InactiveUserSubscriptioDetail(string smartCard)
        {
            var output = new SubscriptionDetailsDto();
            string input = "";

            var startTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridapipp/prodapi.asmx/");
            HttpResponseMessage response;
            string responseData;
            try
            {
                input = smartCard;
                // For an all-ASCII smart card such as a 12-digit number, the count is the number
                // of characters, "12" in that case.
                string inputStringCount = System.Text.Encoding.ASCII.GetByteCount(input).ToString();
                string encrypted = Encrypt(input, "ENCRYPTION_KEY_PLACEHOLDER");

                var keyvalue = new KeyValuePair<string, string>[]
               {
                new KeyValuePair<string, string>("splainText", encrypted),
                new KeyValuePair<string, string>("count", inputStringCount)
               };
                FormUrlEncodedContent formContent = new FormUrlEncodedContent(keyvalue);
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {
                    // Unlike the cancellation call, a non-success status does not throw here. It
                    // skips both branches, and the DTO is returned with only the values its
                    // constructor set.
                    response = await httpClient.PostAsync("Get_Subscription_details_inactive", formContent);

                    responseData = await response.Content.ReadAsStringAsync();
                }
                // The log entry is written only after the body is read and the client disposed.
                // Transport failures are logged once, in the catch block.
                await log.AddLog(new LogDto
                {
                    StartDateTime = startTime,
                    EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", ""),
                    inputString = input,
                    request_Url = baseAddress?.ToString() + "Get_Subscription_details_inactive",
                    Response = response.StatusCode.ToString(),
                    ResponseData = responseData
                });

                var results = JArray.Parse("[" + responseData + "]");

                if (response.IsSuccessStatusCode)
                {
                    if (!string.IsNullOrEmpty(results[0]["Response"].ToString()) && results[0]["Response"].ToString() == "Success")
                    {
                        // The subscriptions are kept as a typed list. Unlike
                        // GetSubscriptionDetails, no JSON string copy is made.
                        output.subscriptionlist = JsonConvert.DeserializeObject<List<SubscriptionDetails>>(results[0]["data"].ToString());
                        output.PostStatus = true;
                    }
                    else if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                                 && results[0]["Response"].ToString() == "Failure")
                    {
                        output.PostStatus = false;
                    }
                }
            }
            catch (Exception ex)
            {
                responseData = ex.Message;
                await log.AddLog(new LogDto
                {
                    StartDateTime = startTime,
                    EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", ""),
                    inputString = input,
                    request_Url = baseAddress?.ToString() + "Addon_Cancellation_local",
                    Response = "null",
                    ResponseData = ex.Message
                });

                // As in the cancellation call, an exception on Android closes every popup before
                // the message is returned.
                if (Device.RuntimePlatform == Device.Android)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
                }
                output.PostMessage = responseData;
                output.PostStatus = false;
            }
            return output;
        }


        /// <summary>
        /// A newer form of the scoped FTA channel lookup. It adds CustomerPlanMonth to the form,
        /// posts to getChanneldetail_myfta_new, and reserializes the reply through
        /// PackChannelsListNewDto.
        /// </summary>
        public async Task<PackChannelsListNewDto> GetFTAPackChannelDetailsListNew(string packageId, string packageName, string smartCard,string PlanMonth)
        {
            var output = new PackChannelsListNewDto();

            var keyvalue = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("packageid", packageId),
                new KeyValuePair<string, string>("packagename", packageName),
                new KeyValuePair<string, string>("Smc", smartCard),
                new KeyValuePair<string, string>("CustomerPlanMonth", PlanMonth)
            };
            FormUrlEncodedContent formContent = new FormUrlEncodedContent(keyvalue);
            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridwebapicmspp/api/packs/");
            var Starttime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {
                    var response = await httpClient.PostAsync("getChanneldetail_myfta_new", formContent);
                    var responseData = await response.Content.ReadAsStringAsync();

                    var logDetails = new LogDto();
                    logDetails.StartDateTime = Starttime;
                    logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                    logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                    logDetails.inputString = string.Join("", keyvalue);
                    logDetails.request_Url = baseAddress?.ToString() + "getChanneldetail_myfta";
                    logDetails.Response = response.StatusCode.ToString();
                    logDetails.ResponseData = responseData;
                    await log.AddLog(logDetails);
                    var results = Newtonsoft.Json.Linq.JArray.Parse("[" + responseData + "]");

                    HttpContent responseContent = response.Content;
                    if (response.IsSuccessStatusCode)
                    {
                        // Success uses the same Sucess spelling as the other channel detail calls.
                        // A Failure reply gets the fixed "No FTA channels." message.
                        if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                             && results[0]["Response"].ToString() == "Sucess")
                        {
                            var data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<PackChannelsListNewDto>>(results[0]["GetchennalDetail"].ToString()));
                            output.GenreJsonString = data;
                            output.PostStatus = true;
                        }
                        else if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                                 && results[0]["Response"].ToString() == "Failure")
                        {
                            output.PostStatus = false;
                            output.PostMessage = "No FTA channels.";
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                var responseData = ex.Message;
                var logDetails = new LogDto();
                logDetails.StartDateTime = Starttime;
                logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                logDetails.smartcard_Number = Xamarin.Essentials.Preferences.Get("smartcard", "");
                logDetails.inputString = string.Join("", keyvalue);
                logDetails.request_Url = baseAddress?.ToString() + "getChanneldetail_myfta";
                logDetails.Response = "null";
                logDetails.ResponseData = ex.Message.ToString();
                await log.AddLog(logDetails);
                output.PostMessage = responseData;
                output.PostStatus = false;
            }
            // The result is saved through its own save method, awaited, on every path.
            await App.Database.SaveMYFTAChannelDetailsNewAsync(output);
            return output;
        }


        /// <summary>
        /// Fetches the active subscription details for the given smart card and returns them as
        /// both a typed list and a JSON string. Unlike the other methods, the exception path sets
        /// neither PostStatus nor PostMessage, so a failure looks the same as a reply that matched
        /// no branch.
        /// </summary>
        public async Task<SubscriptionDetailsDto> GetSubscriptionDetails(string smartCard)
        {
            var details = new SubscriptionDetailsDto();
            string input = "";
            input = smartCard;
            // The count and the encrypted text are computed before the try block, so an exception
            // here reaches the caller.
            string inputStringCount = System.Text.Encoding.ASCII.GetByteCount(input).ToString();
            string encrypted = Encrypt(input, "ENCRYPTION_KEY_PLACEHOLDER");

            var keyvalue = new KeyValuePair<string, string>[]
           {
                new KeyValuePair<string, string>("splainText", encrypted),
                new KeyValuePair<string, string>("count", inputStringCount)
           };
            FormUrlEncodedContent formContent = new FormUrlEncodedContent(keyvalue);
            Uri baseAddress = new Uri("http://api.tvpacks.example/hybridapipp/prodapi.asmx/");
            var Starttime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = baseAddress })
                {
                    // Callers wait on this method with .Result on the UI thread, so the request is not
                    // awaited: its continuation would wait for that blocked thread.
                    var response = httpClient.PostAsync("Get_Subscription_details", formContent).Result;
                    var responseData = await response.Content.ReadAsStringAsync();

                    var logDetails = new LogDto();
                    logDetails.StartDateTime = Starttime;
                    logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                    // The log takes the smart card from the argument, not from the stored
                    // preference that every other method here logs.
                    logDetails.smartcard_Number = smartCard;
                    logDetails.inputString = input;
                    logDetails.request_Url = baseAddress?.ToString() + "Get_Subscription_details";
                    logDetails.Response = response.StatusCode.ToString();
                    logDetails.ResponseData = responseData;
                    log.AddLog(logDetails);
                    var results = Newtonsoft.Json.Linq.JArray.Parse("[" + responseData + "]");

                    HttpContent responseContent = response.Content;
                    if (response.IsSuccessStatusCode)
                    {
                        if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                             && results[0]["Response"].ToString() == "Success")
                        {
                            details.subscriptionlist = JsonConvert.DeserializeObject<List<SubscriptionDetails>>(results[0]["data"].ToString());
                            details.PostStatus = true;
                            // On success both forms are filled. The typed list is for direct use,
                            // and the string is a reserialized copy of the same list.
                            details.SubscriptionListString = JsonConvert.SerializeObject(details.subscriptionlist);
                        }
                        else if (!string.IsNullOrEmpty(results[0]["Response"].ToString())
                                 && results[0]["Response"].ToString() == "Failure")
                        {
                            details.PostStatus = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                var logDetails = new LogDto();
                logDetails.StartDateTime = Starttime;
                logDetails.EndDateTime = System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
                logDetails.smartcard_Number = smartCard;
                logDetails.inputString = input;
                logDetails.request_Url = baseAddress?.ToString() + "Get_Subscription_details";
                logDetails.Response = "null";
                logDetails.ResponseData = ex.Message.ToString();
                log.AddLog(logDetails);
            }
            // The details are saved without waiting, even after an exception, in which case the
            // DTO holds only the values its constructor set.
            App.Database.SaveSubscriptionDetailsAsync(details);
            return details;
        }
    }
}
