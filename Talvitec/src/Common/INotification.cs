namespace Talvitec.Common
{
    /// <summary>
    /// Notification Interface
    /// </summary>
    public interface INotification
    {
        /// <summary>
        /// This mthod is used for Notification
        /// </summary>
        /// <param name="title">Title for notification</param>
        /// <param name="message">Message which are to be displayed.</param>
        void CreateNotification(string title,string message,int notificationId=0);
    }
}
