namespace Talvitec.Resource
{
    public interface IMessage
    {
        /// <summary>
        /// The empty default lets the method be called without text; callers here pass exception
        /// messages.
        /// </summary>
        void ToastMessage(string message = "");
    }
}
