/*
 * Error payload whose Status starts empty; ToString returns the object as JSON through Newtonsoft,
 * so a new instance gives {"Status":""}.
 */
using Newtonsoft.Json;

namespace Talvitec.Model
{
    public class ErrorDto
    {
        public string Status { get; set; }
        public ErrorDto()
        {
            this.Status = string.Empty;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
