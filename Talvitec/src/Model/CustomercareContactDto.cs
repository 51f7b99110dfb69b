/*
 * Contact details for one state: a contact number, an email and a chat URL, beside the
 * BaseOutputDto status.
 */
namespace Talvitec.Model
{
    public class CustomercareContactDto : BaseOutputDto
    {
        public string StateName { get; set; }
        public string Contact { get; set; }
        public string Email { get; set; }
        public string ChatURL { get; set; }
    }
}
