using Android.App;
using Talvitec.Common;
using Xamarin.Forms;

namespace Talvitec.Droid.Services
{
    public class CloseApplication : ICloseApplication
    {
        /// <summary>
        /// Forms.Context must be an Activity or the cast throws; FinishAffinity then finishes it
        /// together with the activities below it in the task that share its affinity.
        /// </summary>
        public void closeApplication()
        {
            ((Activity)Forms.Context).FinishAffinity();
        }
    }
}
