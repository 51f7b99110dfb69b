/*
 * Result of a number change: the BaseOutputDto fields plus a status string.
 */
namespace Talvitec.Model
{
    public class ChangeNumberDto : BaseOutputDto
    {
        public string status { get; set; }
    }
}
