namespace Talvitec.Common
{
    public interface ICustomAlert
    {
        /// <summary>
        /// Note the parameter order: message comes before title.
        /// </summary>
        string ShowAlert(string message,string title);
    }
}
