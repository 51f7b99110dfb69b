/*
 * Wraps a RechargeResponseDto under a data property next to a string response field.
 */
namespace Talvitec.Model
{
    public class RechargeResponseHeaderDto
    {
        public string Response { get; set; }
        public RechargeResponseDto data { get; set; }
    }
}
