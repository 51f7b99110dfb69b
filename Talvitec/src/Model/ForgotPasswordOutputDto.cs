/*
 * Password-reset result: transaction id, mobile number, status code and status text, all strings,
 * beside the BaseOutputDto fields.
 */
namespace Talvitec.Model
{
    public class ForgotPasswordOutputDto : BaseOutputDto
    {
        public string Trans_id { get; set; }
        public string Mobile { get; set; }
        public string Status_code { get; set; }
        public string Status { get; set; }
    }
}
