namespace Talvitec.Common
{
    public interface IDeviceIdentity
    {
        /// <summary>
        /// Both values are read-only and are supplied by the platform implementation.
        /// </summary>
        string DeviceId { get; }
        string PushTokenKey { get; }
    }
}
