/*
 * Shows a long toast through the application context, so no activity is needed.
 */
using Android.App;
using Android.Widget;
using Talvitec.Resource;
namespace Talvitec.Droid
{
    public class ToastMessageRenderer :IMessage
    {
        public void ToastMessage(string message)
        {
            // Any exception is swallowed, so a failed toast never reaches the caller.
            try
            {
                Toast.MakeText(Application.Context, message, ToastLength.Long).Show();
            }
            catch (System.Exception )
            {

            }
        }
    }
}
