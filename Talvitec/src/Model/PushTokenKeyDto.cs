/*
 * Extends BaseOutputDto with a single string token result.
 */
namespace Talvitec.Model
{
    public class PushTokenKeyDto : BaseOutputDto
    {
        public string TokenOutput { get; set; }
    }
}
