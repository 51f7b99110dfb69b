/*
 * Calls a set of help and customer-care endpoints on one web service and turns each JSON reply
 * into an output object that carries PostStatus and PostMessage. Every method follows the same
 * path: build a form-encoded POST or a plain GET, send it, read the body, record a LogDto through
 * the shared log field, wrap the body in brackets so it parses as a JArray, then branch on the
 * reply's Response value of Success or Failure. Exceptions from the transport or from parsing land
 * in a catch that logs a second entry and fills PostMessage from the failure. The five Get methods
 * then hand their result to App.Database, while the three Submit methods return it without saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talvitec.Common;
using Talvitec.Model;
using Talvitec.Resource;
using Xamarin.Essentials;

namespace Talvitec.Services
{
    /// <summary>
    /// Each public method stands alone and builds its own client, request and output. They share
    /// only the log instance and the same base address literal, which is repeated in every method.
    /// </summary>
    public class HelpAPIServices: BaseServices
    {
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());
        /// <summary>
        /// One logger serves every method. Each request is logged once on the try path after the
        /// body is read, and again in the catch, so a call that fails after the first log (for
        /// example while parsing) leaves two entries.
        /// </summary>
        Log_Firebase log =  new Log_Firebase();
        /// <summary>
        /// Posts the pincode and returns the last store record found under the reply's data array.
        /// On Failure it returns the last error Status instead. The result is saved to the local
        /// database on every path.
        /// </summary>
        public async Task<SunShineStoreOutputDto> GetSunShineStoreDetails(string pincode)
        {
            SunShineStoreOutputDto output = new SunShineStoreOutputDto();
            // Declared outside the try so the catch can inspect whatever body was read before the
            // exception. It stays "" when the POST itself threw.
            string responseData = "";
            // Starts as an empty array and is replaced only when the body parses.
            var ja = new JArray();
            
            // The same pair array is the form body and, through String.Join, the log text.
            // KeyValuePair.ToString gives "[key, value]", so pincode 600001 logs as "[pincode,
            // 600001]".
            var keyvalue = new[] { new KeyValuePair<string, string>("pincode", pincode) };
            var response_ = new FormUrlEncodedContent(keyvalue);
            // The trailing slash matters. Relative names such as get_Sunshine_store are appended
            // to the last segment only because the base ends in '/'. Without it, Uri resolution
            // would replace the last segment instead.
            var baseAddress = new Uri("https://portal.example/hybridapipp/sunprodapi.asmx/");
            // Captured before the request so the log shows the whole round trip. hh plus tt is a
            // 12-hour clock, so 14:05:09.250 is written as 02:05:09.250 followed by the culture's
            // PM designator.
            string Starttime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
               

                // A new client is built for every call with the base address above.
                var client = new HttpClient { BaseAddress = baseAddress };
                // The POST is awaited, like the body read after it. A transport failure is caught
                // below.
                var results = await client.PostAsync("get_Sunshine_store", response_);
                // The body is read before the status is checked, so error replies are logged with
                // their content too.
                responseData = await results.Content.ReadAsStringAsync();
                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = String.Join("", keyvalue),
                    request_Url = baseAddress?.ToString() + "get_Sunshine_store",
                    Response = results.StatusCode.ToString(),
                    ResponseData = responseData
                });
                // The service returns a single JSON object. Wrapping it as "[" + body + "]" makes
                // it the only element, so ja[0] is that object. A body that is not valid JSON
                // throws here and goes to the catch.
                ja = (JArray)JArray.Parse(String.Join("", "[" + responseData + "]"));


                // On a non-success status neither branch runs. Output keeps the values of a fresh
                // SunShineStoreOutputDto and is still saved below.
                if (results.IsSuccessStatusCode)
                {
                    // If the reply has no Response key, the JObject indexer returns null and
                    // ToString throws, which sends control to the catch. A Response other than
                    // Success or Failure leaves output untouched.
                    if (!String.IsNullOrEmpty(ja[0]["Response"].ToString()) && ((ja[0]["Response"].ToString() == "Success")))
                    {
                        // data must be a JSON array of store objects. A single object here would
                        // make deserialization throw.
                        var responseData1 = JsonConvert.DeserializeObject<List<SunShineStoreOutputDto>>(ja[0]["data"].ToString());
                        foreach (var ResponseDto in responseData1)
                        {
                            // Each pass replaces output, so only the last record survives. With an
                            // empty array, output stays the fresh object but is still marked
                            // successful below.
                            output = ResponseDto;
                        }
                        output.PostStatus = true;
                    }
                    else if (!String.IsNullOrEmpty(ja[0]["Response"].ToString()) && ((ja[0]["Response"].ToString() == "Failure")))
                    {
                        // Only the last error's Status survives the loop. A null or empty Status
                        // becomes "". An empty list leaves PostMessage unset while PostStatus
                        // becomes false.
                        var responseErrorData = JsonConvert.DeserializeObject<List<ErrorDto>>(ja[0]["data"].ToString());
                        foreach (var ResponseError in responseErrorData)
                        {
                            output.PostMessage = string.IsNullOrEmpty(ResponseError.Status) ? string.Empty : ResponseError.Status;
                        }
                        output.PostStatus = false;
                    }
                }
            }

            catch (Exception ex)
            {
                // Copies the body read before the failure, or "" if none arrived.
                var server = responseData.ToString();

                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = String.Join("", keyvalue),
                    request_Url = baseAddress?.ToString() + "get_Sunshine_store",
                    Response = "null",
                    ResponseData = ex.Message.ToString()
                });
                // Pulls the text between the first '[' and the next ']', dropping one character
                // after '[' and one before ']', which strips quotes. For x["msg"], startIndex is
                // 1, Message22 is msg"] and endIndex is 4, so MessageFinal is msg.
                if (server.Contains("["))
                {
                    int startIndex = server.IndexOf("[");
                    string Message22 = server.Substring(startIndex + 2);
                    int endIndex = Message22.IndexOf("]");
                    string MessageFinal = Message22.Substring(0, endIndex - 1);
                    output.PostMessage = MessageFinal.ToString();
                    output.PostStatus = false;
                }
                else
                {
                    // Reached when responseData has no '[', for example when the request threw
                    // before any body arrived; ja is still empty, so the exception's message is
                    // returned, as the other help services do.
                    output.PostMessage = ex.Message.ToString();
                    output.PostStatus = false;
                }

            }


            // Runs after both the try and the catch, so failed lookups are stored as well, with
            // PostStatus false.
            await App.Database.SaveSunshineStoreDetailsAsync(output);

            return output;

        }

        /// <summary>
        /// Fetches the customer-care state list with a GET and keeps it as a JSON string in
        /// stateJsonString rather than as objects.
        /// </summary>
        public async Task<StateListDto> GetStateDetails()
        {
            StateListDto output = new StateListDto();

            var baseAddress = new Uri("https://portal.example/hybridapipp/sunprodapi.asmx/");
            string Starttime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            
            // The client is created before the try, unlike the POST methods, which create it
            // inside.
            var client = new HttpClient { BaseAddress = baseAddress };
            try
            {
                var results = await client.GetAsync("get_customercareInfo");
                var responseData = await results.Content.ReadAsStringAsync();

                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = "",
                    request_Url = baseAddress?.ToString() + "get_customercareInfo",
                    Response = results.StatusCode.ToString(),
                    ResponseData = responseData
                });

                // Same bracket wrapping as in the other methods, so ja[0] is the reply object.
                var ja = (JArray)JArray.Parse(String.Join("", "[" + responseData + "]"));


                if (results.IsSuccessStatusCode)
                {
                    // The Success branch checks for an empty value first. The Failure branch below
                    // compares directly, and an empty value matches neither branch.
                    if (!String.IsNullOrEmpty(ja[0]["Response"].ToString()) && (ja[0]["Response"].ToString()) == "Success")
                    {
                        var responseData1 = JsonConvert.DeserializeObject<List<StateDto>>(ja[0]["data"].ToString());
                        // Round-trips through List<StateDto>. Only properties that StateDto maps
                        // are kept in the stored string, since Json.NET ignores unknown properties
                        // by default.
                        output.stateJsonString = JsonConvert.SerializeObject(responseData1);
                        output.PostStatus = true;
                    }
                    else if (ja[0]["Response"].ToString() == "Failure")
                    {
                        // Last error Status wins. A null or empty Status becomes "".
                        var responseErrorData = JsonConvert.DeserializeObject<List<ErrorDto>>(ja[0]["data"].ToString());
                        foreach (var ResponseError in responseErrorData)
                        {
                            output.PostMessage = string.IsNullOrEmpty(ResponseError.Status) ? string.Empty : ResponseError.Status;
                        }
                        output.PostStatus = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing Response key or a body that is not JSON, ends
                // here with the exception text as PostMessage.
                output.PostStatus = false;
                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = "",
                    request_Url = baseAddress?.ToString() + "get_customercareInfo",
                    Response = "null",
                    ResponseData = ex.Message.ToString()
                });
                output.PostMessage = ex.Message.ToString();

            }


            // Output is handed to the database on both the success and failure paths.
            App.Database.SaveStateDetailsAsync(output);

            return output;

        }

        /// <summary>
        /// Posts the plan name and returns the last customer-care contact in the reply's data
        /// array. That record replaces the output object entirely.
        /// </summary>
        public async Task<CustomercareContactDto> GetHelpDetails(string plan)
        {
            CustomercareContactDto output = new CustomercareContactDto();
            var baseAddress = new Uri("https://portal.example/hybridapipp/sunprodapi.asmx/");
            string Starttime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            // Logged as "[PlanName, value]" through KeyValuePair.ToString.
            var keyvalue = new[] { new KeyValuePair<string, string>("PlanName", plan) };

            var response_ = new FormUrlEncodedContent(keyvalue);
           
            try
            {
                var client = new HttpClient { BaseAddress = baseAddress };
                var results = await client.PostAsync("Get_Customercare_Contact", response_);
                var responseData = await results.Content.ReadAsStringAsync();
                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = String.Join("", keyvalue),
                    request_Url = baseAddress?.ToString() + "Get_Customercare_Contact",
                    Response = results.StatusCode.ToString(),
                    ResponseData = responseData
                });
                // Wraps the single reply object so ja[0] addresses it.
                var ja = (JArray)JArray.Parse(String.Join("", "[" + responseData + "]"));


                if (results.IsSuccessStatusCode)
                {
                    if (!String.IsNullOrEmpty(ja[0]["Response"].ToString()) && ((ja[0]["Response"].ToString() == "Success")))
                    {
                        // data must be an array of CustomercareContactDto objects.
                        var responseData1 = JsonConvert.DeserializeObject<List<CustomercareContactDto>>(ja[0]["data"].ToString());
                        foreach (var ResponseDto in responseData1)
                        {
                            // Output becomes the deserialized record itself, so any of its fields
                            // the reply lacks stay at their defaults. With an empty array the
                            // fresh object is kept and still marked successful.
                            output = ResponseDto;
                        }
                        output.PostStatus = true;
                    }
                    else if (!String.IsNullOrEmpty(ja[0]["Response"].ToString()) && ((ja[0]["Response"].ToString() == "Failure")))
                    {
                        var responseErrorData = JsonConvert.DeserializeObject<List<ErrorDto>>(ja[0]["data"].ToString());
                        foreach (var ResponseError in responseErrorData)
                        {
                            // Only the last error's Status is kept.
                            output.PostMessage = string.IsNullOrEmpty(ResponseError.Status) ? string.Empty : ResponseError.Status;
                        }
                        output.PostStatus = false;
                    }
                }
            }

            catch (Exception ex)
            {
                // The exception text becomes the user-facing message. No attempt is made to read a
                // partial body here.
                var response = ex.Message;
                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = String.Join("", keyvalue),
                    request_Url = baseAddress?.ToString() + "Get_Customercare_Contact",
                    Response = "null",
                    ResponseData = ex.Message.ToString()
                });
                output.PostMessage = response;
                output.PostStatus = false;

            }


            // Saved on both paths, like the other lookups.
            await App.Database.SaveHelpDetailsAsync(output);

            return output;

        }


        /// <summary>
        /// Fetches the refresh-type options with a GET and stores them as a JSON string. Json.NET's
        /// JObject indexer is case-sensitive, and this method reads "Data" on Success but "data" on
        /// Failure, so the reply must use exactly those spellings.
        /// </summary>
        public async Task<RefreshTypeListDto> GetRefreshTypes()
        {
            RefreshTypeListDto output = new RefreshTypeListDto();

            var baseAddress = new Uri("https://portal.example/hybridapipp/sunprodapi.asmx/");
            string Starttime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");

            var client = new HttpClient { BaseAddress = baseAddress };
            try
            {
                var results = await client.GetAsync("OEARefresh_Get_Params");
                var responseData = await results.Content.ReadAsStringAsync();
                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = "",
                    request_Url = baseAddress?.ToString() + "OEARefresh_Get_Params",
                    Response = results.StatusCode.ToString(),
                    ResponseData = responseData
                });

                // Wraps the reply object so ja[0] addresses it.
                var ja = (JArray)JArray.Parse(String.Join("", "[" + responseData + "]"));


                if (results.IsSuccessStatusCode)
                {
                    if (!String.IsNullOrEmpty(ja[0]["Response"].ToString()) && ((ja[0]["Response"].ToString() == "Success")))
                    {
                        // Reads capital-D "Data". A reply using "data" would give null here, and
                        // ToString would throw into the catch.
                        var responseData1 = JsonConvert.DeserializeObject<List<RefreshType>>(ja[0]["Data"].ToString());
                        // Round-trips through List<RefreshType>, keeping only the mapped
                        // properties.
                        output.RefershListString = JsonConvert.SerializeObject(responseData1);
                        output.PostStatus = true;
                    }
                    else if (!String.IsNullOrEmpty(ja[0]["Response"].ToString()) && ((ja[0]["Response"].ToString() == "Failure")))
                    {
                        // Failure replies are read from lower-case "data" as a list of ErrorDto.
                        var responseErrorData = JsonConvert.DeserializeObject<List<ErrorDto>>(ja[0]["data"].ToString());
                        foreach (var ResponseError in responseErrorData)
                        {
                            output.PostMessage = string.IsNullOrEmpty(ResponseError.Status) ? string.Empty : ResponseError.Status;
                        }
                        output.PostStatus = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // PostMessage carries the exception text. PostStatus is forced false.
                var response = ex.Message;
                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = "",
                    request_Url = baseAddress?.ToString() + "OEARefresh_Get_Params",
                    Response = "null",
                    ResponseData = ex.Message.ToString()
                });
                output.PostMessage = response;
                output.PostStatus = false;

            }


            // Saved on both paths.
            await App.Database.SaveRefreshTypeDetailsAsync(output);

            return output;

        }

        /// <summary>
        /// Posts the smartcard value and the chosen refresh type. PostMessage carries the service's
        /// message on both Success and Failure. Nothing is saved locally.
        /// </summary>
        public async Task<RefreshOk> SubmitRefreshQuery(string smc,string RefreshType)
        {
            
                RefreshOk output = new RefreshOk();
                // Logged as "[smc, X][refreshtype, Y]" because String.Join concatenates each
                // pair's ToString.
                var keyvalue = new[] { new KeyValuePair<string, string>("smc", smc), 
                    new KeyValuePair<string, string>("refreshtype", RefreshType) };
                var response_ = new FormUrlEncodedContent(keyvalue);
                var baseAddress = new Uri("https://portal.example/hybridapipp/sunprodapi.asmx/");
                string Starttime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
             {
                        var client = new HttpClient { BaseAddress = baseAddress };
                        var results = await client.PostAsync("OEARefresh", response_);
                         // Throws HttpRequestException for any non-2xx status, so a rejected call
                         // goes straight to the catch without its body being read or logged. Past
                         // this line the IsSuccessStatusCode test below is always true.
                         results.EnsureSuccessStatusCode();
                        string responseData = await results.Content.ReadAsStringAsync();
                        log.AddLog(new LogDto
                        {
                            StartDateTime = Starttime,
                            EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                            smartcard_Number = Preferences.Get("smartcard", ""),
                            inputString = String.Join("", keyvalue),
                           request_Url = baseAddress?.ToString() + "OEARefresh",
                            Response = results.StatusCode.ToString(),
                            ResponseData = responseData
                        });
                        // Wraps the reply object so ja[0] addresses it.
                        var ja = (JArray)JArray.Parse(String.Join("", "[" + responseData + "]"));
                        if (results.IsSuccessStatusCode)
                        {
                            if (!String.IsNullOrEmpty(ja[0]["Response"].ToString()) && ((ja[0]["Response"].ToString() == "Success")))
                            {
                                // Here "Data" is a single object, not an array, so it maps
                                // straight to a RefreshOk. Only its message is copied into
                                // PostMessage.
                                var responseData1 = JsonConvert.DeserializeObject<RefreshOk>(ja[0]["Data"].ToString());
                               output.PostMessage= responseData1.message;
                                output.PostStatus =true;
                                
                            }
                            else if (!String.IsNullOrEmpty(ja[0]["Response"].ToString()) && ((ja[0]["Response"].ToString() == "Failure")))
                            {
                                // The failure payload is also a single object, an ErrorsDto with a
                                // message field.
                                var responseErrorData = JsonConvert.DeserializeObject<ErrorsDto>(ja[0]["Data"].ToString());
                                output.PostMessage = responseErrorData.message;
                                output.PostStatus = false;
                                
                            }
                        }
                }
                
            

            catch (Exception ex)
            {
                // The exception text is both logged and returned.
                var response = ex.Message;
                log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = String.Join("", keyvalue),
                    request_Url = baseAddress?.ToString() + "OEARefresh",
                    Response = "null",
                    ResponseData = ex.Message
                }) ;
                output.PostMessage = response;
                output.PostStatus = false;

            }
            // No database save is done for submissions.
            return output;

        }

        /// <summary>
        /// Loads the two pick-lists for creating a service request. They are read from top-level
        /// Service_Type and SR_Type arrays on the reply, not from a data field.
        /// </summary>
        public async Task<ComplaintManagementDto> GetComplaintManagementQuery()
        {
            ComplaintManagementDto output = new ComplaintManagementDto();

            var baseAddress = new Uri("https://portal.example/hybridapipp/sunprodapi.asmx/");
            string Starttime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            var client = new HttpClient { BaseAddress = baseAddress };
            try
            {
                var results = await client.GetAsync("SRCreation_Data_Loading");
                var responseData = await results.Content.ReadAsStringAsync();

                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = "",
                    request_Url = baseAddress?.ToString() + "SRCreation_Data_Loading",
                    Response = results.StatusCode.ToString(),
                    ResponseData = responseData
                });
                // Wraps the reply object so ja[0] addresses it.
                var ja = (JArray)JArray.Parse(String.Join("", "[" + responseData + "]"));


                if (results.IsSuccessStatusCode)
                {
                    if (!String.IsNullOrEmpty(ja[0]["Response"].ToString()) && ((ja[0]["Response"].ToString() == "Success")))
                    {
                        // Both arrays must be present. A missing key yields null, ToString throws,
                        // and the catch sets PostStatus false, so neither list is stored.
                        var responseSerType = JsonConvert.DeserializeObject<List<Service_Type>>(ja[0]["Service_Type"].ToString());
                        var responseSRType = JsonConvert.DeserializeObject<List<SR_Type>>(ja[0]["SR_Type"].ToString());
                        
                        // Each list is re-serialized to a JSON string. Only properties mapped by
                        // Service_Type or SR_Type survive.
                        output.CMService_TypeListString = JsonConvert.SerializeObject(responseSerType);
                        output.CMSR_TypeListString = JsonConvert.SerializeObject(responseSRType);
                        output.PostStatus = true;
                    }
                    else if (!String.IsNullOrEmpty(ja[0]["Response"].ToString()) && ((ja[0]["Response"].ToString() == "Failure")))
                    {
                        // Failure replies use lower-case "data" as a list of ErrorDto. The last
                        // Status wins.
                        var responseErrorData = JsonConvert.DeserializeObject<List<ErrorDto>>(ja[0]["data"].ToString());
                        foreach (var ResponseError in responseErrorData)
                        {
                            output.PostMessage = string.IsNullOrEmpty(ResponseError.Status) ? string.Empty : ResponseError.Status;
                        }
                        output.PostStatus = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text becomes PostMessage.
                var response = ex.Message;
                await log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = "",
                    request_Url = baseAddress?.ToString() + "SRCreation_Data_Loading",
                    Response = "null",
                    ResponseData = ex.Message.ToString()
                });
                output.PostMessage = response;
                output.PostStatus = false;

            }


            // Saved on both paths.
            await App.Database.SaveCMTypeDetailsAsync(output);

            return output;

        }

        /// <summary>
        /// Posts a complaint built from ten fields of the input DTO to create_sr and reports the
        /// service's message back. On Success and Failure both message and PostMessage carry the
        /// same text. Nothing is saved locally.
        /// </summary>
        public async Task<ComplaintManagementOutputDto> SubmitComplaintQuery(ComplaintManagementInputDto complaintManagementInputDto)
        {
            ComplaintManagementOutputDto output = new ComplaintManagementOutputDto();

            // Form field names must match the service exactly. The input's properties are sent as
            // they are, with no validation here.
            var keyvalue = new[] { new KeyValuePair<string, string>("smc", complaintManagementInputDto.Smc),
                    new KeyValuePair<string, string>("typeID", complaintManagementInputDto.TypeID),
                    new KeyValuePair<string, string>("Fld_CallType", complaintManagementInputDto.Fld_CallType),
                    new KeyValuePair<string, string>("Fld_CallSubType", complaintManagementInputDto.Fld_CallSubType),
                    new KeyValuePair<string, string>("Fld_Symptom", complaintManagementInputDto.Fld_Symptom),
                     new KeyValuePair<string, string>("SVCType", complaintManagementInputDto.SVCType),
                    new KeyValuePair<string, string>("message", complaintManagementInputDto.message),
                    new KeyValuePair<string, string>("My_MobileNo", complaintManagementInputDto.My_MobileNo),
                     new KeyValuePair<string, string>("Auth_User_ID", complaintManagementInputDto.Auth_User_ID),
                    new KeyValuePair<string, string>("Auth_Display_Name", complaintManagementInputDto.Auth_Display_Name),
            };
            var response_ = new FormUrlEncodedContent(keyvalue);
            var baseAddress = new Uri("https://portal.example/hybridapipp/sunprodapi.asmx/");
            string Starttime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            try
            {
                var client = new HttpClient { BaseAddress = baseAddress };
                var results = await client.PostAsync("create_sr", response_);
                // A non-2xx status throws here, so the Failure branch below is reached only for a
                // 2xx reply whose Response is Failure.
                results.EnsureSuccessStatusCode();
                string responseData = await results.Content.ReadAsStringAsync();
                log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = String.Join("", keyvalue),
                    request_Url = baseAddress?.ToString() + "create_sr",
                    Response = results.StatusCode.ToString(),
                    ResponseData = responseData
                });
                // Wraps the reply object so ja[0] addresses it.
                var ja = (JArray)JArray.Parse(String.Join("", "[" + responseData + "]"));


                if (results.IsSuccessStatusCode)
                {
                    if (!String.IsNullOrEmpty(ja[0]["Response"].ToString()) && ((ja[0]["Response"].ToString() == "Success")))
                    {
                        // data is an array of ComplaintManagementOutputDto.
                        var responseData1 = JsonConvert.DeserializeObject<List<ComplaintManagementOutputDto>>(ja[0]["data"].ToString());
                        foreach (var ResponseDto in responseData1)
                        {
                            // Both fields take the last record's message. With an empty array they
                            // stay unset while PostStatus becomes true.
                            output.message = ResponseDto.message;
                            output.PostMessage = ResponseDto.message;
                        }
                        output.PostStatus = true;
                    }
                    else if (!String.IsNullOrEmpty(ja[0]["Response"].ToString()) && ((ja[0]["Response"].ToString() == "Failure")))
                    {
                        // Failure data here is a list of ErrorsDto read through message, unlike
                        // the Status-based ErrorDto used by the lookups.
                        var responseErrorData = JsonConvert.DeserializeObject<List<ErrorsDto>>(ja[0]["data"].ToString());
                        foreach (var ResponseError in responseErrorData)
                        {
                            output.message = ResponseError.message;
                            output.PostMessage =  ResponseError.message;
                        }
                        output.PostStatus = false;
                    }
                }
            }

            catch (Exception ex)
            {
                // The exception text is both logged and returned.
                var response = ex.Message;
                log.AddLog(new LogDto
                {
                    StartDateTime = Starttime,
                    EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                    smartcard_Number = Preferences.Get("smartcard", ""),
                    inputString = String.Join("", keyvalue),
                    request_Url = baseAddress?.ToString() + "create_sr",
                    Response = "null",
                    ResponseData = ex.Message
                });
                output.PostMessage = response;
                output.PostStatus = false;

            }
            // Submissions are returned without a database save.
            return output;

        }
        /// <summary>
        /// Posts a service-request number and Fld_r_id to Customer_SR_Status and returns the status
        /// text and TAT. On Success the text is in message while PostMessage stays unset. On
        /// Failure the text is in PostMessage.
        /// </summary>
        public async Task<StatusOk> SubmitCMSStatus(string SRNumber,string Fld_r_id)
        {
            StatusOk output = new StatusOk();
            // Captured before the pairs are built, so the logged start time comes slightly before
            // the request itself.
            string Starttime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt");
            // Logged as "[SR_Number, X][Fld_r_id, Y]".
            var keyvalue = new[] { new KeyValuePair<string, string>("SR_Number", SRNumber),
                    new KeyValuePair<string, string>("Fld_r_id", Fld_r_id)
                   
            };
            var response_ = new FormUrlEncodedContent(keyvalue);
            var baseAddress = new Uri("https://portal.example/hybridapipp/sunprodapi.asmx/");
                    try
                    {

                        var client = new HttpClient { BaseAddress = baseAddress };
                        var results = await client.PostAsync("Customer_SR_Status", response_);
                        // A non-2xx status throws here and is reported through the catch with the
                        // exception text.
                        results.EnsureSuccessStatusCode();
                        string responseData = await results.Content.ReadAsStringAsync();
                        log.AddLog(new LogDto
                        {
                            StartDateTime = Starttime,
                            EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                            smartcard_Number = Preferences.Get("smartcard", ""),
                            inputString = String.Join("", keyvalue),
                            request_Url = baseAddress?.ToString() + "Customer_SR_Status",
                            Response = results.StatusCode.ToString(),
                            ResponseData = responseData
                        });
                        // Wraps the reply object so ja[0] addresses it.
                        var ja = (JArray)JArray.Parse(String.Join("", "[" + responseData + "]"));


                        if (results.IsSuccessStatusCode)
                        {
                            if (!String.IsNullOrEmpty(ja[0]["Response"].ToString()) && ((ja[0]["Response"].ToString() == "Success")))
                            {
                                // "Data" is a single StatusOk object. Only message and TAT are
                                // copied, so callers showing success text must read message, not
                                // PostMessage.
                                var responseData1 = JsonConvert.DeserializeObject<StatusOk>(ja[0]["Data"].ToString());
                                output.message = responseData1.message;
                                output.TAT = responseData1.TAT;
                                output.PostStatus = true;
                            }
                            else if (!String.IsNullOrEmpty(ja[0]["Response"].ToString()) && ((ja[0]["Response"].ToString() == "Failure")))
                            {
                                // The failure payload is a single ErrorsDto whose message becomes
                                // PostMessage.
                                var responseErrorData = JsonConvert.DeserializeObject<ErrorsDto>(ja[0]["Data"].ToString());
                                output.PostMessage = responseErrorData.message;
                                output.PostStatus = false;
                            }
                        }
                    }

                    catch (Exception ex)
                    {
                        // The exception text is logged and returned as PostMessage.
                        var response = ex.Message;
                        log.AddLog(new LogDto
                        {
                            StartDateTime = Starttime,
                            EndDateTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss.fff tt"),
                            smartcard_Number = Preferences.Get("smartcard", ""),
                            inputString = String.Join("", keyvalue),
                            request_Url = baseAddress?.ToString() + "Customer_SR_Status",
                            Response = "null",
                            ResponseData = ex.Message
                        });
                        output.PostMessage = response;
                        output.PostStatus = false;

                    }
            // Status checks return without a database save.
            return output;
        }
    }
}
