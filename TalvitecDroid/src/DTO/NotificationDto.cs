/*
 * Data carrier pairing a notification's message text with its numeric id.
 */
namespace Talvitec.Droid.DTO
{
    public class NotificationDto
    {
        public string Message { get; set; }
        public int NotificationId { get; set; }
    }
}
