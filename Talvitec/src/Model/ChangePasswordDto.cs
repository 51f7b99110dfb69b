/*
 * Result of a password change: the BaseOutputDto fields plus a status string.
 */
namespace Talvitec.Model
{
    public class ChangePasswordDto : BaseOutputDto
    {
        public string status { get; set; }
    }
}
