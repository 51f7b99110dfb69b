/*
 * A notification message and its id, both strings.
 */
namespace Talvitec.Model
{
    public class NotificationDto
    {
        public string Message { get; set; }
        public string NotificationId { get; set; }
    }
}
