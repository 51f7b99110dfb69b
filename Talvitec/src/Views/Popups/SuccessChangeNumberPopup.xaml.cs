/*
 * Clears the user's stored session data when the popup's OK button is tapped, then opens the login
 * page. A single click handler does the work in a fixed order: it closes the popup, deletes saved
 * preference keys, blanks in-memory application properties, empties the local database, and pushes
 * the login page modally.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talvitec.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuccessChangeNumberPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public SuccessChangeNumberPopup()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Runs the whole teardown; the button stays disabled from the start of this handler until
        /// the login page has been pushed.
        /// </summary>
        async void ok_Button_Clicked(object sender, EventArgs e)
        {
            // Blocks repeat taps, which would otherwise start a second teardown while the awaited
            // steps below are still running.
            OkBtn.IsEnabled = false;
            // This call is not awaited, so the clearing below begins while the popup's close
            // animation is still running.
            PopupNavigation.Instance.PopAsync(true);
            // These removals go to the persisted preference store, so they still hold after the
            // app restarts.
            Preferences.Remove("smartcard");
            Preferences.Remove("plan");
            Preferences.Remove("CName");
            Preferences.Remove("password");
            Preferences.Remove("passwordExist");
            Preferences.Remove("IsForceUpdateBackButtonpressPopupShow");
            Preferences.Remove("UnSubscribepasswordExist");
            Preferences.Remove("RMN");
            Preferences.Remove("ISUpdatePage");
            Preferences.Remove("PasswordChangeNavigateToForgotPage");
            Preferences.Remove("RMNChangeNavigateToForgotPage");
            Preferences.Remove("DeviceId");
            Preferences.Remove("PushTokenStatus");
            Preferences.Remove("IsDeepLinking");
            Preferences.Remove("playstoreurl");
            Preferences.Remove("appstoreurl");
            Preferences.Remove("LoginVerified");
            Preferences.Remove("IsUpToDate");
            // Text entries are set to empty strings rather than removed, so later lookups by these
            // keys still find an entry.
            Application.Current.Properties["smartcard"] = "";
            Application.Current.Properties["Password"] = "";
            Application.Current.Properties["RMN"] = "";
            Application.Current.Properties["CRId"] = "";
            Application.Current.Properties["CName"] = "";
            Application.Current.Properties["ChatURL"] = "";
            Application.Current.Properties["state"] = "";
            Application.Current.Properties["plan"] = "";
            Application.Current.Properties["Email"] = "";
            Application.Current.Properties["StateName"] = "";
            Application.Current.Properties["password"] = "";
            // Cached list and object entries are set to null instead.
            Application.Current.Properties["TalvitecBouquestlist"] = null;
            Application.Current.Properties["BroadCasteAlacartelist"] = null;
            Application.Current.Properties["PackageList"] = null;
            Application.Current.Properties["PackageObject"] = null;
            Application.Current.Properties["PackageList"] = null;
            Application.Current.Properties["Package1"] = null;
            Application.Current.Properties["Package2"] = null;
            Application.Current.Properties["BroadCasteBouquestlist"] = null;
            // The database is emptied before the login page is shown.
            await App.Database.ClearDatabase();
            Talvitec.Views.Login.LoginPageNew Object = new Talvitec.Views.Login.LoginPageNew();
            await Navigation.PushModalAsync(Object);
            OkBtn.IsEnabled = true;
        }
    }
}
