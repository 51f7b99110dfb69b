/*
 * Tabbed root page that, while it is being built, checks whether the app needs an update or the
 * customer is inactive. GetUpdateAndInActiveExist loads login details from the server when
 * "IsUpToDate" is false and the device is online, and from the local database otherwise. It then
 * compares the platform's version number and the customer status. A needed update or an inactive
 * account sets "IsUpToDate" to false and, for a verified user, shows a popup; otherwise the flag
 * is set to true and LandingPage is pushed modally over the tabs. The back button closes the top
 * popup or asks before ending the process.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Talvitec.Services;
using Talvitec.Common;
using Talvitec.Data;
using Talvitec.Model;
using Talvitec.Resource;
using Talvitec.Views;
using Talvitec.Views.Popups;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Threading.Tasks;
using System.Reflection;
using Talvitec.Views.Home;
using Xamarin.Forms;
using TabbedPage = Xamarin.Forms.TabbedPage;
using Color = Xamarin.Forms.Color;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace Talvitec
{
    public partial class MainPage : TabbedPage
    {
        /// <summary>
        /// Set on iOS when an update is needed. OnAppearing and OnDisappearing call the base
        /// handlers only while it is true, and then clear it.
        /// </summary>
        bool iosNavigateToLinkPage { get; set; }
        /// <summary>
        /// True only when the stored "LoginVerified" value matches the resource's "Verified"
        /// string; popups are shown only to such users.
        /// </summary>
        bool UserVerified { get; set; }
        ResourceManager resourceManager = new ResourceManager("Talvitec.Resource.Resources", Assembly.GetExecutingAssembly());


        public MainPage()
        {
            // A non-empty "ISUpdatePage" preference closes every open popup before the page is
            // built.
            if (Preferences.Get("ISUpdatePage", "") != "")
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
            }
            if (Preferences.Get("LoginVerified", string.Empty).Equals(resourceManager.GetString("Verified")))
            {
                UserVerified = true;
            }
            // Started before InitializeComponent and not awaited (async void), so the constructor
            // continues while the details load; the navigation and popups run after the method's
            // first await completes.
            GetUpdateAndInActiveExist();            
            InitializeComponent();
            // Only Android turns the loader on here.
            if (Device.RuntimePlatform == Device.Android)
            {
                ProgressBarLoader.SetBusyStateOn("Loading");
            }
        }

        private async void GetUpdateAndInActiveExist()
        {
            LoginDetailsOutputDto LoginDetailsList = new LoginDetailsOutputDto();
            // This check defaults to false, unlike App, which defaults to true. On a first run
            // with nothing stored, fresh details are therefore fetched whenever the device is
            // online.
            if (!Preferences.Get("IsUpToDate", (Boolean)false))
            {
                var netAccess = Connectivity.NetworkAccess;
                if (netAccess == NetworkAccess.Internet)
                {
                    LoginAPIServices loginAPIServices = new LoginAPIServices();
                    LoginDetailsList = await loginAPIServices.LoginAync(Preferences.Get("smartcard", ""), Enums.GetEnumDescription(Enums.LoginType.SMC));
                }
                else
                {
                    // Offline, the details cached in the local database are used and a no-internet
                    // toast is shown.
                    LoginDetailsList = await App.Database.GetLoginDetails();
                    DependencyService.Get<IMessage>().ToastMessage(resourceManager.GetString("NoInternetConnection"));
                }
            }
            else
            {
                LoginDetailsList = await App.Database.GetLoginDetails();
            }
            

            // A null result from the service or the database skips every check, so neither a popup
            // nor LandingPage appears.
            if (LoginDetailsList != null)
            {

                // The platforms differ when no update is needed and CUST_STATUS is empty: iOS does
                // nothing, while Android falls through to LandingPage.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (LoginDetailsList != null)
                    {
                        // A true result from CommonFunctions.VersionCheck is treated as an update
                        // being required.
                        if (LoginDetailsList != null && !string.IsNullOrEmpty(LoginDetailsList.IOS_VersionNumber) && CommonFunctions.VersionCheck(LoginDetailsList.IOS_VersionNumber) == true)
                        {
                            iosNavigateToLinkPage = true;
                            Preferences.Set("IsUpToDate", (Boolean)false);
                            if (UserVerified)
                            {
                                PopupPage InActiveAndForceUpdatePopup = new Views.Popups.InActiveAndForceUpdatePopup(resourceManager.GetString("Update_VersionWarning"), resourceManager.GetString("Update_Version"), "bt_updatenow.png");
                                await PopupNavigation.Instance.PushAsync(InActiveAndForceUpdatePopup);
                            }
                        }
                        else if (LoginDetailsList != null && !string.IsNullOrEmpty(LoginDetailsList.CUST_STATUS))
                        {
                            iosNavigateToLinkPage = false;
                            // The account counts as inactive only when all four conditions hold:
                            // CUST_STATUS equals the number of the InActive member, and the three
                            // pack flags equal Inactive. Any other combination counts as active.
                            if (LoginDetailsList.CUST_STATUS.Equals(((int)Enums.ProductStatus.InActive).ToString()) && LoginDetailsList.IsPackDisabled == (int)Enums.ProductStatus.Inactive && LoginDetailsList.IsChurnPack == (int)Enums.ProductStatus.Inactive && LoginDetailsList.IsMarketPack == (int)Enums.ProductStatus.Inactive)
                            {
                                Preferences.Set("IsUpToDate", (Boolean)false);
                                if (UserVerified)
                                {
                                    PopupPage InActiveAndForceUpdatePopup = new Views.Popups.InActiveAndForceUpdatePopup(resourceManager.GetString("InActiveWarning"), resourceManager.GetString("InActiveUser"), "bt_ok.png");
                                    await PopupNavigation.Instance.PushAsync(InActiveAndForceUpdatePopup);
                                }
                                else
                                {
                                    // On iOS an unverified inactive user is still marked up to
                                    // date and shown LandingPage; on Android the same case shows
                                    // nothing and leaves the flag false.
                                    Preferences.Set("IsUpToDate", (Boolean)true);
                                    LandingPage landingpage = new LandingPage();
                                    await Navigation.PushModalAsync(landingpage);
                                }
                            }
                            else
                            {
                                // Marking the session up to date lets App's notification routing
                                // open content pages. LandingPage is then shown modally over the
                                // tabs.
                                Preferences.Set("IsUpToDate", (Boolean)true);
                                LandingPage landingpage = new LandingPage();
                                await Navigation.PushModalAsync(landingpage);
                            }
                        }
                    }
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    iosNavigateToLinkPage = false;
                    if (LoginDetailsList != null && !string.IsNullOrEmpty(LoginDetailsList.Android_VersionNumber) && CommonFunctions.VersionCheck(LoginDetailsList.Android_VersionNumber) == true)
                    {
                        Preferences.Set("IsUpToDate", (Boolean)false);
                        if (UserVerified)
                        {
                            PopupPage InActiveAndForceUpdatePopup = new Views.Popups.InActiveAndForceUpdatePopup(resourceManager.GetString("Update_VersionWarning"), resourceManager.GetString("Update_Version"), "bt_updatenow.png");
                            await PopupNavigation.Instance.PushAsync(InActiveAndForceUpdatePopup);
                        }
                    }
                    else if (LoginDetailsList != null && !string.IsNullOrEmpty(LoginDetailsList.CUST_STATUS))
                    {
                        if (LoginDetailsList.CUST_STATUS.Equals(((int)Enums.ProductStatus.InActive).ToString()) && LoginDetailsList.IsPackDisabled == (int)Enums.ProductStatus.Inactive && LoginDetailsList.IsChurnPack == (int)Enums.ProductStatus.Inactive && LoginDetailsList.IsMarketPack == (int)Enums.ProductStatus.Inactive)
                        {
                            Preferences.Set("IsUpToDate", (Boolean)false);
                            if (UserVerified)
                            {
                                PopupPage InActiveAndForceUpdatePopup = new Views.Popups.InActiveAndForceUpdatePopup(resourceManager.GetString("InActiveWarning"), resourceManager.GetString("InActiveUser"), "bt_ok.png");
                                await PopupNavigation.Instance.PushAsync(InActiveAndForceUpdatePopup);
                            }
                        }
                        else
                        {
                            Preferences.Set("IsUpToDate", (Boolean)true);
                            LandingPage landingpage = new LandingPage();
                            await Navigation.PushModalAsync(landingpage);
                        }
                    }
                    else
                    {
                        Preferences.Set("IsUpToDate", (Boolean)true);
                        LandingPage landingpage = new LandingPage();
                        await Navigation.PushModalAsync(landingpage);
                    }
                }
            }
        }


        /// <summary>
        /// Always returns true, so the platform never handles back itself. While a popup is open
        /// and "IsForceUpdateBackButtonpressPopupShow" is empty, back pops that popup; if that
        /// preference is set, back goes to the exit prompt even with a popup open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            string POPup_Show = Preferences.Get("IsForceUpdateBackButtonpressPopupShow", "");
            if (PopupNavigation.PopupStack.Count > 0 && string.IsNullOrEmpty(POPup_Show))
            {
                PopupNavigation.PopAsync(true);
            }
            else
            {
                BackButtonPressed();
            }
            return true;
        }
        /// <summary>
        /// Not awaited by OnBackButtonPressed, because that override must return synchronously. If
        /// the user answers Yes to the localized prompt, the current process is closed and then
        /// killed.
        /// </summary>
        public async Task BackButtonPressed()
        {
            
                 if (await DisplayAlert(resourceManager.GetString("ExitAccount"), resourceManager.GetString("ExitApp"), resourceManager.GetString("Yes"), resourceManager.GetString("No")))
                {
                    Process.GetCurrentProcess().CloseMainWindow();
                    Process.GetCurrentProcess().Close();
                    Process.GetCurrentProcess().Kill();
                }
            

        }

        protected override void OnAppearing()
        {
            // The base handler runs only once after the flag is set, because the flag is cleared
            // here; at other times appearing is not passed to the base class.
            if (iosNavigateToLinkPage)
            {
                iosNavigateToLinkPage = false;
                base.OnAppearing();
            }
        }
        protected override void OnDisappearing()
        {
            // Shares the flag with OnAppearing, and whichever of the two runs first clears it.
            if (iosNavigateToLinkPage)
            {
                iosNavigateToLinkPage = false;
                base.OnDisappearing();
            }

        }
        /// <summary>
        /// PageId indexes Children, so an index outside the tab count throws; App passes 1 for the
        /// cap-details notification.
        /// </summary>
        public void ChangeActivePage(int PageId = 0)
        {
            CurrentPage = Children[PageId];
        }
    }   
}
