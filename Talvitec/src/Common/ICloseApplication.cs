namespace Talvitec.Common
{
    public interface ICloseApplication
    {
        /// <summary>
        /// Shared contract only; how the app is closed depends on the platform implementation.
        /// </summary>
        void closeApplication();
    }
}
