using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Talvitec.Common;
using Talvitec.Droid.Services;
using Talvitec.Resource;
using Talvitec.Services;
using Xamarin.Forms;

namespace Talvitec.Droid
{
    /// <summary>
    /// The Forms activity SplashActivity starts. SingleTask keeps one instance, so a notification tapped while the app
    /// runs (Splash → here again) arrives in OnNewIntent. App links (https://www.dthportal.example/…) open it directly.
    /// </summary>
    [Activity(Theme = "@style/MainTheme", MainLauncher = false, LaunchMode = LaunchMode.SingleTask,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "https", DataHost = "www.dthportal.example", AutoVerify = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            TabLayoutResource = Resource.Layout.tabbar;
            ToolbarResource = Resource.Layout.toolbar;

            base.OnCreate(savedInstanceState);

            // The popups attach to this activity, so they are set up here and not in the splash.
            Rg.Plugins.Popup.Popup.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            DependencyService.Register<IMessage, ToastMessageRenderer>();
            DependencyService.Register<IProgress, ProgressLoader>();
            DependencyService.Register<ICloseApplication, CloseApplication>();
            DependencyService.Register<IToolbarItemBadgeService, ToolbarItemBadgeService>();
            DependencyService.Register<IDeviceIdentity, DeviceIdentity>();
            DependencyService.Register<IAppVersionProvider, AppVersionProvider>();
            ToolbarItemBadgeService.Init(this);

            LoadApplication(new App(TakeNotificationId()));
        }

        /// <summary>
        /// SplashActivity stores the tapped notification's id in the default preferences (0 without one); it is read
        /// once and reset, so a later start without a notification does not route it again.
        /// </summary>
        int TakeNotificationId()
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(ApplicationContext);
            var notificationId = preferences.GetInt("NotificationId", 0);
            preferences.Edit().PutInt("NotificationId", 0).Apply();
            return notificationId;
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            var notificationId = TakeNotificationId();
            // App subscribes with TSender object, so the types are given explicitly.
            if (notificationId != 0)
                MessagingCenter.Send<object, int>(this, "OnNotificationReceived", notificationId);
        }

        public override void OnBackPressed()
        {
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }
    }
}
