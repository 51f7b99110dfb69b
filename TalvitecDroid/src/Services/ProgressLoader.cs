using Android.App;
using Talvitec.Resource;
using Xamarin.Forms;

namespace Talvitec.Droid.Services
{
    /// <summary>
    /// The loader: one "please wait" dialog over the activity. Callers may be on any thread, so both calls go
    /// through the main thread.
    /// </summary>
    public class ProgressLoader : IProgress
    {
        static ProgressDialog progressDialog;

        public void LoadProgress(string title = "Loading")
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (progressDialog == null)
                    progressDialog = ProgressDialog.Show(Forms.Context, null, title, true, false);
                else
                    progressDialog.SetMessage(title);
            });
        }

        public void StopProgress()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                progressDialog?.Dismiss();
                progressDialog = null;
            });
        }
    }
}
