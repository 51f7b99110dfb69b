using Android.App;
using Android.Provider;
using Talvitec.Common;

namespace Talvitec.Droid.Services
{
    public class DeviceIdentity : IDeviceIdentity
    {
        public string DeviceId => Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);

        /// <summary>
        /// The push token; the head has no push messaging service, so there is none yet (empty, as before one is known).
        /// </summary>
        public string PushTokenKey => string.Empty;
    }
}
