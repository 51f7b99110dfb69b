/*
 * One request log record: start and end times as text, smart card, request URL, input, response
 * and response data; IPAddress starts as an empty string and the other fields start null.
 */
namespace Talvitec.Model
{
    public class LogDto
    {
        public string StartDateTime { get; set; }
        public string EndDateTime { get; set; }
        public string smartcard_Number { get; set; }
        public string request_Url { get; set; }
        public string inputString { get; set; }
        public string Response { get; set; }
        public string ResponseData { get; set; }
        public string IPAddress { get; set; } = "";
    }

}
