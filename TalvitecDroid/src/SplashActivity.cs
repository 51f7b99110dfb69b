/*
 * Launcher activity that stores the incoming notification id in default shared preferences, then
 * starts MainActivity and closes itself.
 */
using System;
using Android.App;
using Android.Content;
using Android.Preferences;
namespace Talvitec.Droid
{
    [Activity(Theme = "@style/Theme.Splash",
         MainLauncher=true,NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            string notificationId = Intent.GetStringExtra("NotificationId");
            var editor = PreferenceManager.GetDefaultSharedPreferences(this.Application.BaseContext).Edit();
            // A missing extra is stored as 0, and a non-numeric string makes Convert.ToInt32
            // throw.
            editor.PutInt("NotificationId",Convert.ToInt32(notificationId ?? "0"));
            // Apply writes to disk asynchronously, while the in-memory value is visible at once.
            editor.Apply();

            var intent = new Intent(this, typeof(MainActivity));
            StartActivity(intent);
            // Together with NoHistory, Finish keeps the splash screen off the back stack.
            Finish();

        }
    }
}
