namespace Talvitec.Common
{
    public interface IAppVersionProvider
    {
        /// <summary>
        /// Compared part by part in VersionCheck, so it must be dot-separated whole numbers.
        /// </summary>
        string AppVersion { get; }
    }
}
